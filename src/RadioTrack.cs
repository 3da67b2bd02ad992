/*
 * Serializable audio clip and play probability; Range limits only inspector editing to zero
 * through one.
 */
using System;
using UnityEngine;

[Serializable]
public struct RadioTrack
{
    [Range(0f, 1f)]
    public float playProbability;

    public AudioClip clip;
}
