// Stand-in for UnityEngine.ContactPoint: one contact of a collision, as a test or try gives it.
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }
}
