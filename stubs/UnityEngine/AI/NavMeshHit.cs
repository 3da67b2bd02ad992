// Stand-in for UnityEngine.AI.NavMeshHit: the result of a navmesh query.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }
}
