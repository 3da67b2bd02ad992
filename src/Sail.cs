/*
 * Gives a boat speed bonus from how closely the sail's flat heading matches the wind; Lerp clamps,
 * so perpendicular or opposed headings give minSpeed.
 */
using Mirror;
using UnityEngine;

public class Sail : NetworkBehaviour, IBoatMoveSpeedModifier
{
    [SerializeField] private Boat boat;
    [SerializeField] private float minSpeed;
    [SerializeField] private float maxSpeed = 4f;

    public Vector3 Direction => transform.forward.WithoutYAxis().normalized;

    public float Addition => Mathf.Lerp(minSpeed, maxSpeed, Vector3.Dot(SeagateThink.ST.WindDirection, Direction));
}
