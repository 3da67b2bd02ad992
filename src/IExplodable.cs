/*
 * Exposes ConsideredExplodable, a feet position, and ExplotanoOnServer taking a position and a
 * force.
 */
using UnityEngine;

public interface IExplodable
{
    public bool ConsideredExplodable { get; }

    Vector3 FeetPosition { get; }

    bool ExplotanoOnServer(Vector3 position, float force);
}
