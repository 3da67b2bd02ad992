/*
 * Per-player network component that carries movement snapshots from the owning client through the
 * server to other clients, and runs the server-side sanity, loneliness and noise rules built on
 * them. The local client calls SyncPlayerClientToServer each tick. That updates paranoia and
 * animation locally and sends a command, on which the server advances sanity, loneliness time,
 * action tracking and footsteps, then relays the snapshot to the other clients. Each instance
 * lerps between its last two snapshots in Update. Sanity is written only on the server and pushed
 * to clients by RPC. Friend groups are static and shared by all instances, and HandleGroups
 * rebuilds them.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System.Collections;
using Dissonance;
using static UnityEngine.ParticleSystem;

public class PlayerSync : NetworkBehaviour
{
    /// <summary>
    /// Rebuilt from scratch by HandleGroups, so each player's GroupIndex stays valid only until the
    /// next rebuild.
    /// </summary>
    public static readonly List<FriendsGroup> Groups = new();
    public const float MAX_SANITY = 100f;
    public const float MAX_PARANOIA = 10f;
    private const float SANITY_DEATH_TIME = 12f;
    private const float SANITY_DEATH_THRESHOLD = 10f;
    /// <summary>
    /// Squared 13-unit radius, compared against sqrMagnitude both for joining a group's center and
    /// for finding nearby sanity adders.
    /// </summary>
    private const float FRIEND_NEARBY_RANGE_SQR = 13f * 13f;
    private const float DRUNKNESS_REGAIN_SPEED = 0.2f;

    /// <summary>
    /// -1 means the player is not targettable or not yet grouped; FriendGroup returns null for -1
    /// or any stale out-of-range index.
    /// </summary>
    [field: SerializeField, ShowOnly] public int GroupIndex { get; private set; } = -1;
    [SerializeField] private float stepRate = 0.35f;
    [SerializeField] private float paranoiaFixSpeed = 0.01f, paranoiaFriendsFixtureMultiplier = 2.3f;
    [Space]
    [SerializeField] private float sanityLerp = 2f;
    [SerializeField] private float sanityDecreaseIfAlone = 0.1f;
    [SerializeField] private float sanityCheckInterval = 1f;
    [Space]
    [SerializeField] private float amplitudeMultiplier = 5f;
    [SerializeField] private float amplitudeScreamThreshold = 0.7f;

    private readonly Cooldown sanityCooldown = new(), fartCooldown = new();

    public static event System.Action<PlayerController> OnAnyPlayerBecomeAlone;
    public static event System.Action<PlayerController, float> OnAnyPlayerNotAloneAnymore;
    public event System.Action OnBecomeAlone;
    public event System.Action<float> OnNotAloneAnymore;

    private bool lastPrintedLeftFoot;
    private float lastDrunknessAddedTime;

    public float Paranoia => paranoia;

    [field: SerializeField] public float ParanoiaGainedTotal { get; set; }
    [field: SerializeField] public float BeenAloneFor { get; private set; }
    [field: SerializeField] public bool IsAlone { get; private set; }
    public float SanityNormalized => Sanity / MAX_SANITY;
    /// <summary>
    /// Writes count only on the server. The value is clamped to 0..100, and while the death
    /// countdown is past its warning point any increase is dropped. Clients get an RPC only when
    /// the rounded value changes: 57.4 to 57.6 sends, because 57 becomes 58, but 57.1 to 57.4 does
    /// not.
    /// </summary>
    public float Sanity
    {
        get => _sanity;
        set
        {
            if (!NetworkServer.active) return;
            if (value == _sanity) return;

            value = Mathf.Clamp(value, 0, MAX_SANITY);

            if (IsAboutToDieDueToSanity && value > _sanity) return;

            if (Mathf.RoundToInt(_sanity) != Mathf.RoundToInt(value))
                SetSanityRpc(value);

            _sanity = value;
        }
    }

    /// <summary>
    /// Clamped to 0..1. Only on the local player does a change leave side effects: an increase
    /// restarts the 5-second wait before decay, leaving zero starts the pitch-wobble coroutine, and
    /// returning to zero stops it.
    /// </summary>
    public float Drunkness
    {
        get => drunkness;
        set
        {
            value = Mathf.Clamp01(value);

            if (isLocalPlayer && value != drunkness)
            {
                if (value > drunkness)
                {
                    lastDrunknessAddedTime = Time.time;
                }

                // This compares against the old value; since the new value differs from it,
                // leaving zero always means rising.
                if (drunkness == 0)
                {
                    pitchShiftRoutine = GeneralPitchShiftRoutine();
                    StartCoroutine(pitchShiftRoutine);
                }
                else if (value == 0)
                {
                    if (pitchShiftRoutine != null)
                        StopCoroutine(pitchShiftRoutine);

                    pitchShiftRoutine = null;
                }
            }

            drunkness = value;
        }
    }
 
    [SerializeField] private AudioSource footstepSource;
    [SerializeField] private AudioSource fartSource;
    [SerializeField] private ParticleSystem fartParticle;
    [Space]
    [SerializeField] private AnimationCurve paranoiaCurve;
    [SerializeField, ShowOnly] private float paranoia;
    [SerializeField] private AnimationCurve insanityVisibilityCurve;
    [SerializeField] private AudioSource insanitySource;
    [SerializeField] private AudioLowPassFilter insanityFilter;
    [SerializeField] private float _sanity;
    [SerializeField] private float sanityDeathTimer;
    [SerializeField] private AudioClip[] sanityAboutToDieClips;
    [SerializeField] private AudioClip whispersClip;
    [Space]
    [SerializeField] private AudioSource airtimeSource;
    [SerializeField] private VolumeMultiplier airtimeVolumeMultiplier;

    private float airTime;
    private float oldYVelocity;
    private float lastAirVolume;
    private static int groupCheck;
    /// <summary>
    /// True once the death timer reaches 7 seconds (70% of the 10-second threshold); a dead player
    /// never counts.
    /// </summary>
    private bool IsAboutToDieDueToSanity => !ply.IsDead && sanityDeathTimer >= SANITY_DEATH_THRESHOLD * 0.7f;

    [SerializeField] private bool isScreaming;

    [SerializeField] private float drunkness;

    private PlayerController ply;
    private PlayerAnimator anim;
    [SerializeField] private float knownInsanity;
    [SerializeField] private float targetInsanity;
    [SerializeField] private float stepTimer;
    [SerializeField] private float lastReceiveTime;
    [SerializeField] private bool ignoreFirstGroundedSound;
    [SerializeField] private bool lastGrounded;
    [SerializeField] private bool initialized;
    [SerializeField] private float ticksPerSecond;
    [SerializeField] private float sanityCheckTimer;

    [Space]
    [SerializeField] private Transform leftFootprintTransform, rightFootprintTransform;

    public PlayerActionTracker ActionTracker { get; private set; }

    private bool lastHadCrown = false;

    private IEnumerator pitchShiftRoutine;

    /// <summary>
    /// Must run before Update and the network start callbacks, which read ply and anim. Setting
    /// Sanity here only takes effect when a server is active, because of the setter's guard.
    /// </summary>
    public void Initialize(PlayerController ply)
    {
        this.ply = ply;

        Sanity = MAX_SANITY;

        anim = GetComponentInChildren<PlayerAnimator>();

        lastReceiveTime = Time.time;

        initialized = true;
        // Stores the interval between network sends, not a rate: a sendRate of 30 gives about
        // 0.033 s, which Interpolate divides by.
        ticksPerSecond = 1f / NetworkManager.singleton.sendRate;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        if (ply.isLocalPlayer)
        {
            insanitySource.Play();
            airtimeSource.Play();
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        HandleGroups();
        // The inventory handler is attached one frame after server start; OnStopServer detaches
        // it.
        TryUtils.InvokeInFrames(this, 1, () =>
        {
            ply.Inventory.OnSlotChanged += Inventory_OnSlotChanged;
        });

        // Only the server creates the tracker, and SendToServerCmd depends on it.
        ActionTracker = new PlayerActionTracker(ply, 10f);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        ply.Inventory.OnSlotChanged -= Inventory_OnSlotChanged;
    }

    private void Inventory_OnSlotChanged(InventorySlot obj)
    {
        var hasCrown = ply.Inventory.Contains(AllItems.AminakuCrown);
        // The RPC fires only on a change, so clients toggle the crown object when the item is
        // gained or lost, not on every slot change.
        if (hasCrown != lastHadCrown)
        {
            SetCrownStateRpc(hasCrown);
        }
        lastHadCrown = hasCrown;
    }

    private void OnDestroy()
    {
        // Resets the shared mixer pitch so a drunk wobble from this player does not outlive it.
        if (ply.IsMine)
            GameData.GameMixer.SetFloat("generalPitchShift", 1f);
    }

    private void Update()
    {
        // Interpolation runs on every instance; drunkness, sanity audio and airtime only concern
        // the owning client.
        Interpolate();

        if (isLocalPlayer)
        {
            UpdateDrunkness();
            UpdateSanity();
            UpdateAirtime();
        }
    }

    public void SyncPlayerClientToServer(in PlayerInput input, PlayerMoveData data)
    {
        // Shifts the snapshots so the owner's own animation can interpolate too, because the relay
        // RPC excludes the owner.
        lastSyncData = currentSyncData;
        currentSyncData = new(input, data, ply.Interaction.CurrentSlot?.AsItemData());

        HandleParanoia(currentSyncData);

        StaticInstance<InGameUI>.Instance.SetParanoia(paranoia);

        HappensOnEveryone(currentSyncData);
        // The command runs on the server, which then relays the snapshot to everyone but this
        // client.
        SendToServerCmd(currentSyncData);
    }

    [Command(channel = 1)]
    private void SendToServerCmd(PlayerSyncData data)
    {
        // On a host the local player already ran HandleParanoia in SyncPlayerClientToServer, so
        // skipping it avoids counting the tick twice.
        if (!isLocalPlayer)
        {
            HandleParanoia(data);
        }

        HandleScreaming();
        ServerToAllClientsRpc(data);

        // Time between received snapshots, not frame time, so every server timer below advances at
        // packet rate; packets 0.05 s apart add 0.05 each.
        float deltaTime = Time.time - lastReceiveTime;
        lastReceiveTime = Time.time;

        ActionTracker.Update(deltaTime);

        if (IsAlone)
            BeenAloneFor += deltaTime;

        HandleSanity(deltaTime);

        // A sign change in pitch between snapshots counts as a nod; Mathf.Sign treats 0 as
        // positive.
        if(Mathf.Sign(lastSyncData.pitch) != Mathf.Sign(data.pitch))
        {
            ActionTracker.RecordNod();
        }

        if (lastSyncData.isCrouching)
        {
            ActionTracker.RecordCrouch();
        }

        // The first ground-state change after spawn is silent. Later landings and take-offs both
        // make noise and a footstep, leaving the ground also records a jump, and the return skips
        // the step cadence for that tick.
        if (lastGrounded != data.isGrounded)
        {
            if (ignoreFirstGroundedSound)
            {
                EnemyHearableSoundData hearableDataStand = new EnemyHearableSoundData
                    (NoiseSource.PLAYER, ply.transform.position, Vector3.up, 0.05f, 0.5f, ply.playerIndex);
                WorldServer.IMadeSoundOnServer(hearableDataStand);

                PlayFootstepSoundRpc(data.surface);
            }

            ignoreFirstGroundedSound = true;
            lastGrounded = data.isGrounded;

            if (!data.isGrounded)
            {
                ActionTracker.RecordJump();
            }

            return;
        }

        // Below 10% speed the step timer is frozen, not reset, so a partial step carries over.
        if (data.normalizedSpeed < 0.1f)
            return;

        // Seconds per step shrink with speed: stepRate 0.35 at half speed gives 0.7 s. Subtracting
        // rather than zeroing keeps the leftover time.
        float time = stepRate / data.normalizedSpeed;
        stepTimer += deltaTime;

        if (stepTimer >= time)
        {
            stepTimer -= time;

            if (data.isGrounded && !data.isCrouching)
            {
                EnemyHearableSoundData hearableData = new(NoiseSource.PLAYER, ply.transform.position, Vector3.up, 0.05f, 0.5f, ply.playerIndex);
                WorldServer.IMadeSoundOnServer(hearableData);

                PlayFootstepSoundRpc(data.surface);
            }
        }

        lastGrounded = data.isGrounded;
    }

    private void HandleScreaming()
    {
        if (this.ply.voicestate == null)
            return;

        // On the host's local player a muted broadcast fader counts as silence.
        float amplitude = ply.voicestate.Amplitude;
        if (isLocalPlayer && ply.broadcast.CurrentFaderVolume == 0)
            amplitude = 0;

        amplitude *= amplitudeMultiplier;

        // Raw amplitude 0.14 times 5 reaches the 0.7 threshold; any positive amplitude still emits
        // a voice noise scaled by it.
        isScreaming = amplitude >= amplitudeScreamThreshold;

        if (amplitude > 0)
        {
            var ray = ply.GetRay();
            EnemyHearableSoundData hearableData = new
                (NoiseSource.PLAYERVOICE, ray.origin, ray.direction, 0.08f, amplitude, ply.playerIndex);
            WorldServer.IMadeSoundOnServer(hearableData);
        }
    }

    private void HandleSanity(float deltaTime)
    {
        sanityCheckTimer += deltaTime;

        // Under 10 sanity the death timer runs; once it reaches 7 s it keeps running even if
        // sanity recovers. Its first nonzero tick warns all clients, the owner gets a warning at
        // most every 60 s, and at 12 s the player takes 150 damage.
        if (EntityUtils.IsTargettablePlayer(ply))
        {
            float sanityDeathTimerOldValue = sanityDeathTimer;

            if (Sanity < SANITY_DEATH_THRESHOLD || IsAboutToDieDueToSanity)
                sanityDeathTimer += deltaTime;
            else
                sanityDeathTimer = 0;

            if (sanityDeathTimerOldValue == 0 && sanityDeathTimer != 0)
                YouWillDieDueToSanityRpc();

            if (IsAboutToDieDueToSanity && !sanityCooldown.InCooldown())
            {
                sanityCooldown.SetCooldown(60);
                YouAreAboutToDieDueToSanityTargetRpc();
            }

            if (sanityDeathTimer >= SANITY_DEATH_TIME)
            {
                sanityDeathTimer = 0;
                sanityCooldown.SetCooldown(0);

                ply.TakeDamageOnServer(new()
                {
                    position = transform.position,
                    normal = Vector3.up,
                    damage = 150,
                    force = 0,
                    deathType = DeathType.Explotano
                });
                return;
            }
        }

        // Catches up on missed intervals: a 2.5 s gap with a 1 s interval runs twice and leaves
        // 0.5 s.
        while (sanityCheckTimer >= sanityCheckInterval)
        {
            sanityCheckTimer -= sanityCheckInterval;

            // Untargettable players, and anyone in the scene named "InGame", are refilled to full
            // sanity every interval instead.
            if (!ply.IsNotTargettable && SceneManager.GetActiveScene().name != "InGame")
            {
                bool foundFriendNearby = false, couldntAdd = false;
                // Each adder in range tops sanity up toward its own threshold. If any adder finds
                // sanity already at its threshold, couldntAdd stays set, and that both stops later
                // adders from marking a friend nearby and blocks the alone penalty.
                foreach (var sanityAdder in GetProximitySanityAdders(FRIEND_NEARBY_RANGE_SQR))
                {
                    if (sanityAdder.ShouldAddSanity(ply, out float addition))
                    {
                        couldntAdd |= !AddSanity(addition, sanityAdder.SanityReachThreshold);

                        if (!couldntAdd)
                            foundFriendNearby = true;
                    }
                }

                if (!foundFriendNearby && IsAlone && !couldntAdd)
                {
                    Sanity -= sanityDecreaseIfAlone;
                }
            }
            else
                Sanity = MAX_SANITY;
        }
    }

    private void HandleParanoia(in PlayerSyncData data)
    {
        // Keeps its own previous snapshot, apart from lastSyncData, so paranoia always compares
        // two consecutive calls on this machine.
        PlayerSyncData previousData = paranoiaPreviousData;
        paranoiaPreviousData = data;

        if (isLocalPlayer)
        {
            // groupCheck is static and only the local player counts it down, so each client
            // rebuilds groups about every 20 of its own ticks.
            groupCheck--;
            if (groupCheck <= 0)
                HandleGroups();
        }

        if (ply.InBackrooms)
        {
            paranoia -= paranoiaFixSpeed + paranoiaFriendsFixtureMultiplier;
            paranoia = Mathf.Clamp(paranoia, 0, MAX_PARANOIA);
            return;
        }

        if (ply.IsNotTargettable || SceneManager.GetActiveScene().name == "InGame")
        {
            paranoia = 0;
            return;
        }

        if (GroupIndex != -1)
        {
            // Head turns raise paranoia: a 45° yaw change feeds 0.5 into the curve, and pitch
            // counts at half weight. DeltaAngle makes 350° to 10° a 20° turn. Each tick then
            // removes a base amount plus 2.3 per nearby friend, clamped to 0..10.
            float gainedParanoiaThisTick = paranoiaCurve.Evaluate(Mathf.Abs(Mathf.DeltaAngle(previousData.yaw, data.yaw)) / 90) +
                paranoiaCurve.Evaluate(Mathf.Abs(Mathf.DeltaAngle(previousData.pitch, data.pitch)) / 90) * 0.5f;
            ParanoiaGainedTotal += gainedParanoiaThisTick;
            paranoia += gainedParanoiaThisTick;
            int friendsNearby = FriendGroup.GetFriendsNearby(ply);

            paranoia -= paranoiaFixSpeed + (friendsNearby * paranoiaFriendsFixtureMultiplier);
            paranoia = Mathf.Clamp(paranoia, 0, MAX_PARANOIA);
        }
    }

    public static void HandleGroups()
    {
        // Emptying each group's list first means any reference still held to an old group sees no
        // players.
        foreach (var group in Groups)
            group.players.Clear();

        Groups.Clear();
        groupCheck = 20;

        // Greedy clustering: each targettable player joins the first group whose center lies
        // within 13 units, or starts a new one. The result depends on the order of AllPlayers.
        foreach (var player in PlayerController.AllPlayers)
        {
            if (!EntityUtils.IsTargettablePlayer(player))
            {
                player.Syncer.GroupIndex = -1;
                continue;
            }

            bool foundGroup = false;
            for (int i = 0; i < Groups.Count; i++)
            {
                var groupToCheck = Groups[i];
                // Use squared distance to avoid the expensive Sqrt, since Length == Distance == Sqrt(SqrLength)
                if ((player.transform.position - groupToCheck.Center).sqrMagnitude <= FRIEND_NEARBY_RANGE_SQR)
                {
                    groupToCheck.players.Add(player);
                    player.Syncer.GroupIndex = i;
                    foundGroup = true;
                    break;
                }
            }

            if (!foundGroup)
            {
                FriendsGroup friendsGroup = new();
                friendsGroup.players.Add(player);
                Groups.Add(friendsGroup);
                player.Syncer.GroupIndex = Groups.Count - 1;
            }
        }

        for (int i = 0; i < PlayerController.AllPlayers.Count; i++)
        {
            PlayerController player = PlayerController.AllPlayers[i];
            PlayerSync syncer = player.Syncer;

            if (EntityUtils.IsTargettablePlayer(player))
            {
                bool wasAlone = syncer.IsAlone;

                // Alone needs at least two groups, a one-member group and no loneliness preventer
                // in sight. A lone player with no one else therefore never counts as alone.
                syncer.IsAlone = Groups.Count > 1 && syncer.FriendGroup != null &&
                    syncer.FriendGroup.AmountOfPlayersInGroup == 1 && !HasAnyLonelinessPrevention(player);

                // Clients update IsAlone too, but only the server grants the bonus, fires events
                // and resets BeenAloneFor. Rejoining after more than 30 s alone grants 50 sanity,
                // still subject to the setter's rules.
                if (NetworkServer.active && wasAlone != syncer.IsAlone)
                {
                    if (!syncer.IsAlone)
                    {
                        Debug.Log($"artik yalniz degiliz! {syncer.BeenAloneFor} saniyedir yalnizdik...");

                        if (syncer.BeenAloneFor > 30)
                        {
                            syncer.Sanity += 50f;
                        }

                        syncer.OnNotAloneAnymore?.Invoke(syncer.BeenAloneFor);
                        OnAnyPlayerNotAloneAnymore?.Invoke(player, syncer.BeenAloneFor);
                    }
                    else
                    {
                        Debug.Log("artik yalniziz...");
                        syncer.OnBecomeAlone?.Invoke();
                        OnAnyPlayerBecomeAlone?.Invoke(player);
                    }

                    syncer.BeenAloneFor = 0;
                }
            }
        }
    }

    private static bool HasAnyLonelinessPrevention(PlayerController player)
    {
        foreach (var lpreventer in GameData.LonelinessPreventers)
        {
            // A preventer counts only if it targets this player and the line-of-sight check to its
            // position succeeds.
            if (lpreventer.DoesPreventLonelinessTowards(player) && 
                player.HasLineOfSightToPosition(lpreventer.Position, 60f, 10, 5f, false))
            {
                return true;
            }
        }

        return false;
    }

    [ClientRpc]
    private void PlayFootstepSoundRpc(SurfaceType surfaceType)
    {
        // Shakes the camera when the local player is small and this one is not.
        if (PlayerController.PlayerClient.Enabled)
        {
            if (PlayerController.PlayerClient.Value.data.isSmall && !ply.data.isSmall)
                CameraBasics.ShakeOnce(transform.position, 0.1f, 1f);
        }

        // Reset on every step so the animator leaves snow mode on the next non-snow surface.
        anim.OnSnow = false;
        if (surfaceType == SurfaceType.Snow)
        {
            anim.OnSnow = true;
            // Toggled before choosing, so the first snow print after spawn is the left foot.
            lastPrintedLeftFoot = !lastPrintedLeftFoot;
            var printingTransform = lastPrintedLeftFoot ? leftFootprintTransform : rightFootprintTransform;
            // The footprint manager may not exist in every scene, so prints are skipped there.
            if(StaticInstance<FootprintManager>.Instance != null)
            {
                StaticInstance<FootprintManager>.Instance.Footprint(
                    printingTransform.position, ply.data.yaw, lastPrintedLeftFoot);
            }
        }

        TelvivanSoundManager.SM.PlayStepSound(footstepSource, surfaceType);
    }

    public PlayerSyncData LatestSync => currentSyncData;
    public PlayerInput RecreatedInputFromLatestSync => lastRecreatedPlayerInput;
    public FriendsGroup FriendGroup => 
        GroupIndex < 0 || GroupIndex >= Groups.Count ? null : Groups[GroupIndex];

    [ClientRpc(channel = 1, includeOwner = false)]
    private void ServerToAllClientsRpc(PlayerSyncData data)
    {
        // Snapshots arriving before Initialize are dropped, because ply and anim are still unset.
        if (!initialized)
            return;

        // A pending teleport overrides the position of the next incoming snapshot, which may have
        // been sent before the teleport, and is then consumed.
        if (useThisWhenTeleported.HasValue)
        {
            data = new PlayerSyncData(data, useThisWhenTeleported.Value);
            useThisWhenTeleported = null;
        }

        lastSyncData = currentSyncData;
        currentSyncData = data;
        lastRecreatedPlayerInput = new PlayerInput()
        {
            x = data.xInput,
            z = data.zInput,
            useItem = data.useItemInput
        };

        ply.OnSyncDataCame(in lastSyncData, in currentSyncData);

        HappensOnEveryone(data);

        // Restarts interpolation from the previous snapshot toward the new one.
        interpTimer = 0;
    }

    private void HappensOnEveryone(in PlayerSyncData data)
    {
        anim.SetData(data);

        if (ply.IsNotTargettable)
            return;

        RaycastHit hit;
        var dataVelocityXZ = data.velocityXZ;
        // Only horizontal speeds of at least 2 push objects: velocity (1.5, 0, 1.5) has squared
        // length 4.5 and passes.
        if (dataVelocityXZ.sqrMagnitude >= 4)
        if (!data.isConstrained && ply.CapsuleCast(data.velocityXZ, out hit, 0.5f, LayerManager.GroundLayer))
        {
            if (hit.rigidbody != null)
            {
                if (hit.rigidbody.CompareTag("SideBoat"))
                    return;

                // Pushes the body horizontally away from the player with a small impulse; bodies
                // tagged SideBoat are left alone.
                Vector3 vecFromHit =
                    (hit.point - transform.position).WithoutYAxis();

                hit.rigidbody.AddForceAtPosition(vecFromHit.normalized * 0.1f, transform.position, ForceMode.Impulse);
            }
        }
    }

    private void Interpolate()
    {
        interpTimer += Time.deltaTime;

        // t passes 1 when a snapshot is late, and Mathf.Lerp clamps it, so remote players hold at
        // the latest snapshot instead of extrapolating.
        float t = interpTimer / ticksPerSecond;

        anim.Interpolate(lastSyncData, currentSyncData, t);

        if (!isLocalPlayer)
        {
            //animated interpolations:
            currentYaw = Mathf.Lerp(lastSyncData.yaw, currentSyncData.yaw, t);
            currentPitch = Mathf.Lerp(lastSyncData.pitch, currentSyncData.pitch, t);

            // When the ground changes, the old snapshot's ground-local position is redone in the
            // new ground's frame, so both lerp endpoints share one frame.
            if (currentSyncData.currentGround != null &&
                lastSyncData.currentGround != currentSyncData.currentGround)
            {
                lastSyncData = new
                (
                    lastSyncData,
                    lastSyncData.pos,
                    currentSyncData.currentGround.WorldToGround(lastSyncData.pos)
                );
            }

            if (ply.data.currentGround != null)
            {
                // On a ground the lerped local offset is rotated by the ground's yaw and added to
                // its position, so remote players ride moving grounds.
                transform.position = ply.data.currentGround.GroundPosition +
                    Quaternion.Euler(0, ply.data.currentGround.GroundYaw, 0) * Vector3.Lerp
                    (lastSyncData.groundPos,
                    currentSyncData.groundPos,
                    t);
            }
            else
            {
                transform.position = Vector3.Lerp(lastSyncData.pos, currentSyncData.pos, t);
            }

            ply.SetCameraValues(currentPitch, currentYaw);
        }
    }

    public void ForceMove(Vector3 move)
    {
        // Shifting both snapshots by the same amount moves the player without a visible jump in
        // interpolation.
        lastSyncData = new PlayerSyncData(lastSyncData, lastSyncData.pos + move);
        currentSyncData = new PlayerSyncData(currentSyncData, currentSyncData.pos + move);
    }

    private Vector3? useThisWhenTeleported = null;
    [SerializeField, ShowOnly] private float currentYaw, currentPitch;
    private float interpTimer;

    public void SetPitchAndYawInstant(float pitch, float yaw)
    {
        currentPitch = pitch;
        currentYaw = yaw;
        ply.SetCameraValues(currentPitch, currentYaw);
    }

    public void Teleport(Vector3 pos)
    {
        // Both snapshots are set to the target so interpolation does not slide there. Remote
        // copies snap at once, while the owner's transform is left as it is.
        useThisWhenTeleported = pos;
        lastSyncData = new PlayerSyncData(lastSyncData, pos);
        currentSyncData = new PlayerSyncData(currentSyncData, pos);
        interpTimer = 0;

        if (!isLocalPlayer)
            transform.position = pos;
    }

    private void UpdateAirtime()
    {
        if (EntityUtils.IsTargettablePlayer(ply) && !ply.data.isGrounded && !ply.data.noclip &&
            !ply.ConstraintClient.Enabled && !ply.data.isSwimming)
        {
            // A vertical velocity jump of more than 15 in one frame sets airtime to 0.28, so the
            // wind sound starts sooner.
            if (Mathf.Abs(oldYVelocity - ply.data.velocityY) > 15)
                airTime = 0.28f;

            airTime += Time.deltaTime;
        }
        else
        {
            airTime = 0;
        }

        oldYVelocity = ply.data.velocityY;

        // Silent until 0.7 s airborne and full at 1.2 s: 0.95 s gives volume 0.5. The multiplier
        // is written only when the value changes.
        float volume = Mathf.Clamp01((airTime - 0.7f) * 2f);

        if (volume == lastAirVolume)
            return;

        lastAirVolume = volume;
        airtimeVolumeMultiplier.Volume = volume;
    }


    private void UpdateDrunkness()
    {
        // Decay waits 5 s after the last increase, then drops 0.2 per second, taking full
        // drunkness to zero in 5 s.
        if (Time.time - lastDrunknessAddedTime > 5)
        {
            Drunkness -= Time.deltaTime * DRUNKNESS_REGAIN_SPEED;
        }
    }

    private IEnumerator GeneralPitchShiftRoutine()
    {
        while (true)
        {
            // Pitch oscillates around 1 by up to half the drunkness, so full drunkness swings it
            // between 0.5 and 1.5. Since drunkness is read every frame, the swing tracks the
            // current value.
            float sin = 1f + Mathf.Sin(Time.time * 2f) * 0.5f * drunkness;
            GameData.GameMixer.SetFloat("generalPitchShift", sin);

            yield return null;
        }
    }

    private PlayerSyncData currentSyncData;
    private PlayerSyncData lastSyncData;
    private PlayerSyncData paranoiaPreviousData;
    private PlayerInput lastRecreatedPlayerInput;

    public void IFarted()
    {
        // The 4 s cooldown is enforced only on the calling client before the command is sent.
        if (fartCooldown.InCooldown())
            return;

        fartCooldown.SetCooldown(4f);

        FartCmd();
    }

    [Command]
    private void FartCmd()
    {
        // The server emits the hearable sound 0.3 s after the command, while every client plays
        // the effect at once.
        TryUtils.InvokeIn(this, 0.3f, bsa);

        FartRpc();
    }

    [ClientRpc]
    private void FartRpc()
    {
        // Pitch cycles 0.5, 1.0, 1.5; fartIndex is counted separately on each client.
        TelvivanSoundManager.SM.PlayFartSound(fartSource, fartIndex * 0.5f + 0.5f);

        fartParticle.Play();

        fartIndex++;
        fartIndex %= 3;
    }

    int fartIndex = 0;

    private void bsa()
    {
        // The noise starts just above head height and points backward, opposite the player's
        // forward.
        EnemyHearableSoundData hearableData = new(NoiseSource.PLAYER, ply.HeadHeight(0.2f), -ply.Forward, 0.09f, 2f, ply.playerIndex);
        WorldServer.IMadeSoundOnServer(hearableData);
    }

    public void AddParanoia(float addition)
    {
        // Caps the gain at the room left: at paranoia 9, adding 3 adds 1.
        float paranoiaAdd = Mathf.Min(MAX_PARANOIA - paranoia, addition);
        ParanoiaGainedTotal += paranoiaAdd;

        paranoia += paranoiaAdd;
        if (isLocalPlayer)
            StaticInstance<InGameUI>.Instance.SetParanoia(paranoia);
    }

    [Command]
    public void AddParanoiaPleaseCmd(float addition)
    {
        // The server computes an absolute value from its own paranoia copy and sends it to every
        // client.
        SetParanoidnessRpc(paranoia + Mathf.Min(MAX_PARANOIA - paranoia, addition));
    }

    [ClientRpc]
    public void SetParanoidnessRpc(float paranoia)
    {
        // Each client adds the difference from its own local value to the running total.
        ParanoiaGainedTotal += paranoia - this.paranoia;
        this.paranoia = paranoia;

        if (isLocalPlayer)
            StaticInstance<InGameUI>.Instance.SetParanoia(paranoia);
    }
    /// <summary>
    /// Returns false only when sanity already sits at or above the threshold. Otherwise it tops up
    /// to the threshold: at 70 with threshold 80 and addition 15 it adds 10. The setter may still
    /// ignore the write.
    /// </summary>
    private bool AddSanity(float addition, float threshold)
    {
        if (Sanity >= threshold)
        {
            return false;
        }
        Sanity += Mathf.Min(threshold - Sanity, addition);

        return true;
    }

    private IEnumerable<ISanityAdder> GetProximitySanityAdders(float rangeSQR)
    {
        foreach(var san in GameData.SanityAdders)
        {
            // The check is a strict less-than on squared distance, and adders are yielded lazily
            // as the caller iterates.
            if ((transform.position - san.Position).sqrMagnitude < rangeSQR)
                yield return san;
        }
    }

    [Command]
    public void IncreaseSanityPleaseCmd(float amount)
    {
        Sanity += amount;
    }

    [Command]
    public void DecreaseSanityPleaseCmd(float amount)
    {
        Sanity -= amount;
    }

    [ClientRpc]
    private void SetSanityRpc(float value)
    {
        // client server seperation
        if (!isServer)
            _sanity = value;

        if (isLocalPlayer)
        {
            // Sanity 0..100 is scaled to 0..1 and mapped through the curve; the result becomes the
            // lerp target for the whisper effect.
            float visibility = insanityVisibilityCurve.Evaluate(_sanity * 0.01f);
            StaticInstance<InGameUI>.Instance.SetSanity(visibility);
            targetInsanity = visibility;
        }
    }

    private void UpdateSanity()
    {
        // Eases toward the target at sanityLerp per second. The return keeps the death warning
        // clip's own filter and volume from being overwritten.
        knownInsanity = Mathf.Lerp(knownInsanity, targetInsanity, Time.deltaTime * sanityLerp);

        if (insanitySource.clip != whispersClip)
            return;

        // Full insanity lowers the cutoff from 22000 Hz to 500 Hz; volume is half of master at
        // most.
        insanityFilter.cutoffFrequency = Mathf.Lerp(22000, 500, knownInsanity);
        insanitySource.volume = knownInsanity * 0.5f * SaveSocket.CurrentSave.settings.masterVolume;
    }

    [ClientRpc]
    private void YouWillDieDueToSanityRpc()
    {
        // Every client hears this 3D warning at the player's position when the death timer first
        // starts.
        SoundManager.PlayClientside3DAudio(new(transform.position, AudioNetworkedClips.PlayerInsanityAboutToDie, 1, 1, 24));
    }

    [TargetRpc]
    private void YouAreAboutToDieDueToSanityTargetRpc()
    {
        // Only the owner gets this. It plays a random non-looping clip, muffled to a 10 Hz cutoff,
        // that UpdateSanity leaves alone.
        StaticInstance<InGameUI>.Instance.IAmAboutToDieDueToSanity();

        insanitySource.Stop();
        insanitySource.clip = sanityAboutToDieClips[Random.Range(0, sanityAboutToDieClips.Length)];
        insanitySource.loop = false;
        insanitySource.Play();
        insanitySource.volume = 0.5f * SaveSocket.CurrentSave.settings.masterVolume;
        insanityFilter.cutoffFrequency = 10;
    }

    public void DidntDieDueToBackrooms()
    {
        sanityDeathTimer = 0;
        // Writes the field directly, bypassing the setter, so it works off the server and sends no
        // RPC.
        _sanity = MAX_SANITY;
        var visibility = insanityVisibilityCurve.Evaluate(_sanity * 0.01f);
        targetInsanity = visibility;
        insanityFilter.cutoffFrequency = 22000;

        ResetSanity();

        if (isLocalPlayer)
            StaticInstance<InGameUI>.Instance.SetSanity(visibility);
    }

    public void IDied()
    {
        ResetSanity();
    }

    private void ResetSanity()
    {
        // Clears both lerp values so the whisper effect restarts from silence.
        targetInsanity = 0;
        knownInsanity = 0;

        insanitySource.Stop();
        // The whisper loop is restored after a 0.1 s delay following the stop.
        TryUtils.InvokeIn(this, 0.1f, () =>
        {
            insanitySource.clip = whispersClip;
            insanitySource.loop = true;
            insanitySource.Play();
        });
    }

    [ClientRpc]
    private void SetCrownStateRpc(bool state)
    {
        // Shown or hidden on every client whenever the server sees the crown item gained or lost.
        crownObject.SetActive(state);
    }

    [SerializeField] private GameObject crownObject;
}
