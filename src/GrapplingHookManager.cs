using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Knows the grappling hook points: the children of the registered parents (boats register
/// theirs), and finds the one the player is looking toward.
/// </summary>
public class GrapplingHookManager : StaticInstance<GrapplingHookManager>
{
    [SerializeField] private float maxDistance = 40f;
    /// <summary>
    /// Largest angle in degrees between the look direction and a point that can still be picked.
    /// </summary>
    [SerializeField] private float maxAngle = 10f;

    private readonly List<Transform> pointParents = new List<Transform>();

    public void AddGrapplingHookPointParent(Transform parent)
    {
        pointParents.Add(parent);
    }

    public void RemoveGrapplingHookPointParent(Transform parent)
    {
        pointParents.Remove(parent);
    }

    /// <summary>
    /// Gives the point within range closest in angle to the direction, or null when no point lies
    /// within maxAngle; returns whether one was found.
    /// </summary>
    public bool GetPointTowardsLookDirection(Vector3 origin, Vector3 direction, out Transform hook)
    {
        hook = null;
        float bestAngle = maxAngle;
        foreach (var parent in pointParents)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                var point = parent.GetChild(i);
                var toPoint = point.position - origin;
                if (toPoint.magnitude > maxDistance)
                {
                    continue;
                }

                float angle = Vector3.Angle(direction, toPoint);
                if (angle <= bestAngle)
                {
                    bestAngle = angle;
                    hook = point;
                }
            }
        }

        return hook != null;
    }
}
