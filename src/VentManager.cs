/*
 * Singleton that picks spawn points from the active children of a vents parent transform. The
 * active list is built lazily on first read and refreshed only by UpdateVents or SetVentsParent,
 * so vents switched on or off later stay invisible until one of those runs. Queries return a
 * random vent far enough from every player, the nearest or furthest vent (optionally only vents no
 * player is looking at), the nearest vent within a distance band, or a vent by index. The searches
 * report failure by returning false with a default value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VentManager : StaticInstance<VentManager>
{
    /// <summary>
    /// Holds a copy of a vent's world position and rotation taken at query time, so later transform
    /// changes do not alter a returned result.
    /// </summary>
    public struct VentPosition
    {
        public Vector3 pos;
        public Quaternion rot;

        public VentPosition(Transform tr)
        {
            pos = tr.position;
            rot = tr.rotation;
        }

        public VentPosition(Vector3 pos, Quaternion rot)
        {
            this.pos = pos;
            this.rot = rot;
        }
    }

    [SerializeField] private Transform ventsParent;
    /// <summary>
    /// This is null until the first ActiveVents read or an UpdateVents call.
    /// </summary>
    private Transform[] activeVents;

    public void SetVentsParent(Transform parent)
    {
        ventsParent = parent;
        UpdateVents();
    }

    public Transform[] ActiveVents
    {
        get
        {
            // The lazy build needs ventsParent to be assigned by this point.
            if (activeVents is null)
            {
                UpdateVents();
            }
            return activeVents;
        }
    }
    public int ActiveVentsLength => ActiveVents.Length;

    public void UpdateVents()
    {
        // The previous count is used only in the log message.
        var prev = activeVents is null ? 0 : activeVents.Length;
        activeVents = ventsParent.ChildrenActive().ToArray();
        Debug.Log($"eski vent sayisi: {prev}, yenisi ise {activeVents.Length}");
    }

    public bool GetVentPositionAccordingToPlayers(float minDistance, IEnumerable<PlayerController> players, out Vector3 ventPosition)
    {
        float minDistanceSqr = minDistance * minDistance;

        // Vents are shuffled, so the first vent that clears every player is a random pick among
        // the qualifying ones. With no players, the first shuffled vent is returned.
        foreach (var vent in ActiveVents.Randomize().ToArray())
        {
            bool canSpawn = true;

            foreach (var player in players)
            {
                // Only horizontal distance counts. A player 10 units directly above a vent is at
                // distance 0 from it.
                var dist = (player.Position - vent.position).WithoutYAxisSqrMgntd();
                if (dist < minDistanceSqr)
                {
                    canSpawn = false; 
                    break;
                }
            }

            if (canSpawn)
            {
                ventPosition = vent.position;
                return true;
            }
        }

        ventPosition = Vector3.zero;
        return false;
    }

    public bool GetVentClosestToPosition(Vector3 position, bool getOnlyUnseen, out VentPosition ventPosition)
    {
        Transform closestVent = null;
        float closestDistSqr = float.PositiveInfinity;

        // The visibility test checks a point 0.5 above each vent's base. The Where runs lazily
        // during the loop below.
        var ventsToCheck = getOnlyUnseen ? ActiveVents.Where(x => !EntityUtils.IsAnyPlayerIsLookingAt(x.position + new Vector3(0, 0.5f, 0), out var _)) : ActiveVents;

        foreach (var vent in ventsToCheck)
        {
            float distSqr = (vent.position - position).sqrMagnitude;

            if (distSqr < closestDistSqr)
            {
                closestVent = vent;
                closestDistSqr = distSqr;
            }
        }

        if (closestVent == null)
        {
            ventPosition = default;
            return false;
        }
        else
        {
            ventPosition = new VentPosition(closestVent);
            return true;
        }
    }

    public bool GetVentFurthestFromPosition(Vector3 position, bool getOnlyUnseen, out VentPosition ventPosition)
    {
        Transform furthestVent = null;
        // Because the check is a strict > against a starting value of 0, a vent lying exactly at
        // position is never chosen.
        float furthestDistSqr = 0.0f;

        var ventsToCheck = getOnlyUnseen ? ActiveVents.Where(x => !EntityUtils.IsAnyPlayerIsLookingAt(x.position + new Vector3(0, 0.5f, 0), out var _)) : ActiveVents;

        foreach (var vent in ventsToCheck)
        {
            float distSqr = (vent.position - position).sqrMagnitude;

            if (distSqr > furthestDistSqr)
            {
                furthestVent = vent;
                furthestDistSqr = distSqr;
            }
        }

        if (furthestVent == null)
        {
            ventPosition = default;
            return false;
        }
        else
        {
            ventPosition = new VentPosition(furthestVent);
            return true;
        }
    }

    public bool GetVentRandom(out VentPosition pos)
    {
        // The upper bound of the int Random.Range is exclusive, so the index is in [0, length).
        // With zero vents the index is 0, and GetVent returns false before indexing.
        return GetVent(Random.Range(0, ActiveVentsLength), out pos);
    }

    public bool GetVentClosestToPosition(Vector3 position, float minDistance, float maxDistance, out VentPosition ventPosition)
    {
        // The bounds are squared in place to match the squared distances, and both are inclusive.
        // For example, min 5 and max 20 become 25 and 400, so a vent 10 away (100) qualifies.
        minDistance *= minDistance;
        maxDistance *= maxDistance;

        Transform closestVent = null;
        float closestDistSqr = float.PositiveInfinity;

        foreach (var vent in ActiveVents)
        {
            float distSqr = (vent.position - position).sqrMagnitude;

            if (distSqr < minDistance || distSqr > maxDistance) continue;

            if (distSqr < closestDistSqr)
            {
                closestVent = vent;
                closestDistSqr = distSqr;
            }
        }

        if (closestVent == null)
        {
            ventPosition = default;
            return false;
        }
        else
        {
            ventPosition = new VentPosition(closestVent);
            return true;
        }
    }

    public bool GetVent(int index, out VentPosition pos)
    {
        // Only the empty case is handled here. An index outside the array throws.
        if (ActiveVents.Length == 0)
        {
            pos = default;
            return false;
        }

        pos = new VentPosition(ActiveVents[index]);
        return true;
    }
}
