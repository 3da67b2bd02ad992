/*
 * Lets a type handle OnBoomeranged, given the boomerang, a check position and a rotator transform.
 */
using UnityEngine;

public interface IBoomerangable
{
    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform);
}
