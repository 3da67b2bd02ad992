/*
 * A serializable inspector entry for one example particle effect, holding its text, prefab object
 * and placement.
 */
using UnityEngine;


[System.Serializable]
public class ParticleExamples
{
    public string title;

    [TextArea]
    public string description;

    public bool isWeaponEffect;

    public GameObject particleSystemGO;

    public Vector3 particlePosition;

    public Vector3 particleRotation;
}
