// Stand-in for UnityEngine.MeshCollider: holds its mesh and convex flag.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
    }
}
