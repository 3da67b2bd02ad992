// Stand-in for UnityEngine.Plane: a plane by unit normal and distance from the origin.
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal;
        public float distance;
    }
}
