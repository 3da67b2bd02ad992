/*
 * Drives a nav-mesh enemy that, on the server, chases a chosen player and now and then spits a
 * web, while clients only replay its motion. Every THINK_TIME seconds the server coroutine picks
 * or keeps a target, advances the shooting countdown and broadcasts position, yaw and a speed
 * ratio. Clients keep the previous and the latest snapshot and interpolate between them in Update.
 * A shot stops the agent for the anticipation and animation times and fires toward the target's
 * head height, flattened to the horizontal.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Snapshot sent from the server to clients on each think tick. Only yaw is sent, because clients
/// rebuild the rotation with a fixed X angle of -180.
/// </summary>
public struct CeilingwalkerSyncData
{
    public Vector3 pos;
    public float yaw;
    public float normalizedSpeed;

    public CeilingwalkerSyncData(Vector3 pos, float yaw, float normalizedSpeed)
    {
        this.pos = pos;
        this.yaw = yaw;
        this.normalizedSpeed = normalizedSpeed;
    }
}

public class Ceilingwalker_Timothy : NetworkBehaviour
{
    const float THINK_TIME = 0.2f;
    static readonly WaitForSeconds THINK_WAITER = new WaitForSeconds(THINK_TIME);

    static readonly int HASH_ANIM_SHOOT = Animator.StringToHash("Shoot");
    static readonly int HASH_PARAM_SPEED = Animator.StringToHash("speed");

    [SerializeField]
    bool noAI;
    [SerializeField]
    Transform eyePosition;
    [SerializeField]
    Animator anim;

    [SerializeField]
    float shootIntervalMin = 5f;
    [SerializeField]
    float shootIntervalMax = 12f;
    [SerializeField, Space]
    float shootAnticipationTime = .5f;
    [SerializeField]
    float shootAnimationTime = 1f;

    float timeToShoot;

    NavMeshAgent agent;
    PlayerController target;

    void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    IEnumerator currentRoutine;

    CeilingwalkerSyncData lastSyncData;
    CeilingwalkerSyncData currentSyncData;

    float lerpTimer;

    void Update()
    {
        lerpTimer += Time.deltaTime;
        // lerpAmount reaches 1 after one think interval. Lerp and Slerp clamp it, so a late
        // snapshot leaves the body at the latest position instead of overshooting.
        float lerpAmount = lerpTimer / THINK_TIME;
        // The synced ratio is used so the server and the clients feed the animator the same value,
        // damped over 0.1 seconds.
        anim.SetFloat(HASH_PARAM_SPEED, currentSyncData.normalizedSpeed, .1f, Time.deltaTime);

        if (!isServer)
            transform.SetPositionAndRotation
                (Vector3.Lerp(lastSyncData.pos, currentSyncData.pos, lerpAmount),
                Quaternion.Slerp(Quaternion.Euler(-180f, lastSyncData.yaw, 0f), Quaternion.Euler(-180f, currentSyncData.yaw, 0f), lerpAmount));
    }


    public override void OnStartClient()
    {
        base.OnStartClient();

        timeToShoot = Random.Range(shootIntervalMin, shootIntervalMax);

        if (isServer)
            StartCoroutine(Think());
    }

    IEnumerator Think()
    {
        while (!noAI)
        {
            yield return THINK_WAITER;

            ThinkBehaviour();
            // The ratio is squared velocity over squared max speed, so moving at half the max
            // speed gives 0.25, not 0.5.
            currentSyncData = new CeilingwalkerSyncData(transform.position, transform.rotation.eulerAngles.y, agent.velocity.sqrMagnitude / (agent.speed * agent.speed));
            SetState(THINK_TIME);
        }
    }


    void ThinkBehaviour()
    {
        if (!EntityUtils.IsTargettablePlayer(target))
        {
            target = EntityUtils.CalculateTargetWeightedTowardsLeastParanoid();
        }

        if (target != null)
        {
            HasTarget();
        }
    }

    void HasTarget()
    {
        agent.SetDestination(target.Position);
        // The countdown only advances on ticks that have a target, so time spent without a target
        // does not bring the next shot closer.
        timeToShoot -= THINK_TIME;
        Vector3 dir = (target.DefaultHeadHeight - eyePosition.position).normalized;
        if (timeToShoot <= 0f && EntityUtils.HasLineOfSightToPosition(eyePosition.position, dir, target.DefaultHeadHeight, 45f, 15))
        {
            Shoot();
        }
    }

    void Shoot()
    {
        timeToShoot = Random.Range(shootIntervalMin, shootIntervalMax);

        currentRoutine = ShootWebRoutine();
        StartCoroutine(currentRoutine);
    }

    IEnumerator ShootWebRoutine()
    {
        // Stopping the agent holds it in place even though Think keeps calling SetDestination
        // during the shot.
        agent.isStopped = true;

        // Captured before the wait, so the shot still has an aim point if the target stops being
        // targettable during the anticipation.
        Vector3 lastValidPosition = target.DefaultHeadHeight;

        yield return new WaitForSeconds(shootAnticipationTime);

        if (EntityUtils.IsTargettablePlayer(target))
        {
            lastValidPosition = target.DefaultHeadHeight;
        }

        SpawnManager.SpawnWeb(eyePosition.position, (lastValidPosition - eyePosition.position).WithoutYAxis());

        PlayAnimationRpc(HASH_ANIM_SHOOT);

        yield return new WaitForSeconds(shootAnimationTime);

        agent.isStopped = false;
    }

    [ClientRpc]
    void PlayAnimationRpc(int hash)
    {
        anim.CrossFadeInFixedTime(hash, 0.1f, 0);
    }

    void SetState(float deltaTime)
    {
        ServerToAllClientsRpc(currentSyncData);
    }

    /// <summary>
    /// Channel 1 is Mirror's unreliable channel, so a dropped snapshot is simply replaced by the
    /// next one.
    /// </summary>
    [ClientRpc(channel = 1)]
    void ServerToAllClientsRpc(CeilingwalkerSyncData data)
    {
        // On the host, Think already writes currentSyncData, so the snapshot is ignored rather
        // than shifted into lastSyncData.
        if (isServer)
        {
            return;
        }

        lastSyncData = currentSyncData;
        currentSyncData = data;
        lerpTimer = 0f;
    }
}
