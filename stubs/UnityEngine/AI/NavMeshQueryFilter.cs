// Stand-in for UnityEngine.AI.NavMeshQueryFilter: the agent type and areas of a navmesh query (held only).
namespace UnityEngine.AI
{
    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }
}
