/*
 * Coordinates a swarm of Aminaku creatures around one special item, the Aminaking. When a player
 * lifts the item off its resting pedestal, the server has every client spawn the swarm locally
 * from one random vent, and the swarm chases the holder. Once the item has lain on the ground for
 * over three seconds, the swarm gathers on it. When enough of the swarm is near, the item is
 * dragged along the nav-mesh path toward the pedestal, and once close, a coroutine places it there
 * and the swarm goes back to its start points. Spawn and pick events arrive through SpawnManager
 * callbacks, and late joiners rebuild the swarm from the initial serialized state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

public class ZortageneAminakuManager : StaticInstanceNetworked<ZortageneAminakuManager>
{
    [SerializeField] Aminaku aminakuPrefab;
    [SerializeField]
    AnimationCurve putBackYCurve;
    [SerializeField]
    int maxActiveAminakus = 53;
    [SerializeField]
    float aminakuSpeed = 5f;
    [SerializeField]
    float aminakuBringBackRange = 5f;
    [SerializeField]
    float aminakuBringBackToPedestalRange = 5f;
    [SerializeField, Range(0f, 1f)]
    float aminakuPercentageRequiredToBringBack = .7f;
    [SerializeField]
    float putBackDuration = .5f;
    [SerializeField]
    float moveLerp = 5f;

    /// <summary>
    /// Static and set from aminakuSpeed in Awake; for example, a speed of 5 gives 1/25 = 0.04.
    /// </summary>
    public static float OneOverSpeedSqr;

    [SerializeField, Space]
    Transform aminakingRestPoint;
    [SerializeField]
    Vector3 aminakingCarryOffset;
    [SerializeField, Space]
    ItemOnGround aminaking;
    [SerializeField]
    bool isCarryingAminaking;
    [SerializeField]
    bool isResting = true;
    [SerializeField]
    Vector3 aminakingTargetPosition;
    [SerializeField, Space]
    AudioSource aminakuSource;
    [SerializeField]
    Transform aminakuSourceTransform;


    public PlayerController Target { get; private set; }
    public HashSet<Aminaku> Aminakus { get; private set; } = new();

    float itemIsOnGroundFor;

    protected override void Awake()
    {
        path = new NavMeshPath();
        // The rest point is snapped onto the Aminaku nav mesh within 5 units, so paths and
        // destinations toward it lie on walkable area.
        NavMesh.SamplePosition(aminakingRestPoint.position, out NavMeshHit _restHit, 5f, NavMeshQueryFilterManager.AminakuFilter);
        restPoint = _restHit.position;
        base.Awake();

        OneOverSpeedSqr = 1f / (aminakuSpeed * aminakuSpeed);

        SpawnManager.OnItemSpawned_C += OnAnyItemSpawned;
        SpawnManager.OnItemPicked_C += OnAnyItemPicked;
    }

    void OnDestroy()
    {
        SpawnManager.OnItemSpawned_C -= OnAnyItemSpawned;
        SpawnManager.OnItemPicked_C -= OnAnyItemPicked;
    }

    void OnAnyItemSpawned(ItemOnGround item, int _)
    {
        if (!item.Is(AllItems.Aminaking))
        {
            return;
        }

        // A newly spawned Aminaking counts as dropped: the swarm loses its target and the
        // three-second ground timer starts again.
        item.SetFakeParent(null);
        aminaking = item;
        Target = null;
        itemIsOnGroundFor = 0f;
    }

    void OnAnyItemPicked(PlayerController picker, ItemOnGround item)
    {
        if (aminaking != item)
        {
            return;
        }

        Target = picker;
        // Only the server sends the spawn RPC, and only when the item is taken off the pedestal.
        // Later pickups of a dropped item just give the swarm a new target.
        if (isResting && NetworkServer.active // only want to run this once on server
            && VentManager.Instance.GetVentRandom(out VentManager.VentPosition ventPos))
        {
            SpawnRpc(ventPos);
        }
        isResting = false;
        aminaking = null;
        // Picking the item up during the put-back cancels the placement animation.
        if (restRoutine != null)
        {
            StopCoroutine(restRoutine);
            restRoutine = null;
        }
    }

    void Update()
    {
        // Nothing drags the item while it is resting or being placed.
        if (restRoutine != null || isResting)
        {
            return;
        }

        itemIsOnGroundFor += Time.deltaTime;
        if (isCarryingAminaking && itemIsOnGroundFor > 3f && aminaking != null)
        {
            // The item eases toward the centroid of the nearby Aminakus, which FixedUpdate
            // computes, plus the carry offset. With moveLerp 5 at 60 fps it closes about 8% of the
            // remaining gap each frame.
            aminaking.transform.position = Vector3.Lerp(aminaking.transform.position, aminakingTargetPosition + aminakingCarryOffset, Time.deltaTime * moveLerp);
            // Only horizontal distance counts when deciding whether the item has reached the
            // pedestal.
            if ((aminaking.transform.position - aminakingRestPoint.position).WithoutYAxisSqrMgntd() < aminakuBringBackToPedestalRange * aminakuBringBackToPedestalRange)
            {
                restRoutine = RestRoutine();
                StartCoroutine(restRoutine);
            }
        }
    }

    IEnumerator restRoutine;

    IEnumerator RestRoutine()
    {
        // Set first, so Update stops dragging the item and FixedUpdate sends the swarm home while
        // the placement runs.
        isResting = true;
        itemIsOnGroundFor = 0f;

        aminaking.transform.GetPositionAndRotation(out Vector3 pos, out Quaternion rot);
        aminakingRestPoint.GetPositionAndRotation(out Vector3 rPos, out Quaternion rRot);
        float t = 0f;

        while (t < 1f)
        {
            // t grows by frame time divided by putBackDuration, so 0.5 seconds at 60 fps takes
            // about 30 frames. The Y curve adds a vertical offset on top of the straight-line
            // move.
            t += Time.deltaTime / putBackDuration;
            aminaking.transform.SetPositionAndRotation(Vector3.Lerp(pos, rPos, t) + new Vector3(0f, putBackYCurve.Evaluate(t), 0f), Quaternion.Slerp(rot, rRot, t));

            yield return null;
        }

        itemIsOnGroundFor = 0f;
        restRoutine = null;
    }

    /// <summary>
    /// Buffer for the first three path corners; only the first two are read.
    /// </summary>
    readonly Vector3[] corners = new Vector3[3];

    void FixedUpdate()
    {
        // Moves the swarm's audio to the centroid of all registered Aminakus.
        if (Aminakus.Count > 0)
        {
            Vector3 sum = Vector3.zero;
            foreach (Aminaku aminaku in Aminakus)
            {
                sum += aminaku.transform.position;
            }
            sum /= Aminakus.Count;
            aminakuSourceTransform.position = sum;
        }

        Vector3 targetPosition = default;

        isCarryingAminaking = false;
        if (aminaking != null)
        {
            if (isResting)
            {
                foreach (var aminaku in Aminakus)
                {
                    aminaku.SetState(aminaku.StartPoint, Time.deltaTime);
                    aminaku.GoingBack();
                }
                return;
            }

            // For the first three seconds after a drop, the swarm gets no new destination.
            if (itemIsOnGroundFor < 3f)
            {
                return;
            }

            targetPosition = aminaking.transform.position;
            float distance = aminakuBringBackRange * aminakuBringBackRange;
            aminakingTargetPosition = Vector3.zero;
            int count = 0;
            // Only Aminakus within aminakuBringBackRange of the item, measured horizontally, count
            // toward carrying it.
            foreach (var aminaku in Aminakus.Where(x => (x.transform.position - aminaking.transform.position).WithoutYAxisSqrMgntd() < distance))
            {
                aminakingTargetPosition += aminaku.transform.position;
                count++;
            }
            if (count > 0)
            {
                aminakingTargetPosition /= count;
                aminakuSourceTransform.position = aminakingTargetPosition;
            }
            // For example, 38 of 53 Aminakus nearby gives about 0.717, which meets the default
            // 0.7. With no Aminakus the ratio is 0/0, which is NaN for floats, so the comparison
            // fails.
            if ((float)count / Aminakus.Count >= aminakuPercentageRequiredToBringBack)
            {
                if (NavMesh.SamplePosition(targetPosition, out NavMeshHit _hit, 5f, NavMeshQueryFilterManager.AminakuFilter))
                {
                    if (NavMesh.CalculatePath(_hit.position, restPoint, NavMeshQueryFilterManager.AminakuFilter, path))
                    {
                        path.GetCornersNonAlloc(corners);
                        Vector3 a = corners[1] - corners[0];
                        // Aims at most 2 units along the first path segment from the item, so the
                        // swarm leads the item toward the rest point step by step instead of
                        // straight across.
                        targetPosition = corners[0] + Vector3.ClampMagnitude(a, Mathf.Min(a.magnitude, 2f));
                    }
                    else
                    {
                        // If no path is found, the swarm heads directly for the rest point.
                        targetPosition = restPoint;
                    }
                }
                else
                {
                    targetPosition = restPoint;
                }
                isCarryingAminaking = true;
            }
        }
        else
        {
            // While a player holds the item, the swarm follows that player. With no item and no
            // holder, the Aminakus get no update this step.
            if (Target != null)
                targetPosition = Target.Position;
            else return;
        }

        // The destination is snapped onto the nav mesh within 5 units. If sampling fails, no
        // Aminaku is updated this step.
        if (NavMesh.SamplePosition(targetPosition, out NavMeshHit hit, 5f, NavMeshQueryFilterManager.AminakuFilter))
        {
            foreach (var aminaku in Aminakus)
                aminaku.SetState(hit.position, Time.deltaTime);
        }
    }

    void SpawnAminaku(in VentManager.VentPosition ventPos)
    {
        // Plain Instantiate creates a local object on each peer rather than a network-spawned one.
        Instantiate(aminakuPrefab, ventPos.pos, ventPos.rot);
    }

    NavMeshPath path;
    Vector3 restPoint;

    public void RegisterAminaku(Aminaku aminaku)
    {
        Aminakus.Add(aminaku);
    }

    public void UnregisterAminaku(Aminaku aminaku)
    {
        Aminakus.Remove(aminaku);
        if (Aminakus.Count == 0)
        {
            aminakuSource.Stop();
        }
    }

    [ClientRpc]
    void SpawnRpc(VentManager.VentPosition pos)
    {
        aminakuSource.Play();
        // n is computed once, so each peer tops up its own swarm to maxActiveAminakus, all from
        // the same vent.
        for (int i = 0, n = maxActiveAminakus - Aminakus.Count; i < n; i++)
        {
            SpawnAminaku(in pos);
        }
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            // Writes Target and then the count. OnDeserialize reads them in the same order before
            // the base state.
            writer.Write(Target);
            writer.WriteInt(Aminakus.Count);
        }
        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            Target = (PlayerController)reader.ReadNetworkBehaviour();
            // A late joiner spawns the difference between the server's count and its own, all at
            // one vent it picks itself. A difference of zero or less spawns nothing.
            int spawnAmount = reader.ReadInt() - Aminakus.Count;
            if (VentManager.Instance.GetVentRandom(out VentManager.VentPosition ventPos))
            {
                for (int i = 0; i < spawnAmount; i++)
                {
                    SpawnAminaku(in ventPos);
                }
            }
        }
        base.OnDeserialize(reader, initialState);
    }
}
