/*
 * Position and reach threshold, plus a per-player check that outputs the sanity to add.
 */
using UnityEngine;

public interface ISanityAdder
{
    Vector3 Position { get; }

    float SanityReachThreshold { get; }

    bool ShouldAddSanity(PlayerController player, out float add);
}
