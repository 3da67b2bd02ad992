/*
 * Runs a player-shaped AI character that is simulated on the server and mirrored to clients. On
 * the server, a Think coroutine runs every THINK_TIME seconds. Each time, ThinkBehaviour takes
 * input from the subclass's NormalState and turns it into velocity, grounding, swimming and
 * facing; SyncState then broadcasts a PlayerSyncData snapshot and plays footstep sounds. Every
 * frame, Update moves the CharacterController by the current velocity. Clients do not simulate;
 * they interpolate between the last two snapshots over one think interval. Moving platforms are
 * handled by storing positions relative to the active ground, and lifetime expiry, damage, pushes
 * and explosions all end in velocity overrides or in Die, which destroys the networked object.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

public abstract class SkinwalkerBase : ZortageneMonster, IInteractable, IBoxable, ITelvivanCharacter, IDamagable,
    IExplodable, ITrambolinable, IBoomerangable, IMoveWithGround
{
    /// <summary>
    /// Assigned only on the server through Constrainer and copied to remote clients by
    /// SetForceLookRpc; while data.isConstrainted is set, LateUpdate pins the body to its
    /// ConstraintTransform.
    /// </summary>
    private ForceLook constrainer;

    /// <summary>
    /// Checked before each wait in Think; setting it true ends the loop after the current iteration
    /// finishes.
    /// </summary>
    public bool noAI = false;
    
    private readonly HashSet<SafeTrigger> _safeTriggers = new HashSet<SafeTrigger>();
    
    [Space]
    [SerializeField] private Transform groundCheckTransform;
    
    [Space]
    [SerializeField] private AudioSource footstepSource;

    [SerializeField] private SkinwalkerState state;

    /// <summary>
    /// Written through Health, which clamps it to 0..100, so IsDead is true exactly at 0.
    /// </summary>
    private int health = 100;

    private Vector3 spawnPoint;
    
    private IEnumerator thinkRoutine;
    
    protected PlayerAnimator anims;

    public MoveConfig config;
    [SerializeField] protected PlayerController _targetPlayer;

    private bool isTargetPosGroundPosition;
    /// <summary>
    /// Null when there is no destination. When isTargetPosGroundPosition is true, the value is in
    /// the local frame of ActiveCurrentGround, and TargetWorldPosition converts it back to world
    /// space.
    /// </summary>
    private Vector3? targetPos;

    public PlayerMoveData data;

    private SwimData swimData;

    protected int pushedAmount;

    protected NavMeshPath path;
    private CharacterController cc;

    protected RandomInputBehaviour currentBehaviour;
    
    /// <summary>
    /// IsRunningAway treats any negative value as running away; SetCustomBehaviour resets it to
    /// zero.
    /// </summary>
    [SerializeField][ShowOnly] protected float behaviourChangeTimer;
    [SerializeField][ShowOnly] protected float behaviourTimer;
    /// <summary>
    /// Seconds since the last snapshot was made or received; it is divided by THINK_TIME to get the
    /// interpolation factor.
    /// </summary>
    [SerializeField][ShowOnly] private float lerpTimer;

    protected ItemData? itemData;

    /// <summary>
    /// While this cooldown runs, CalculateMoveDirection keeps following the existing path instead
    /// of sampling and computing a new one.
    /// </summary>
    protected Cooldown dontCalculateNewPathFor;

    private bool isDrunk;
    
    public float stoppingDistance = 2.5f;

    protected int pathIndex;

    [SerializeField] private float rotateTowardsTargetSpeed = 150f;
    [SerializeField] private float resetPitchSpeed = 30f;
    [SerializeField] private float groundCheckRadius = 0.3f;

    [Space]
    [SerializeField] private float angleRefreshMinInterval = 2f;
    [SerializeField] private float angleRefreshMaxInterval = 5f;
    
    [SerializeField] private float stepRate = 0.35f;
    
    /// <summary>
    /// Corner buffer for path.GetCornersNonAlloc, so at most 24 corners of a path are read; the
    /// corners are converted in place to ground-local space when following a moving ground.
    /// </summary>
    private readonly Vector3[] pathCached = new Vector3[24];
    /// <summary>
    /// -1 means no lifetime. SetLifetime starts a countdown, and EndLifetime sets -2 so that both
    /// the expiry check and ChangeState treat the lifetime as already ended.
    /// </summary>
    protected float lifetimeLeft = -1f;
    
    private float defaultSlopeHeight;
    private float defaultSlopeAngle;

    /// <summary>
    /// Scales the turn speed. ThinkBehaviour sets it each tick from a ping-pong of time, so it
    /// ranges from 0.2 to 1.7.
    /// </summary>
    private float rotationMultiplier;
    private float randomAngle;
    private float angleChangeTimer;
    private float angleChangeTime;
    /// <summary>
    /// Random phase for the cosine yaw sway added to each broadcast snapshot, so separate instances
    /// don't sway in step.
    /// </summary>
    private float yawSinOffset;

    private Cooldown surfaceCheckCooldown;

    protected bool onMyWayToKillMyself;
    
    private bool lastGrounded;
    /// <summary>
    /// Stays false until the first grounded change, so SyncState plays no footstep for that first
    /// change.
    /// </summary>
    private bool ignoreFirstGroundedSound;
    private float stepTimer;
    
    PlayerSyncData lastSyncData;
    PlayerSyncData currentSyncData;
    PlayerInput lastInput;

    private float constraintStartTime;

    /// <summary>
    /// Ground pose recorded at the last moving-ground update. It is used to express positions in
    /// the ground's local frame and to work out how far the ground moved between updates.
    /// </summary>
    private Vector3? lastGroundPosition;
    private Quaternion? lastGroundRotation;
    private float lastConstraintAngle;

    /// <summary>
    /// Subclass hooks: UpdateScript runs every frame on server and clients, NormalState fills the
    /// think input in the Normal state, and ThinkScript runs at the end of each server think.
    /// </summary>
    protected abstract void UpdateScript();
    protected abstract void NormalState(ref PlayerInput input);
    protected abstract void ThinkScript();

    /// <summary>
    /// Interval of the server think loop and the span clients interpolate over; every per-think
    /// rate (acceleration, gravity, turning, timers) is multiplied by it.
    /// </summary>
    protected virtual float THINK_TIME { get; } = 0.2f;

    public bool IsRunningAway => behaviourChangeTimer < 0f;

    public MoveConfig MoveConfig => config;
    public PlayerMoveData Data => data;
    public SwimData SwimData => swimData;

    public PlayerInput LastInputOnServer => lastInput;

    public PlayerAnimator Anims => anims;

    public bool IsRealPlayer => false;

    public Vector3 DefaultHeadHeight => transform.position + new Vector3(0f, cc.height, 0f);

    public virtual bool IsNotTargettable => IsDead;

    public PlayerActionTracker ActionTracker { get; private set; }

    public bool IsTelvivanTriggerable => NetworkServer.active;
    
    public NetworkIdentity Identity => netIdentity;

    public float YVelocity
    {
        get => Data.velocityY;
        set => Data.velocityY = value;
    }

    public Vector3 XZVelocity
    {
        get => Data.velocityXZ;
        set => Data.velocityXZ = value.WithoutYAxis();
    }
    
    public ICollection<SafeTrigger> SafeTriggers => _safeTriggers;

    public bool ConsideredExplodable => !IsNotTargettable;

    public int Health
    {
        get => health;
        private set => health = Mathf.Clamp(value, 0, 100);
    }

    public bool IsDead => Health <= 0;
    public bool IsMine => false;

    public Vector3 FeetPosition => Position;

    public Vector3 Position => transform.position;

    public Vector3? ShowAt => null;

    [field: SerializeField] public bool NoTargetting { get; set; }
    [field: SerializeField] public bool UsesCustomBehaviour { get; set; } = false;
    [field: SerializeField] public bool DontGoToPlayer { get; set; } = false;

    public Transform Transform => transform;

    public bool HasGroundCollision { get; private set; } = true;

    public ForceLook Constrainer
    {
        get => constrainer;
        set
        {
            // Only the server assigns the value; clients receive it through SetForceLookRpc, so
            // setting it on a client has no effect.
            if (!NetworkServer.active)
                return;

            constrainer = value;
            SetForceLookRpc(value);
        }
    }
    
    [ClientRpc]
    void SetForceLookRpc(ForceLook forceLook)
    {
        // Runs on every client, including a host, so the 0.3 s smoothing window in
        // UpdateConstraint starts when the constraint begins; the host already holds the value
        // from the setter, so only remote clients assign it below.
        if (forceLook != null)
            constraintStartTime = Time.time;
        
        if (NetworkServer.active) return;

        constrainer = forceLook;
    }

    #region Target & Move Handling

    public virtual PlayerController TargetPlayer
    {
        get => _targetPlayer;
        set
        {
            if (_targetPlayer == value)
                return;
            _targetPlayer = value;
        }
    }

    public Vector3 TargetWorldPosition
    {
        get
        {
            // With no destination, the origin is returned in place of a null.
            if (!targetPos.HasValue)
                return Vector3.zero;

            // A ground-local target is turned back into world space using the ground's current
            // pose, so the destination moves along with the platform.
            if (isTargetPosGroundPosition && ActiveCurrentGround != null)
                return ActiveCurrentGround.GroundPosition + ActiveCurrentGround.GroundRotation * targetPos.Value;

            return targetPos.Value;
        }
    }
    public bool ForceLockYaw { get; set; }

    public bool DontUpdateBehaviour { get; set; }

    #endregion
    
    protected virtual void Awake()
    {
        anims = GetComponentInChildren<PlayerAnimator>();
        cc = GetComponent<CharacterController>();

        // Stored so that stepOffset can be restored on landing, since ThinkBehaviour sets it to
        // zero while the character is airborne.
        defaultSlopeAngle = cc.slopeLimit;
        defaultSlopeHeight = cc.stepOffset;
        
        // remove joints and other physics components
        foreach (Joint joint in anims.GetComponentsInChildren<Joint>(true)) Destroy(joint);
        foreach (Collider collider in anims.GetComponentsInChildren<Collider>(true)) Destroy(collider);
        foreach (Rigidbody r in anims.GetComponentsInChildren<Rigidbody>(true)) Destroy(r);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        
        // Path and navigation state are created only on the server, which is the only place
        // ThinkBehaviour runs.
        path = new NavMeshPath();

        swimData = new SwimData();
        ActionTracker = new PlayerActionTracker(this, timeWindow: 10f);

        spawnPoint = transform.position;

        surfaceCheckCooldown = new Cooldown();

        // Initial orbit angle around a target, wrapped into 0..360 degrees; CalculateTargetAngle
        // returns its input unless a subclass overrides it.
        randomAngle = CalculateTargetAngle(0f);
        randomAngle = Mathf.Repeat(randomAngle, 360f);
        yawSinOffset = Random.Range(0f, 360f);
        angleChangeTime = Random.Range(angleRefreshMinInterval, angleRefreshMaxInterval);
        
        dontCalculateNewPathFor = new Cooldown();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Leaves the character list joined in OnStartClient and the active skinwalker list, then
        // stops the think coroutine and any scheduled coroutines.
        GameData.RemoveCharacter(this);
        TryUtils.Try(() => MapThinkBase.activeSkinwalkers.Remove(this));

        StopAllCoroutines();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Seeds the move data from the spawn transform so that the first snapshot, used as both
        // the last and the current one, matches where the object appears.
        data.position = transform.position;
        data.groundPosition = transform.position;
        data.yaw = transform.eulerAngles.y;

        GameData.AddCharacter(this);

        lastSyncData = new PlayerSyncData(default, data, null);
        currentSyncData = lastSyncData;

        anims.Initialize(this, config);
        
        // Only the server runs the think loop; the enumerator is kept so Die can stop that exact
        // coroutine.
        if (isServer)
        {
            thinkRoutine = Think();
            StartCoroutine(thinkRoutine);
        }
    }

    public void SetLifetime(float lifetime)
    {
        lifetimeLeft = lifetime;
    }

    void Update()
    {
        if (isServer)
        {
            // Below y = -50 the body is teleported to OnFallenUnderMap (the spawn point by
            // default) unless noclip is on. The controller is disabled during the move because an
            // enabled CharacterController can override a direct transform.position change.
            if (transform.position.y < -50f && !data.noclip)
            {
                bool wasEnabled = cc.enabled;

                cc.enabled = false;
                transform.position = OnFallenUnderMap();
                cc.enabled = wasEnabled;
            }

            // Velocity changes only on think ticks but is applied every frame, scaled by
            // deltaTime, so motion stays smooth between ticks.
            cc.Move(data.velocityXZ.AsOfY(data.velocityY) * Time.deltaTime);
            data.position = transform.position;

            // Position in the frame of the last recorded ground pose: standing 2 units east of a
            // platform origin that is rotated 90 degrees about Y gives (0, 0, 2).
            data.groundPosition = lastGroundPosition.HasValue
                ? Quaternion.Inverse(lastGroundRotation.Value) * (data.position - lastGroundPosition.Value)
                : data.position;
        }
        
        // With THINK_TIME 0.2, t is 0.5 when 0.1 s have passed since a snapshot. Vector3.Lerp
        // clamps t at 1, so if the next snapshot is late, the body holds at the latest one.
        lerpTimer += Time.deltaTime;
        float t = lerpTimer / THINK_TIME;
        anims.Interpolate(lastSyncData, currentSyncData, t);

        // Clients rebuild position from snapshots; while constrained they skip this step and
        // UpdateConstraint places the body instead.
        if (!isServer && !data.isConstrainted)
        {
            // On a moving ground the interpolation happens in ground-local space and is then
            // mapped through the ground's live pose, so the body rides the platform between
            // snapshots.
            if (data.currentGround != null)
            {
                transform.position = data.currentGround.GroundPosition + data.currentGround.GroundRotation *
                                     Vector3.Lerp(lastSyncData.groundPos, currentSyncData.groundPos, t);
            }
            else transform.position = Vector3.Lerp(lastSyncData.pos, currentSyncData.pos, t);
        }
        
        UpdateScript();
    }
    
    void LateUpdate()
    {
        // Runs after Update so that the constraint placement overrides this frame's movement and
        // interpolation.
        UpdateConstraint();
    }

    void UpdateConstraint()
    {
        if (!data.isConstrainted || constrainer == null)
            return;

        var constrainerTransform = constrainer.ConstraintTransform;

        const float stopSmoothenAfter = 0.3f;
        // For the first 0.3 s of a constraint, the body eases toward the target by deltaTime * 15
        // per frame (about 25% of the gap at 60 fps); after that it snaps to the target every
        // frame.
        if (Time.time - constraintStartTime > stopSmoothenAfter)
            transform.position = constrainerTransform.position;
        else transform.position = Vector3.Lerp(transform.position, constrainerTransform.position, Time.deltaTime * 15f);

        // Keeps the move data in line with the pinned position for the next snapshot and for the
        // ground-relative calculations.
        data.position = transform.position;
    }

    protected virtual Vector3 OnFallenUnderMap()
    {
        return spawnPoint;
    }
    
    IEnumerator Think()
    {
        // The wait comes before the work, so the first decision is made THINK_TIME seconds after
        // the coroutine starts.
        while (!noAI)
        {
            yield return new WaitForSeconds(THINK_TIME);

            // After EndLifetime, the character dies by the vent path once it is within 1 unit of
            // its destination (squared distance under 1).
            if (onMyWayToKillMyself)
            {
                if ((targetPos.Value - transform.position).sqrMagnitude < 1f)
                {
                    data.velocityXZ = Vector3.zero;
                    Die(true, DeathType.Silent);
                    yield break;
                }
            }

            ThinkBehaviour();
            // The snapshot is broadcast after the decision, so clients always receive the state
            // this tick produced.
            SyncState(THINK_TIME);
        }
    }

    private void ThinkBehaviour()
    {
        // Counts down by THINK_TIME. EndLifetime fires only on the tick that crosses zero: with
        // THINK_TIME 0.2, going from 0.1 to -0.1 triggers it, and later ticks don't.
        if (lifetimeLeft != -1f)
        {
            lifetimeLeft -= THINK_TIME;

            if (lifetimeLeft <= 0f && lifetimeLeft + THINK_TIME > 0f)
            {
                EndLifetime(null);
            }
        }
        
        PlayerInput input = new PlayerInput();

        rotationMultiplier = Mathf.PingPong(Time.time, 1.5f) + 0.2f;
        // Normal lets the subclass fill the input. GoToSomething leaves the input empty except for
        // noEmotes, so movement then comes from targetPos through CalculateMoveDirection.
        switch (state)
        {
            case SkinwalkerState.Normal:
                NormalState(ref input);
                break;
            case SkinwalkerState.GoToSomething:
                input.noEmotes = true;
                break;
        }

        // A running emote is stopped only when the input forbids emotes. A new emote starts when
        // one is requested, using toolSwitchIndex as the emote index.
        if (anims.IsEmoting)
        {
            if (input.noEmotes)
            {
                StopEmoting();
            }
        }
        else if (!input.noEmotes && input.emote)
        {
            ActionTracker.RecordEmoteStart();
            
            int emoteIndex = input.toolSwitchIndex;
            GameData.OnStartedEmoting?.Invoke(this, emoteIndex);
            StartEmotingRpc(emoteIndex);
        }
        
        // Crouching is forced off while swimming.
        bool crouch = input.crouch;
        if (data.isSwimming)
            crouch = false;
        
        data.isCrouching = crouch;

        if (data.isCrouching)
        {
            ActionTracker.RecordCrouch();
        }

        data.pitch += input.camY;
        data.yaw += input.camX;
        
        // While drunk, yaw and pitch drift, and the x and z input is overwritten by slow sine and
        // cosine values, replacing the subclass's own movement input for that time.
        if (isDrunk)
        {
            data.yaw += Mathf.Sin(Time.time * 0.5f) * THINK_TIME * 70f;
            data.pitch += Mathf.Cos(Time.time) * THINK_TIME * 15f;
            input.x = Mathf.Sin(Time.time * 2f);
            input.z = Mathf.Cos(Time.time * 2f) * 0.3f;
        }
        
        // Compares the pitch with and without this tick's camY; a sign change means the pitch
        // crossed zero, and that is recorded as a nod.
        if (Mathf.Sign(data.pitch - input.camY) != Mathf.Sign(data.pitch))
        {
            ActionTracker.RecordNod();
        }

        Vector3 moveDirection;

        // A constrained character gets no movement, gravity, grounding or swim update; its
        // position comes from UpdateConstraint.
        if (!data.isConstrainted)
        {
            float distanceToTarget = 0f;
            moveDirection = CalculateMoveDirection(input, ref distanceToTarget);
            
            Vector3 targetVelocity = moveDirection;
            float targetMoveSpeed = config.baseMoveSpeed;
            // Crouching halves the target speed.
            if (data.isCrouching)
                targetMoveSpeed *= 0.5f;
            targetVelocity *= targetMoveSpeed;

            float acceleration, deceleration;
            // A forced acceleration of 0, set by GetPushedByForceOnServer, freezes horizontal
            // velocity at the pushed value until it is cleared.
            if (data.forcedAcceleration.HasValue)
            {
                acceleration = data.forcedAcceleration.Value;
                deceleration = data.forcedAcceleration.Value;
            }
            else
            {
                if (data.isGrounded)
                {
                    acceleration = config.groundedAcceleration;
                    deceleration = config.groundedDeceleration;
                }
                else
                {
                    acceleration = config.airAcceleration;
                    deceleration = config.airDeceleration;
                }
            }

            if (!input.noXZVelocityChange)
            {
                // Each tick, velocity closes a fraction acceleration * THINK_TIME of the gap to
                // the target velocity: with acceleration 4 and THINK_TIME 0.2, 80% of the gap
                // closes. Deceleration is used when there is no move direction.
                data.velocityXZ += (moveDirection.sqrMagnitude > 0f ? acceleration : deceleration) * THINK_TIME *
                                   (targetVelocity - data.velocityXZ);
            }

            bool before = data.isGrounded;
            // The ground is probed only while the character is not rising, so a jump or knockback
            // isn't cancelled by the sphere still touching the floor on the first tick.
            if (data.velocityY <= 0f)
            {
                data.isGrounded =
                    Physics.CheckSphere(groundCheckTransform.position, groundCheckRadius, LayerManager.PlayerGroundLayer,
                        QueryTriggerInteraction.Ignore);
            }
                

            if (!data.isGrounded)
            {
                data.velocityY += Physics.gravity.y * config.gravityMultiplier * THINK_TIME;
            }
            else
            {
                // A grounded character keeps the fixed config.groundedYVelocity instead of
                // building up gravity.
                data.velocityY = config.groundedYVelocity;

                if (input.jump)
                {
                    ActionTracker.RecordJump();
                    // sqrt(-2 * g * h * m) is the launch speed needed to reach jumpHeight under
                    // scaled gravity: g = -9.81, h = 1 and m = 1 give about 4.43.
                    data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * config.jumpHeight * config.gravityMultiplier);
                    data.isGrounded = false;

                    if (anims.IsEmoting)
                    {
                        StopEmoting();
                    }
                }
            }

            bool wasSwimming = data.isSwimming;
            
            // Swimming depends on whether the horizontal position projects onto water; the water
            // height is passed to this type's ITelvivanCharacter Swim implementation.
            if (SeagateThink.ProjectPointOnWater(Position.WithoutYAxis(), out var yVal))
            {
                ((ITelvivanCharacter) this).Swim(input, yVal, THINK_TIME);
            }
            else
            {
                data.isSwimming = false;
            }
            
            if (wasSwimming != data.isSwimming)
                OnSwimmingChanged();
            
            // On landing the step offset is restored, and in the air it is zero.
            if (before != data.isGrounded)
            {
                OnGroundedChanged();
                if (data.isGrounded)
                {
                    cc.stepOffset = defaultSlopeHeight;
                }
                else
                {
                    cc.stepOffset = 0f;
                }
            }
        }
        else moveDirection = Vector3.zero;

        // An emote ends once the body has moved more than 1 unit horizontally (squared distance
        // over 1) from where it started, measured in ground-local space.
        if (anims.IsEmoting && (anims.EmoteStartPoint - data.groundPosition).WithoutYAxisSqrMgntd() > 1f)
        {
            StopEmoting();
        }
        
        // Speed as a fraction of base speed; SyncState uses it to scale footstep timing.
        data.normalizedSpeed = data.velocityXZ.magnitude / config.baseMoveSpeed;

        Vector3 lookRotationEuler = Vector3.zero;
        if (TargetPlayer != null)
        {
            lookRotationEuler =
                Quaternion.LookRotation(TargetPlayer.Position - transform.position).eulerAngles;
        }
        
        // Turns toward the move direction, otherwise toward the target player, otherwise holds its
        // heading. The step per tick is THINK_TIME * rotateTowardsTargetSpeed *
        // rotationMultiplier, which is 6 to 51 degrees with the default values.
        if (!input.lockYaw && !ForceLockYaw)
        {
            float targetYaw;
            if (moveDirection.sqrMagnitude > 0f)
            {
                targetYaw = Quaternion.LookRotation(moveDirection).eulerAngles.y;
            }
            else if (TargetPlayer != null)
            {
                targetYaw = lookRotationEuler.y;
            }
            else targetYaw = data.yaw;
            
            data.yaw = Mathf.MoveTowardsAngle(data.yaw, targetYaw, THINK_TIME * rotateTowardsTargetSpeed * rotationMultiplier);
        }

        // Pitch eases toward looking at the target player, or toward level when there is none, at
        // resetPitchSpeed degrees per second, and stays just inside straight up and straight down.
        data.pitch = Mathf.MoveTowardsAngle(data.pitch, lookRotationEuler.x, THINK_TIME * resetPitchSpeed);
        data.pitch = Mathf.Clamp(data.pitch, -89.99f, 89.99f);
        data.yaw = data.yaw.NormalizeAngle();
        
        HandleItems(ref input);

        lastSyncData = currentSyncData;
        float yAxis = data.yaw;
        // The cosine sway of up to 15 degrees goes only into the broadcast snapshot; yaw is
        // restored right after, so steering is not affected.
        if (!input.lockYaw && !data.isConstrainted)
            data.yaw = ((data.yaw + Mathf.Cos(Time.time + yawSinOffset) * 15f)).NormalizeAngle();
        
        currentSyncData = new PlayerSyncData(input, data, itemData);
        data.yaw = yAxis;
        
        anims.SetData(currentSyncData);
        // The server resets interpolation too, because it animates between its own snapshots.
        lerpTimer = 0f;
        
        ThinkScript();
        lastInput = input;
    }

    protected virtual void OnGroundedChanged() { }
    protected virtual void OnSwimmingChanged() { }

    /// <summary>
    /// A forced item from the input replaces itemData and returns true; otherwise the current item
    /// stays as it is.
    /// </summary>
    protected virtual bool HandleItems(ref PlayerInput input)
    {
        if (input.forceItem != null)
        {
            itemData = input.forceItem;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts the end-of-life walk. A repeated call does nothing, and the target player is dropped
    /// through ChangeState.
    /// </summary>
    public void EndLifetime(Vector3? forceTargetPosition = null)
    {
        if (onMyWayToKillMyself)
            return;

        lifetimeLeft = -2f;

        onMyWayToKillMyself = true;
        // Fallback that removes the character after 30 s even if it never reaches its destination.
        TryUtils.InvokeIn(this, 30f, () => Die(true, DeathType.Silent));
                
        ChangeState(SkinwalkerState.GoToSomething);

        if (forceTargetPosition.HasValue)
        {
            targetPos = forceTargetPosition;
            return;
        }
        
        // Without a forced destination, the nearest vent is the goal; if there is no vent, the
        // character dies at once.
        if (StaticInstance<VentManager>.Instance.GetVentClosestToPosition(transform.position, false, out var target))
        {
            targetPos = target.pos;
        }
        else Die(true, DeathType.Silent);
    }

    /// <summary>
    /// Manual input wins over everything else, an emote stands still, and otherwise the character
    /// walks a navmesh path toward targetPos or, failing that, the target player. The result is a
    /// horizontal direction of length at most 1.
    /// </summary>
    protected virtual Vector3 CalculateMoveDirection(PlayerInput input, ref float distanceToTarget)
    {
        Vector3 moveDirection;
        
        if (input.x != 0f || input.z != 0f)
        {
            // manual movement

            Quaternion playerYawRotation = Quaternion.Euler(0f, data.yaw, 0f);
            Vector3 forwardDir = playerYawRotation * Vector3.forward;
            Vector3 rightDir = playerYawRotation * Vector3.right;

            moveDirection = input.x * rightDir + input.z * forwardDir;
            // Diagonal input such as x = 1, z = 1 has length 1.41 and is normalised to 1; smaller
            // inputs keep their length.
            if (moveDirection.sqrMagnitude > 1f)
                moveDirection.Normalize();
        }
        else if (anims.IsEmoting)
        {
            moveDirection = Vector3.zero;
        }
        else if (targetPos != null || (TargetPlayer != null && !DontGoToPlayer))
        {
            // A set destination takes precedence over the target player and uses a 0.4 unit
            // approach distance instead of stoppingDistance.
            bool whateverThisIsIDontKnow = targetPos != null;
            
            float targetDistance = whateverThisIsIDontKnow ? 0.4f : stoppingDistance;
            Vector3 pos = whateverThisIsIDontKnow ? TargetWorldPosition : TargetPlayer.Position;

            if (!dontCalculateNewPathFor.InCooldown())
            {
                if (!whateverThisIsIDontKnow)
                {
                    // "pivot" around the player while going towards it
                    angleChangeTimer += THINK_TIME;
                    // Every angleRefreshMinInterval to angleRefreshMaxInterval seconds (2 to 5 s
                    // by default), a new orbit angle is drawn from the player's facing, so the
                    // approach point shifts around them.
                    if (angleChangeTimer > angleChangeTime)
                    {
                        angleChangeTimer = 0f;
                        angleChangeTime = Random.Range(angleRefreshMinInterval, angleRefreshMaxInterval);
                        randomAngle = CalculateTargetAngle(Quaternion.LookRotation(TargetPlayer.Forward).eulerAngles.y).NormalizeAngle();
                    }
                }

                bool onMyWayToKillMyselfFailed = false;

                // Aims at a navmesh point within 3 units of the goal offset by
                // MathUtils.Direction(randomAngle) times targetDistance. Setting pathIndex to 1
                // skips corner 0, which is the start position.
                if (NavMesh.SamplePosition(pos + MathUtils.Direction(randomAngle) * targetDistance, out var navMeshHitAlt, 3f,
                        NavMeshQueryFilterManager.HumanoidFilter))
                {
                    if (!NavMesh.CalculatePath(transform.position, navMeshHitAlt.position,
                            NavMeshQueryFilterManager.HumanoidFilter, path))
                    {
                        onMyWayToKillMyselfFailed = true;
                    }
                    
                    pathIndex = 1;
                }
                else onMyWayToKillMyselfFailed = true;
                        
                // Failing to sample or to find a path is fatal only while heading to the lifetime
                // destination; otherwise the previous path stays in use.
                if (onMyWayToKillMyselfFailed && onMyWayToKillMyself)
                {
                    Die(true, DeathType.Silent);
                    return Vector3.zero;
                }
            }

            var cornersLength = path.GetCornersNonAlloc(pathCached);
            
            // "follow" logic
            if (cornersLength > 2)
            {
                Vector3 targetVector;

                // On a moving ground, both the character position and the cached corners are
                // converted to ground-local space before they are compared.
                if (isTargetPosGroundPosition && ActiveCurrentGround != null)
                {
                    targetVector = ActiveCurrentGround.WorldToGround(Position);
                    ActiveCurrentGround.WorldToGroundBatch(pathCached, cornersLength);
                }
                else
                    targetVector = Position;
                
                // Follows the cached corners from the position in the same space; pathIndex and
                // distanceToTarget are passed by reference for the helper to update.
                moveDirection = EntityUtils.GetNextPathDirection(targetVector, pathCached, targetDistance, cornersLength, ref pathIndex, ref distanceToTarget);
            }
            else // we are close enough!!!!
            {
                // With two or fewer corners, the character steers straight at the goal on the flat
                // plane.
                Vector3 from = whateverThisIsIDontKnow ? pos : TargetPlayer.Position;
                Vector3 distance = (from - transform.position).WithoutYAxis();
                float magnitude = distance.magnitude;
                
                if (magnitude > targetDistance)
                {
                    moveDirection = distance.normalized;
                    float speed = THINK_TIME * config.baseMoveSpeed;
                    // Within one tick's travel at base speed, the direction is shortened: base
                    // speed 5 and THINK_TIME 0.2 give 1 unit, so 0.6 units left yields a 0.6-long
                    // vector, which means 60% of the target speed.
                    if (magnitude < speed)
                        moveDirection = distance / speed;
                }
                else
                    moveDirection = Vector3.zero;
            }

            Debug.DrawRay(transform.position, moveDirection, Color.cyan, THINK_TIME);
        }
        else moveDirection = Vector3.zero;

        return moveDirection;
    }

    public virtual void SetCustomBehaviour(RandomInputBehaviour behaviour)
    {
        // Resetting the change timer also clears IsRunningAway.
        behaviourChangeTimer = 0f;
        currentBehaviour = behaviour;
        if (currentBehaviour != null)
        {
            // A reused behaviour instance gets a chance to reset itself against the current move
            // data.
            currentBehaviour.Reuse(data);
        }
    }

    /// <summary>
    /// Called by subclasses during input building; it passes the time accumulated since the
    /// behaviour started and drops the behaviour on the tick it reports completion.
    /// </summary>
    protected void UpdateCurrentBehaviour(ref PlayerInput input)
    {
        if (DontUpdateBehaviour || currentBehaviour == null)
            return;

        behaviourTimer += THINK_TIME;
        if (currentBehaviour.Update(behaviourTimer, ref input, data))
        {
            OnBehaviourFinished();
            behaviourTimer = 0f;
            currentBehaviour = null;
        }
    }

    protected virtual void OnBehaviourFinished()
    {
    }

    /// <summary>
    /// Hook for choosing the orbit angle around a target from the player's yaw; the default keeps
    /// that yaw.
    /// </summary>
    protected virtual float CalculateTargetAngle(float angle)
    {
        return angle;
    }

    public void ChangeState(SkinwalkerState state)
    {
        // Once the lifetime has ended (0 or -2 after EndLifetime), only GoToSomething is accepted,
        // so nothing can pull the character off its way out.
        if (lifetimeLeft != -1f && lifetimeLeft <= 0f && state != SkinwalkerState.GoToSomething)
        {
            return;
        }

        if (state != SkinwalkerState.Normal) switch (state)
        {
            case SkinwalkerState.GoToSomething:
                // Dropping the target player makes CalculateMoveDirection steer to targetPos
                // instead.
                TargetPlayer = null;
                break;
        }

        this.state = state;
    }

    void SyncState(float deltaTime)
    {
        // Every think ends with an unreliable snapshot to all clients, then footstep handling.
        ServerToAllClientsRpc(currentSyncData);

        // A change in grounding plays one footstep (skipped for the very first change) and returns
        // before the step timer is advanced.
        if (lastGrounded != data.isGrounded)
        {
            if (ignoreFirstGroundedSound)
            {
                PlayFootstepSoundRpc(data.surface);
            }
            
            ignoreFirstGroundedSound = true;
            lastGrounded = data.isGrounded;
            return;
        }

        // Below 10% of base speed, no footsteps are counted.
        if (data.normalizedSpeed < 0.1f)
        {
            return;
        }
        
        // when in slow motion the speed of the enemy will be high...
        // so as a fix i'll just do that:
        float finalStepRate = stepRate / data.normalizedSpeed;
        
        // attempt to play sound
        stepTimer += deltaTime;
        // The interval shrinks as speed rises: a stepRate of 0.35 at half speed gives 0.7 s. The
        // timer advances only by THINK_TIME per tick, so steps land on think ticks, and
        // subtracting the interval carries the remainder over.
        if (stepTimer >= finalStepRate)
        {
            stepTimer -= finalStepRate;
            if (data.isGrounded)
            {
                if (!data.isCrouching)
                {
                    PlayFootstepSoundRpc(data.surface);
                }
            }
        }

        lastGrounded = data.isGrounded;
    }

    [ClientRpc]
    void PlayFootstepSoundRpc(SurfaceType surfaceType)
    {
        // A local player flagged as small also gets a slight camera shake at each step.
        if (PlayerController.PlayerClient.Enabled)
        {
            if (PlayerController.PlayerClient.Value.data.isSmall)
            {
                CameraBasics.ShakeOnce(transform.position, 0.1f, 1f);
            }
        }

        TelvivanSoundManager.SM.PlayStepSound(footstepSource, surfaceType);
    }
    
    [ClientRpc(channel = Channels.Unreliable)]
    void ServerToAllClientsRpc(PlayerSyncData data)
    {
        // Sent every think on the unreliable channel, so a lost snapshot is simply replaced by the
        // next one. The host returns here because it already holds the data.
        if (isServer) return;

        lastSyncData = currentSyncData;
        currentSyncData = data;
        this.data.ApplySyncData(data);
        anims.SetData(data);
        lerpTimer = 0f;
    }

    [ClientRpc]
    protected void StartEmotingRpc(int emoteIndex)
    {
        Debug.Log("emote baslar!");
        anims.StartEmoting(emoteIndex);

        // The emote origin is stored in the frame of the last ground pose, matching the
        // groundPosition that ThinkBehaviour compares it with.
        if (lastGroundPosition.HasValue)
        {
            var difference = data.position - lastGroundPosition.Value;
            anims.EmoteStartPoint = Quaternion.Inverse(lastGroundRotation.Value) * difference;
        }
    }

    /// <summary>
    /// Stops the emote on the server first, then on remote clients; the RPC returns early on the
    /// host.
    /// </summary>
    protected void StopEmoting()
    {
        ActionTracker.RecordEmoteEnd();
        
        GameData.OnStoppedEmoting?.Invoke(this);
        anims.StopEmoting();
        _StopEmotingRpc();
    }

    [ClientRpc]
    void _StopEmotingRpc()
    {
        if (isServer) return;
        anims.StopEmoting();
    }

    protected virtual bool IsTargettableBySkinwalker(PlayerController player)
    {
        return !player.IsNotPlayable;
    }

    public override void OnGameIsGonnaEnd()
    {
        if (!NetworkServer.active)
            return;
        
        EndLifetime(null);
    }

    public bool CanInteract(PlayerController player)
    {
        return true;
    }

    public void OnStartedLooking(PlayerController player)
    {
    }

    public void OnStoppedLooking()
    {
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return false;
    }

    public void Interact(PlayerController interactingPlayerWhichIsUs)
    {
        // Runs on the interacting client and asks the server for a flat push of 5 units per second
        // away from that player.
        var delta = transform.position - interactingPlayerWhichIsUs.transform.position;
        delta.y = 0f;
        GetPushedBitchCmd(interactingPlayerWhichIsUs, delta.normalized * 5f);
    }

    /// <summary>
    /// Callable from any client. The sent force is discarded and recomputed on the server from the
    /// two positions. Nothing happens if this character is airborne or the pusher is small.
    /// </summary>
    [Command(requiresAuthority = false)]
    void GetPushedBitchCmd(PlayerController pusher, Vector3 force)
    {
        if (!data.isGrounded || pusher.data.isSmall)
        {
            return;
        }
        
        var delta = transform.position - pusher.transform.position;
        delta.y = 0f;
        force = delta.normalized * 5f;
        
        GameData.OnPushed?.Invoke(pusher, this);
        pusher.PlayPushAnimationRpc();
        
        GetPushedByCharacterOnServer(pusher, force);
    }

    /// <summary>
    /// Counts the push, lets the subclass react, breaks any constraint and emote, and then applies
    /// the knockback with the default lift and the 0.5 s freeze.
    /// </summary>
    public void GetPushedByCharacterOnServer(ITelvivanCharacter pusher, Vector3 force)
    {
        pushedAmount++;

        OnPushedByCharacter(pusher, force);

        if (Constrainer != null)
            Constrainer.ForceStopOccupying(this);
        
        if (anims.IsEmoting)
        {
            StopEmoting();
        }
        
        GetPushedByForceOnServer(force, null, null);
        
    }

    protected virtual void OnPushedByCharacter(ITelvivanCharacter pusher, Vector3 force)
    {
        
    }

    public void ForceMove(Vector3 couldntMove)
    {
        // Moves the controller directly, outside the think loop's velocity.
        cc.Move(couldntMove);
    }

    [ClientRpc]
    public void PlayPushAnimationRpc()
    {
        anims.PlayPushAnimation();
        SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position + new Vector3(0f, 0.5f, 0f), 11, 1f, 1f, 24f));
    }

    public void SetGroundCollision(bool state)
    {
        try
        {
            HasGroundCollision = state;
            // When ground collision is off, the controller excludes the ground layer; 0 excludes
            // nothing.
            cc.excludeLayers = state ? 0 : LayerManager.GroundLayer;
        }
        catch
        {
            // don't throw for a while
        }
    }

    #region Damage Handling
    public bool TakeDamageOnServer(in DamageContext context)
    {
        // Only the server applies damage, and a dead character ignores further hits.
        if (!isServer || IsDead) return false;

        if (context.damageType == DamageType.Bottle && !IsDead)
        {
            // A bottle knocks the character back at 3 units per second away from the impact,
            // adding a jump-height hop when the hit lands below 0.9 units above the feet.
            data.velocityXZ = -(context.position - data.position).normalized * 3f;
            if (context.position.y < Position.y + 0.9f)
            {
                data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * config.jumpHeight * config.gravityMultiplier);
                data.isGrounded = false;
            }
        }

        Health -= context.damage;
        // Clients receive the clamped health and the context to play effects.
        TakeDamageRpc(Health, context);

        if (IsDead)
        {
            // Damage deaths skip the vent animation and use the context's death type for sound.
            Die(false, context.deathType);
        }

        return true;
    }

    [ClientRpc]
    void TakeDamageRpc(int newHealth, DamageContext context)
    {
        if (!isServer)
            Health = newHealth;

        if (context.damageType == DamageType.Bottle && !IsDead)
        {
            // Only a surviving bottle hit makes the character drunk, on every machine.
            OnGotDrunk();
        }

        if (context.damageType == DamageType.Turret)
        {
            StaticInstance<BloodManager>.Instance.SpawnBloodExplosion(context.position, context.normal);
            StaticInstance<BloodManager>.Instance.SpawnGib(context.position);
        }
    }

    protected virtual void OnGotDrunk()
    {
        // Drunk lasts 5 s; a new hit schedules another reset without cancelling the earlier one.
        isDrunk = true;
        TryUtils.InvokeIn(this, 5f, () => isDrunk = false);
    }
    #endregion

    /// <summary>
    /// Stops thinking, then destroys the object, playing a 3D sound unless the death is silent.
    /// Explotano uses sound index 24 and other types use 10.
    /// </summary>
    void Die(bool wentToVent, DeathType deathType)
    {
        StopCoroutine(thinkRoutine);

        Action finishDeath = () =>
        {
            if (deathType != DeathType.Silent)
            {
                int soundIndex = deathType == DeathType.Explotano ? 24 : 10;
                NetworkServer.SendToReady(new Audio3DMessage(transform.position, soundIndex, 1f, 1f, 24f));
            }
            NetworkServer.Destroy(gameObject);
        };

        if (wentToVent)
        {
            // Clearing the behaviour and the target lets the vent animation play for 1 s before
            // the object is destroyed.
            currentBehaviour = null;
            TargetPlayer = null;

            PlayVentAnimationRpc();
            TryUtils.InvokeIn(this, 1f, finishDeath);
            return;
        }

        finishDeath();
    }

    [ClientRpc]
    void PlayVentAnimationRpc()
    {
        anims.PlayVentAnimation();
    }

    #region Other Inputs
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (!isServer)
            return;
        
        if (surfaceCheckCooldown.InCooldown())
            return;
        
        // Only hits while moving downward (y below -0.3) identify the surface underfoot, and that
        // is sampled at most every 2 s.
        if (hit.moveDirection.y < -0.3f)
        {
            surfaceCheckCooldown.SetCooldown(2f);
            var surface = hit.collider.GetComponentInParent<Surface>();
            if (surface != null)
            {
                data.surface = surface.GetSurfaceType();
            }
        }
    }
    #endregion
    
    public static float GenerateRandomPitch(float biasFactor = 30f)
    {
        float u1 = Random.value; //we need to see 2 variables [0,1] range
        float u2 = Random.value;
        
        // Box-Muller: u1 and u2 give one standard normal sample. With the default bias of 30,
        // about 95% of pitches fall within ±60 degrees, and the result is clamped to ±90.
        float result = Mathf.Sqrt(-2.0f * Mathf.Log(u1)) * Mathf.Sin(2.0f * Mathf.PI * u2);
        return Mathf.Clamp(result * biasFactor, -90f, 90f);
    }

    #region Move With Ground

    public HashSet<MoveWithGround> CurrentGrounds => allCurrentGrounds;

    private readonly HashSet<MoveWithGround> allCurrentGrounds = new HashSet<MoveWithGround>();

    /// <summary>
    /// Picks the highest-priority ground in the set, but keeps the current ground unless it is
    /// gone, missing from the set, or strictly outranked; an equal priority never causes a switch.
    /// </summary>
    public void ThinkActiveGround()
    {
        MoveWithGround newActiveGround = null;
        int maxPriority = int.MinValue;
        
        foreach (var ground in CurrentGrounds)
        {
            if (ground.Priority > maxPriority)
            {
                newActiveGround = ground;
                maxPriority = ground.Priority;
            }
        }

        if(newActiveGround == null || data.currentGround == null || !CurrentGrounds.Contains(data.currentGround) || maxPriority > data.currentGround.Priority)
            ActiveCurrentGround = newActiveGround;
    }
    
    public MoveWithGround ActiveCurrentGround
    {
        get => data.currentGround;
        set
        {
            // Only the server changes the active ground; clients receive it through the move data
            // in snapshots.
            if (isServer)
            {
                if (value == null)
                {
                    lastGroundPosition = null;
                    lastGroundRotation = null;
                }
                else
                {
                    // Records the starting pose so the next UpdateCurrentMovingGroundPosition can
                    // compute how far the ground moved.
                    lastGroundPosition = value.GroundPosition;
                    lastGroundRotation = value.GroundRotation;
                }

                data.currentGround = value;
                OnMovingGroundChanged(value);
            }
        }
    }
    
    public event Action<IMoveWithGround> ForceEndMovingWithGround;
    public virtual void OnMovingGroundChanged(MoveWithGround ground)
    {
    }

    /// <summary>
    /// Carries the character with its active ground. If the ground turns 90 degrees about Y with
    /// the character 2 units east of its origin, the offset (2, 0, 0) becomes (0, 0, -2), the
    /// controller moves by the difference, and yaw gains 90.
    /// </summary>
    public void UpdateCurrentMovingGroundPosition(MoveWithGround ground, Vector3 groundPosition,
        Quaternion groundRotation)
    {
        // Updates from any other ground are ignored.
        if (ActiveCurrentGround != ground) return;

        if (isServer)
        {
            Quaternion delta = groundRotation * Quaternion.Inverse(lastGroundRotation.Value);
            Vector3 mod = transform.position - lastGroundPosition.Value;
            Vector3 mod2 = delta * mod;

            Vector3 tPos = groundPosition + mod2;
            Vector3 distance = tPos - transform.position;
        
            cc.Move(distance);
        
            data.yaw = (data.yaw + delta.eulerAngles.y).NormalizeAngle();
        }
        
        // The pose is updated on clients too; StartEmotingRpc reads it there.
        lastGroundPosition = groundPosition;
        lastGroundRotation = groundRotation;
    }
    #endregion
    
    /// <summary>
    /// While on a moving ground, a world-space target is converted to ground-local space, so the
    /// destination moves with the platform.
    /// </summary>
    public void SetTargetPosition(Vector3? targetPosition = null, bool isTargetPosGroundPosition = false)
    {
        if (targetPosition.HasValue && !isTargetPosGroundPosition && ActiveCurrentGround != null)
        {
            targetPosition = ActiveCurrentGround.WorldToGround(targetPosition.Value);
            isTargetPosGroundPosition = true;
        }

        targetPos = targetPosition;
        this.isTargetPosGroundPosition = isTargetPosGroundPosition;
    }

    public virtual void StartRitual(PlayerController chosenOne)
    {
        anims.StartRitual(chosenOne);
    }

    public virtual void StopRitual()
    {
        anims.StopRitual();
    }

    #region IBoxable

    /// <summary>
    /// The y value is treated as a height for the launch formula and raised to at least jumpHeight;
    /// a flat camera forward therefore gives a normal jump-height hop with horizontal speed equal
    /// to power.
    /// </summary>
    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        Vector3 targetVelocity = cameraForward * power;
        targetVelocity.y = Mathf.Max(config.jumpHeight, targetVelocity.y);

        data.velocityXZ = targetVelocity.WithoutYAxis();
        data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * targetVelocity.y * config.gravityMultiplier);
        data.isGrounded = false;
    }
    #endregion

    /// <summary>
    /// Pushes the target 5 units per second away on the flat plane and resets this character's own
    /// push count.
    /// </summary>
    protected void PushCharacter(ITelvivanCharacter target)
    {
        PlayPushAnimationRpc();
        
        var distance = (target.Position - Position).WithoutYAxis();
        GameData.OnPushed?.Invoke(this, target);
        target.GetPushedByCharacterOnServer(this, distance.normalized * 5f);

        pushedAmount = 0;
    }

    #region ITelvivanCharacter

    public virtual void AddVoiceFilter(VoiceFilter filter)
    {
    }

    public virtual void RemoveVoiceFilter(VoiceFilter filter)
    {
    }

    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        // An explosion is handled as ordinary damage built from its position and force.
        var context = DamageContext.CreateFromExplosion(position, force);
        return TakeDamageOnServer(context);
    }

    public void GetPushedByForceOnServer(Vector3 force, float? yVelocity, float? accelTime)
    {
        // An acceleration of 0 freezes horizontal velocity at the push until the scheduled reset
        // restores the configured rates.
        data.forcedAcceleration = 0f;
        
        data.velocityXZ = force;
        // Without an explicit yVelocity, the push also launches the character to jumpHeight.
        data.velocityY = yVelocity ?? Mathf.Sqrt(Physics.gravity.y * -2f * config.jumpHeight * config.gravityMultiplier);
        data.isGrounded = false;

        if (Constrainer != null)
            Constrainer.ForceStopOccupying(this);
        
        // A dead character keeps the velocity but gets no reset scheduled.
        if (IsDead)
            return;
        
        // accelTime defaults to 0.5 s of frozen acceleration.
        float timeLimit = accelTime ?? 0.5f;
        TryUtils.InvokeIn(this, timeLimit, () =>
        {
            data.forcedAcceleration = null;
        });
    }

    #endregion

    #region IBoomarangable

    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
    {
        if (!NetworkServer.active)
            return false;
        
        var pos = transform.position;
        var delta = (pos - checkPosition).WithoutYAxis();
        var normal = delta.normalized;
        
        // A boomerang hit deals 75 damage at the check position, with a horizontal normal pointing
        // away from it.
        var context = new DamageContext
        {
            position = checkPosition,
            normal = normal,
            damage = 75,
            force = 5f,
            damageType = DamageType.Boomerang
        };
        
        TakeDamageOnServer(context);

        // Knockback of 15 units per second along that normal follows the damage, even if the hit
        // was lethal.
        GetPushedByForceOnServer(normal * 15f, null, null);
        
        return true;
    }

    #endregion
    
    public enum SkinwalkerState
    {
        Normal,
        GoToSomething
    }
    
    /// <summary>
    /// Immutable bundle of jump, crouch, nod and general bias weights together with the behaviour
    /// they belong to.
    /// </summary>
    public readonly struct BehaviourBiases
    {
        public readonly float jumpBias;
        public readonly float crouchBias;
        public readonly float nodBias;
        public readonly float generalBias;
        public readonly RandomInputBehaviour behaviour;

        public BehaviourBiases(float jumpBias, float crouchBias, float nodBias, float generalBias,
            RandomInputBehaviour behaviour)
        {
            this.jumpBias = jumpBias;
            this.crouchBias = crouchBias;
            this.nodBias = nodBias;
            this.generalBias = generalBias;
            this.behaviour = behaviour;
        }
    }

    public enum TargetSelectionType
    {
        LeastParanoid,
        Loneliest
    }

    // return false if continue, return true if finished
    public abstract class RandomInputBehaviour
    {
        /// <summary>
        /// timePassed is the behaviourTimer accumulated since the behaviour was assigned;
        /// implementations change input in place and may read the move data.
        /// </summary>
        public abstract bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data);
        /// <summary>
        /// Called by SetCustomBehaviour whenever an instance is assigned, so a reused behaviour can
        /// reset itself.
        /// </summary>
        public virtual void Reuse(PlayerMoveData data) { }
    }
}
