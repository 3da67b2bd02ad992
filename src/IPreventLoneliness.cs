/*
 * Gives a position and a per-player check of whether loneliness is prevented.
 */
using UnityEngine;

public interface IPreventLoneliness
{
    Vector3 Position { get; }

    bool DoesPreventLonelinessTowards(PlayerController player);
}
