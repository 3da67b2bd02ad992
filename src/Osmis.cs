/*
 * Drives a networked monster whose decisions run on the server. OnStartServer starts Think, which
 * every 0.2 s builds up stalk time from the players the head can see, runs the current state's
 * step when no routine coroutine is registered, and sends a snapshot to clients. Longer actions
 * such as patrolling, grabbing, turning and falling are coroutines started through PlayCoroutine.
 * Each routine clears currentRoutine and data.routine itself when it finishes, which lets
 * ThinkBehaviour run again. Movement is either path following, where ThinkBehaviour turns the next
 * NavMesh corner into data.velocity for Update to apply, or MoveToRoutine, which moves the
 * CharacterController directly each frame. Clients interpolate between the last two snapshots and
 * switch chase and drag music, which is coordinated across all instances through a static
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

[SelectionBase]
public class Osmis : ZortageneMonster, IPowerCutoffable, IDamagable, IBoomerangable, IBoxable, IExplodable
{
	/// <summary>
	/// Think interval in seconds. Update divides by it to interpolate between snapshots, which
	/// arrive at this rate, and PlayAnimationRpc uses it as the crossfade length.
	/// </summary>
	private const float THINK_TIME = 0.2f;
	/// <summary>
	/// Static, so every instance's Think loop shares one wait object instead of creating a new one
	/// each tick.
	/// </summary>
	private static readonly WaitForSeconds THINK_WAITER = new WaitForSeconds(THINK_TIME);

	/// <summary>
	/// Think checks this before each pass and leaves its loop once it is true; sound reactions are
	/// also ignored while it is set.
	/// </summary>
	public bool noAI = false;
	/// <summary>
	/// After each patrol point is reached, Patrol waits a random time between the min and max
	/// interval. The wait happens with probability checkpointWaitChance, so 0.5 means about every
	/// second point.
	/// </summary>
	[SerializeField, Space] private float checkpointWaitMinInterval = 10f;
	[SerializeField] private float checkpointWaitMaxInterval = 20f;
	[SerializeField, Range(0, 1)] private float checkpointWaitChance = .5f;

	[SerializeField, Space] private float moveSpeedPatrol = 5f;
	/// <summary>
	/// Scaled once in Awake by WorldServer.ChaosValue_1_2 and used as the walking speed of the drag
	/// in Grab.
	/// </summary>
	[SerializeField] private float moveSpeedDragging = 5f;
	/// <summary>
	/// Base reach used at several scales. With 0.5: BringDown triggers within 1.5 (×3), a grab
	/// starts within 0.35 (×0.7), the grab hit check uses 0.5, and BringDown pushes players within
	/// 2 (×4).
	/// </summary>
	[SerializeField, Space] private float grabAttackDistance = 0.5f;
	/// <summary>
	/// Wind-up between starting the grab animation and checking for a hit, in both Grab and
	/// BringDown.
	/// </summary>
	[SerializeField] private float grabReadyTime = 0.8f;
	/// <summary>
	/// How long the caught player is held before the drag begins. GetGrabbedRpc also receives
	/// grabDuration + 1.8, which covers the 1.3 s swing and the 0.5 s pause that follow.
	/// </summary>
	[SerializeField] private float grabDuration = 0.4f;
	/// <summary>
	/// Distance from the player that the monster closes to by the end of the swing-around in Grab.
	/// </summary>
	[SerializeField] private float grabDistance = 0.5f;

    /// <summary>
    /// If set, OnStartServer turns its active children's positions into the patrol route.
    /// </summary>
    [SerializeField] private Transform patrolParentAtStart;

	/// <summary>
	/// Only this child is visibly rotated. Awake resets the root rotation to identity and keeps the
	/// yaw in data.yRot.
	/// </summary>
	[SerializeField] private Transform rotationTransform;
	[SerializeField] private Transform dragTransform;
    [SerializeField] private Animator anim;
	[SerializeField] private Transform headTransform;
	[SerializeField] private Transform attackPoint;

	[SerializeField, Space] private AudioSource source;
	[SerializeField] private AudioSource constantSource;
	/// <summary>
	/// Indexed by the byte value of OsmisSound, so the array order must follow that enum.
	/// </summary>
	[SerializeField, LabeledArray(typeof(OsmisSound))] private AudioClip[] clips;
    [SerializeField] private AudioClip patrolClip;
    [SerializeField] private AudioClip runClip;

    [SerializeField, Space] private AudioSource musicSource;
    [SerializeField] private VolumeMultiplier musicVolume;
    [SerializeField] private AudioClip piperMusicClip;
    [SerializeField] private AudioClip chaseMusicClip;
    [SerializeField] private AudioClip dragMusicClip;

    [SerializeField] private ParticleSystem hitParticle;

    //--------------

    private readonly Vector3[] pathCached = new Vector3[24];
    /// <summary>
    /// Set to 5 s in OnStartServer. While it runs, BeforeThink, sound reactions and Fall all return
    /// early.
    /// </summary>
    private Cooldown dahaYeniSpawnOldukAmkCooldown;
    /// <summary>
    /// Limits surface lookups in OnControllerColliderHit to one every 2 s.
    /// </summary>
    private Cooldown surfaceCheckCooldown;
    private CharacterController cc;
    /// <summary>
    /// Shared movement and state record. Awake hands it to OsmisAnimationEvents, and on the server
    /// Update applies its velocity every frame.
    /// </summary>
    public OsmisMoveData data;

    public Transform DragTransfrom => dragTransform;
    /// <summary>
    /// Derived from data.yRot rather than the transform, because the root rotation stays at
    /// identity.
    /// </summary>
    public Vector3 Forward => MathUtils.Direction(data.yRot);

    /// <summary>
    /// Fixed values: the monster has no health and never counts as dead. Hits are turned into falls
    /// or turns instead of damage.
    /// </summary>
    public int Health => 0;
    public bool IsDead => false;
    public bool ConsideredExplodable => true;
    public Vector3 FeetPosition => transform.position;

    /// <summary>
    /// Switches vision and alertness between two presets. With power on the monster sees to 22
    /// instead of 7, uses a width of 72.4 instead of 45, and needs stalk time above 3 instead of
    /// 2.5 before it starts chasing.
    /// </summary>
    public void SetPowerState(bool powerOn)
    {
        if (powerOn)
        {
            seeRange = 22;
            seeWidth = 72.4f;
            sensitivityTowardsPlayers = 3f;
        }
        else
        {
            seeRange = 7;
            seeWidth = 45;
            sensitivityTowardsPlayers = 2.5f;
        }
    }

    /// <summary>
    /// The player being chased, grabbed or dragged. Entering Patrol clears it, and Grab overwrites
    /// it with whichever player the hit check finds.
    /// </summary>
    private PlayerController target;
    /// <summary>
    /// Reused path object created in OnStartServer. MoveTo reads its corners even when sampling or
    /// calculation fails, so the last calculated corners are read again in that case.
    /// </summary>
    private NavMeshPath path;
    /// <summary>
    /// The two newest snapshots. Update interpolates the visible yaw, and on clients the position,
    /// from the first to the second.
    /// </summary>
    private OsmisSyncData lastSyncData, currentSyncData;
    /// <summary>
    /// Time since the newest snapshot; reset to 0 whenever one is applied.
    /// </summary>
    private float lerpTimer = 0f;

    /// <summary>
    /// Patrol point positions and the index of the point currently walked to or from.
    /// </summary>
    private Vector3[] currentPatrolRoute;
    private int patrolPathIndex = 0;

    /// <summary>
    /// Next corner in pathCached that FollowPath walks toward. When it is at or beyond pathLength
    /// there is no path to follow.
    /// </summary>
    [SerializeField, ShowOnly] private int followPathIndex = 0;
    [SerializeField, ShowOnly] private int pathLength = 0;


    private static readonly int HASH_SLOW_IDLE = Animator.StringToHash("SlowIdle");
    private static readonly int HASH_PATROL_WAIT = Animator.StringToHash("PatrolWait");
    private static readonly int HASH_SLOW_WALK = Animator.StringToHash("SlowWalk");
    private static readonly int HASH_TURN = Animator.StringToHash("Turn");
    private static readonly int HASH_GRAB = Animator.StringToHash("Grab");
    private static readonly int HASH_GRABREADY = Animator.StringToHash("GrabReady");
    private static readonly int HASH_GRABRUN = Animator.StringToHash("GrabRun");
    private static readonly int HASH_RUN = Animator.StringToHash("Run");
    private static readonly int HASH_FALL = Animator.StringToHash("Fall");

    private int seeRange;
    private float seeWidth;
    private float sensitivityTowardsPlayers;
    /// <summary>
    /// True from a successful grab hit until the kill finishes or LeaveGrabbedTarget runs. While
    /// true, BeforeThink and sound reactions do nothing.
    /// </summary>
    private bool grabbedTarget = false;

    /// <summary>
    /// Set to 11.5 s when a fall starts, so a new fall is refused until 7.5 s after the 4 s fall
    /// routine ends.
    /// </summary>
    private Cooldown fallCooldown;

    /// <summary>
    /// Static, so shared by all instances in this process. A true value marks the instance whose
    /// chase or drag music counts as playing; OnDestroy removes the entry.
    /// </summary>
    public static readonly Dictionary<Osmis, bool> musicPlayingOsmises = new Dictionary<Osmis, bool>();

    /// <summary>
    /// Only active children are used, in the order ChildrenActive returns them.
    /// </summary>
    public void SetPatrolPath(Transform patrolPathParent)
    {
        this.currentPatrolRoute = patrolPathParent.ChildrenActive().Select(x => x.position).ToArray();
    }

    private bool _isStopped = false;
    private int currentStopHash = 0;
    private int currentMoveHash = 0;
    /// <summary>
    /// Picks the idle or the moving animation for the current locomotion set, which
    /// ChangeState(Chase) switches to run and wait.
    /// </summary>
    private int currentLocomotionHash => _isStopped ? currentStopHash : currentMoveHash;

    /// <summary>
    /// The setter sends an animation RPC only when the value changes, so FollowPath can write it
    /// every tick without restarting the crossfade.
    /// </summary>
    private bool isStopped
    {
        get
        {
            return _isStopped;
        }
        set
        {
            if (_isStopped == value)
                return;

            _isStopped = value;
            PlayAnimationRpc(currentLocomotionHash);
        }
    }
    /// <summary>
    /// currentRoutine is the registered top-level routine, which blocks ThinkBehaviour.
    /// _moveRoutine is the nested MoveToRoutine that a routine is waiting on.
    /// </summary>
    private IEnumerator currentRoutine, _moveRoutine;
    /// <summary>
    /// Assigning stops the previous nested walk first, so setting null simply halts any
    /// MoveToRoutine in progress. MoveToRoutine clears the backing field itself when it ends.
    /// </summary>
    private IEnumerator moveRoutine
    {
        get
        {
            return _moveRoutine;
        }
        set
        {
            if (_moveRoutine != null)
                StopCoroutine(_moveRoutine);

            _moveRoutine = value;
        }
    }

    /// <summary>
    /// Seconds spent in chase or stalking without sight of a player. CantChase gives up once this
    /// passes 2; sight, a heard player footstep and state changes reset it.
    /// </summary>
    [SerializeField] private float haventFoundTargetFor = 0f;
    /// <summary>
    /// Grows only in CantChaseBecauseSafe while the target is safe, and returns the monster to
    /// Patrol after 6 s. MoveTo resets it when the sampled end lies within 0.1 of the requested
    /// point.
    /// </summary>
    [SerializeField] private float couldntCalculatePathFor = 0f;

    /// <summary>
    /// Started at 5 s by a sound-triggered or hit-triggered turn. While it runs, sounds lead
    /// straight to a walk instead of a turn first.
    /// </summary>
    private Cooldown turnReactCooldown;

    /// <summary>
    /// While it runs, BeforeThink skips vision. It is set to 3 s at start and 2.5 s on entering
    /// Patrol, and cleared by CheckBackRoutine.
    /// </summary>
    private Cooldown stalkCooldown;
    /// <summary>
    /// Accumulated stalk time per seen player. Entries only grow until ChangeState(Patrol) or
    /// ChangeState(Chase) clears them.
    /// </summary>
    private Dictionary<PlayerController, float> stalkingPlayersFor;
    /// <summary>
    /// Position the server puts the monster back to after it falls below y = -50.
    /// </summary>
    private Vector3 spawnPoint;

    #region Lifecycle

    /// <summary>
    /// Runs on every peer. The initial yaw must be read from the transform before the rotation is
    /// reset, or it would be lost.
    /// </summary>
    private void Awake()
    {
        moveSpeedDragging *= WorldServer.ChaosValue_1_2;

        spawnPoint = transform.position;
        GameData.AddExplotanable(this);
        GetComponentInChildren<OsmisAnimationEvents>().Initialize(data);

        data.yRot = transform.eulerAngles.y;
        transform.rotation = Quaternion.identity;

        cc = GetComponent<CharacterController>();
    }

    /// <summary>
    /// Creates the server-only cooldowns, path and dictionary that the AI methods depend on, so
    /// those methods only work on the server.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();

        // Grace period after spawning during which the monster ignores sight, sound and falls.
        dahaYeniSpawnOldukAmkCooldown = new Cooldown();
        dahaYeniSpawnOldukAmkCooldown.SetCooldown(5f);
        fallCooldown = new Cooldown();
        path = new NavMeshPath();
        stalkingPlayersFor = new Dictionary<PlayerController, float>();

        WorldServer.OnSoundHeard += WorldServer_OnSoundHeard;
        ZortageneLight.PowerCutoffs.Add(this);
        SetPowerState(ZortageneLight.PowerStatus);

        surfaceCheckCooldown = new Cooldown();

        stalkCooldown = new Cooldown();
        stalkCooldown.SetCooldown(3f);

		turnReactCooldown = new Cooldown();

		// The route must be set before ChangeState(Patrol) below, because that starts
		// PatrolToClosestPoint, which reads currentPatrolRoute at once.
		if (patrolParentAtStart != null)
		{
			SetPatrolPath(patrolParentAtStart);
		}

        PlayAnimationRpc(HASH_SLOW_WALK);
        ChangeState(OsmisState.Patrol);
        StartCoroutine(Think());
    }

    /// <summary>
    /// Seeds both snapshots with the current pose, so interpolation on clients starts here rather
    /// than from a default origin of zero.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();
        lastSyncData = new OsmisSyncData(transform.position, transform.eulerAngles.y, data.state, data.surface, null);
        currentSyncData = lastSyncData;
    }

    /// <summary>
    /// Leaves the static registries, the static event and the music dictionary joined in Awake and
    /// OnStartServer, so they keep no reference to the destroyed monster.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameData.RemoveExplotanable(this);
        musicPlayingOsmises.Remove(this);
        WorldServer.OnSoundHeard -= WorldServer_OnSoundHeard;
        ZortageneLight.PowerCutoffs.Remove(this);
    }

    private void Update()
    {
        if (isServer)
        {
            // The controller is disabled around the teleport because an enabled
            // CharacterController would override the direct position change. Its previous enabled
            // state is then restored.
            if (transform.position.y < -50)
            {
                bool pls1 = cc.enabled;
                cc.enabled = false;
                transform.position = spawnPoint;
                cc.enabled = pls1;
            }
            // Applies the velocity ThinkBehaviour last computed, including its constant -2
            // downward part, every frame.
            cc.Move(data.velocity * Time.deltaTime);
        }


        lerpTimer += Time.deltaTime;
        // For example, 0.1 s after a snapshot alpha is 0.5, which is halfway. Lerp and LerpAngle
        // clamp alpha above 1, so a late snapshot leaves the monster holding the newest pose.
        var alpha = lerpTimer / THINK_TIME;
        Interpolate(lastSyncData, currentSyncData, alpha);
        if (!isServer)
            transform.position = Vector3.Lerp(lastSyncData.origin, currentSyncData.origin, alpha);

    }

    #endregion

    #region Routine

    /// <summary>
    /// Each pass waits first, then updates stalking, then runs the state step only when no routine
    /// is registered. A snapshot is sent on every pass.
    /// </summary>
    private IEnumerator Think()
	{
		while (!noAI)
		{
			yield return THINK_WAITER;

			BeforeThink(THINK_TIME);

			if (currentRoutine == null)
				ThinkBehaviour(THINK_TIME);

			SetStateOnServer(THINK_TIME);
		}
	}

    /// <summary>
    /// Builds stalk time from visible players and escalates from Stalking to Chase. It is skipped
    /// while grabbing, during the spawn grace, during Attack or Fall routines, in Chase or
    /// Dragging, and while stalkCooldown runs.
    /// </summary>
    private void BeforeThink(float deltaTime)
    {
		if (grabbedTarget) return;
        if (dahaYeniSpawnOldukAmkCooldown.InCooldown()) return;

		switch (data.routine)
        {
            case OsmisRoutine.Attack:
			case OsmisRoutine.Fall:
				return;
        }

        switch (data.state)
        {
            case OsmisState.Chase:
			case OsmisState.Dragging:
                return;
        }

		if (stalkCooldown.InCooldown())
		{
			return;
		}

		// Read before this tick's additions, so a value of 0 means this is the first tick anyone
		// has been noticed.
		var maxStalkCost = stalkingPlayersFor.Count > 0 ? stalkingPlayersFor.Max(x => x.Value) : 0;

		var isAnyPlayerVisible = false;
		foreach (var player in EntityUtils.GetPlayersThatCanBeSeen(headTransform.position, headTransform.forward, seeWidth, seeRange, proximityAwareness: 5, dontCareAboutPitch: false, EntityUtils.IsTargettableRuleEnemyDefault))
		{
			if (((ITelvivanCharacter)player).IsSafe) continue;
			isAnyPlayerVisible = true;

			if (!stalkingPlayersFor.ContainsKey(player)) stalkingPlayersFor.Add(player, 0);

			// Players in front gain faster. Straight ahead the factor is 1, while beside or behind
			// it is floored at 0.4. With stealthiness 1 a player straight ahead gains 0.2 per tick
			// and passes 3 after 16 ticks; one behind gains 0.08 per tick and needs 38.
			var leaningTowards = Mathf.Max(0.4f, Vector3.Dot(Forward, MathUtils.WithoutYAxis(player.Position - transform.position).normalized));
			stalkingPlayersFor[player] += deltaTime * leaningTowards * player.GetStealthiness(headTransform.position, seeRange);
		}

		var (stalker, time) = GetHighestStalkTime();
		if (time != 0f)
		{
			// Stalking is entered only once per stalk, on the tick when the first time is
			// recorded.
			if (maxStalkCost == 0f)
			{
				ChangeState(OsmisState.Stalking);
			}

			var dir = MathUtils.WithoutYAxis(stalker.Position - transform.position).normalized;
			// Turns toward the player with the most stalk time at 40 degrees per second, which is
			// 8 degrees per tick.
			data.yRot = Mathf.MoveTowardsAngle(data.yRot, MathUtils.CalculateYAngle(dir), deltaTime * 40f);

			// With nobody visible this tick, the unseen time grows; past 2 s CantChase sends the
			// monster back to Patrol.
			if (!isAnyPlayerVisible && CantChase(deltaTime)) return;

			if (time > sensitivityTowardsPlayers)
			{
				target = stalker;
				ChangeState(OsmisState.Chase);
			}
		}
	}

    [SerializeField] private bool dontStopThisWalkToTheSound = false;

    [SerializeField] float interestedInSound = 0f;
    /// <summary>
    /// Inside this method data is the heard sound record, and the monster's own state is this.data.
    /// </summary>
    private void WorldServer_OnSoundHeard(EnemyHearableSoundData data)
    {
        if (noAI) return;
		if (grabbedTarget) return;
        if (dahaYeniSpawnOldukAmkCooldown.InCooldown()) return;

        if (this.data.state == OsmisState.Dragging) return;

        switch (this.data.routine)
        {
            case OsmisRoutine.Attack:
			case OsmisRoutine.Fall:
				return;
        }

        // The last argument is a squared range, so sounds are heard up to 24 away.
        if (!WorldServer.CanHearThat(NoiseListener.MONSTER, transform.position, data, 24f * 24f)) return;
        
        float dist = (data.position - transform.position).magnitude;
		// distPercent is 1 at the sound and 0 at 24 away, so the multiplier runs from 10 down to
		// 1. For example, at 12 away it is 0.5 and the multiplier is 5.5.
		float distPercent = 1f - dist / 24f;
		float multiplier = Mathf.Lerp(1f, 10f, distPercent);

		// Only a frequency of exactly 0.08 keeps its raw amplitude; any other sound counts with
		// amplitude of at least 1.
		float amplitude = data.frequency == 0.08f ? data.amplitude : Mathf.Max(data.amplitude, 1);

		// Interest only accumulates. For example, frequency 0.5 with amplitude 1 heard from 12
		// away adds 2.75, which triggers a reaction and leaves 0.75 after the 2 is subtracted
		// below.
		interestedInSound += data.frequency * amplitude * multiplier;

		if (interestedInSound >= 2f)
		{
            if (this.data.state == OsmisState.Chase)
            {
                // During a chase, sounds only steer the monster while the target is out of sight.
                // A player footstep also resets the give-up timer.
                if (haventFoundTargetFor > 0) //it hasn't actually seen the player with its eyes
                {
                    if (data.source == NoiseSource.PLAYER && data.frequency == WorldServer.FREQ_FOOTSTEP)
                    {
                        haventFoundTargetFor = 0f; //it hears the step!!!
                    }
                    MoveTo(data.position);
                }
			}
			else
			{
				// Set during the faster variant of WalkToSound. New sounds then still use up
				// interest but do not redirect the monster.
				if (!dontStopThisWalkToTheSound)
				{
					// The monster turns to look first only if no turn happened in the last 5 s,
					// the sound is more than 3.6 away (distPercent below 0.85), and ground does
					// not block the line from the head to just above the sound.
					if (!turnReactCooldown.InCooldown() && distPercent < 0.85f && !Physics.Linecast(headTransform.position, data.position + new Vector3(0f, THINK_TIME, 0f), LayerManager.GroundLayer))
					{
						// Stops any nested walk so the turn is not fought by MoveToRoutine
						// rotating the monster.
						moveRoutine = null;
						turnReactCooldown.SetCooldown(5f);
						PlayCoroutine(OsmisRoutine.Turn, CheckBackRoutine(data.position, false, OnComplete: () =>
						{
							// After the turn, the monster either walks to the sound or, with even
							// odds, waits 2 s. It then returns to Patrol unless a chase or another
							// routine has started in the meantime.
							if (UnityEngine.Random.value > 0.5f)
							{
								ChangeState(OsmisState.CheckOutSound);
								PlayCoroutine(OsmisRoutine.CheckOutSound, WalkToSound(data.position));
							}
							else
							{
							TryUtils.InvokeIn(this, 2f, () =>
                                {
                                    if (target == null || (this.data.state != OsmisState.Chase && this.data.routine == OsmisRoutine.None))
                                    {
                                        ChangeState(OsmisState.Patrol);
                                    }
                                });
							}
						}));
					}
					else
					{
						ChangeState(OsmisState.CheckOutSound);
						PlayCoroutine(OsmisRoutine.CheckOutSound, WalkToSound(data.position));
					}
				}
			}
			// Subtracting rather than resetting keeps any excess interest for the next sound.
			interestedInSound -= 2;
        }
    }

    /// <summary>
    /// Runs only when no routine is registered. Patrol starts a Patrol routine, Chase repaths
    /// toward the target, and CheckOutSound with no routine left means the walk has ended. Stalking
    /// and other states fall to speed 0. The velocity is the direction from FollowPath times the
    /// state's speed, plus -2 downward.
    /// </summary>
    private void ThinkBehaviour(float deltaTime)
    {
        float moveSpeed;
        switch (data.state)
        {
            case OsmisState.Patrol:
                moveSpeed = moveSpeedPatrol;
                // PatrolState starts MoveToRoutine at once, and that begins with StopMoving.
                // FollowPath below therefore finds no path, and the velocity is only the downward
                // part.
                PatrolState();
                break;
            case OsmisState.Dragging:
                moveSpeed = moveSpeedDragging;
                break;
            case OsmisState.Chase:
                // Chase speed is fixed here and does not follow moveSpeedPatrol.
                moveSpeed = 5f;
                ChaseState(deltaTime);
                break;
            case OsmisState.CheckOutSound:
				ChangeState(OsmisState.Patrol);
                return;
            default:
                moveSpeed = 0f;
                break;
        }

        FollowPath();

        Debug.DrawRay(transform.position, data.wishDirection, Color.cyan, deltaTime);
        
        Vector3 velocity = data.wishDirection * moveSpeed + new Vector3(0, -2f, 0f);
        data.velocity = velocity;
    }

    /// <summary>
    /// Advances at most one corner per tick. A corner counts as reached inside a horizontal squared
    /// distance of 0.8, about 0.89 units. Passing the last corner stops the monster and raises
    /// OnPathComplete.
    /// </summary>
    private void FollowPath()
    {
        if (followPathIndex >= pathLength)
        {
            data.wishDirection = Vector3.zero;
            return;
        }

        try
        {
            var diff = MathUtils.WithoutYAxis(pathCached[followPathIndex] - transform.position);
            if (diff.sqrMagnitude < .8f)
            {
                followPathIndex++;
                if (followPathIndex >= pathLength)
                {
                    isStopped = true;
                    data.wishDirection = Vector3.zero;
                    OnPathComplete?.Invoke();
                    return;
                }
                diff = MathUtils.WithoutYAxis(pathCached[followPathIndex] - transform.position);
            }

            isStopped = false;

            var dir = diff.normalized;

            float targetYaw = MathUtils.CalculateYAngle(dir);
            // Yaw snaps straight to the walk direction with no turn rate. While dragging it is
            // turned 180 degrees so the monster faces away from where it walks.
            data.yRot = Mathf.Repeat(data.IsMovingBackwards ? targetYaw + 180 : targetYaw, 360);
            data.wishDirection = dir;
        }
        catch
        {
            data.wishDirection = Vector3.zero;
        } 
    }

    /// <summary>
    /// Raised only from FollowPath, when the last corner is reached.
    /// </summary>
    public event Action OnPathComplete;

    private void PatrolState()
    {
        PlayCoroutine(OsmisRoutine.Patrol, Patrol());
    }

    /// <summary>
    /// Order matters. A target that can no longer be targeted is first checked for safety, then
    /// counts toward giving up. A safe target is not pursued and only runs the 6 s safe timer. A
    /// target more than 1.1 above the monster within reach gets BringDown. A close target whose
    /// remaining path is shorter than the grab reach gets Grab. Otherwise the monster repaths
    /// toward the target while it is visible.
    /// </summary>
    private void ChaseState(float deltaTime)
    {
        if (!EntityUtils.IsTargettablePlayer(target))
        {
            if (CantChaseBecauseSafe(deltaTime)) return;
            CantChase(deltaTime);
            return;
        }
        if (CantChaseBecauseSafe(deltaTime))
        {
            return;
        }

        if (((ITelvivanCharacter)target).InReachOf(transform.position, grabAttackDistance * 3) && target.Position.y > transform.position.y + 1.1f)
        {
            PlayCoroutine(OsmisRoutine.BringDown, BringDown());
            return;
        }

        // With the default 0.5, the target must be within 0.35 and the remaining path shorter than
        // 0.5.
        if (((ITelvivanCharacter)target).InReachOf(transform.position, grabAttackDistance * .7f) && EntityUtils.GetDistanceToPointOnPath(transform.position, pathCached, followPathIndex, pathLength) < grabAttackDistance)
        {
            PlayCoroutine(OsmisRoutine.Attack, Grab());
            return;
        }

        // Chase sight uses a proximity awareness of 15, where stalking in BeforeThink uses 5.
        if (EntityUtils.HasLineOfSightToPosition(headTransform.position, headTransform.forward, target.DefaultHeadHeight, seeWidth, seeRange, proximityAwareness: 15, dontCareAboutPitch: false))
        {
            haventFoundTargetFor = 0f;
            MoveTo(target.Position);
        }
        else
        {
            // Out of sight, the monster keeps walking its last path and only starts giving up once
            // that path has ended.
            if (isStopped)
            {
                if (CantChase(deltaTime)) return;
            }
        }
    }

    /// <summary>
    /// Applies each state's side effects and then stores the state, so code inside the switch still
    /// sees the old data.state. CheckOutSound only stores the state. Chase expects target to be set
    /// beforehand, as BeforeThink does.
    /// </summary>
    private void ChangeState(OsmisState state)
    {
        switch (state)
        {
            case OsmisState.Patrol:
                dontStopThisWalkToTheSound = false;
                stalkingPlayersFor.Clear();
                stalkCooldown.SetCooldown(2.5f);
                target = null;
                // This also replaces any registered routine. Routines that call
                // ChangeState(Patrol) clear currentRoutine first, so they are not stopped by this
                // call.
                PlayCoroutine(OsmisRoutine.Patrol, PatrolToClosestPoint());
                break;
            case OsmisState.Chase:
                couldntCalculatePathFor = 0f;
                stalkingPlayersFor.Clear();
                haventFoundTargetFor = 0f;
                currentMoveHash = HASH_RUN;
				currentStopHash = HASH_PATROL_WAIT;
                PlayAnimationRpc(currentLocomotionHash);
                if (currentRoutine != null)
                    StopCoroutine(currentRoutine);
                currentRoutine = null;
                moveRoutine = null;
                data.routine = OsmisRoutine.None;
                if (EntityUtils.IsTargettablePlayer(target))
                {
                    // Entering a chase costs the target 15 sanity and paths straight to them.
                    target.Syncer.Sanity -= 15;
                    MoveTo(target.Position);
                }
                break;
            case OsmisState.Dragging:
                PlayAnimationRpc(HASH_GRABRUN);
                break;
            case OsmisState.Stalking:
                haventFoundTargetFor = 0f;
                if (currentRoutine != null)
                    StopCoroutine(currentRoutine);
                currentRoutine = null;
                moveRoutine = null;
                data.routine = OsmisRoutine.None;
                data.wishDirection = Vector3.zero;
                data.velocity = Vector3.zero;
                PlayAnimationRpc(HASH_PATROL_WAIT);
                break;
        }

        data.state = state;
    }

    /// <summary>
    /// Stops only the previously registered routine. The nested walk is managed through
    /// moveRoutine, which is why callers such as Fall clear moveRoutine themselves. The returned
    /// Coroutine lets WalkToSound wait on the new routine.
    /// </summary>
    private Coroutine PlayCoroutine(OsmisRoutine routine, IEnumerator enumerator)
    {
        if (currentRoutine != null)
            StopCoroutine(currentRoutine);

        data.routine = routine;
        currentRoutine = enumerator;
        return StartCoroutine(currentRoutine);
    }

    #endregion

    #region Movement

    /// <summary>
    /// With playAnimation false, only the backing field is set and no animation RPC is sent.
    /// Callers use this when they play their own animation right after.
    /// </summary>
    private void StopMoving(bool playAnimation)
    {
        this.followPathIndex = 0;
        this.pathLength = 0;
        this.data.wishDirection = Vector3.zero;
        this.data.velocity = Vector3.zero;
        if (playAnimation)
            isStopped = true;
        else
            _isStopped = true;
    }

    /// <summary>
    /// Both ends are snapped to the NavMesh within maxDistance. Corner 0 is the start position, so
    /// following begins at index 1. If either sample fails, followPathIndex is left as it was.
    /// </summary>
    private void MoveTo(Vector3 target, float maxDistance = 3f)
    {
        if (NavMesh.SamplePosition(transform.position, out NavMeshHit navMeshFrom, maxDistance, NavMeshQueryFilterManager.DexterFilter))
        {
            if (NavMesh.SamplePosition(target, out NavMeshHit navMeshTo, maxDistance, NavMeshQueryFilterManager.DexterFilter))
            {
                if (NavMesh.CalculatePath(navMeshFrom.position, navMeshTo.position, NavMeshQueryFilterManager.DexterFilter, path))
                {
                    if ((navMeshTo.position - target).sqrMagnitude < .01f)
                        couldntCalculatePathFor = 0f;
                }
                followPathIndex = 1;
            }
        }
        pathLength = path.GetCornersNonAlloc(pathCached);
    }

    /// <summary>
    /// Walks a path frame by frame by moving the controller directly, turning at rotationSpeed
    /// degrees per second. It reports true on arrival or false when sampling or path calculation
    /// fails. It starts with StopMoving, so ThinkBehaviour's path following has nothing left to
    /// drive.
    /// </summary>
    private IEnumerator MoveToRoutine(Vector3 target, float moveSpeed, float maxDistance = 3f, float rotationSpeed = 50f, Action<bool> OnPathComplete = null)
    {
        StopMoving(playAnimation: false);

        if (!NavMesh.SamplePosition(transform.position, out NavMeshHit from, maxDistance, NavMeshQueryFilterManager.DexterFilter))
        {
            OnPathComplete?.Invoke(false);
            _moveRoutine = null;
            yield break;
        }

        var toPos = from.position;
        if (!NavMesh.SamplePosition(target, out NavMeshHit to, maxDistance, NavMeshQueryFilterManager.DexterFilter))
        {
            OnPathComplete?.Invoke(false);
			_moveRoutine = null;
            yield break;
        }
        if (!NavMesh.CalculatePath(toPos, to.position, NavMeshQueryFilterManager.DexterFilter, path))
        {
            OnPathComplete?.Invoke(false);
			_moveRoutine = null;
            yield break;
        }

        int pointCount = path.GetCornersNonAlloc(pathCached);
        int targetCornerIndex = 1;

        float timePassed = 0f;
        float estimateTimeToReach = EstimateTimeToReach(MathUtils.WithoutYAxis(pathCached[targetCornerIndex] - transform.position));
        while (targetCornerIndex < pointCount)
        {
            timePassed += Time.deltaTime;
            // Stuck handling: a corner not reached within its straight-line travel time plus 5 s
            // is teleported to. For example, a corner 10 away at speed 5 has an estimate of 2 s,
            // so the jump happens after 7 s.
            if (timePassed >= estimateTimeToReach + 5f)
            {
                cc.enabled = false;
                transform.position = pathCached[targetCornerIndex];
                cc.enabled = true;
                GetNextTarget();
                continue;
            }
            Vector3 diff = MathUtils.WithoutYAxis(pathCached[targetCornerIndex] - transform.position);
            Vector3 diffNorm = diff.normalized;

            if (diff.sqrMagnitude < .8f)
            {
                GetNextTarget();
                continue;
            }

            float targetYaw = MathUtils.CalculateYAngle(diffNorm);
            data.yRot = Mathf.MoveTowardsAngle(data.yRot, Mathf.Repeat(data.IsMovingBackwards ? targetYaw + 180 : targetYaw, 360), rotationSpeed * Time.deltaTime);

            // The step is clamped to the remaining distance so the corner is not overshot, and a
            // -2 per second downward part is added.
            cc.Move(new Vector3(0f, -2f, 0f) * Time.deltaTime + Vector3.ClampMagnitude(diff, Mathf.Min(diff.magnitude, Time.deltaTime * moveSpeed)));

            yield return null;
        }

        OnPathComplete?.Invoke(true);
        _moveRoutine = null;

        void GetNextTarget()
        {
            targetCornerIndex++;
            timePassed = 0f;
            try
            {
                // Falls back to 10 s if reading the next corner throws.
                estimateTimeToReach = EstimateTimeToReach(MathUtils.WithoutYAxis(pathCached[targetCornerIndex] - transform.position));
            }
            catch
            {
                estimateTimeToReach = 10f;
            }
        }

        float EstimateTimeToReach(Vector3 diff)
        {
            return diff.magnitude / moveSpeed;
        }
    }

    /// <summary>
    /// Used against targets standing above the monster. After the wind-up, every targettable player
    /// within 4× grab reach who is more than 0.5 higher is pushed horizontally toward the monster
    /// with strength 6. After 3 s of recovery the monster resumes the chase with a fresh sight
    /// timer.
    /// </summary>
    private IEnumerator BringDown()
    {
        StopMoving(playAnimation: false);

        target.Syncer.SetParanoidnessRpc(10);

        PlayAnimationRpc(HASH_GRAB);
        yield return new WaitForSeconds(grabReadyTime);

        PlaySoundRpc((byte)OsmisSound.catchPlayerClip);
        ShakeCameraRpc(attackPoint.position);

        foreach (var player in EntityUtils.GetTargettablePlayersInRange(attackPoint.position, grabAttackDistance * 4))
        {
            if (player.Position.y > transform.position.y + .5f)
            {
                player.GetPushedByForceOnServer((MathUtils.WithoutYAxis(transform.position - player.Position).normalized * 6));
            }
        }

        yield return new WaitForSeconds(3f);
        currentRoutine = null;
        data.routine = OsmisRoutine.None;

        PlayAnimationRpc(currentLocomotionHash);
        haventFoundTargetFor = 0f;
    }

    /// <summary>
    /// The kill sequence: wind-up, hit check, hold, a 1.3 s swing around the player, a 0.5 s pause,
    /// a backward drag, then 100 damage. After 3 s more it returns to Patrol. A miss only costs 3 s
    /// of recovery, and the monster stays in Chase.
    /// </summary>
    private IEnumerator Grab()
    {
        StopMoving(playAnimation: false);

        target.Syncer.SetParanoidnessRpc(10);

        PlayAnimationRpc(HASH_GRAB);
        yield return new WaitForSeconds(grabReadyTime);

        PlaySoundRpc((byte)OsmisSound.catchPlayerClip);
        ShakeCameraRpc(attackPoint.position);

        // The hit check replaces target with the player found in range. Ground between the monster
        // and that player, tested 0.1 above the feet, makes the grab miss.
        if (!EntityUtils.HasAnyPlayerInRange(attackPoint.position, grabAttackDistance, out target) || Physics.Linecast(transform.position + new Vector3(0, 0.1f, 0), target.Position + new Vector3(0, 0.1f, 0), LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {
            yield return new WaitForSeconds(3f);
            currentRoutine = null;
            data.routine = OsmisRoutine.None;
            PlayAnimationRpc(currentLocomotionHash);
            haventFoundTargetFor = 0f;
            yield break;
        }

        grabbedTarget = true;
		target.GetGrabbedRpc(this, grabDuration, grabDuration + 1.3f + 0.5f);

		PlayAnimationRpc(HASH_GRABREADY);
        yield return new WaitForSeconds(grabDuration);

        ChangeState(OsmisState.Dragging);

        float currentEuler = data.yRot;
        float targetLookEuler = Quaternion.LookRotation(target.Forward).eulerAngles.y;

        Vector3 diff = MathUtils.WithoutYAxis(transform.position - target.Position);
        float currentEulerToBe = Quaternion.LookRotation(diff).eulerAngles.y;
        float targetToBeEuler = Quaternion.LookRotation(-target.Forward).eulerAngles.y;

        float timePassed = 0f;
        Vector3 couldntMove = Vector3.zero;
        // timePassed reaches 1 after 1.3 s. The monster circles from its current bearing around
        // the player to the spot behind them at grabDistance, ending with the same facing as the
        // player.
        while (timePassed < 1f)
        {
            timePassed += Time.deltaTime / (1.3f);
            data.yRot = Mathf.LerpAngle(currentEuler, targetLookEuler, timePassed);
            Vector3 pos = target.Position + MathUtils.Direction(Mathf.LerpAngle(currentEulerToBe, targetToBeEuler, timePassed)) * Mathf.Lerp(diff.magnitude, grabDistance, timePassed);
            Vector3 thisMovement = MathUtils.WithoutYAxis(pos - transform.position);
            cc.Move(thisMovement + new Vector3(0f, -2f, 0f) * Time.deltaTime);

            // Whatever the controller could not achieve is applied to the player as well, so the
            // pair keep their spacing. The same offsets are summed and sent in one ForceMoveRpc
            // after the swing.
            Vector3 couldMove = MathUtils.WithoutYAxis(transform.position - pos);
            couldntMove += couldMove;
            target.ForceMove(couldMove);

            yield return null;
        }
        target.ForceMoveRpc(couldntMove);
        yield return new WaitForSeconds(.5f);



        // The drag aims 30 units behind and 5 up, with a 50 sample radius. Because the state is
        // Dragging, the walk yaw is flipped and the monster walks backwards.
        moveRoutine = MoveToRoutine(transform.position + -Forward * 30 + new Vector3(0f, 5f, 0f), moveSpeedDragging, 50f, 150f);

        yield return StartCoroutine(moveRoutine);

        PlayAnimationRpc(HASH_GRAB);
        yield return new WaitForSeconds(1.2f);

        ShakeCameraRpc(attackPoint.position);
        target.GrabEndRpc(false);
        // The drop position is set only around the damage call so that items fall at the attack
        // point.
        target.forceItemDropPosition = attackPoint.position;
        target.TakeDamageOnServer(new DamageContext()
        {
            position = attackPoint.position,
            normal = Vector3.up,
            damage = 100,
            damageType = DamageType.Osmis,
            deathType = DeathType.Normal,
            force = 2f
		});
        target.forceItemDropPosition = null;
        yield return new WaitForSeconds(3f);
        grabbedTarget = false;

        currentRoutine = null;
        data.routine = OsmisRoutine.None;
        ChangeState(OsmisState.Patrol);
    }

    /// <summary>
    /// Label of the registered coroutine. None lets ThinkBehaviour run, while Attack and Fall also
    /// block BeforeThink and sound reactions.
    /// </summary>
    public enum OsmisRoutine
    {
        None,
        Patrol,
        Attack,
        BringDown,
		Turn,
		CheckOutSound,
		Fall
	}

    /// <summary>
    /// Moves on to the next point first, wrapping around. For example, with 4 points index 3
    /// becomes 0. Clearing the routine at the end lets the next ThinkBehaviour start another leg.
    /// </summary>
    private IEnumerator Patrol()
    {
        patrolPathIndex = (patrolPathIndex + 1) % currentPatrolRoute.Length;

        PlayAnimationRpc(HASH_SLOW_WALK);
        moveRoutine = MoveToRoutine(currentPatrolRoute[patrolPathIndex], moveSpeedPatrol, 3f, 50f);
        yield return StartCoroutine(moveRoutine);

        PlayAnimationRpc(HASH_SLOW_IDLE);
        if (UnityEngine.Random.value <= checkpointWaitChance)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(checkpointWaitMinInterval, checkpointWaitMaxInterval));
        }

        currentRoutine = null;
        data.routine = OsmisRoutine.None;
    }

    /// <summary>
    /// Yaw snaps to face the point at once. The turn animation plays only when forced or when the
    /// turn exceeds 50 degrees. The routine clears stalkCooldown so vision resumes immediately, and
    /// clears itself before OnComplete so the callback can start a new routine.
    /// </summary>
    private IEnumerator CheckBackRoutine(Vector3 interestingPoint, bool forcePlayTurnAnimation, Action OnComplete = null)
    {
        float target = MathUtils.CalculateYAngle(MathUtils.WithoutYAxis(interestingPoint - transform.position).normalized);
        float diff = Mathf.DeltaAngle(target, data.yRot);
        data.yRot = target;
        if (forcePlayTurnAnimation || Mathf.Abs(diff) > 50f)
        {
			PlayAnimationRpc(HASH_TURN);
			yield return new WaitForSeconds(1.1f);
		}
		PlayAnimationRpc(HASH_SLOW_IDLE);
		stalkCooldown.SetCooldown(0f);
        yield return new WaitForSeconds(1f);
        currentRoutine = null;
        data.routine = OsmisRoutine.None;
        OnComplete?.Invoke();
    }

    private IEnumerator WalkToSound(Vector3 position)
    {
        // Even odds between a walk at twice the patrol speed, which ignores further sounds, and a
        // normal walk that can be redirected.
        if (UnityEngine.Random.value < 0.5f)
        {
            dontStopThisWalkToTheSound = true;
            PlayAnimationRpc(HASH_SLOW_WALK);
            moveRoutine = MoveToRoutine(position, 2f * moveSpeedPatrol, 3, 50);
            yield return StartCoroutine(moveRoutine);
            PlayAnimationRpc(HASH_SLOW_IDLE);
            yield return new WaitForSeconds(2f);

        }
        else
        {
            dontStopThisWalkToTheSound = false;
            PlayAnimationRpc(HASH_SLOW_WALK);
            moveRoutine = MoveToRoutine(position, moveSpeedPatrol, 3, 50);
            yield return StartCoroutine(moveRoutine);
            PlayAnimationRpc(HASH_SLOW_IDLE);
            yield return new WaitForSeconds(2f);
        }
        dontStopThisWalkToTheSound = false;

        PlayerController closestPlayer = EntityUtils.GetClosestTargettablePlayer(transform.position, EntityUtils.IsTargettableRuleEnemyDefault);

        // With 60% odds the monster then turns toward the closest targettable player, seen or not,
        // through a Turn routine registered in place of this one.
        if (UnityEngine.Random.value >= 0.4f && closestPlayer != null)
        {
            yield return PlayCoroutine(OsmisRoutine.Turn, CheckBackRoutine(closestPlayer.Position, true));
		}

        currentRoutine = null;
        data.routine = OsmisRoutine.None;
        ChangeState(OsmisState.Patrol);
    }

    /// <summary>
    /// If the monster is dragging, it stops at once. Otherwise it keeps its last velocity for 1 s
    /// before stopping, because ThinkBehaviour does not run during the Fall routine. Recovery to
    /// Patrol comes 4 s after the start.
    /// </summary>
    private IEnumerator FallRoutine()
    {
		LeaveGrabbedTarget();

		bool stopMovingImmediately = data.IsMovingBackwards;
        if (stopMovingImmediately)
            StopMoving(playAnimation: false);
        
        fallCooldown.SetCooldown(11.5f);
        PlayAnimationRpc(HASH_FALL);

        yield return new WaitForSeconds(1f);

        if (!stopMovingImmediately)
            StopMoving(playAnimation: false);

        yield return new WaitForSeconds(3f);
        currentRoutine = null;
        data.routine = OsmisRoutine.None;
        ChangeState(OsmisState.Patrol);
    }

	/// <summary>
	/// Prefers the nearest patrol point in front of the monster. When every point lies behind,
	/// First throws, and the catch falls back to the nearest point overall.
	/// </summary>
	private IEnumerator PatrolToClosestPoint()
	{
        try
        {
            patrolPathIndex = currentPatrolRoute
                .Select((x, index) => (x - transform.position, index))
                .Where(x => Vector3.Dot(x.Item1.normalized, Forward) >= 0f)
                .OrderBy(x => x.Item1.sqrMagnitude)
                .First().Item2;
        }
        catch
        {
    		Debug.Log("BUTUN PATROLLAR ARKAMDA KALDI!!!");
            patrolPathIndex = currentPatrolRoute
                .Select((x, index) => (x - transform.position, index))
                .OrderBy(x => x.Item1.sqrMagnitude)
                .First().Item2;
        }
        PlayAnimationRpc(HASH_SLOW_WALK);
        moveRoutine = MoveToRoutine(currentPatrolRoute[patrolPathIndex], moveSpeedPatrol, 3f, 50f);
        yield return StartCoroutine(moveRoutine);

        currentRoutine = null;
        data.routine = OsmisRoutine.None;
        yield break;
	}

	#endregion

	private void LeaveGrabbedTarget()
	{
		// Releases the player only if they are alive and still marked as dragged, so a finished
		// kill is not released a second time. The grab ends either way, as its routine is stopped.
		if (grabbedTarget && target != null && !target.IsDead && target.isBeingDragged.Enabled)
		{
			target.GrabEndRpc(true);
		}
		grabbedTarget = false;
	}

    /// <summary>
    /// Adds to the unseen time and returns to Patrol once it exceeds 2 s, about ten think ticks.
    /// </summary>
    private bool CantChase(float deltaTime)
    {
		haventFoundTargetFor += deltaTime;
		if (haventFoundTargetFor > 2f)
		{
			ChangeState(OsmisState.Patrol);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns false without touching the timer when the target is absent or not safe. While the
	/// target stays safe, the timer leads back to Patrol after 6 s.
	/// </summary>
	private bool CantChaseBecauseSafe(float deltaTime)
    {
		if (target == null || !((ITelvivanCharacter)target).IsSafe) return false;
		couldntCalculatePathFor += deltaTime;
		if (couldntCalculatePathFor > 6f)
		{
			ChangeState(OsmisState.Patrol);
			return true;
		}
		return false;
	}

	#region Sync

	/// <summary>
	/// Shifts the snapshots, runs the music logic locally, restarts interpolation and broadcasts.
	/// ServerToAllClientsRpc returns early on the server, so SetData is called here for the host.
	/// </summary>
	private void SetStateOnServer(float deltaTime)
    {
        lastSyncData = currentSyncData;

        currentSyncData = new OsmisSyncData(transform.position, data.yRot, data.state, data.surface, target);

        SetData(lastSyncData, currentSyncData);

        lerpTimer = 0f;

        ServerToAllClientsRpc(currentSyncData);
    }

    /// <summary>
    /// Channel 1 is Mirror's unreliable channel, so a lost snapshot is simply replaced by the next
    /// one 0.2 s later.
    /// </summary>
    [ClientRpc(channel = 1)]
    private void ServerToAllClientsRpc(OsmisSyncData data)
    {
        if (isServer)
            return;

        lastSyncData = currentSyncData;
        currentSyncData = data;

		// Surface is the only snapshot field copied into data on clients.
		this.data.surface = data.surface;
        SetData(lastSyncData, data);

        lerpTimer = 0f;
    }

    /// <summary>
    /// Runs on every client. Each call clears the hit particles. Walk and run start the matching
    /// loop on constantSource and slow idle stops it; other animations leave the loop as it is.
    /// </summary>
    [ClientRpc]
    private void PlayAnimationRpc(int animHash)
    {
        hitParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        if (animHash == HASH_GRAB)
        {
            PlaySound((byte)OsmisSound.attackClip);
            hitParticle.Play();
        }
        else if (animHash == HASH_GRABREADY)
        {
            PlaySound((byte)OsmisSound.catchReadyClip);
        }
        else if (animHash == HASH_TURN)
        {
            PlaySound((byte)OsmisSound.turnClip);
        }
        else if (animHash == HASH_SLOW_WALK)
        {
            constantSource.clip = patrolClip;
            constantSource.Play();
        }
        else if (animHash == HASH_RUN)
        {
            constantSource.clip = runClip;
            constantSource.Play();
        }
        else if (animHash == HASH_SLOW_IDLE)
        {
            constantSource.Stop();
        }
        else if (animHash == HASH_FALL)
        {
            PlaySound((byte)OsmisSound.fallClip);
        }

        anim.CrossFadeInFixedTime(animHash, THINK_TIME, 0);
    }

    private void Interpolate(OsmisSyncData lastSyncData, OsmisSyncData currentSyncData, float t)
    {
        rotationTransform.rotation = Quaternion.Euler(0f, Mathf.LerpAngle(lastSyncData.yRot, currentSyncData.yRot, t), 0f);
    }

    /// <summary>
    /// Music reacts to state transitions in a snapshot. A chase of the player in
    /// PlayerController.PlayerClient.Value starts chase music unless another instance already
    /// plays. A drag of that player silences every other instance and starts drag music after 1 s.
    /// Any other change releases this instance's claim and fades out if no claim remains.
    /// </summary>
    private void SetData(OsmisSyncData lastData, OsmisSyncData currentData)
    {
        if (lastData.state != OsmisState.Chase && currentData.state == OsmisState.Chase)
        {
            if (currentData.target == PlayerController.PlayerClient.Value)
            {
                if (!musicPlayingOsmises.Any(x => x.Value))
                    PlayMusic(chaseMusicClip, 1f);

                musicPlayingOsmises[this] = true;
                return;
            }
        }

        if (lastData.state != OsmisState.Dragging && currentData.state == OsmisState.Dragging)
        {
            if (currentData.target == PlayerController.PlayerClient.Value)
            {
                // Iterates over a copy because the loop writes to the dictionary it reads.
                var playingMusicOsmises = musicPlayingOsmises.ToDictionary(x => x.Key, y => y.Value) ;
                foreach (var osmisData in playingMusicOsmises)
                {
                    osmisData.Key.PlayMusic(null, .5f);
                    musicPlayingOsmises[osmisData.Key] = false;
                }

                musicPlayingOsmises[this] = true;
                TryUtils.InvokeIn(this, 1f, () => PlayMusic(dragMusicClip, .3f));
                return;
            }
        }

        if (lastData.state != currentData.state)
        {
            musicPlayingOsmises[this] = false;
            if (!musicPlayingOsmises.Any(x => x.Value))
            {
                PlayMusic(null, .5f);
            }
        }
    }

    IEnumerator musicFadeRoutine;
    /// <summary>
    /// Cancels any fade in progress so two fades never drive the volume at once.
    /// </summary>
    private void PlayMusic(AudioClip clip, float fadeTime)
    {
        if (musicFadeRoutine != null)
            StopCoroutine(musicFadeRoutine);

        musicFadeRoutine = ChangeMusic(musicSource, clip, piperMusicClip, fadeTime);
        StartCoroutine(musicFadeRoutine);
    }

    /// <summary>
    /// Switching from one clip to another plays the between clip on the effects source 0.3 s before
    /// the fade-out ends; with a 0.5 s fade that is at 0.2 s. The old clip fades out over fadeTime,
    /// then the new one fades in over the same time.
    /// </summary>
    private IEnumerator ChangeMusic(AudioSource source, AudioClip clip, AudioClip betweenClip, float fadeTime)
    {
        if (clip != null && source.clip != null)
        {
            TryUtils.InvokeIn(this, fadeTime - 0.3f, () => this.source.PlayOneShot(betweenClip));
        }

        if (source.clip != null)
        {
            float timePassed = 0f;
            while (timePassed < 1f)
            {
                timePassed += Time.deltaTime / fadeTime;
                musicVolume.Volume = 1f - timePassed;
                yield return null;
            }
            musicVolume.Volume = 0f;
            source.Stop();
        }

        source.clip = clip;

        if (source.clip != null)
        {
            source.Play();

            float timePassed = 0f;
            while (timePassed < 1f)
            {
                timePassed += Time.deltaTime / fadeTime;
                musicVolume.Volume = timePassed;
                yield return null;
            }
            musicVolume.Volume = 1f;
        }
        
        this.musicFadeRoutine = null;
    }

    [ClientRpc]
    private void ShakeCameraRpc(Vector3 pos)
    {
        CameraBasics.ShakeOnce(pos, 1, 1);
    }

    [ClientRpc]
    private void PlaySoundRpc(byte soundIndex)
    {
        PlaySound(soundIndex);
    }

    /// <summary>
    /// The byte comes from OsmisSound and indexes clips directly.
    /// </summary>
    private void PlaySound(byte soundIndex)
    {
        source.PlayOneShot(clips[soundIndex]);
    }

	#endregion

	public enum OsmisState
	{
		Patrol,
		Chase,
		Dragging,
        Stalking,
        CheckOutSound,
	}

	/// <summary>
	/// Byte-sized so it can be sent cheaply through PlaySoundRpc. Its order must match the clips
	/// array.
	/// </summary>
	public enum OsmisSound : byte
    {
        attackClip,
        catchPlayerClip,
        catchReadyClip,
        turnClip,
        fallClip,
    }

    /// <summary>
    /// The strict comparison means zero entries are never chosen and ties keep the first entry
    /// found. An empty dictionary gives (null, 0).
    /// </summary>
    private (PlayerController player, float time) GetHighestStalkTime()
    {
        PlayerController retPlayer = null;
        float retTime = 0f;

        foreach (var pe in stalkingPlayersFor)
        {
            if (pe.Value > retTime)
            {
                retPlayer = pe.Key;
                retTime = pe.Value;
            }
        }

        return (retPlayer, retTime);
    }

    /// <summary>
    /// Only contacts while moving downward (y below -0.3), such as landing on a floor, count. The
    /// cooldown is set even when the collider has no Surface.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
	{
        if (!isServer) return;
        if (surfaceCheckCooldown.InCooldown()) return;

        if (hit.moveDirection.y < -0.3)
        {
            surfaceCheckCooldown.SetCooldown(2f);
            Surface surface = hit.collider.GetComponentInParent<Surface>();
            if (surface != null)
            {
                data.surface = surface.GetSurfaceType();
            }
        }
    }

    public override void OnGameIsGonnaEnd()
    {
        if (NetworkServer.active)
            NetworkServer.Destroy(gameObject);
    }

    /// <summary>
    /// A bowling ball entering the trigger knocks the monster down. Fall refuses on peers where the
    /// server is not active.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        var bb = other.GetComponentInParent<BowlingBall>();
        if (bb)
        {
            Fall();
        }
    }

    /// <summary>
    /// Only bottle hits count. The return value is true even when the resulting fall is refused by
    /// a cooldown.
    /// </summary>
    public bool TakeDamageOnServer(in DamageContext context)
    {
        if (context.damageType != DamageType.Bottle)
            return false;

        FallableButNotFallableHit(context.position);

        return true;
    }

    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        Fall();
    }

    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        return Fall();
    }

    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
    {
        if (!NetworkServer.active) return false;
        return Fall();
    }

    /// <summary>
    /// A hit from behind knocks the monster down. A hit from the front or side stops it, releases
    /// any held player and forces a turn toward the hit. After 2 s it returns to Patrol unless a
    /// chase or another routine has taken over. This turn does not check turnReactCooldown, only
    /// restarts it.
    /// </summary>
    private bool FallableButNotFallableHit(Vector3 pos)
    {
        if (Vector3.Dot(MathUtils.WithoutYAxis(pos - transform.position), Forward) < 0)
        {
            return Fall();
        }

        StopMoving(false);
        LeaveGrabbedTarget();
        data.routine = OsmisRoutine.None;
        moveRoutine = null;
        turnReactCooldown.SetCooldown(5f);
        PlayCoroutine(OsmisRoutine.Turn, CheckBackRoutine(pos, true, OnComplete: () =>
        {
            TryUtils.InvokeIn(this, 2f, () =>
            {
                if (target == null || (this.data.state != OsmisState.Chase && this.data.routine == OsmisRoutine.None))
                {
                    ChangeState(OsmisState.Patrol);
                }
            });
        }));

        return true;
    }

    /// <summary>
    /// Return true if fell and the monster SHOULD (not) react.
    /// </summary>
    private bool Fall()
    {
        // Refused off the server, during the spawn grace and while the last fall's cooldown runs.
        // Otherwise any nested walk is stopped and the Fall routine replaces the current one.
        if (!NetworkServer.active)
            return false;

        Debug.Log("fall yedim!");

        if (dahaYeniSpawnOldukAmkCooldown.InCooldown())
            return false;

        if (fallCooldown.InCooldown())
        {
            return false;
        }

        moveRoutine = null;
        PlayCoroutine(OsmisRoutine.Fall, FallRoutine());
        
        return true;
    }

    /// <summary>
    /// Serializable so it appears in the Inspector.
    /// </summary>
    [Serializable]
    public class OsmisMoveData
    {
        public OsmisRoutine routine;
		public OsmisState state;
		public Vector3 wishDirection;
        public Vector3 velocity;
        public float yRot;
		public SurfaceType surface;

        /// <summary>
        /// True only while Dragging. Path following then aims the yaw 180 degrees away from the
        /// walk direction.
        /// </summary>
        public bool IsMovingBackwards => state == OsmisState.Dragging;
    }

    /// <summary>
    /// Snapshot sent every think tick. target lets each client tell whether it is the player being
    /// chased or dragged, which decides the music.
    /// </summary>
    public struct OsmisSyncData
    {
        public Vector3 origin;
        public float yRot;
        public OsmisState state;
		public SurfaceType surface;
        public PlayerController target;

        public OsmisSyncData(Vector3 origin, float yRot, OsmisState state, SurfaceType surface, PlayerController target)
        {
            this.origin = origin;
            this.yRot = yRot;
            this.state = state;
			this.surface = surface;
			this.target = target;
        }
    }
}
