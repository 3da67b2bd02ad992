/*
 * Moves this object along a spline while players hold the interaction, and counts as activated
 * once it reaches the end. The server relays the number of pushing players through an RPC. Each
 * FixedUpdate advances the normalized spline position by the speed, scaled by the share of all
 * players who are pushing. A coroutine then eases the transform between the two evaluated spline
 * points over the following rendered frames.
 */
using UnityEngine;
using UnityEngine.Splines;
using Mirror;
using System.Collections;
using Unity.Mathematics;

public class PushPuzzle : HoldInteraction, IActivator
{
    [SerializeField] private UnityEngine.Splines.SplineContainer splineContainer;
    private UnityEngine.Splines.Spline spline;
    private float splinePosition;

    [SerializeField] private float moveSpeed = 0.3f;

    private int playersPushing;

    public bool IsActivated => splinePosition >= 1f;
    public override float SpeedMultiplier => 0.25f;
    public override Vector3? ShowAt => transform.position;

    public event System.Action OnActivate;

    public override bool CanInteract(PlayerController player)
    {
        return !IsActivated;
    }

    private void Awake()
    {
        // Snaps the object to the start of the spline, facing along its tangent, whatever its
        // placement in the scene.
        spline = splineContainer.Spline;

        SplineUtility.Evaluate(spline, 0f, out float3 posLocal, out float3 tangentLocal, out _);

        transform.SetPositionAndRotation(
            splineContainer.transform.TransformPoint(posLocal),
            Quaternion.LookRotation(splineContainer.transform.TransformDirection(tangentLocal))
        );
    }

    private void FixedUpdate()
    {
        if (playersPushing == 0 || IsActivated) return;

        float oldTime = splinePosition;
        // Example: moveSpeed 0.3, two of four players pushing and a fixed step of 0.02 s give 0.3
        // × 0.02 × 0.5 = 0.003 per step, so reaching 1 takes about 333 steps, roughly 6.7 seconds.
        splinePosition += moveSpeed * Time.deltaTime * ((float)playersPushing / PlayerController.AllPlayers.Count);

        StartCoroutine(MoveForFixedUpdate(oldTime, splinePosition));

        if (IsActivated)
            OnActivate?.Invoke();
    }

    private IEnumerator MoveForFixedUpdate(float oldTime, float newTime)
    {
        SplineUtility.Evaluate(spline, oldTime, out float3 positionFrom, out float3 tangentFrom, out _);
        SplineUtility.Evaluate(spline, newTime, out float3 positionTo, out float3 tangentTo, out _);

        float timePassed = 0f;

        while (timePassed < 1f)
        {
            // Progress is counted in fixed steps, so each lerp finishes after about one physics
            // step's worth of rendered frames.
            timePassed += Time.deltaTime / Time.fixedDeltaTime;

            transform.SetPositionAndRotation(
                Vector3.Lerp(splineContainer.transform.TransformPoint(positionFrom), splineContainer.transform.TransformPoint(positionTo), timePassed),
                Quaternion.Slerp(Quaternion.LookRotation(splineContainer.transform.TransformDirection(tangentFrom)), Quaternion.LookRotation(splineContainer.transform.TransformDirection(tangentTo)), timePassed)
            );

            yield return null;
        }
    }

    [ClientRpc]
    protected override void OnInteractionPlayerAmountChangeRpc(int amount)
    {
        // With zero players pushing, FixedUpdate stops advancing the object.
        playersPushing = amount;

        StaticInstance<InGameUI>.Instance.UpdateDrillPlayersPushingCount(amount);
    }
}
