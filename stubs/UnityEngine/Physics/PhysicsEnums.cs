// Stand-in for the small UnityEngine physics enums: QueryTriggerInteraction, ForceMode, CollisionDetectionMode, RigidbodyInterpolation, CollisionFlags.
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2,
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        Acceleration = 5,
    }

    public enum CollisionDetectionMode
    {
        Continuous = 1,
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
    }

    public enum CollisionFlags
    {
        None = 0,
    }
}
