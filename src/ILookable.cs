/*
 * Nullable ShowAt position plus start and stop callbacks for being looked at.
 */
using UnityEngine;

public interface ILookable
{
    Vector3? ShowAt { get; }

    void OnStartedLooking(PlayerController player);

    void OnStoppedLooking();
}
