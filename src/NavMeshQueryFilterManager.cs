/*
 * Turns six scene-assigned NavMeshAgents into static query filters during Awake, so other code can
 * run navmesh queries for each agent type without keeping an agent around. Each filter copies the
 * agent's type ID and allows all areas, and the agent's GameObject is then destroyed. Until Awake
 * has run, the static filters hold default values.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavMeshQueryFilterManager : StaticInstance<NavMeshQueryFilterManager>
{
	[SerializeField]
	private NavMeshAgent humanoidNavMesh;

    [SerializeField]
    private NavMeshAgent aminakuNavMesh;

    [SerializeField]
    private NavMeshAgent ceilingwalkerNavMesh;

    [SerializeField]
    private NavMeshAgent dexterNavMesh;

    [SerializeField]
    private NavMeshAgent bigThingNavMesh;

    [SerializeField]
    private NavMeshAgent shipNavMesh;

    public static NavMeshQueryFilter HumanoidFilter { get; private set; }

    public static NavMeshQueryFilter AminakuFilter { get; private set; }

    public static NavMeshQueryFilter CeilingwalkerFilter { get; private set; }

    public static NavMeshQueryFilter DexterFilter { get; private set; }

    public static NavMeshQueryFilter BigThingFilter { get; private set; }

    public static NavMeshQueryFilter ShipFilter { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        
        HumanoidFilter = GetQueryFromNavMeshAgent(humanoidNavMesh);
        AminakuFilter = GetQueryFromNavMeshAgent(aminakuNavMesh);
        CeilingwalkerFilter = GetQueryFromNavMeshAgent(ceilingwalkerNavMesh);
        DexterFilter = GetQueryFromNavMeshAgent(dexterNavMesh);
        BigThingFilter = GetQueryFromNavMeshAgent(bigThingNavMesh);
        ShipFilter = GetQueryFromNavMeshAgent(shipNavMesh);
    }

    /// <summary>
    /// The agent's type ID is still readable after Destroy, since Unity removes objects only at the
    /// end of the frame.
    /// </summary>
    private static NavMeshQueryFilter GetQueryFromNavMeshAgent(NavMeshAgent agent)
    {
        Destroy(agent.gameObject);
        return new NavMeshQueryFilter { agentTypeID = agent.agentTypeID, areaMask = NavMesh.AllAreas };
    }
}
