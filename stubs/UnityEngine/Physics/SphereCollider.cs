// Stand-in for UnityEngine.SphereCollider: a sphere by radius around the transform's position.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        public override Bounds bounds => new Bounds(transform.position, Vector3.one * (radius * 2f));
    }
}
