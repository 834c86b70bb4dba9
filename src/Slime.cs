/*
 * Plain data holders: a finger's average local delta, and a captured texture paired with finger
 * positions.
 */
using UnityEngine;
using System.Collections.Generic;

class FingerData
{
    public Vector3 averageLocalDelta;

    public FingerData()
    {
        averageLocalDelta = Vector3.zero;
    }
}

public class SlimeCaptureFrame
{
    public Texture2D tx;
    public List<Vector3> fingers;
}
