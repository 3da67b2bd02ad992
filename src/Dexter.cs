/*
 * A server-side stalker that picks hiding spots near its target player, peeks at them, creeps
 * closer, lunges or flees into a vent, and then destroys itself. SetTarget starts ThinkRoutine, a
 * state machine stepped every 0.2 s. ThinkRoutine also starts ThinkRoutine2, which drops a peek
 * point that is no longer valid and sends position, yaw, intimidation and state to clients.
 * Movement coroutines run through MoveRoutine and share the path, the corners buffer and the
 * moveRoutineStopped flag with the think loop. Heard sounds raise intimidation, and bottle, box,
 * boomerang or explosion hits all go through InstaDisableDexter. Clients interpolate between the
 * last two snapshots and play animations and sounds that arrive by RPC.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Mirror;

public class Dexter : ZortageneMonster, IDamagable, IBoxable, IBoomerangable, IExplodable {
    /// <summary>
    /// Squared distances, so they can be compared to sqrMagnitude without a square root: 24 units
    /// for hearing and 7 units for attacking.
    /// </summary>
    private const float HEAR_DISTANCE_SQR = 24f * 24f;
    private const float ATTACK_DISTANCE_SQR = 7f * 7f;
    /// <summary>
    /// Seconds between think steps and sync broadcasts. Clients divide elapsed time by this same
    /// value to get their interpolation factor, so changing it changes both.
    /// </summary>
    private const float THINK_INTERVAL = 0.2f;
    /// <summary>
    /// Hashed once. PlayAnimationRpc compares incoming hashes to these to choose which sound to
    /// play before crossfading.
    /// </summary>
    private static readonly int HASH_PARAM_INTIMIDATED = Animator.StringToHash("intimidated");
    private static readonly int HASH_ANIM_IDLE = Animator.StringToHash("Idle");
    private static readonly int HASH_ANIM_WALK = Animator.StringToHash("Walk");
    private static readonly int HASH_ANIM_WALKSCARED = Animator.StringToHash("WalkScared");
    private static readonly int HASH_ANIM_RUN = Animator.StringToHash("Run");
    private static readonly int HASH_ANIM_ATTACK = Animator.StringToHash("Attack");
    private static readonly int HASH_ANIM_ATTACKREADY = Animator.StringToHash("AttackReady");
    private static readonly int HASH_ANIM_PEEKLEFT = Animator.StringToHash("PeekLeft");
    private static readonly int HASH_ANIM_PEEKRIGHT = Animator.StringToHash("PeekRight");
    private static readonly int HASH_ANIM_HORRIFIED = Animator.StringToHash("Scared");
    private static readonly int HASH_ANIM_VENT = Animator.StringToHash("Vent");

    [Serializable]
    public class DexterMoveData {
        public Dexter.DexterState state;
        public float intimidation;
    }

    [Space]
    [SerializeField] float moveSpeedSlow = 5f;
    [SerializeField] float moveSpeedFast = 5f;
    [SerializeField] float moveSpeedJump = 5f;
    [SerializeField] float rotateSpeed = 12f;
    [SerializeField] float minDistanceAtStart = 30f;
    [SerializeField] float acceptableDistance = 15f;
    /// <summary>
    /// Intimidation at or above this value makes SlowlyMovingToPlayer switch to HorrifiedRoutine.
    /// Update also scales the animator parameter by it, so the parameter reaches 2 at the
    /// threshold.
    /// </summary>
    [SerializeField, Tooltip("korkmasi icin ne kadar korkutulmasi gerektigini belirtebiliriz")] float horrifiedThreshold = 5f;

    /// Serialized fields
    public DexterMoveData data;
    [SerializeField] Transform eyeTransform;
    [SerializeField] Animator anim;
    [SerializeField] AudioSource source;
    [SerializeField] Transform headBone;
    [Space, SerializeField] AudioClipMultiple whistleClip;
    [SerializeField] AudioClip jumpscareClip;
    [SerializeField] AudioClip horrifiedClip;

    /// Components
    private CharacterController cc;

    /// Reference objects and dependants
    private PlayerController target;

    /// Coroutine stuff
    private IEnumerator _moveRoutine;
    /// <summary>
    /// Set true by ThinkRoutine2 or by a failed MoveToSpecialSin. The move loops poll it every
    /// frame and exit. It is reset to false once a new path starts being walked.
    /// </summary>
    private bool moveRoutineStopped;
    /// <summary>
    /// The setter stops the running coroutine before replacing it, so assigning null cancels the
    /// current move. The move coroutines clear _moveRoutine directly, which bypasses this stop.
    /// </summary>
    private IEnumerator MoveRoutine {
        get => _moveRoutine;
        set {
            if (_moveRoutine != null) StopCoroutine(_moveRoutine);
            _moveRoutine = value;
        }
    }

    /// Constant values
    private readonly Vector3[] corners = new Vector3[24];
    [Space]
    [SerializeField] float minDistance;
    [SerializeField] GameObject deathTriggerObject;

    /// Cache
    private NavMeshPath path;
    /// <summary>
    /// Starts at byte.MaxValue, which matches no MOVE_TYPE, so the first MoveType assignment always
    /// applies a speed and an animation.
    /// </summary>
    private byte _moveType = byte.MaxValue;
    private const byte MOVE_TYPE_IDLE = 0;
    private const byte MOVE_TYPE_WALK = 1;
    private const byte MOVE_TYPE_WALK_SCARED = 2;
    private const byte MOVE_TYPE_RUN = 3;

    /// State holders.
    private int spottedTimes = 0;
    private int missedTimes = 0;
    private float finalMoveSpeed;
    private float lookWeightTarget;
    private float lookWeightKnown;

    /// Server to all clients data syncer
    private DexterSyncData lastSyncData;
    private DexterSyncData currentSyncData;
    private float lerpTimer = 0f;
    /// <summary>
    /// Shared by ThinkRoutine, which sets and uses it, and ThinkRoutine2, which clears it when the
    /// point becomes invalid.
    /// </summary>
    private PeekManager.PeekPoint? foundPeekPoint;

    /// <summary>
    /// Chosen before every switch to RunningAway and passed to SelfDestruction.
    /// </summary>
    private DexterExistanceResult result;
    private bool gameIsGonnaEnd;
    private bool onMyWayToKillMyself;

    /// Additional properties
    public event Action<DexterState> OnStateChanged;
    public Vector3 EyePosition => eyeTransform.position;
    public event Action<DexterExistanceResult> ExistanceResult;
    /// <summary>
    /// Repeated values return early, so the animation RPC is sent only on a real change. Code that
    /// writes _moveType directly marks idle without sending an animation, so a later MoveType =
    /// idle does nothing.
    /// </summary>
    private byte MoveType {
        set {
            if (_moveType == value) return;
            _moveType = value;
            switch (value) {
                case MOVE_TYPE_IDLE:
                    finalMoveSpeed = 0f;
                    PlayAnimationRpc(HASH_ANIM_IDLE);
                    break;
                case MOVE_TYPE_WALK:
                    finalMoveSpeed = moveSpeedSlow;
                    PlayAnimationRpc(HASH_ANIM_WALK);
                    break;
                case MOVE_TYPE_WALK_SCARED:
                    finalMoveSpeed = moveSpeedFast;
                    PlayAnimationRpc(HASH_ANIM_WALKSCARED);
                    break;
                case MOVE_TYPE_RUN:
                    finalMoveSpeed = moveSpeedFast;
                    PlayAnimationRpc(HASH_ANIM_RUN);
                    break;
            }
        }
    }

    /// Explotano implementation
    public int Health => 0;
    public bool IsDead => false;
    public bool ConsideredExplodable => true;
    public Vector3 FeetPosition => transform.position;

#region Unity methods

    /// <summary>
    /// Registers with GameData until OnDestroy. Both speeds are scaled once per instance by
    /// ChaosValue_1_2. The death trigger stays off except during the attack lunge.
    /// </summary>
    private void Awake() {
        GameData.AddExplotanable(this);
        moveSpeedSlow *= WorldServer.ChaosValue_1_2;
        moveSpeedFast *= WorldServer.ChaosValue_1_2;
        deathTriggerObject.SetActive(false);
        cc = GetComponent<CharacterController>();
        path = new NavMeshPath();
    }

    /// <summary>
    /// Sound events are only subscribed on the server and are removed again in OnStopServer.
    /// </summary>
    public override void OnStartServer() {
        base.OnStartServer();
        minDistance = minDistanceAtStart;
        WorldServer.OnSoundHeard += Dexter_OnSoundHeard;
    }

    public override void OnStopServer() {
        base.OnStopServer();
        WorldServer.OnSoundHeard -= Dexter_OnSoundHeard;
    }

    /// <summary>
    /// Both snapshots start from the spawn pose, so interpolation begins in place. The local player
    /// gets a DexterVision bound to this monster, which OnDestroy removes.
    /// </summary>
    public override void OnStartClient() {
        base.OnStartClient();
        lastSyncData = new(transform.position, transform.eulerAngles.y, 0f, data.state);
        currentSyncData = lastSyncData;
        if (PlayerController.PlayerClient.Enabled && EntityUtils.IsTargettablePlayer(PlayerController.PlayerClient.Value)) {
            PlayerController.PlayerClient.Value.gameObject.AddComponent<DexterVision>().Initialize(this);
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        GameData.RemoveExplotanable(this);
        TryUtils.Try(() => Destroy(PlayerController.PlayerClient.Value.GetComponent<DexterVision>()));
    }

    /// <summary>
    /// Each call starts a new ThinkRoutine, which in turn starts ThinkRoutine2. The target is also
    /// sent to clients in the initial serialization.
    /// </summary>
    public void SetTarget(PlayerController target) {
        this.target = target;
        StartCoroutine(ThinkRoutine());
    }

    private void Update() {
        // Damped over 0.1 s. For example, intimidation 2.5 with threshold 5 gives 2.5 / 5 * 2 = 1.
        anim.SetFloat(HASH_PARAM_INTIMIDATED, data.intimidation / horrifiedThreshold * 2f, 0.1f, Time.deltaTime);
        // Clients only. x = lerpTimer / 0.2, so 0.1 s after a snapshot the pose is halfway. Lerp
        // and Slerp clamp x at 1, so the pose holds at the newest snapshot until the next RPC
        // resets the timer.
        if (!isServer) {
            lerpTimer += Time.deltaTime;
            float x = lerpTimer / THINK_INTERVAL;
            transform.SetPositionAndRotation(
                Vector3.Lerp(lastSyncData.origin, currentSyncData.origin, x),
                Quaternion.Slerp(Quaternion.Euler(0f, lastSyncData.yRot, 0f), Quaternion.Euler(0f, currentSyncData.yRot, 0f), x)
            );
        }
    }

    /// <summary>
    /// Runs after animation so the head rotation overrides the animated pose. The weight moves 25
    /// per second, so going from 0 to 1 takes 0.04 s. No head work is done at weight 0.
    /// </summary>
    private void LateUpdate() {
        if (target == null) return;

        lookWeightKnown = Mathf.MoveTowards(lookWeightKnown, lookWeightTarget, Time.deltaTime * 25f);
        if (lookWeightKnown != 0f) {
            Quaternion targetHeadRotation = Quaternion.LookRotation(target.DefaultHeadHeight - headBone.position);
            headBone.rotation = Quaternion.Slerp(headBone.rotation, targetHeadRotation, lookWeightKnown);
        }
    }

    /// <summary>
    /// The state machine waits 0.2 s per step, and `continue` jumps to the next wait. The only way
    /// out is RunningAway ending in SelfDestruction, or StopAllCoroutines in InstaDisableDexter.
    /// </summary>
    private IEnumerator ThinkRoutine() {
        float deltaTime = THINK_INTERVAL;
        WaitForSeconds waiter = new(deltaTime);
        IEnumerator secondaryThinkRoutine = ThinkRoutine2(deltaTime, waiter);
        StartCoroutine(secondaryThinkRoutine);

        while (true) {
            yield return waiter;
            DexterState knownState = data.state;
            bool skipLoop = false;
            // Checked at the start of every step. When the game is ending or the target is lost,
            // the state is forced to RunningAway and the switch below handles it in the same step.
            if (gameIsGonnaEnd || !EntityUtils.IsTargettablePlayer(target, EntityUtils.IsTargettableRuleEnemyDefault)) {
                result = DexterExistanceResult.Failed;
                ChangeState(DexterState.RunningAway);
            }

            switch (data.state) {
                case DexterState.RunningAway:
                    // Walks scared to the closest vent if one exists and sends the venting sound
                    // to ready clients. Self-destruction follows either way, in place when no vent
                    // was found.
                    if (StaticInstance<VentManager>.Instance.GetVentClosestToPosition(transform.position, false, out VentManager.VentPosition vent)) {
                        MoveType = MOVE_TYPE_WALK_SCARED;
                        MoveRoutine = MoveTo(vent.pos, finalMoveSpeed);
                        yield return StartCoroutine(MoveRoutine);
                        NetworkServer.SendToReady(new Audio3DMessage(transform.position, AudioNetworkedClips.MonsterVenting, 0.5f, 1f, 24f));
                    }

                    yield return StartCoroutine(SelfDestruction(result));
                    yield break;
                // Searches for a peek point, widening the ring on each try. The offset starts at
                // 15 and grows by 5. With minDistance 30 and acceptableDistance 15, try 1 uses
                // 15..60 and try 2 uses 10..65. The lower bound bottoms out at 5, and the last
                // argument max(45 - offset, 0) reaches 0 at offset 45.
                case DexterState.MovingToAStalkPoint:
                    Debug.Log("moving to a stalk point");
                    MoveType = MOVE_TYPE_IDLE;
                    foundPeekPoint = null;
                    float acceptableDistanceOffset = 15f;
                    int tries = 0;
                    // The pre-increment runs the body for tries 1 to 49. A search that never finds
                    // a point leaves tries at 50, which is caught below.
                    while (++tries < 50) {
                        // Takes the candidate closest to the current position by squared distance.
                        // An empty candidate set clears foundPeekPoint and returns false.
                        bool didItWork() {
                            foreach (PeekManager.PeekPoint peekPoint in StaticInstance<PeekManager>.Instance
                                    .CalculateAllPeekPoints(target.DefaultHeadHeight, target.data.yaw, Mathf.Max(minDistance - acceptableDistanceOffset, 5f), minDistance + acceptableDistance + acceptableDistanceOffset, Mathf.Max(45f - acceptableDistanceOffset, 0f))
                                    .OrderBy(x => (x.Point - transform.position).sqrMagnitude)) {
                                foundPeekPoint = peekPoint;
                                return true;
                            }

                            foundPeekPoint = null;
                            return false;
                        }

                        if (didItWork()) {
                            break;
                        }

                        if (CheckIfShouldSkip()) {
                            break;
                        }

                        acceptableDistanceOffset += 5f;
                    }

                    // Assigns skipLoop as a side effect so code outside the search loop can see
                    // it. The Peeking loop reuses it as well.
                    bool CheckIfShouldSkip()
                        => skipLoop = gameIsGonnaEnd || !EntityUtils.IsTargettablePlayer(target, EntityUtils.IsTargettableRuleEnemyDefault);

                    // Skipping leaves the state unchanged. The check at the top of the next step
                    // then turns it into RunningAway.
                    if (skipLoop) continue;
                    if (tries >= 50) {
                        ChangeState(DexterState.SlowlyMovingToPlayer);
                        continue;
                    }

                    Debug.Log("Yer buldum!! simdi seni oradan izliyecegim!!!");
                    MoveType = MOVE_TYPE_RUN;
                    MoveRoutine = MoveToSpecialSin(foundPeekPoint.Value.Point, moveSpeedFast);
                    yield return StartCoroutine(MoveRoutine);
                    // Set by ThinkRoutine2 when the chosen peek point stops being valid, and by
                    // MoveToSpecialSin when no path could be found. An incomplete or truncated
                    // path also counts. The monster then searches again instead of snapping onto
                    // a point it did not reach.
                    if (moveRoutineStopped || path.status != NavMeshPathStatus.PathComplete || path.corners.Length > corners.Length) {
                        Debug.Log("move routinemiz patladiii....");
                        continue;
                    }
                    // The move loop only turns toward corners, so the exact point and rotation are
                    // applied here. The peek animation also makes clients whistle.
                    transform.SetPositionAndRotation(foundPeekPoint.Value.Point, foundPeekPoint.Value.Rotation);
                    MoveType = MOVE_TYPE_IDLE;
                    data.intimidation = 0f;
                    if (foundPeekPoint.Value.leftSided) {
                        PlayAnimationRpc(HASH_ANIM_PEEKLEFT);
                    } else {
                        PlayAnimationRpc(HASH_ANIM_PEEKRIGHT);
                    }

                    ChangeState(DexterState.Peeking);
                    break;
                // Watches for up to 10 s. The watch ends early when the target has accumulated
                // enough seconds of line of sight, when ground blocks the line from the peek
                // corner to the target's head, or on skip. Every peek counts as a miss, so after
                // three peeks the monster creeps toward the player, unless all three were spotted,
                // in which case it flees.
                case DexterState.Peeking:
                    if (!foundPeekPoint.HasValue) {
                        Debug.Log("peek noktasi yok...");
                        ChangeState(DexterState.SlowlyMovingToPlayer);
                        continue;
                    }

                    Debug.Log("peekliyorum!!!");
                    float timePassed = 0f;
                    bool isSpotted = false;
                    float spotTimer = 0f;
                    // spotTimer adds 0.2 each step with line of sight and is never reset during a
                    // peek, so separate glimpses add up. An untargettable target ends the peek
                    // without counting as a spot.
                    bool CheckIsSpotted(float spotTime) {
                        if (!EntityUtils.IsTargettablePlayer(target)) {
                            return true;
                        }

                        if (target.HasLineOfSightToPosition(EyePosition)) {
                            spotTimer += deltaTime;
                            if (spotTimer >= spotTime) isSpotted = true;
                        }

                        return isSpotted;
                    }
                    SetLookWeightTargetRpc(1f);
                    while (timePassed < 10f && !CheckIsSpotted(3f * WorldServer.ChaosValue_1_025) && !Physics.Linecast(foundPeekPoint.Value.Corner, target.DefaultHeadHeight, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore)) {
                        if (CheckIfShouldSkip()) {
                            break;
                        }
                        timePassed += deltaTime;
                        yield return waiter;
                    }

                    // Each peek lasts at least 3 s. For example, ending at 0.4 s waits another 2.6
                    // s.
                    if (timePassed < 3f) {
                        yield return new WaitForSeconds(3f - timePassed);
                    }
                    missedTimes++;
                    foundPeekPoint = null;
                    SetLookWeightTargetRpc(0f);
                    if (isSpotted) {
                        Debug.Log("dexteri basariyla gordun!");
                        spottedTimes++;
                    }

                    if (spottedTimes >= 3) {
                        result = DexterExistanceResult.Failed;
                        ChangeState(DexterState.RunningAway);
                        continue;
                    }
                    if (missedTimes >= 3) {
                        Debug.Log("simdi yavasca oyuncuya dogru yuruyecegim!!!");
                        ChangeState(DexterState.SlowlyMovingToPlayer);
                        continue;
                    }

                    Debug.Log("simdi yeni bir stalk noktasina gidecegim!!!");
                    ChangeState(DexterState.MovingToAStalkPoint);
                    break;
                // Cancels any move, runs the attack, and then always leaves with Murdererd.
                case DexterState.Attacking:
                    MoveRoutine = null;
                    yield return StartCoroutine(AttackRoutine());
                    result = DexterExistanceResult.Murdererd;
                    ChangeState(DexterState.RunningAway);
                    break;
                case DexterState.SlowlyMovingToPlayer:
                    // Writes the cached move type directly, so no idle animation is sent and the
                    // horrified animation plays instead.
                    if (data.intimidation >= horrifiedThreshold) {
                        finalMoveSpeed = 0f;
                        _moveType = MOVE_TYPE_IDLE;
                        MoveRoutine = null;
                        yield return StartCoroutine(HorrifiedRoutine());
                        result = DexterExistanceResult.Failed;
                        ChangeState(DexterState.RunningAway);
                    } else {
                        // An attack needs less than 7 units of horizontal distance (a squared
                        // distance of 36 for 6 units is below 49) and no ground between points 0.5
                        // above both feet. Otherwise a new weaving path toward the player's
                        // current position replaces the old one on every step, without waiting for
                        // it to finish.
                        Vector3 direction = (target.Position - transform.position).WithoutYAxis();
                        if (direction.sqrMagnitude < ATTACK_DISTANCE_SQR &&
                            !Physics.Linecast(target.Position + new Vector3(0f, .5f, 0f), transform.position + new Vector3(0f, .5f, 0f), LayerManager.GroundLayer, QueryTriggerInteraction.Ignore)) {
                            ChangeState(DexterState.Attacking);
                        } else {
                            Debug.Log("en iyisi ben hedefime ilerliyim...");
                            MoveRoutine = MoveToSpecialSin(target.Position, finalMoveSpeed);
                            StartCoroutine(MoveRoutine);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Waits one frame, then runs every 0.2 s. While the monster is heading to a peek point, it
    /// checks that point with bounds 5 and 70. On failure it stops the move and clears the point,
    /// so the next step searches again.
    /// </summary>
    private IEnumerator ThinkRoutine2(float deltaTime, WaitForSeconds waiter) {
        yield return null;
        while (true) {
            yield return waiter;
            if (data.state == DexterState.MovingToAStalkPoint && foundPeekPoint.HasValue && !StaticInstance<PeekManager>.Instance.IsPeekPointStillValid(target.DefaultHeadHeight, target.data.yaw, 5f, 70f, foundPeekPoint.Value)) {
                moveRoutineStopped = true;
                foundPeekPoint = null;
                Debug.Log("bu stalk noktasini iptal ediyoruz abicim, cekilin buradan!!!");
            }
            // Sent on the unreliable channel. A lost packet only skips one snapshot.
            ServerToAllClientsRpc(new(transform.position, transform.eulerAngles.y, data.intimidation, data.state));
        }
    }

    /// <summary>
    /// Samples both ends onto the navmesh within 5 units and fills the shared path. Failure exits
    /// without setting moveRoutineStopped. Corner 0 is the start, so walking begins at index 1. The
    /// transform moves directly with no collision, and MoveTowards snaps onto a corner once it is
    /// within one step, making the horizontal distance exactly 0 and advancing the index.
    /// </summary>
    private IEnumerator MoveTo(Vector3 targetPoint, float moveSpeed) {
        if (!NavMesh.SamplePosition(transform.position, out NavMeshHit from, 5f, NavMeshQueryFilterManager.DexterFilter)) {
            _moveRoutine = null;
            yield break;
        }
        Vector3 startingPoint = from.position;
        if (!NavMesh.SamplePosition(targetPoint, out from, 5f, NavMeshQueryFilterManager.DexterFilter)) {
            _moveRoutine = null;
            yield break;
        }
        if (!NavMesh.CalculatePath(startingPoint, from.position, NavMeshQueryFilterManager.DexterFilter, path)) {
            _moveRoutine = null;
            yield break;
        }

        int cornersLength = path.GetCornersNonAlloc(corners);
        int targetCornerIndex = 1;
        moveRoutineStopped = false;
        while (targetCornerIndex < cornersLength) {
            if (moveRoutineStopped) {
                _moveRoutine = null;
                break;
            }
            Vector3 currentCatchDirection = (corners[targetCornerIndex] - transform.position).WithoutYAxis();
            transform.SetPositionAndRotation(
                Vector3.MoveTowards(transform.position, corners[targetCornerIndex], moveSpeed * Time.deltaTime),
                Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(currentCatchDirection), rotateSpeed * Time.deltaTime));
            if (currentCatchDirection.WithoutYAxisSqrMgntd() == 0f) targetCornerIndex++;
            yield return null;
        }

        _moveRoutine = null;
    }

    /// <summary>
    /// Same sampling and path setup as MoveTo, but failure sets moveRoutineStopped so ThinkRoutine
    /// sees it. A first leg that is not the last is walked straight. Later legs use the
    /// CharacterController and weave sideways while more than 3 units away.
    /// </summary>
    private IEnumerator MoveToSpecialSin(Vector3 targetPoint, float moveSpeed) {
        if (!NavMesh.SamplePosition(transform.position, out NavMeshHit from, 5f, NavMeshQueryFilterManager.DexterFilter)) {
            moveRoutineStopped = true;
            _moveRoutine = null;
            yield break;
        }
        Vector3 startingPoint = from.position;
        if (!NavMesh.SamplePosition(targetPoint, out from, 5f, NavMeshQueryFilterManager.DexterFilter)) {
            moveRoutineStopped = true;
            _moveRoutine = null;
            yield break;
        }
        if (!NavMesh.CalculatePath(startingPoint, from.position, NavMeshQueryFilterManager.DexterFilter, path)) {
            moveRoutineStopped = true;
            _moveRoutine = null;
            yield break;
        }

        int cornersLength = path.GetCornersNonAlloc(corners);
        int targetCornerIndex = 1;
        moveRoutineStopped = false;
        while (targetCornerIndex < cornersLength) {
            if (moveRoutineStopped) {
                _moveRoutine = null;
                break;
            }
            if (targetCornerIndex == 1 && targetCornerIndex != cornersLength - 1) {
                Vector3 currentCatchDirection = (corners[targetCornerIndex] - transform.position).WithoutYAxis();
                transform.SetPositionAndRotation(
                    Vector3.MoveTowards(transform.position, corners[targetCornerIndex], moveSpeed * Time.deltaTime),
                    Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(currentCatchDirection), rotateSpeed * Time.deltaTime));
                if (currentCatchDirection.WithoutYAxisSqrMgntd() == 0f) targetCornerIndex++;
            } else {
                Vector3 currentCatchDirection = (corners[targetCornerIndex] - transform.position).WithoutYAxis();
                // The sideways move is perpendicular to the heading and scaled by sin(time * 8), a
                // period of about 0.79 s. With moveSpeed 5, the sideways speed peaks at 5 * 0.2 =
                // 1 unit per second.
                Vector3 sidewayMove = Quaternion.Euler(0f, 90f, 0f) * currentCatchDirection.normalized * Mathf.Sin(Time.time * 8f) * moveSpeed * THINK_INTERVAL;
                Vector3 specialMove = Vector3.MoveTowards(transform.position, corners[targetCornerIndex], moveSpeed * Time.deltaTime);
                // Vector3.down is added unscaled, so the controller is pushed a full unit down
                // every frame to keep it grounded.
                cc.Move(specialMove - transform.position + Vector3.down);
                float sqrMagnitude = currentCatchDirection.WithoutYAxisSqrMgntd();
                if (sqrMagnitude >= 9f) {
                    cc.Move(sidewayMove * Time.deltaTime);
                } else {
                    // Within 3 units the weave stops, and the transform steps straight onto the
                    // corner so the zero check below can be met.
                    transform.position = Vector3.MoveTowards(transform.position, corners[targetCornerIndex], moveSpeed * Time.deltaTime);
                }
                if (sqrMagnitude == 0f) targetCornerIndex++;
                else transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(currentCatchDirection), rotateSpeed * Time.deltaTime);
            }
            yield return null;
        }

        _moveRoutine = null;
    }

    /// <summary>
    /// A wind-up facing the target for 2 * ChaosValue_1_05 s, with the jumpscare sound on clients.
    /// If the target is still valid, a 1.5 s lunge follows with the death trigger on, then a 0.7 s
    /// pause.
    /// </summary>
    private IEnumerator AttackRoutine() {
        PlayAnimationRpc(HASH_ANIM_ATTACKREADY);
        target.Syncer.SetParanoidnessRpc(10f); // savun kendini he |<("-")>|  SAVUN KENDINI!!!
        float timePassed = 0f;
        while (timePassed < 2f * WorldServer.ChaosValue_1_05) {
            Vector3 direction = (target.Position - transform.position).WithoutYAxis().normalized;
            transform.forward = direction;
            timePassed += Time.deltaTime;
            yield return null;
        }
        
        // attackanim
        if (EntityUtils.IsTargettablePlayer(target, EntityUtils.IsTargettableRuleEnemyDefault)) {
            Vector3 direction = (target.Position - transform.position).WithoutYAxis().normalized;
            transform.forward = direction;
            timePassed = 0f;
            PlayAnimationRpc(HASH_ANIM_ATTACK);
            deathTriggerObject.SetActive(true);
            while (timePassed < 1.5f) {
                cc.Move(Vector3.down + (moveSpeedJump * Time.deltaTime * direction));
                timePassed += Time.deltaTime;
                yield return null;
            }
            deathTriggerObject.SetActive(false);
        }
        yield return new WaitForSeconds(0.7f);
    }

    /// <summary>
    /// Used by both the creeping state and InstaDisableDexter. Clients hear horrifiedClip with this
    /// animation.
    /// </summary>
    private IEnumerator HorrifiedRoutine() {
        PlayAnimationRpc(HASH_ANIM_HORRIFIED);
        yield return new WaitForSeconds(3f);
    }

    /// <summary>
    /// ExistanceResult is raised before NetworkServer.Destroy, so listeners receive the result
    /// while the object still exists.
    /// </summary>
    private IEnumerator SelfDestruction(DexterExistanceResult result) {
        PlayAnimationRpc(HASH_ANIM_VENT);
        yield return new WaitForSeconds(1f);
        ExistanceResult?.Invoke(result);
        NetworkServer.Destroy(gameObject);
    }

    /// <summary>
    /// Ignored while moving to a stalk point or attacking. distanceMultiplier falls from 1 at the
    /// source to 0.5 at 24 units. Frequency 0.08 gets 1.5 times the amplitude and a chaos factor of
    /// 0.5 per player count. Frequency 1 within 3.5 units (12.25 squared) sets intimidation
    /// straight to the threshold.
    /// </summary>
    private void Dexter_OnSoundHeard(EnemyHearableSoundData data) {
        DexterState knownState = this.data.state;
        if (knownState == DexterState.MovingToAStalkPoint || knownState == DexterState.Attacking) return;
        if (!WorldServer.CanHearThat(NoiseListener.MONSTER, transform.position, data, HEAR_DISTANCE_SQR)) return;

        float distanceMultiplier = 1f - 0.5f * Mathf.Clamp01((transform.position - data.position).sqrMagnitude / HEAR_DISTANCE_SQR);
        float amplitude = data.amplitude;
        float chaosValue = 1f;

        if (data.frequency == 0.08f) {
            amplitude *= 1.5f;
            chaosValue = 0.5f / PlayerController.AllPlayers.Count;
        } else if (data.frequency == 1f) {
            if ((data.position - transform.position).sqrMagnitude < 12.25f) {
                this.data.intimidation = horrifiedThreshold;
            }
        }

        chaosValue *= WorldServer.ChaosValue_1_05;
        // Example: frequency 0.08 and amplitude 1.2 become 1.8. With 2 players and 12 units away
        // (144 / 576 = 0.25, multiplier 0.875), the gain is 0.8 * 0.25 * 0.875 = 0.175, times
        // ChaosValue_1_05.
        amplitude = Mathf.Min(amplitude, 2f);
        if (data.frequency > 0.05f && amplitude > 1f) {
            this.data.intimidation += ((amplitude) - 1f) * chaosValue * distanceMultiplier;
        }
    }

    /// <summary>
    /// The only place the server changes data.state. Entering the stalk or creep state clears
    /// intimidation, and creeping also switches to walking speed and animation. Clients learn of
    /// the change from the next sync.
    /// </summary>
    private void ChangeState(DexterState state) {
        switch (state) {
            case DexterState.MovingToAStalkPoint:
                this.data.intimidation = 0f;
                break;
            case DexterState.SlowlyMovingToPlayer:
                MoveType = MOVE_TYPE_WALK;
                this.data.intimidation = 0f;
                break;
        }

        Debug.Log($"{state}'e gectik!");
        data.state = state;
    }

    private void Whistle() {
        source.PlayOneShot(whistleClip.GetClip());
    }

#endregion Unity methods
#region Networking
    
    /// <summary>
    /// Shifts the snapshots and raises OnStateChanged on every receiver, the server included, when
    /// the state differs from the previous snapshot. Only non-server receivers copy intimidation
    /// and state and restart interpolation.
    /// </summary>
    [ClientRpc(channel = Channels.Unreliable)]
    private void ServerToAllClientsRpc(DexterSyncData data) {
        lastSyncData = currentSyncData;
        currentSyncData = data;

        if (lastSyncData.state != currentSyncData.state) {
            OnStateChanged?.Invoke(currentSyncData.state);
        }

        if (isServer) return;
        this.data.intimidation = data.intimidated;
        this.data.state = data.state;
        lerpTimer = 0f;
    }

    [ClientRpc]
    private void PlayAnimationRpc(int animHash) {
        if (animHash == HASH_ANIM_ATTACKREADY) {
            source.PlayOneShot(jumpscareClip);
        } else if (animHash == HASH_ANIM_PEEKLEFT || animHash == HASH_ANIM_PEEKRIGHT) {
            Whistle();
        } else if (animHash == HASH_ANIM_HORRIFIED) {
            source.PlayOneShot(horrifiedClip);
        }  
        anim.CrossFadeInFixedTime(animHash, 0.2f);
    }

    [ClientRpc]
    private void SetLookWeightTargetRpc(float targetWeight) {
        lookWeightTarget = targetWeight;
    }

    /// <summary>
    /// Snapshot sent every think step. Only yaw is sent, because clients rebuild the rotation from
    /// it.
    /// </summary>
    public struct DexterSyncData {
        public Vector3 origin;
        public float yRot;
        public float intimidated;
        public DexterState state;

        public DexterSyncData(Vector3 origin, float yRot, float intimidated, DexterState state) {
            this.origin = origin;
            this.yRot = yRot;
            this.intimidated = intimidated;
            this.state = state;
        }
    }

    /// <summary>
    /// The target is written only in the initial state, and OnDeserialize must read it in the same
    /// order, before base data.
    /// </summary>
    public override void OnSerialize(NetworkWriter writer, bool initialState) {
        if (initialState) writer.WriteNetworkBehaviour(target);
        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        if (initialState) target = reader.ReadNetworkBehaviour<PlayerController>();
        base.OnDeserialize(reader, initialState);
    }

#endregion Networking
#region Interface implementations

    /// <summary>
    /// Read at the next think step, which then forces the monster to flee with Failed.
    /// </summary>
    public override void OnGameIsGonnaEnd() {
        gameIsGonnaEnd = true;
    }

    /// <summary>
    /// Only bottle damage counts. Any other damage type returns false and leaves the monster alone.
    /// </summary>
    public bool TakeDamageOnServer(in DamageContext context) {
        if (context.damageType != DamageType.Bottle) return false;
        InstaDisableDexter();
        return true;
    }

    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power) {
        InstaDisableDexter();
    }

    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform) {
        return InstaDisableDexter();
    }

    public bool ExplotanoOnServer(Vector3 position, float force) {
        return InstaDisableDexter();
    }

    /// <summary>
    /// Server only, and only once: later hits return false. Stops every coroutine, both think loops
    /// included, clears movement, and turns the death trigger off in case a lunge was interrupted.
    /// </summary>
    private bool InstaDisableDexter() {
        if (!NetworkServer.active || onMyWayToKillMyself) return false;
        onMyWayToKillMyself = true;
        StopAllCoroutines();
        finalMoveSpeed = 0f;
        _moveType = MOVE_TYPE_IDLE;
        MoveRoutine = null;
        deathTriggerObject.SetActive(false);
        SetLookWeightTargetRpc(0f);
        StartCoroutine(InstaDisableDexterRoutine());
        return true;

        // After the horrified pause, a fresh ThinkRoutine restarts syncing and walks the monster
        // to a vent to self-destruct.
        IEnumerator InstaDisableDexterRoutine() {
            yield return StartCoroutine(HorrifiedRoutine());
            result = DexterExistanceResult.Failed;
            ChangeState(DexterState.RunningAway);
            StartCoroutine(ThinkRoutine());
        }
    }

#endregion Interface implementations
#region Enums

    /// <summary>
    /// NOTE: THESE ENUMS ARE SERIALIZED, SO DON'T FUCK WITH THE ORDER OR ADD NEW
    /// ONES IN THE MIDDLE!!!!!
    /// </summary>
    public enum DexterExistanceResult {
        /// <summary>
        /// Failed covers fleeing after being scared, spotted or losing the target. Murdererd
        /// follows an attack.
        /// </summary>
        Failed,
        Murdererd
    }

    /// <summary>
    /// NOTE: THESE ENUMS ARE SERIALIZED, SO DON'T FUCK WITH THE ORDER OR ADD NEW
    /// ONES IN THE MIDDLE!!!!!
    /// </summary>
    public enum DexterState {
        /// <summary>
        /// Sent as part of DexterSyncData.
        /// </summary>
        MovingToAStalkPoint,
        Peeking,
        SlowlyMovingToPlayer,
        Attacking,
        RunningAway,
        WaitingToLoseSight,
    }
#endregion Enums
}
