/*
 * A serializable value that pairs a transform with a radius and compares equal only when both
 * fields match.
 */
using UnityEngine;

[System.Serializable]
public struct Predator : System.IEquatable<Predator>
{
    public Transform Transform;
    public float Radius;

    public Predator(Transform transform, float radius)
    {
        this.Transform = transform;
        this.Radius = radius;
    }

    public bool Equals(Predator other)
    {
        // The transforms are compared with the static object.Equals, so two null transforms count
        // as equal.
        return
            Equals(this.Transform, other.Transform) &&
            this.Radius.Equals(other.Radius);
    }

    public override bool Equals(object obj)
    {
        if (obj is Predator)
        {
            Predator other = (Predator)obj;
            return Equals(other);
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Hashes the same two fields that Equals compares, so equal values give equal hashes.
        return System.HashCode.Combine(this.Transform, this.Radius);
    }
}
