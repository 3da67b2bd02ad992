/*
 * Drives a chain of ride wagons along a spline and tracks who is aboard. Boarding a wagon
 * registers the player, and five seconds later the server tells every client to start the ride.
 * While running, each client advances the wagons' spline positions in fixed steps and stops once
 * wagon 0 completes the loop, which releases the riders. Rendering interpolates each wagon between
 * its last two fixed-step poses.
 */
using Mirror;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Splines;
using UnityEngine.UIElements;

public class Spooktrain : NetworkBehaviour
{
    [SerializeField] SplineContainer splineContainer;
    [SerializeField] float moveSpeed = 0.3f;
    [SerializeField] float acceleration = 0.3f;
    [SerializeField] float wagonDistances = 0.1f;
    /// <summary>
    /// Wagons are seat constraints; index 0 starts at the spline's beginning and the rest sit ahead
    /// of it.
    /// </summary>
    [SerializeField] ForceLook[] wagons;
    [SerializeField] bool isRunning;
    [SerializeField] float velocity;

    Spline spline;
    /// <summary>
    /// Normalized spline parameter per wagon, kept in [0, 1) by the wrap in FixedUpdate.
    /// </summary>
    float[] splinePositions;
    (Vector3 pos, Quaternion rot)[] wagonPosAndRots;
    (Vector3 pos, Quaternion rot)[] wagonPosAndRotsLast;
    /// <summary>
    /// Time since the last fixed step; multiplied by lerpRate, it gives the interpolation factor.
    /// </summary>
    float lerpTime;
    float lerpRate;

    readonly HashSet<PlayerController> playersInside = new HashSet<PlayerController>();

    private void Awake()
    {
        // Wagons start evenly spaced: with wagonDistances 0.1 and four wagons, they sit at 0, 0.1,
        // 0.2 and 0.3.
        splinePositions = new float[wagons.Length];
        for (int i = 0; i < splinePositions.Length; i++)
        {
            splinePositions[i] = wagonDistances * i;
        }

        // With a 0.02 second fixed step this is 50, so interpolation reaches the new pose after
        // one fixed step.
        lerpRate = 1f / Time.fixedDeltaTime;

        spline = splineContainer.Spline;

        wagonPosAndRots = new (Vector3 pos, Quaternion rot)[wagons.Length];
        wagonPosAndRotsLast = new (Vector3 pos, Quaternion rot)[wagons.Length];
        for (int i = 0; i < wagons.Length; i++)
        {
            wagons[i].OnClientSetConstraint += Spooktrain_OnSetConstraint;

            spline.Evaluate(splinePositions[i], out float3 pos, out float3 tangent, out float3 normal);
            var rot = Quaternion.LookRotation(tangent);

            wagons[i].transform.SetPositionAndRotation(pos, rot);
            wagonPosAndRots[i] = (pos, rot);
            wagonPosAndRotsLast[i] = (pos, rot);
        }
    }

    private void Spooktrain_OnSetConstraint(PlayerController ply)
    {
        // A player boarding mid-ride is locked in at once.
        if (isRunning)
        {
            ply.CantSetConstraintNull = true;
        }

        playersInside.Add(ply);

        // Five seconds after boarding, the ride starts only if a targettable player is still
        // seated in a wagon, and the start is sent from the server so every client runs it.
        this.InvokeIn(5f, () =>
        {
            playersInside.RemoveWhere(x => !IsRiding(x));
            if (playersInside.Count == 0)
                return;

            if (NetworkServer.active)
            {
                StartGoingRpc();
            }
        });
    }

    private void FixedUpdate()
    {
        if (isRunning)
        {
            // Velocity eases toward moveSpeed. Inside FixedUpdate, Time.deltaTime is the fixed
            // step, so with both values at 0.3 and a 0.02 second step, the first step gives
            // 0.0018.
            velocity += (moveSpeed - velocity) * acceleration * Time.deltaTime;

            for (int i = wagons.Length - 1; i >= 0; i--)
            {
                splinePositions[i] += velocity * Time.deltaTime;
                // Wagons passing the end wrap back to the start. Wagon 0, which begins at 0,
                // wrapping means it has covered the whole spline, and that ends the ride.
                while (splinePositions[i] >= 1) // Recycle Wagons
                {
                    if (i == 0)
                    {
                        StopGoing();
                    }

                    splinePositions[i]--;
                }

                // The previous pose is kept for Update's interpolation.
                wagonPosAndRotsLast[i] = wagonPosAndRots[i];
                spline.Evaluate(splinePositions[i], out float3 pos, out float3 tangent, out float3 normal);
                wagonPosAndRots[i] = (pos, Quaternion.LookRotation(tangent));
            }

            lerpTime = 0f;
        }
    }

    [ClientRpc]
    private void StartGoingRpc()
    {
        StartGoing();
    }

    /// <summary>
    /// Only the first wrap of wagon 0 stops the ride. Riders who are still targettable are freed to
    /// leave, and velocity resets so the next ride accelerates from rest.
    /// </summary>
    private void StopGoing()
    {
        if (!isRunning)
            return; // Zaten durdu

        playersInside.RemoveWhere(x => !x.IsTargettablePlayer());
        foreach (var ply in playersInside)
        {
            ply.CantSetConstraintNull = false;
        }

        isRunning = false;
        velocity = 0f;
    }

    // A player who left the wagon before the start is no longer aboard.
    private bool IsRiding(PlayerController ply) => ply.IsTargettablePlayer() && System.Array.Exists(wagons, w => w.ConstraintTransform == ply.ConstraintClient.Value);

    /// <summary>
    /// Ignored while running. Riders who left or are untargettable are pruned, and the rest cannot
    /// clear their constraint until StopGoing.
    /// </summary>
    public void StartGoing()
    {
        if (isRunning)
            return;

        playersInside.RemoveWhere(x => !IsRiding(x));
        foreach (var ply in playersInside)
        {
            ply.CantSetConstraintNull = true;
        }

        isRunning = true;
    }

    private void Update()
    {
        lerpTime += Time.deltaTime;
        // Lerp and Slerp clamp the factor to 1, so frames that arrive after the next pose is due
        // hold the newest pose.
        float lerpValue = lerpTime * lerpRate;

        for (int i = 0; i < wagons.Length; i++)
        {
            wagons[i].transform.SetPositionAndRotation(Vector3.Lerp(wagonPosAndRotsLast[i].pos, wagonPosAndRots[i].pos, lerpValue),
                Quaternion.Slerp(wagonPosAndRotsLast[i].rot, wagonPosAndRots[i].rot, lerpValue));
        }
    }
}
