/*
 * Drives a networked character that pretends to be a player. On the server it picks a target
 * player and plays random input routines, weighted by how often that target jumps, crouches and
 * nods. It raises a trust value when the target performs those actions in view, when it is pushed
 * or drunk, or when the target stops being alone. Once trust passes a threshold, it creeps close
 * and runs a timed kill sequence that is mirrored to clients through RPCs, then flees. On each
 * client it turns on Dissonance final-audio recording into a folder and loads the WAV files found
 * there. It caches them per speaking player and replays random clips through a local source,
 * optionally reversed. While alive it sits in the shared sanity-adder and loneliness-preventer
 * lists, and target event hooks follow the TargetPlayer setter.
 */
using DG.Tweening;
using Dissonance;
using Dissonance.Config;
using Dissonance.Integrations.MirrorIgnorance;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class FriendlySkinwalker : SkinwalkerBase, ISanityAdder, IPreventLoneliness
{
    /// <summary>
    /// Base range in seconds between mimic attempts; SetNextMimicTime divides it by playFrequency
    /// and the chaos factor, so 15–40 becomes 7.5–20 when that product is 2.
    /// </summary>
    private const float PLAY_INTERVAL_MIN = 15f;
    private const float PLAY_INTERVAL_MAX = 40f;
    /// <summary>
    /// Compared against a squared distance in AttemptPlaySound, so the real limit is a camera
    /// within 10 units.
    /// </summary>
    private const float MAX_DIST = 100f;
    /// <summary>
    /// Sanity taken from a player who catches a kill attempt, scaled by chaos in AbortKill.
    /// </summary>
    private const float REMOVE_SANITY_IF_OBSERVERD = 90f;
    /// <summary>
    /// Trust at which kill attempts start and CalculateTargetAngle flips to the opposite side;
    /// SkinnermanBip also subtracts this value from the target-change timer.
    /// </summary>
    private const float TRAITOR_THRESHOLD = 20f;
    /// <summary>
    /// At or above this trust, the sight and line-of-sight checks stop cancelling a kill, and
    /// TryKill approaches from its own side instead of from behind the target.
    /// </summary>
    private const float TRAITOR_RUTHLESS_THRESHOLD = 35f;
    /// <summary>
    /// Multipliers applied to the tracker's action frequencies in CalculateBehaviour, so mirrored
    /// actions outweigh the flat generalBias.
    /// </summary>
    private const float GENERAL_BIAS_JUMPING = 35f;
    private const float GENERAL_BIAS_CROUCHING = 15f;
    private const float GENERAL_BIAS_NODDING = 13f;
    /// <summary>
    /// Trust added per observed action; jump and nod are also scaled by ChaosValue_1_2, crouch is
    /// not.
    /// </summary>
    private const float TRUST_ADDITION_JUMPING = 0.2f;
    private const float TRUST_ADDITION_CROUCHING = 0.3f;
    private const float TRUST_ADDITION_NODDING = 0.7f;
    /// <summary>
    /// pushedAmount needed before NormalState steers toward the target and may shove back;
    /// OnPushedByCharacter clears the current behaviour when the count equals it exactly.
    /// </summary>
    private const float MINIMUM_PUSH_REQUIRED_TO_FIGHTBACK = 2f;

    /// <summary>
    /// One weighted option for the random held item; a data value of byte.MaxValue is replaced in
    /// EquipRandomItem by a random player index.
    /// </summary>
    public readonly struct SkinwalkerItemChooseBias
    {
        public readonly float bias;
        public readonly float chaosMultiplier;
        public readonly AllItems item;
        public readonly byte data;

        public SkinwalkerItemChooseBias(float bias, float chaosMultiplier, AllItems item, byte data = 0)
        {
            this.bias = bias;
            this.chaosMultiplier = chaosMultiplier;
            this.item = item;
            this.data = data;
        }

        public ItemData AsItemData()
        {
            return new ItemData((byte)this.item, this.data);
        }
    }
    /// <summary>
    /// Every entry uses chaosMultiplier 1, so the chaos factor scales all weights equally and
    /// cancels out: the flashlight gets 5 of 8.4 total weight, about 60% of picks.
    /// </summary>
    private static readonly SkinwalkerItemChooseBias[] itemChooseBiases = new SkinwalkerItemChooseBias[]
    {
        new SkinwalkerItemChooseBias(5f, 1f, AllItems.Flashlight, 1),
        new SkinwalkerItemChooseBias(1f, 1f, AllItems.IDCard, byte.MaxValue),
        new SkinwalkerItemChooseBias(0.5f, 1f, AllItems.Airhorn, 0),
        new SkinwalkerItemChooseBias(0.5f, 1f, AllItems.BowlingBall, 0),
        new SkinwalkerItemChooseBias(0.2f, 1f, AllItems.DoorKey, 0),
        new SkinwalkerItemChooseBias(0.2f, 1f, AllItems.PlushieZorti, 0),
        new SkinwalkerItemChooseBias(0.2f, 1f, AllItems.Zorran, 0),
        new SkinwalkerItemChooseBias(0.2f, 1f, AllItems.Bounty, 0),
        new SkinwalkerItemChooseBias(0.2f, 1f, AllItems.JimmysKey, 0),
        new SkinwalkerItemChooseBias(0.2f, 1f, AllItems.GasCan, 0),
        new SkinwalkerItemChooseBias(0.2f, 1f, AllItems.Saw, 0),
    };
    /// <summary>
    /// Marks the reverse variant, which is never targettable, only goes after players in the
    /// Backrooms, skips the game-end hook and plays clips backwards without using them up.
    /// </summary>
    [Header("Friendly Skinwalker")]
    public bool playReverse;
    /// <summary>
    /// Overwritten with a random enum value in OnStartServer.
    /// </summary>
    [SerializeField] private SkinwalkerBase.TargetSelectionType targetSelectionType;
    [SerializeField] private float changeTargetMinInterval = 30;
    [SerializeField] private float changeTargetMaxInterval = 55;
    /// <summary>
    /// Scales how fast changeItemTimer fills; at 5 it reaches the threshold of 10 after 2 seconds'
    /// worth of THINK_TIME.
    /// </summary>
    [SerializeField] private float changeItemFrequency = 5;
    /// <summary>
    /// Candidate routines scored by CalculateBehaviour; each instance is shared and reused, so
    /// Reuse must reset any per-run state before Update is called.
    /// </summary>
    private SkinwalkerBase.BehaviourBiases[] randomBehaviours = new SkinwalkerBase.BehaviourBiases[]
    {
        new SkinwalkerBase.BehaviourBiases(1, 0, 0, 0.5f, new RandomJump()),
        new SkinwalkerBase.BehaviourBiases(0, 1, 0, 0.5f, new RandomCrouch()),
        new SkinwalkerBase.BehaviourBiases(0, 0, 0.2f, 0.6f, new HumanBehaviour1()),
        new SkinwalkerBase.BehaviourBiases(0, 0.5f, 0.2f, 0.6f, new HumanBehaviour2()),
        new SkinwalkerBase.BehaviourBiases(0, 0, 1, 0.6f, new HumanBehaviour3()),
        new SkinwalkerBase.BehaviourBiases(0, 1, 0.2f, 0.6f, new HumanBehaviour4()),
        new SkinwalkerBase.BehaviourBiases(0, 0, 0, 0.7f, new AFK()),
        new SkinwalkerBase.BehaviourBiases(0, 0, 0, 0.5f, new BackOff()),
        new SkinwalkerBase.BehaviourBiases(0, 0, 0, 0.5f, new KeyStuck()),
        new SkinwalkerBase.BehaviourBiases(0, 0, 0.2f, 0.5f, new FrequentCameraTurns()),
    };
    /// <summary>
    /// Single kill-approach routine; code tests currentBehaviour against this reference to know
    /// whether a kill is running.
    /// </summary>
    private readonly TryKill tryKill = new TryKill();
    [SerializeField] private float changeBehaviourIntervalMin = 5;
    [SerializeField] private float changeBehaviourIntervalMax = 15;
    /// <summary>
    /// Divides the behaviour-change interval by the value at the current distance to the target, so
    /// larger values make changes more frequent.
    /// </summary>
    [SerializeField] private AnimationCurve behaviourFrequencyOverDistance;

    [Space]
    [Header("Mimic")]
    [SerializeField] private float playFrequency = 1;
    [SerializeField] private AudioSource mimicSource;
    /// <summary>
    /// Moves the action and loneliness event handlers from the old target to the new one; assigning
    /// the same player does nothing, and null only unsubscribes.
    /// </summary>
    public override PlayerController TargetPlayer
    {
        get => this._targetPlayer;
        set
        {
            if (this._targetPlayer == value) return;

            if (this._targetPlayer != null)
            {
                TargetPlayer.Syncer.ActionTracker.OnAnyAction -= ActionTracker_OnAnyAction;
                TargetPlayer.Syncer.OnNotAloneAnymore -= Syncer_OnNotAloneAnymore;
            }

            this._targetPlayer = value;

            if (this._targetPlayer != null)
            {
                TargetPlayer.Syncer.ActionTracker.OnAnyAction += ActionTracker_OnAnyAction;
                TargetPlayer.Syncer.OnNotAloneAnymore += Syncer_OnNotAloneAnymore;
            }
        }
    }
    /// <summary>
    /// The reverse variant can never be chosen as a target.
    /// </summary>
    public override bool IsNotTargettable => base.IsNotTargettable || playReverse;

    [Space]
    [Header("Walker")]
    [SerializeField] private Animator walkerAnimator;
    [SerializeField] private AudioSource walkerSource;
    [SerializeField] private Transform walkerTransform;
    [SerializeField] private Transform walkerHeadBone;
    [SerializeField] private Transform walkerHeadSpawnpoint;
    /// <summary>
    /// Seconds during which SkinnermanBip can still abort the kill; after it, only the final
    /// distance check and damage remain.
    /// </summary>
    [SerializeField] private float walkerPointOfNoReturn = 3.5f;
    /// <summary>
    /// Maps how long the target had been alone to a new trust value, which replaces rather than
    /// adds to the current one.
    /// </summary>
    [SerializeField] private AnimationCurve onNotAloneTrustFactorCurve;
    [SerializeField] private float walkerKillTime = 1;
    [SerializeField] private float afterKillTime = 3;

    [Space]
    [ShowOnly]
    [SerializeField] private float nextBehaviourChangeTime;
    [ShowOnly]
    [SerializeField] private float trustFactor;
    [ShowOnly]
    [SerializeField] private float nextChangeTargetTime;
    [ShowOnly]
    [SerializeField] protected float changeTargetTimer;
    /// <summary>
    /// Negative values act as cooldowns that must first count back up past zero; positive time
    /// accumulates toward killAttemptTime.
    /// </summary>
    [SerializeField] private float killAttemptTimer;
    [SerializeField] private float killAttemptTime = 1.5f;
    [SerializeField] private float killAttemptDistance = 3;
    private float changeItemTimer;
    /// <summary>
    /// Kept so AbortKillRpc can stop the facing coroutine started by KillTargetRpc.
    /// </summary>
    private IEnumerator killRoutine;

    private AudioReverbFilter reverbFilter;
    private AudioOcclusion audioOcclusion;

    private string audioFolder;
    private float nextTimeToPlayAudio;
    private float nextTimeToCheckFolder;
    private bool disableAudioPlaying;

    /// <summary>
    /// Registers in the shared lists, then sets audioFolder beside the data folder, turns on
    /// recording and ensures the folder exists; any exception turns mimic playback off for this
    /// instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        GameData.SanityAdders.Add(this);
        GameData.LonelinessPreventers.Add(this);

        try
        {
            audioFolder = Path.Combine(Application.dataPath, "..", "Dissonance_Diagnostics");
            EnableRecording();

            if (!Directory.Exists(audioFolder))
                Directory.CreateDirectory(audioFolder);

        }
        catch
        {
            disableAudioPlaying = true;
        }
    }
    /// <summary>
    /// Deletes the folder and its contents so files left from earlier are never loaded, then
    /// fetches the occlusion and reverb components; a failure here also disables mimic audio.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        try
        {
            if (Directory.Exists(audioFolder))
                Directory.Delete(audioFolder, true);
            audioOcclusion = mimicSource.GetComponent<AudioOcclusion>();
            reverbFilter = mimicSource.GetComponent<AudioReverbFilter>();
        }
        catch (Exception e)
        {
            Debug.Log(e);
            disableAudioPlaying = true;
        }

    }
    /// <summary>
    /// Unsubscribes from every player rather than just the current target, ignoring any exception,
    /// then leaves the shared lists and drops cached clips.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        try
        {
            foreach (var player in PlayerController.AllPlayers)
            {
                player.Syncer.ActionTracker.OnAnyAction -= ActionTracker_OnAnyAction;
                player.Syncer.OnNotAloneAnymore -= Syncer_OnNotAloneAnymore;
            }
        }
        catch
        {

        }

        GameData.SanityAdders.Remove(this);
        GameData.LonelinessPreventers.Remove(this);

        ClearCache();
    }
    /// <summary>
    /// Picks the target selection strategy uniformly from all enum values and randomizes the first
    /// target and behaviour timers.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        targetSelectionType = (TargetSelectionType)UnityEngine.Random.Range(0, Enum.GetValues(typeof(TargetSelectionType)).Length);
        nextChangeTargetTime = UnityEngine.Random.Range(changeTargetMinInterval, changeTargetMaxInterval);
        nextBehaviourChangeTime = UnityEngine.Random.Range(changeBehaviourIntervalMin, changeBehaviourIntervalMax);
    }
    public override void OnStartClient()
    {
        base.OnStartClient();
        // The walker model stays hidden until KillTargetRpc shows it.
        walkerAnimator.gameObject.SetActive(false);
        SetNextMimicTime();
    }
    /// <summary>
    /// Kill attempts are only evaluated while targetting is allowed and a target exists.
    /// </summary>
    protected override void ThinkScript()
    {
        if (!this.NoTargetting)
            if (TargetPlayer != null) KillAttemptThink(THINK_TIME);
    }

    /// <summary>
    /// Runs once per think step: possibly switches target, possibly fights back after pushes, picks
    /// and runs a behaviour routine, and occasionally starts or stops an emote.
    /// </summary>
    protected override void NormalState(ref PlayerInput input)
    {
        if (!this.NoTargetting)
        {
            // Target switching
            changeTargetTimer += THINK_TIME;
            // A new target is chosen when the current one stops being valid or the random interval
            // has elapsed; the interval is re-rolled each time.
            if (!TargetPlayer.IsTargettablePlayer(IsTargettableBySkinwalker) || changeTargetTimer >= nextChangeTargetTime)
            {
                changeTargetTimer = 0;
                nextChangeTargetTime = UnityEngine.Random.Range(changeTargetMinInterval, changeTargetMaxInterval);

                switch (targetSelectionType)
                {
                    case TargetSelectionType.LeastParanoid:
                        TargetPlayer = EntityUtils.CalculateTargetWeightedTowardsLeastParanoid(IsTargettableBySkinwalker);
                        break;
                    case TargetSelectionType.Loneliest:
                        TargetPlayer = EntityUtils.CalculateTargetWeightedTowardsLoneliest(IsTargettableBySkinwalker);
                        break;
                }
            }
        }

        // Behaviour switching
        behaviourChangeTimer += THINK_TIME;
        if (TargetPlayer != null)
        {
            // After at least two pushes, outside a kill, grounded and not emoting, it keeps
            // turning toward the target and may shove back.
            if (pushedAmount >= MINIMUM_PUSH_REQUIRED_TO_FIGHTBACK && currentBehaviour != tryKill && data.isGrounded && !this.anims.IsEmoting)
            {
                Vector3 dir = TargetPlayer.Position - transform.position;
                dir.y = 0;
                input.camX += MathUtils.CalculateYAngle(dir) - data.yaw;
                // dir is not normalized, so this needs the forward part of the offset to exceed
                // 0.5 units; the push chance per step is 1% at 2 pushes and 11% at 4 (0.99 −
                // 2×0.05 = 0.89).
                if (dir.sqrMagnitude < (this.stoppingDistance * this.stoppingDistance) && Vector3.Dot(dir, MathUtils.Direction(data.yaw)) > 0.5f && Random.value >= 0.99f - (pushedAmount - 2f) * 0.05f)
                {
                    PushCharacter(TargetPlayer);
                }
            }

            if (behaviourChangeTimer >= nextBehaviourChangeTime && !UsesCustomBehaviour)
            {
                behaviourChangeTimer = 0;
                // Example: a roll of 10 with the curve giving 2 at the current distance yields a 5
                // second interval.
                nextBehaviourChangeTime = UnityEngine.Random.Range(changeBehaviourIntervalMin, changeBehaviourIntervalMax) / this.behaviourFrequencyOverDistance.Evaluate(Vector3.Distance(TargetPlayer.Position, transform.position));
                // Reuse resets the shared instance's state before UpdateCurrentBehaviour starts
                // driving it.
                currentBehaviour = CalculateBehaviour(TargetPlayer.Syncer.ActionTracker);
                currentBehaviour.Reuse(data);
            }
        }

        UpdateCurrentBehaviour(ref input);

        // Each step while grounded and not already emoting by input: when emoting there is a 10%
        // chance to stop; otherwise a 1% chance to start a random emote.
        if (input.emote == false && data.isGrounded)
            if (Random.value >= (this.anims.IsEmoting ? 0.9f : 0.99f))
            {
                if (this.anims.IsEmoting)
                {
                    this.StopEmoting();
                }
                else
                {
                    PlayerController player;
                    // Emotes only start when some player is looking toward the head, and never
                    // during routines that set noEmotes.
                    if (!input.noEmotes && EntityUtils.IsAnyPlayerIsLookingAt(this.anims.viewTransform.position, out player, width: 45))
                    {
                        // toolSwitchIndex carries the emote index when emote is set.
                        input.toolSwitchIndex = UnityEngine.Random.Range(0, PlayerAnimator.HASH_ANIM_EMOTES.Length);
                        input.emote = true;
                    }
                }
            }
    }

    #region Item
    /// <summary>
    /// Flips a coin for holding an item and only changes state when the result differs from whether
    /// an item is currently held.
    /// </summary>
    private void EquipRandomItem()
    {
        changeItemTimer = 0;
        bool shouldEquipItem = UnityEngine.Random.value > 0.5f;
        if (shouldEquipItem != itemData.HasValue)
        {
            if (shouldEquipItem)
            {
                var bias = GetRandomWeightedItem(itemChooseBiases);
                itemData = new ItemData((byte)bias.item, bias.data == byte.MaxValue ? (byte)Random.Range(0, PlayerController.AllPlayers.Count) : bias.data);
            }
            else
                itemData = null;
        }
    }
    /// <summary>
    /// Roulette-wheel pick: sums weighted biases, draws a point within the total and returns the
    /// first entry whose running sum reaches it; with a zero total the first entry is returned, and
    /// an empty array throws.
    /// </summary>
    public static SkinwalkerItemChooseBias GetRandomWeightedItem(SkinwalkerItemChooseBias[] items)
    {
        float totalWeight = 0;
        foreach (var item in items)
        {
            totalWeight += item.bias * WorldServer.ChaosValue_Lerped(item.chaosMultiplier);
        }

        float random = UnityEngine.Random.value * totalWeight;

        float currentWeight = 0;
        for (int i = 0, l = items.Length; i < l; i++)
        {
            currentWeight += items[i].bias * WorldServer.ChaosValue_Lerped(items[i].chaosMultiplier);
            if (random <= currentWeight)
                return items[i];
        }

        throw new Exception("nope");
    }
    #endregion

    /// <summary>
    /// 999 effectively freezes behaviour changes while a custom routine is active; clearing it with
    /// null sets 0 so the next step picks a new routine.
    /// </summary>
    public override void SetCustomBehaviour(RandomInputBehaviour behaviour)
    {
        base.SetCustomBehaviour(behaviour);
        this.nextBehaviourChangeTime = behaviour == null ? 0 : 999;
    }
    /// <summary>
    /// The timer fills every step, but an item swap happens only when the base handler returns true
    /// and the timer is over 10; EquipRandomItem resets it.
    /// </summary>
    protected override bool HandleItems(ref PlayerInput input)
    {
        this.changeItemTimer += THINK_TIME * this.changeItemFrequency;
        if (base.HandleItems(ref input) && changeItemTimer > 10)
        {
            EquipRandomItem();
            return true;
        }
        return false;
    }
    #region Trust Factor, Talk and Behaviour
    /// <summary>
    /// Trust grows only from target actions seen while the target has line of sight to the walker's
    /// head, and never while fleeing or heading to die.
    /// </summary>
    private void ActionTracker_OnAnyAction(ITelvivanCharacter character, PlayerActionTracker.PlayerActionType typeOfAction)
    {
        if (this.IsRunningAway || onMyWayToKillMyself)
            return;
        if (this.TargetPlayer == null || !this.TargetPlayer.HasLineOfSightToPosition(this.walkerHeadBone.position, 45, 5))
            return;

        switch (typeOfAction)
        {
            case PlayerActionTracker.PlayerActionType.Jump:
                trustFactor += TRUST_ADDITION_JUMPING * WorldServer.ChaosValue_1_2;
                break;
            case PlayerActionTracker.PlayerActionType.Crouch:
                trustFactor += TRUST_ADDITION_CROUCHING;
                break;
            case PlayerActionTracker.PlayerActionType.Nod:
                trustFactor += TRUST_ADDITION_NODDING * WorldServer.ChaosValue_1_2;
                break;
        }
    }
    /// <summary>
    /// Below the traitor threshold the angle is jittered by up to 50°; at or above it, the angle is
    /// turned around by 180° with up to 30° jitter.
    /// </summary>
    protected override float CalculateTargetAngle(float angle)
    {
        if (trustFactor < TRAITOR_THRESHOLD)
            return angle + Random.Range(-50f, 50f);
        else
            return angle + 180 + Random.Range(-30f, 30f);
    }
    /// <summary>
    /// Scores every routine from the target's recent jump, crouch and nod frequencies plus a flat
    /// bias, then draws one by weight. Example: an entry with jumpBias 1 and generalBias 0.5 scores
    /// 1×0.1×35+0.5 = 4 when jump frequency is 0.1. The last entry is the fallback if rounding
    /// leaves the draw above the final sum.
    /// </summary>
    protected RandomInputBehaviour CalculateBehaviour(PlayerActionTracker tracker)
    {
        float jumpFrequency = tracker.GetJumpFrequency();
        float crouchFrequency = tracker.GetCrouchFrequency();
        float nodFrequency = tracker.GetNodFrequency();

        float[] bias = new float[randomBehaviours.Length];
        float totalBias = 0;

        for (int i = 0, l = randomBehaviours.Length; i < l; i++)
        {
            bias[i] = randomBehaviours[i].jumpBias * jumpFrequency * GENERAL_BIAS_JUMPING
            + randomBehaviours[i].crouchBias * crouchFrequency * GENERAL_BIAS_CROUCHING
            + randomBehaviours[i].nodBias * nodFrequency * GENERAL_BIAS_NODDING
            + randomBehaviours[i].generalBias;

            totalBias += bias[i];
        }

        float randomCount = Random.Range(0, totalBias);

        float currentBias = 0;
        for (int i = 0, l = randomBehaviours.Length; i < l; i++)
        {
            currentBias += bias[i];

            if (randomCount <= currentBias)
                return randomBehaviours[i].behaviour;
        }

        return randomBehaviours[randomBehaviours.Length - 1].behaviour;
    }
    /// <summary>
    /// Only pushes from real players count; each adds 7 trust, so three pushes from zero (21) pass
    /// the traitor threshold of 20.
    /// </summary>
    protected override void OnPushedByCharacter(ITelvivanCharacter pusher, Vector3 force)
    {
        if (!pusher.IsRealPlayer)
            return;

        base.OnPushedByCharacter(pusher, force);

        this.trustFactor += 7;

        // On the second push, the current routine is dropped and the next pick is delayed five
        // seconds of think time, leaving the fight-back steering in NormalState in charge.
        if (this.pushedAmount == MINIMUM_PUSH_REQUIRED_TO_FIGHTBACK && !UsesCustomBehaviour && currentBehaviour != tryKill)
        {
            currentBehaviour = null;
            behaviourChangeTimer = -5;
        }
    }
    protected override void OnGotDrunk()
    {
        base.OnGotDrunk();
        // Getting drunk adds twice the trust of a push.
        this.trustFactor += 14;
    }
    public override void OnGameIsGonnaEnd()
    {
        if (playReverse) return;
        base.OnGameIsGonnaEnd();
    }
    #endregion
    #region Mimic
    /// <summary>
    /// Counts down to the next mimic using unscaled time, and every 8 real seconds starts loading
    /// every WAV file found in the folder; any exception is logged without stopping later frames.
    /// </summary>
    protected override void UpdateScript()
    {
        if (disableAudioPlaying) return;

        try
        {
            nextTimeToPlayAudio -= Time.unscaledDeltaTime;
            if (nextTimeToPlayAudio <= 0)
            {
                SetNextMimicTime();
                AttemptPlaySound();
            }

            if (Time.realtimeSinceStartup > nextTimeToCheckFolder)
            {
                nextTimeToCheckFolder = Time.realtimeSinceStartup + 8;

                if (!Directory.Exists(audioFolder))
                    return;

                var array = Directory.GetFiles(audioFolder);
                if (array.Length > 0)
                {
                    Debug.Log(string.Format("loaded {0} audio files", array.Length));
                    foreach (var file in array)
                    {
                        // Each load runs as its own coroutine and adds its clip to the cache only
                        // if a speaking player could be resolved.
                        StartCoroutine(LoadWavFile(file, (PlayerController player, AudioClip audioClip) =>
                        {
                            this.cachedAudio.Add((player, audioClip));
                        }));
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    /// <summary>
    /// Turns recording off and removes the folder when the application quits.
    /// </summary>
    private void OnApplicationQuit()
    {
        DisableRecording();
    }
    /// <summary>
    /// Plays a cached clip only when the local camera is within 10 units; the reverse variant plays
    /// from the last sample at pitch −1 and keeps the clip in the cache.
    /// </summary>
    private void AttemptPlaySound()
    {
        if (CameraBasics.Current == null)
            return;

        if ((CameraBasics.Current.transform.position - this.transform.position).sqrMagnitude > MAX_DIST)
            return;

        var sample = GetSample(!playReverse);
        if (sample.player == null || sample.clip == null)
            return;

        this.mimicSource.Stop();
        // Volume is capped at 1 and any excess becomes distortion: a voice-chat volume of 1.5
        // gives volume 1 and distortion 0.2.
        this.mimicSource.volume = Mathf.Min(sample.player.VoicechatVolume, 1);
        this.mimicSource.GetComponent<AudioDistortionFilter>().distortionLevel = 0.4f * Mathf.Max(sample.player.VoicechatVolume - 1, 0);
        this.mimicSource.clip = sample.clip;
        this.mimicSource.pitch = this.playReverse ? -1 : 1;
        this.mimicSource.timeSamples = this.playReverse ? sample.clip.samples - 1 : 0;
        this.mimicSource.Play();
    }
    /// <summary>
    /// A playFrequency of zero or less pushes the next attempt so far away that mimicry effectively
    /// never happens.
    /// </summary>
    private void SetNextMimicTime()
    {
        if (playFrequency <= 0)
        {
            nextTimeToPlayAudio = 99999999;
            return;
        }
        nextTimeToPlayAudio = UnityEngine.Random.Range(PLAY_INTERVAL_MIN, PLAY_INTERVAL_MAX) / (playFrequency * WorldServer.ChaosValue_1_5);
    }
    /// <summary>
    /// Clips paired with the player who spoke them, filled by LoadWavFile and drawn from by
    /// GetSample.
    /// </summary>
    private readonly List<(PlayerController player, AudioClip clip)> cachedAudio = new List<(PlayerController player, AudioClip clip)>();
    /// <summary>
    /// Filters currently applied; the highest priority one sets the mimic source's range and
    /// reverb.
    /// </summary>
    private readonly HashSet<VoiceFilter> ActiveVoiceFilters = new HashSet<VoiceFilter>();

    /// <summary>
    /// Enables Dissonance playback diagnostics and final-audio recording; UpdateScript then reads
    /// WAV files from audioFolder.
    /// </summary>
    private void EnableRecording()
    {
        DebugSettings.Instance.EnablePlaybackDiagnostics = true;
        DebugSettings.Instance.RecordFinalAudio = true;
    }
    /// <summary>
    /// Loads one WAV file through UnityWebRequest. Clips of 0.9 seconds or less are discarded, and
    /// the player is resolved from the third-from-last underscore-separated part of the path
    /// through Dissonance and its Mirror tracker. Any lookup failure drops the clip silently. After
    /// a successful request the file is deleted whether or not the clip was kept.
    /// </summary>
    IEnumerator LoadWavFile(string path, Action<PlayerController, AudioClip> callback)
    {
        using (var wavRequest = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.WAV))
        {
            yield return wavRequest.SendWebRequest();
            if (wavRequest.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"Loaded clip from path {path}");
                AudioClip myClip = DownloadHandlerAudioClip.GetContent(wavRequest);

                // skip DTX packets
                if (myClip.length > 0.9f)
                {
                    try
                    {
                        var split = path.Split('_');

                        var player = StaticInstance<InitUI>.Instance.Comms.FindPlayer(split[^3]);
                        var p = ((MirrorIgnorancePlayer)player.Tracker).GetComponent<PlayerController>();

                        callback(p, myClip);
                    }
                    catch
                    {
                        // who really cares
                    }
                }

                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }
        }
    }
    /// <summary>
    /// Reverses EnableRecording and deletes the folder recursively.
    /// </summary>
    private void DisableRecording()
    {
        DebugSettings.Instance.EnablePlaybackDiagnostics = false;
        DebugSettings.Instance.RecordFinalAudio = false;

        if (Directory.Exists(audioFolder))
            Directory.Delete(audioFolder, true);
    }
    private void ClearCache()
    {
        this.cachedAudio.Clear();
    }
    /// <summary>
    /// Trims the cache to 200 clips by removing random entries. Below half chaos, only clips from
    /// players outside the local player's group are eligible; otherwise all are. Returns a random
    /// eligible clip, removing it when asked, or (null, null) when nothing qualifies.
    /// </summary>
    private (PlayerController player, AudioClip clip) GetSample(bool remove)
    {
        while (cachedAudio.Count > 200)
        {
            cachedAudio.RemoveAt(Random.Range(0, cachedAudio.Count));
        }

        if (cachedAudio.Count > 0)
        {
            var myGroupIndex = PlayerController.PlayerClient.Value.Syncer.GroupIndex;

            var gotSample = this.cachedAudio.Select((x, index) => new { x, index })
                .Where(x => WorldServer.ChaosValueNormalized >= 0.5f || (x.x.player.Syncer.GroupIndex != myGroupIndex))
                .ToList();

            if (gotSample.Count > 0)
            {
                var randomIndex = Random.Range(0, gotSample.Count);
                var element = gotSample[randomIndex];

                if (remove)
                    cachedAudio.RemoveAt(element.index);
                return element.x;
            }
            else
            {
                DebugUtils.LogColoredWarning("normalde su an ses oynatmam lazim ama sanirim ayni gruptasiniz...");
            }
        }
        return (null, null);
    }
    #endregion
    /// <summary>
    /// Builds up killAttemptTimer only while the target stays in a ring around the walker, unseen
    /// and with clear line of sight, and fires KillTarget once the timer passes killAttemptTime.
    /// Various failures reset, halve or set a negative cooldown on the timer.
    /// </summary>
    private void KillAttemptThink(float deltaTime)
    {
        this.killAttemptTimer += deltaTime;

        // Negative values set below act as cooldowns; the timer must count back up past zero
        // before any check runs.
        if (killAttemptTimer <= 0)
            return;

        if (trustFactor < TRAITOR_THRESHOLD)
            return;

        var dir = this.transform.position - TargetPlayer.Position;
        dir.y = 0;

        float distSqrt = dir.sqrMagnitude;

        // With the default killAttemptDistance of 3, the ring runs from 1.2 units (3×0.4) to 4
        // units (3+1) from the target.
        float killAttemptDistance = this.killAttemptDistance + 1;
        float inversedKillAttemptDistance = this.killAttemptDistance * 0.4f;

        if (distSqrt < inversedKillAttemptDistance * inversedKillAttemptDistance)
        {
            // Too close halves the accumulated time instead of resetting it.
            killAttemptTimer *= 0.5f;
            return;
        }

        if (distSqrt > killAttemptDistance * killAttemptDistance)
        {
            killAttemptTimer = 0;
            return;
        }

        // dir points from the target to the walker, so a non-negative dot means the walker is in
        // front of the target; unless trust is ruthless, that resets the timer.
        if (Vector3.Dot(TargetPlayer.Forward, dir.normalized) >= 0 && trustFactor < TRAITOR_RUTHLESS_THRESHOLD)
        {
            killAttemptTimer = 0;
            return;
        }

        if (Physics.Linecast(walkerHeadBone.position, TargetPlayer.DefaultHeadHeight, LayerManager.GroundLayer))
        {
            // Terrain between the heads sets a two-second cooldown.
            killAttemptTimer = -2;
            return;
        }

        if (trustFactor < TRAITOR_RUTHLESS_THRESHOLD && EntityUtils.IsAnyPlayerIsLookingAt(walkerHeadBone.position, out _, width: 45))
        {
            killAttemptTimer = -1;
            return;
        }

        // Any successful start sets a 15 second cooldown before the next attempt can build up.
        if (killAttemptTimer > this.killAttemptTime && !anims.IsEmoting)
        {
            KillTarget();
            killAttemptTimer = -15;
        }
    }
    /// <summary>
    /// Starts the server-side kill sequence; it does nothing without a target.
    /// </summary>
    private void KillTarget()
    {
        if (TargetPlayer == null) return;
        StartCoroutine(SkinnermanBip());
    }
    /// <summary>
    /// On every client, shows the walker and snaps it to the Action state; Update(0) applies the
    /// state immediately, then the sound and the facing coroutine start.
    /// </summary>
    [ClientRpc]
    private void KillTargetRpc(PlayerController player)
    {
        this.walkerAnimator.gameObject.SetActive(true);
        this.walkerAnimator.CrossFadeInFixedTime("Action", 0);
        walkerAnimator.Update(0);

        walkerSource.Play();
        killRoutine = SkinnermanBipClientside(player);
        base.StartCoroutine(killRoutine);
    }
    /// <summary>
    /// Turns the walker model toward the player's head each frame for the abortable window plus the
    /// kill time.
    /// </summary>
    private IEnumerator SkinnermanBipClientside(PlayerController player)
    {
        float timePassed = 0;
        while (timePassed < walkerPointOfNoReturn + this.walkerKillTime)
        {
            this.walkerTransform.forward = (player.HeadHeight(0.75f) - walkerTransform.position).normalized;
            timePassed += Time.deltaTime;
            yield return null;
        }
    }
    /// <summary>
    /// Spawns a head prop only on a successful kill, then hides the walker after afterKillTime.
    /// </summary>
    [ClientRpc]
    private void KillTargetResultRpc(bool didKill)
    {
        if (didKill)
            SpawnManager.SpawnHead(walkerHeadSpawnpoint.position, walkerHeadSpawnpoint.forward);

        TryUtils.InvokeIn(this, this.afterKillTime, () =>
        {
            this.walkerAnimator.gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// Plays an abort sound with a pitch between 0.8 and 1.2, blends the walker out, stops the
    /// facing coroutine and hides the model 0.1 seconds later.
    /// </summary>
    [ClientRpc]
    private void AbortKillRpc()
    {
        SoundManager.PlayClientside3DAudio(new Audio3DMessage(walkerHeadBone.position, 2, 1, 0.8f + UnityEngine.Random.value * 0.4f, 24));
        this.walkerAnimator.CrossFadeInFixedTime(PlayerAnimator.HASH_ANIM_EMPTY, 0.1f);
        walkerAnimator.Update(0);

        base.StopCoroutine(killRoutine);
        TryUtils.InvokeIn(this, 0.1f, () =>
        {
            this.walkerAnimator.gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// Server kill sequence. It locks behaviour changes for the whole run (3.5+1+3 = 7.5 seconds
    /// with defaults) and hands movement to TryKill. During the point of no return it aborts if the
    /// target becomes invalid or, below ruthless trust, if the kill is blocked or watched. It then
    /// waits out the kill time, applies damage if the heads are within 1 unit, reports the result
    /// and flees after afterKillTime.
    /// </summary>
    private IEnumerator SkinnermanBip()
    {
        float totalTime = this.walkerPointOfNoReturn + this.walkerKillTime + this.afterKillTime;
        this.behaviourChangeTimer = -totalTime;
        // Also delays the next target switch by 20 seconds of think time.
        this.changeTargetTimer -= TRAITOR_THRESHOLD;

        tryKill.killTime = totalTime;
        tryKill.target = this.TargetPlayer;
        tryKill.stoppingDistance = this.stoppingDistance * 0.5f;
        tryKill.trustFactor = this.trustFactor;
        tryKill.stopMoving = false;
        this.currentBehaviour = tryKill;

        behaviourTimer = 0;

        this.TargetPlayer.Syncer.SetParanoidnessRpc(10);
        KillTargetRpc(this.TargetPlayer);

        float timePassed = 0;
        while (timePassed < walkerPointOfNoReturn)
        {
            if (!TargetPlayer.IsTargettablePlayer(IsTargettableBySkinwalker))
            {
                AbortKill(null);
                yield break;
            }

            var seenPlayer = this.TargetPlayer;
            if (trustFactor < TRAITOR_RUTHLESS_THRESHOLD)
                if (Physics.Linecast(walkerHeadBone.position, TargetPlayer.DefaultHeadHeight, LayerManager.GroundLayer) || EntityUtils.IsAnyPlayerIsLookingAt(walkerHeadBone.position, out seenPlayer, width: 45))
                {
                    AbortKill(seenPlayer);
                    yield break;
                }

            timePassed += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(this.walkerKillTime);
        tryKill.stopMoving = true;

        bool didKill;

        Vector3 runAwayPos;

        if (TargetPlayer.IsTargettablePlayer(IsTargettableBySkinwalker))
        {
            // A squared distance under 1 means the walker's head is within one unit of the
            // target's head; the kill only counts if the damage call itself reports success.
            didKill = (walkerHeadBone.position - TargetPlayer.DefaultHeadHeight).sqrMagnitude < 1;

            if (didKill)
                didKill = TargetPlayer.TakeDamageOnServer(new DamageContext { position = TargetPlayer.DefaultHeadHeight, normal = Vector3.up, damage = 150, force = 0f, deathType = DeathType.Decap });

            // Flee point is 30 times the horizontal offset away from the target; RunAway adds 15
            // units of height before sampling the NavMesh.
            runAwayPos = MathUtils.WithoutYAxis(transform.position - TargetPlayer.Position) * 30;
        }
        else
        {
            didKill = false;
            runAwayPos = Vector3.zero;
        }

        KillTargetResultRpc(didKill);

        yield return new WaitForSeconds(this.afterKillTime);
        RunAway(transform.position + runAwayPos + new Vector3(0, 15, 0));
    }
    /// <summary>
    /// Notifies clients, schedules the 0.5 second sanity penalty for the observer, and flees away
    /// from the observer, or straight up from the current spot when none is given.
    /// </summary>
    private void AbortKill(PlayerController seenPlayer)
    {
        TryUtils.InvokeIn(this, 0.5f, () =>
        {
            if (seenPlayer.IsTargettablePlayer(IsTargettableBySkinwalker))
                seenPlayer.Syncer.Sanity -= REMOVE_SANITY_IF_OBSERVERD * WorldServer.ChaosValue_1_025;
        });
        AbortKillRpc();

        if (seenPlayer != null)
            RunAway(transform.position + MathUtils.WithoutYAxis(transform.position - seenPlayer.transform.position) * 30 + new Vector3(0, 15, 0));
        else
            RunAway(transform.position + new Vector3(0, 15, 0));
    }
    /// <summary>
    /// Clears behaviour, trust and target, passing through the setter so event hooks are dropped.
    /// When a lifetime is set, it ends the lifetime instead of fleeing. Otherwise it paths to the
    /// nearest NavMesh point within 50 units and blocks new path planning for 11 to 18 seconds,
    /// because the int overload of Random.Range excludes 19.
    /// </summary>
    private void RunAway(Vector3 runawayTo)
    {
        currentBehaviour = null;
        behaviourChangeTimer = -5;
        trustFactor = 0;

        Debug.Log("kaciyorum!!!");
        TargetPlayer = null;

        if (lifetimeLeft != -1)
        {
            EndLifetime();
            return;
        }

        if (!NavMesh.SamplePosition(runawayTo, out var hit, 50.0f, NavMeshQueryFilterManager.HumanoidFilter))
            return;

        NavMesh.CalculatePath(this.transform.position, hit.position, NavMeshQueryFilterManager.HumanoidFilter, path);
        // Index 1 skips the path's first corner, which is the starting position.
        pathIndex = 1;
        this.dontCalculateNewPathFor.SetCooldown(Random.Range(11, 19));
    }
    #region Voice Filters
    /// <summary>
    /// Selection is only recomputed when the set actually changed.
    /// </summary>
    public override void AddVoiceFilter(VoiceFilter filter)
    {
        if (this.ActiveVoiceFilters.Add(filter))
            this.VoiceFilterThink();
    }
    public override void RemoveVoiceFilter(VoiceFilter filter)
    {
        if (this.ActiveVoiceFilters.Remove(filter))
            this.VoiceFilterThink();
    }
    /// <summary>
    /// Picks the highest priority filter; because of &gt;=, ties go to whichever comes later in the
    /// set's enumeration, and an empty set yields null.
    /// </summary>
    private void VoiceFilterThink()
    {
        VoiceFilter chosenFilter = null;
        foreach (var filter in this.ActiveVoiceFilters)
        {
            if (chosenFilter == null || filter.priority >= chosenFilter.priority)
                chosenFilter = filter;
        }

        if (this.currentFilter == chosenFilter)
            return; // No change

        this.currentFilter = chosenFilter;
        this.SetActiveFilter(this.currentFilter);
    }
    /// <summary>
    /// Null restores the default 42 unit range and normal occlusion; a filter sets its range, or 42
    /// when it has none, and its reverb preset.
    /// </summary>
    private void SetActiveFilter(VoiceFilter filter)
    {
        if (disableAudioPlaying)
            return;

        if (filter == null)
        {
            this.mimicSource.maxDistance = 42;
            this.audioOcclusion.SetNormal();
            return;
        }

        this.mimicSource.maxDistance = filter.maxDistance.Enabled ? filter.maxDistance.Value : 42;
        this.reverbFilter.reverbPreset = filter.reverbPreset;
    }
    private VoiceFilter currentFilter;
    #endregion

    /// <summary>
    /// Fired when the target stops being alone; trust is replaced by the curve value for how long
    /// they were alone.
    /// </summary>
    private void Syncer_OnNotAloneAnymore(float beenAloneFor)
    {
        trustFactor = this.onNotAloneTrustFactorCurve.Evaluate(beenAloneFor);
    }

    /// <summary>
    /// Normal walkers only target players outside the Backrooms, and the reverse variant only
    /// players inside it.
    /// </summary>
    protected override bool IsTargettableBySkinwalker(PlayerController player)
    {
        return base.IsTargettableBySkinwalker(player) && playReverse == player.InBackrooms;
    }

    /// <summary>
    /// Jumps while the fractional phase of 0.82×t is below 0.3, which is about 0.37 seconds of each
    /// roughly 1.22 second cycle, for 4–9 seconds.
    /// </summary>
    public class RandomJump : RandomInputBehaviour
    {
        private float duration;
        public override void Reuse(PlayerMoveData data)
        {
            duration = Random.Range(4f, 9f);
        }
        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            if ((timePassed * 0.82f) % 1 < TRUST_ADDITION_CROUCHING)
                input.jump = true;

            return timePassed >= duration;
        }
    }
    /// <summary>
    /// Holds crouch for 15 seconds.
    /// </summary>
    public class RandomCrouch : RandomInputBehaviour
    {
        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.crouch = true;
            return timePassed >= 15;
        }
    }
    /// <summary>
    /// Strafes left and right in a triangle wave from −1 to 1 with yaw locked; faster multipliers
    /// give quicker sidesteps.
    /// </summary>
    public class HumanBehaviour1 : RandomInputBehaviour
    {
        private float multiplier;
        private float duration;

        public override void Reuse(PlayerMoveData data)
        {
            multiplier = Random.Range(1.5f, 10);
            duration = Random.Range(10f, 15f);
        }

        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.x = Mathf.PingPong(timePassed * multiplier, 1) * 2 - 1;
            input.lockYaw = true;

            return timePassed >= duration;
        }
    }
    /// <summary>
    /// Walks in a circle using sine and cosine inputs; the int overload gives a multiplier of 3 to
    /// 6, and optional crouching toggles every half second.
    /// </summary>
    public class HumanBehaviour2 : RandomInputBehaviour
    {
        private float multiplier;
        private float duration;
        bool includeCrouching;
        public override void Reuse(PlayerMoveData data)
        {
            multiplier = Random.Range(3, 7);
            duration = Random.Range(5f, 15f);
            includeCrouching = Random.value > 0.5f;
        }

        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.x = Mathf.Sin(timePassed * multiplier);
            input.z = Mathf.Cos(timePassed * multiplier);

            input.crouch = includeCrouching && Mathf.PingPong(timePassed, 1) > 0.5f;
            input.lockYaw = true;
            return timePassed >= duration;
        }
    }
    /// <summary>
    /// Swings the vertical camera input rapidly back and forth for 5 seconds.
    /// </summary>
    public class HumanBehaviour3 : RandomInputBehaviour
    {
        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.camY = Mathf.Sin(timePassed * 42) * 999;
            return timePassed >= 5;
        }
    }
    /// <summary>
    /// Toggles crouch on and off about every 0.09 seconds (period 1/5.6 s) for 5 seconds.
    /// </summary>
    public class HumanBehaviour4 : RandomInputBehaviour
    {
        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.crouch = Mathf.PingPong(timePassed * 5.6f, 1) >= 0.5f;
            return timePassed >= 5;
        }
    }
    /// <summary>
    /// Stands still while turning the view toward one random yaw and pitch, with emotes off, for
    /// 5–15 seconds.
    /// </summary>
    public class AFK : RandomInputBehaviour
    {
        private float duration;
        private float randomPitch, randomYaw;
        public override void Reuse(PlayerMoveData data)
        {
            duration = Random.Range(5f, 15f);
            randomPitch = GenerateRandomPitch(33);
            randomYaw = Random.Range(0f, 360f);
        }

        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.x = Mathf.Epsilon;
            input.z = -Mathf.Epsilon;

            // Adding the difference to the current angles turns the view to the chosen angles
            // rather than spinning by them.
            input.camX += randomYaw - data.yaw;
            input.camY += randomPitch - data.pitch;
            input.lockYaw = true;
            input.noEmotes = true;
            return timePassed >= duration;
        }
    }
    /// <summary>
    /// Walks backward while the view starts opposite the yaw at Reuse and turns 15–35 degrees per
    /// second in a random direction, with the flashlight forced on.
    /// </summary>
    public class BackOff : RandomInputBehaviour
    {
        private float duration;
        private float inverseYaw;
        private float sign;
        private float angle;
        public override void Reuse(PlayerMoveData data)
        {
            duration = Random.Range(2f, 5f);
            inverseYaw = Mathf.Repeat(data.yaw + 180, 360);
            sign = Mathf.Sign(Random.value - 0.5f);
            angle = Random.Range(15f, 35f);
        }

        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.z = -1;
            input.camX += inverseYaw + timePassed * sign * angle - data.yaw;
            input.noEmotes = true;
            input.lockYaw = true;
            input.forceItem = new ItemData((byte)AllItems.Flashlight, 1);
            return timePassed >= duration;
        }
    }
    /// <summary>
    /// Holds one fixed movement key combination for 0.5–2 seconds.
    /// </summary>
    public class KeyStuck : RandomInputBehaviour
    {
        private float duration;
        private float x, z;
        public override void Reuse(PlayerMoveData data)
        {
            duration = Random.Range(0.5f, 2);
            // Each axis ends up 0 half the time and 1 or −1 a quarter of the time each, so
            // standing still happens with chance 1/4.
            x = (Random.value > 0.5f ? 1 : -1) * (Random.value >= 0.5f ? 1 : 0);
            z = (Random.value > 0.5f ? 1 : -1) * (Random.value >= 0.5f ? 1 : 0);
        }

        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.x = x;
            input.z = z;
            input.lockYaw = true;
            input.noEmotes = true;
            return timePassed >= duration;
        }
    }
    /// <summary>
    /// Makes 2 to 4 random view jumps, each with a 20% chance per update, so its duration depends
    /// on the update rate.
    /// </summary>
    public class FrequentCameraTurns : RandomInputBehaviour
    {
        private int turnsLeft;
        public override void Reuse(PlayerMoveData data)
        {
            // The int overload excludes 5, giving 2, 3 or 4 turns.
            turnsLeft = Random.Range(2, 5);
        }
        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            if (Random.value > 0.8f)
            {
                input.camX += UnityEngine.Random.Range(0, 360);
                input.camY += UnityEngine.Random.Range(-30, 30);
                turnsLeft--;
            }
            return turnsLeft <= 0;
        }
    }
    /// <summary>
    /// Steers toward a point at stoppingDistance around the target while facing it, and freezes in
    /// place once stopMoving is set. Below ruthless trust the point swings toward the target's
    /// back, by at most 60° from the walker's current side. Example: walker at 0° around the
    /// target, target facing it, desired 180°, chosen point at 60°.
    /// </summary>
    public class TryKill : RandomInputBehaviour
    {
        public PlayerController target;
        public float killTime;
        public float stoppingDistance;
        public float trustFactor;
        public bool stopMoving;
        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            if (stopMoving)
            {
                input.x = Mathf.Epsilon;
                input.z = -Mathf.Epsilon;
            }
            else
            {
                // yaw is the direction from the target to the walker; targetEuler is the reverse,
                // used for facing.
                float yaw = Quaternion.LookRotation(MathUtils.WithoutYAxis(data.position - target.Position)).eulerAngles.y;
                float targetEuler = Quaternion.LookRotation(MathUtils.WithoutYAxis(target.Position - data.position)).eulerAngles.y;

                input.camX += targetEuler - data.yaw;

                Debug.DrawRay(target.Position, new Vector3(Mathf.Sin(yaw * Mathf.Deg2Rad), 0, Mathf.Cos(yaw * Mathf.Deg2Rad)) * stoppingDistance, Color.cyan, 1);

                float finalEuler;
                if (trustFactor < TRAITOR_RUTHLESS_THRESHOLD)
                    finalEuler = Quaternion.LookRotation(-target.Forward).eulerAngles.y;
                else
                    finalEuler = yaw;

                Debug.DrawRay(target.Position, new Vector3(Mathf.Sin(finalEuler * Mathf.Deg2Rad), 0, Mathf.Cos(finalEuler * Mathf.Deg2Rad)) * stoppingDistance, Color.red, 1);

                float trueYaw = Mathf.MoveTowardsAngle(yaw, finalEuler, 60);

                Debug.DrawRay(target.Position, new Vector3(Mathf.Sin(trueYaw * Mathf.Deg2Rad), 0, Mathf.Cos(trueYaw * Mathf.Deg2Rad)) * stoppingDistance, Color.yellow, 1);

                // The move vector is halved, then expressed in a frame facing the target so it
                // matches the camera turn applied above.
                var _dir = (MathUtils.WithoutYAxis(
                    ((target.Position + (
                        new Vector3(Mathf.Sin(trueYaw * Mathf.Deg2Rad), 0, Mathf.Cos(trueYaw * Mathf.Deg2Rad)) * stoppingDistance))
                    ) - data.position) * 0.5f);

                var q = Quaternion.Euler(0, targetEuler, 0);

                var forward = q * Vector3.forward;
                var right = q * Vector3.right;

                input.x = Vector3.Dot(_dir, right);
                input.z = Vector3.Dot(_dir, forward);
            }
            input.crouch = false;
            input.noEmotes = true;
            // Cancels the current pitch so the view levels out.
            input.camY -= data.pitch;
            return timePassed >= killTime;
        }
    }
    #region ISanityAdder
    /// <summary>
    /// Reuses the maximum mimic interval (40) as the sanity reach threshold.
    /// </summary>
    public float SanityReachThreshold => PLAY_INTERVAL_MAX;
    /// <summary>
    /// Offers 0.1 sanity to any player unless the walker is fleeing or heading to die.
    /// </summary>
    public bool ShouldAddSanity(PlayerController player, out float add)
    {
        if (this.IsRunningAway || onMyWayToKillMyself)
        {
            add = 0;
            return false;
        }

        add = 0.1f;
        return true;
    }
    /// <summary>
    /// Counts as company for its target, or for every player while it has no target, unless fleeing
    /// or heading to die.
    /// </summary>
    public bool DoesPreventLonelinessTowards(PlayerController player)
    {
        if (this.IsRunningAway || onMyWayToKillMyself)
            return false;

        return TargetPlayer == player || TargetPlayer == null;
    }
    #endregion
}
