/*
 * Per-point state for a set of linked points: each VectorData holds flags, a velocity and its
 * Constraints, and each Constraint names another point by index i with a rest distance and
 * strength.
 */
using System.Collections.Generic;
using UnityEngine;

public class Constraint
{
    public int i;
    public float restDistance;
    public float strength;
    public bool isActive = true;
    /// <summary>
    /// New constraints start active, and clearing isActive turns one off while it stays in the
    /// list.
    /// </summary>
    public Constraint(int i, float restDistance, float strength)
    {
        this.i = i;
        this.restDistance = restDistance;
        this.strength = strength;
    }       
}

public class VectorData
{
    public bool isPermanentlyFixed;
    public bool isCurrentlyFixed;
    public bool isLastFixed;
    public bool isFlipped;
    public bool isBubble;
    public List<int> childBubbles;
    public bool isTorn;
    public Vector3 velocity;
    public List<Constraint> constraints;
    
    public VectorData(bool isFixed)
    {
        isPermanentlyFixed = isFixed;
        constraints = new List<Constraint>();
    }

    public void AddConstraint(int i, float restDistance, float strength)
    {
        constraints.Add(new Constraint(i, restDistance, strength));
    }
}
