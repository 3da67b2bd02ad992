// Stand-in for UnityEngine.AI.NavMesh: every point counts as on the mesh and paths are straight lines; no edges are known.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>Always finds the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        /// <summary>A straight path from source to target.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        /// <summary>Finds no edge; the hit is left at the source point.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, NavMeshQueryFilter filter)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return false;
        }
    }
}
