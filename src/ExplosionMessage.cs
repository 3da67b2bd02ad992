/*
 * Network message carrying an explosion's world position and its ExplosionType.
 */
using UnityEngine;
using Mirror;

public struct ExplosionMessage : NetworkMessage
{
    public Vector3 position;
    public ExplosionType explosionType;

    public ExplosionMessage(Vector3 pos, ExplosionType type)
    {
        position = pos;
        explosionType = type;
    }
}
