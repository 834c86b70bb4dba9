/*
 * Plain record of one element button's lock state: days, seconds left and availability.
 */
using UnityEngine;

public class UnavailableElementData
{
    public GameObject buttonObj;
    public int lockDays;
    public int secondsLeft;
    public bool isAvailable;
    public string elementType;
}
