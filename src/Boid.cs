/*
 * Stores one boid's position, heading and motion values.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public struct Boid
{
    /// <summary>
    /// Two float3 fields (24 bytes) plus three floats (12 bytes) make 36.
    /// </summary>
    public const int STRIDE_SIZE = 36;

    public float3 position;

    public float3 direction;

    public float noise_offset;

    public float rd_scale;

    public float speed;
}
