/*
 * Tuning asset read by PlayerBob: wave speed and phase, X, Y and rotation amplitudes, and the
 * scale used while airborne.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Telvivan/New Camera Bob Preset")]
public class PlayerBobPreset : ScriptableObject
{
    public float timeOffset;

    public float bobbingSpeed = 10;
    public float bobGeneralMultiplier = 0.2f;
    [Range(0, 2)] public float bobXAmount = 0.5f;
    [Range(0, 2)] public float bobYAmount = 0.5f;
    [Range(0, 45)] public float bobRotationAmount = 3;
    [Range(0, 2)] public float notGroundedMultiplier = 0.5f;
}
