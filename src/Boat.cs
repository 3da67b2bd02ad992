/*
 * Moves a networked boat each physics step by easing its speed toward a target plus modifier
 * additions and turning it at a set rate, while subclasses set its height from a water projection.
 * Each boat registers itself in SeagateThink.Boats, which the proximity scan and the navmesh
 * helpers iterate. The list of nearby boats is rebuilt on a timer, and a change event is raised.
 * PredictFutureAddition replays the same turn-then-move stepping to forecast position. The navmesh
 * queries briefly leave only this boat's surface loaded so that results land on its deck.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using Mirror;
using Unity.AI.Navigation;
using AYellowpaper.SerializeInterfaces;
using Unity.Mathematics;

public abstract class Boat : NetworkBehaviour
{
    public readonly HashSet<IMoveWithGround> OnBoard = new(); //contains both entities and other boats
    [SerializeField] private InterfaceReference<IBoatMoveSpeedModifier, MonoBehaviour>[] speedModifiers;
    /// <summary>
    /// These are fractions of the remaining speed gap closed per second; deceleration applies when
    /// the target is below the current speed.
    /// </summary>
    [SerializeField] private float acceleration = 0.3f,
    deceleration = 0.25f;

    [Space]
    [SerializeField] private Transform boatCenterTransform;
    [SerializeField] private Collider boatCollider;
    [SerializeField] private MoveWithGround ground;
    [SerializeField] private NavMeshSurface surface;
    [SerializeField] private Transform grapplingParent;

    //movement
    [Space]
    [SerializeField] private float currentSpeed;
    /// <summary>
    /// Yaw rate in degrees per second, used both in FixedUpdate and in the prediction.
    /// </summary>
    [SerializeField] private float currentTurn;
    [SerializeField] private float targetSpeed;
    public float TargetSpeed { get; set; }
    public bool IsStopped { get; set; }

    //crews
    [SerializeField] private float otherBoatsSearchRadius = 7f;
    [SerializeField] private float proximityCheckTime = 2f;
    public readonly HashSet<Boat> ProximityBoats = new();
    private float proximityCheckTimer;

    public MoveWithGround Ground => ground;
    public Vector3 BoatCenter => boatCenterTransform.position;
    public Collider Collider => boatCollider;
    public float CurrentSpeed { get { return currentSpeed; } set { currentSpeed = value; } }
    public float CurrentTurn { get { return currentTurn; } set { currentTurn = value; } }
    /// <summary>
    /// Resolved once in Awake from speedModifiers; their Addition values are summed into the target
    /// speed every step.
    /// </summary>
    private IBoatMoveSpeedModifier[] modifiers;

    protected abstract bool IsFollowingSpline { get; }
    public abstract float3 SearchPosition { get; }

    protected virtual void Awake()
    {
        modifiers = speedModifiers.Select(x => x.Value).ToArray();
    }

    public virtual Vector3 PredictFutureAddition(float timeAhead)
    {
        Vector3 predictedAddition = Vector3.zero;

        Vector3 simForward = transform.forward;
        float simSpeed = currentSpeed;
        float simTurn = currentTurn;

        // Splits the horizon into steps no longer than the physics step: 0.05 s with 0.02 s steps
        // gives 3 steps of about 0.0167 s. Speed and turn stay frozen, so acceleration is not
        // forecast, and a zero horizon runs no steps and returns zero.
        int simSteps = Mathf.CeilToInt(timeAhead / Time.fixedDeltaTime);
        float simDtGlob = timeAhead / simSteps;

        for (int i = 0; i < simSteps; i++)
        {
            // Rotating before advancing matches the order used in FixedUpdate.
            simForward = Quaternion.Euler(0, simTurn * simDtGlob, 0) * simForward;

            predictedAddition += simSpeed * simDtGlob * simForward;
        }

        return predictedAddition;
    }
    public Vector3 GetPredictedFuturePosition(float timeAhead)
    {
        return transform.position + PredictFutureAddition(timeAhead);
    }

    public event Action OnProximityBoatsRefreshed;
    private void Start()
    {
        StaticInstance<GrapplingHookManager>.Instance.AddGrapplingHookPointParent(grapplingParent);
        TryUtils.Try(() => SeagateThink.Boats.Add(this));
    }
    private void OnDestroy()
    {
        TryUtils.Try(() => StaticInstance<GrapplingHookManager>.Instance.RemoveGrapplingHookPointParent(grapplingParent));
        TryUtils.Try(() => SeagateThink.Boats.Remove(this));
    }

    protected virtual void FixedUpdate()
    {
        if (!IsFollowingSpline)
        {
            float target = TargetSpeed;
            for (int i = 0, length = modifiers.Length; i < length; i++)
            {
                target += modifiers[i].Addition;
            }
            float factor = target < CurrentSpeed ? deceleration : acceleration;
            // Example: target 12, speed 6, acceleration 0.3 and a 0.02 s step give 6 + 6 × 0.3 ×
            // 0.02 = 6.036, an exponential approach.
            CurrentSpeed += (target - CurrentSpeed) * factor * Time.fixedDeltaTime;
        }
        if (!IsFollowingSpline)
        {
            transform.Rotate(0, currentTurn * Time.fixedDeltaTime, 0);
            transform.position += currentSpeed * Time.fixedDeltaTime * transform.forward;
        }

        // Runs even while following a spline, so height still tracks the water.
        FitToSurface();
        proximityCheckTimer -= Time.fixedDeltaTime;
        // Every proximityCheckTime seconds the set is rebuilt from scratch with boats whose
        // centres lie within otherBoatsSearchRadius horizontally, compared squared; subscribers
        // are notified afterwards.
        if (proximityCheckTimer <= 0)
        {
            proximityCheckTimer = proximityCheckTime;
            ProximityBoats.Clear();

            foreach (Boat other in SeagateThink.Boats)
            {
                if (other == this)
                    continue;
                if ((other.BoatCenter - BoatCenter).WithoutYAxisSqrMgntd() < otherBoatsSearchRadius * otherBoatsSearchRadius)
                    ProximityBoats.Add(other);
            }
            OnProximityBoatsRefreshed?.Invoke();
        }
    }

    private void FitToSurface()
    {
        // When the projection fails, height is left unchanged for this step.
        if (SeagateThink.ProjectPointOnWater(SearchPosition, out float heightOfPoint))
        {
            OnSearchResultCame(heightOfPoint);
        }
    }

    protected abstract void OnSearchResultCame(float seaHeight);

    public void AddOnBoard(IMoveWithGround mover)
    {
        OnBoard.Add(mover);
    }
    public void RemoveOnBoard(IMoveWithGround mover)
    {
        OnBoard.Remove(mover);
    }

    //navmesh things
    private void BeginOnlyThisShipNavMesh()
    {
        foreach (Boat b in SeagateThink.Boats)
        {
            b.surface.RemoveData();
        }
        surface.AddData();
    }
    /// <summary>
    /// Reloads every registered surface; each query must pair this with the Begin call, or the
    /// other boats stay without navmesh.
    /// </summary>
    private void EndOnlyThisShipNavMesh()
    {
        foreach (Boat b in SeagateThink.Boats)
        {
            b.surface.RemoveData();
            b.surface.AddData();
        }
    }

    public bool SamplePosition(Vector3 worldPos, out Vector3 point)
    {
        BeginOnlyThisShipNavMesh();
        bool success;
        // Searches within 30 units using the humanoid filter; on failure, point falls back to the
        // input position.
        if (UnityEngine.AI.NavMesh.SamplePosition(worldPos, out UnityEngine.AI.NavMeshHit navmeshHit, 30f, NavMeshQueryFilterManager.HumanoidFilter))
        {
            success = true;
            point = navmeshHit.position;
        }
        else
        {
            success = false;
            point = worldPos;
        }
        EndOnlyThisShipNavMesh();
        return success;
    }
    public bool GetClosestEdge(Vector3 worldPos, out Vector3 closestEdge)
    {
        BeginOnlyThisShipNavMesh();
        closestEdge = worldPos;
        bool success = false;
        // Snaps onto the navmesh first, then finds the nearest edge from that point; both must
        // succeed, or closestEdge stays the input.
        if (UnityEngine.AI.NavMesh.SamplePosition(worldPos, out UnityEngine.AI.NavMeshHit navmeshHit, 30f, NavMeshQueryFilterManager.HumanoidFilter) && UnityEngine.AI.NavMesh.FindClosestEdge(navmeshHit.position, out UnityEngine.AI.NavMeshHit edgeHit, NavMeshQueryFilterManager.HumanoidFilter))
        {
            success = true;
            closestEdge = edgeHit.position;
        }
        EndOnlyThisShipNavMesh();
        return success;
    }
}
