/*
 * Exposes an Initialize call and the implementer's GameObject.
 */
using UnityEngine;

public interface IManSlender
{
    void Initialize();

    GameObject GameObject { get; }
}
