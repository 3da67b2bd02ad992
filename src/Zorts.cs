/*
 * Immutable payloads passed through WorldServer's static events: one for a sound that enemies may
 * hear and one for a projectile impact.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public readonly struct EnemyHearableSoundData
{
    public readonly NoiseSource source;
    /// <summary>
    /// This is null when the sound is not linked to a player, which is the constructor default.
    /// </summary>
    public readonly byte? playerIndex;
    public readonly Vector3 position;
    public readonly Vector3 normal;
    /// <summary>
    /// WorldServer's FREQ constants are the values expected here. Alarm detection compares this
    /// field for exact equality.
    /// </summary>
    public readonly float frequency;
    /// <summary>
    /// The default is 1. CanHearThat treats values below 1 as 1.
    /// </summary>
    public readonly float amplitude;

    public EnemyHearableSoundData(NoiseSource source, Vector3 position, Vector3 normal, float frequency, float amplitude = 1f, byte? playerIndex = null)
    {
        this.source = source;
        this.position = position;
        this.normal = normal;
        this.frequency = frequency;
        this.amplitude = amplitude;
        this.playerIndex = playerIndex;
    }
}

public readonly struct ProjectileHitData
{
    public readonly Vector3 position;
    public readonly Vector3 normal;
    public readonly ProjectileType type;

    public ProjectileHitData(Vector3 position, Vector3 normal, ProjectileType type)
    {
        this.position = position;
        this.normal = normal;
        this.type = type;
    }
}
