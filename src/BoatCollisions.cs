/*
 * Pushes overlapping boats apart each physics step by moving their transforms directly. Every
 * ordered pair of registered boats is tested with Physics.ComputePenetration. Each boat is also
 * tested against a list of fixed colliders, which are never moved.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatCollisions : MonoBehaviour
{
    public List<Collider> StaticColliders = new();

    private void FixedUpdate()
    {
        foreach (var boatA in SeagateThink.Boats)
        {
            foreach (var boatB in SeagateThink.Boats)
            {
                if (boatA == boatB) continue;

                // Pairs are visited in both orders, and each test uses positions already shifted
                // by earlier ones.
                HandleCollision(boatA.Collider, boatB.Collider, boatA, boatB);
            }

            foreach (var collider in StaticColliders)
            {
                // A null second boat marks the obstacle as static, so only boatA moves.
                HandleCollision(boatA.Collider, collider, boatA, null);
            }
        }
    }

    private void HandleCollision(Collider colliderA, Collider colliderB, Boat boatA, Boat boatB)
    {
        if (!Physics.ComputePenetration(
            colliderA, colliderA.transform.position, colliderA.transform.rotation,
            colliderB, colliderB.transform.position, colliderB.transform.rotation,
            out Vector3 direction, out float distance))
            return;

        if (boatB != null)
        {
            ResolveCollisionBetweenBoats(boatA, boatB, direction, distance);
        }
        else
        {
            ResolveCollisionWithStatic(boatA, direction, distance);
        }
    }

    private void ResolveCollisionBetweenBoats(Boat boatA, Boat boatB, Vector3 direction, float distance)
    {
        Vector3 separation = direction * distance;

        // Moves boatA along the penetration direction and boatB the opposite way, each by the full
        // penetration distance.
        boatA.transform.position += separation;
        boatB.transform.position -= separation;
    }

    private void ResolveCollisionWithStatic(Boat boat, Vector3 direction, float distance)
    {
        Vector3 separation = direction * distance;

        boat.transform.position += separation;
    }
}
