/*
 * Kinds of noise source, with PLAYER as the zero default value.
 */
using UnityEngine;
using UnityEngine.Events;


public enum NoiseSource
{
    PLAYER,
    PLAYERVOICE,
    ENVIRONMENT,
    DRILL,
    PROJECTILE,
    BloodEating,
    Poisoned
}
