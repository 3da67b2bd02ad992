/*
 * Lets objects ride on a moving platform: a trigger volume tracks every IMoveWithGround object
 * inside it and, each frame, passes them its current position and rotation. On first entry the
 * platform adds itself to the object's CurrentGrounds set and subscribes to the object's
 * ForceEndMovingWithGround event; on the last exit, or on a forced end, it undoes both and raises
 * OnExited. Static and instance helpers convert world points and yaw into the platform's local
 * frame.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class MoveWithGround : NetworkBehaviour
{
    public Vector3 GroundPosition => transform.position;
    public Quaternion GroundRotation => transform.rotation;
    public float GroundYaw => transform.eulerAngles.y;

    [field: SerializeField]
    public int Priority { get; private set; }

    public UnityEvent<IMoveWithGround> OnEntered;
    public UnityEvent<IMoveWithGround> OnExited;

    /// <summary>
    /// Counts overlapping trigger contacts per object, so an object with two colliders inside
    /// reaches 2 and stays tracked after the first collider leaves (count back to 1).
    /// </summary>
    Dictionary<IMoveWithGround, int> movables = new();

    private void OnTriggerEnter(Collider other)
    {
        if (!other.TryGetComponent(out IMoveWithGround stick)) return;

        if (!movables.ContainsKey(stick))
        {
            movables.Add(stick, 1);

            // ThinkActiveGround runs only when this ground is newly added to the set, not when it
            // was already there.
            if (stick.CurrentGrounds.Add(this))
                stick.ThinkActiveGround();

            OnEntered.Invoke(stick);
            // A forced end goes through the one-argument overload, which removes the object fully
            // whatever its contact count.
            stick.ForceEndMovingWithGround += RemoveStickable;
        }
        else
        {
            movables[stick]++;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.TryGetComponent(out IMoveWithGround stick)) return;

        RemoveStickable(stick, true, false);
    }

    public void RemoveStickable(IMoveWithGround stick)
    {
        RemoveStickable(stick, true, true);
    }

    public void RemoveStickable(IMoveWithGround stick, bool removeFromActiveGrounds = true, bool removeFully = false)
    {
        if (stick == null) return;
        if (!movables.ContainsKey(stick)) return;

        // removeFully skips the count, so a forced end drops an object with count 3 at once
        // instead of decrementing.
        if (removeFully || movables[stick] == 1)
        {
            if (removeFromActiveGrounds && stick.CurrentGrounds.Remove(this))
                stick.ThinkActiveGround();

            stick.ForceEndMovingWithGround -= RemoveStickable;
            movables.Remove(stick);

            OnExited.Invoke(stick);
        }
        else
        {
            movables[stick]--;
        }
    }

    void Update()
    {
        foreach (var stick in movables)
            stick.Key.UpdateCurrentMovingGroundPosition(this, GroundPosition, GroundRotation);
    }

    public Vector3 WorldToGround(Vector3 worldPos)
    {
        return Quaternion.Inverse(GroundRotation) * (worldPos - GroundPosition);
    }

    public void WorldToGroundBatch(Vector3[] worldPoses, int count)
    {
        // world to ground avec des predefined values pour
        // optimize quoi

        var q = Quaternion.Inverse(GroundRotation);
        var pos = GroundPosition;

        for (int i = 0; i < count; i++)
        {
            worldPoses[i] = q * (worldPoses[i] - pos);
        }
    }

    public static void GetGroundValues(MoveWithGround ground, Vector3 worldPos, float yaw, out Vector3 groundPos, out float groundYaw)
    {
        var groundPosition = ground.GroundPosition;
        var groundRotation = ground.GroundRotation;

        groundPos = Quaternion.Inverse(groundRotation) * (worldPos - groundPosition);
        // Signed yaw relative to the ground's forward heading, in -180 to 180; with the ground
        // heading 90 and yaw 100, groundYaw is 10.
        groundYaw = Mathf.DeltaAngle(Quaternion.LookRotation(groundRotation * Vector3.forward).eulerAngles.y, yaw);
    }
}
