using UnityEngine;
using Mirror;

/// <summary>
/// Mirror message for an explosion: only a position and type are sent, and each receiver plays the
/// effect itself.
/// </summary>
public readonly struct ExplosionMessage : NetworkMessage
{
    public readonly Vector3 position;
    public readonly ExplosionType explosionType;

    public ExplosionMessage(Vector3 pos, ExplosionType type)
    {
        position = pos;
        explosionType = type;
    }
}
