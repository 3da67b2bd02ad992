/*
 * Runs one networked player with Mirror. The owning client reads input every frame, drives the
 * camera and a fixed-step CharacterController simulation, and streams its input and move data to
 * the server through PlayerSync; other copies receive it through OnSyncDataCame. Damage, death,
 * the backrooms detour, respawn, pushes, emotes, grabs and being eaten are decided by server-side
 * methods and Commands, then mirrored to clients by ClientRpc and TargetRpc methods that apply
 * model, camera, audio and UI state. The static AllPlayers list and PlayerClient (the local
 * player) are shared by every instance and drive proximity voice chat, pitch-shifted audio groups
 * and spectating. Update does nothing until Initialize has run; clients call Initialize from
 * OnDeserialize of the initial state. SetConstraint pins the player to a transform and limits the
 * camera, and moving grounds carry the player through UpdateCurrentMovingGroundPosition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dissonance;
using Dissonance.Audio.Playback;
using EZCameraShake;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.LowLevel;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Besides being the player, the class implements the shared character, damage, push, explosion and
/// interaction contracts, so hazards and other players can act on it through those interfaces.
/// </summary>
public class PlayerController : NetworkBehaviour, IDamagable, IBoxable, IInteractable, ISanityAdder, ITelvivanCharacter, IExplodable,
    ITrambolinable, IBoomerangable, IMoveSpeedAdjustable, IMoveWithGround
{
    /// <summary>
    /// Backing field for CurrentInterior; writes should go through the property so the
    /// camera-inside flag of the old and new interior gets updated for the viewed player.
    /// </summary>
    private Interior currentInterior;
    /// <summary>
    /// Each bit lets IsNotTargettableFlags ignore one reason for being untargettable; combine them,
    /// e.g. IsDead | InBackrooms, to still accept dead or backrooms players.
    /// </summary>
    [Flags]
    public enum IgnoreNotTargettable
    {
        None = 0,
        InCutscene = 1 << 0,
        IsBeingDragged = 1 << 1,
        IsBeingEaten = 1 << 2,
        IsDead = 1 << 3,
        InBackrooms = 1 << 4
    }

    /// <summary>
    /// Voice hearing range used when no voice filter sets one; SetActiveFilter scales it by
    /// SMALL_MULTIPIER for small players, giving 4.2 instead of 42.
    /// </summary>
    public const float DEFAULT_HEAR_DISTANCE = 42f;
    /// <summary>
    /// Scale factor for a small player: body scale, ground check radius, gravity, jump, walking
    /// speed, hearing range and third-person camera distance are all multiplied by it.
    /// </summary>
    public const float SMALL_MULTIPIER = 0.1f;

    /// <summary>
    /// Every spawned player registers here in Awake and leaves in OnDestroy; the static voice and
    /// audio helpers iterate this list.
    /// </summary>
    public static readonly List<PlayerController> AllPlayers = new List<PlayerController>();
    /// <summary>
    /// Built from whether PlayerClient is enabled and what it holds; Initialize invokes it right
    /// after the local player is assigned.
    /// </summary>
    public static readonly InstantEvent<PlayerController> OnPlayerClientSet = new InstantEvent<PlayerController>(() => PlayerClient.Enabled, () => PlayerClient.Value, false);
    public static event Action<PlayerController> OnPlayerClientSetConstraintNull;
    public static event Action OnPlayerClientDestroyed;
    public static event Action<PlayerController> OnPlayerJoined;
    public static event Action<PlayerController> OnPlayerLeft;
    public static event Action<PlayerController> OnPlayerDied;
    public static event Action<PlayerController> OnPushHappened;
    public static event Action<PlayerController, bool> OnPlayerRespawned;
    public static event Action<PlayerController> OnPlayerFallenToBackrooms;

    /// <summary>
    /// The local player's own controller, set in Initialize when isLocalPlayer and reset to an
    /// empty Optional in OnDestroy; static helpers such as ResetProximityChat and ResetAudioGroups
    /// read its Value directly.
    /// </summary>
    public static Optional<PlayerController> PlayerClient { get; private set; }

    /// <summary>
    /// The player the local camera currently follows: the spectated player when
    /// currentSpectatingIndex is set, otherwise the local player itself.
    /// </summary>
    public static PlayerController ClientSpectatingPlayer
    {
        get
        {
            if (PlayerClient.Value.currentSpectatingIndex != -1)
            {
                return SpectatorSystem.GetPlayerByIndex(PlayerClient.Value.currentSpectatingIndex);
            }
            return PlayerClient.Value;
        }
    }

    /// <summary>
    /// HandleMovement multiplies speed by the smallest SpeedMultiplier among these, and any entry
    /// with PreventJumping blocks jumps and pushes; Teleport and DieRpc empty the set.
    /// </summary>
    public HashSet<IPlayerSlower> Slowers = new();

    /// <summary>
    /// One-shot drop point for DropAllItemsOnServer, which uses it instead of the last safe
    /// position and then resets it to null.
    /// </summary>
    public Vector3? forceItemDropPosition;
    private bool isThrowing;
    private bool _inCutscene;
    private bool isWebbed;
    /// <summary>
    /// Holds the grabber while being dragged: set by GetGrabbedRpc, cleared by GrabEndRpc, death,
    /// respawn and the backrooms teleport. While set the player counts as not playable and
    /// TakeDamageOnServer accepts only DamageType.Osmis hits.
    /// </summary>
    public Optional<Osmis> isBeingDragged;
    /// <summary>
    /// Created in Initialize; the health RPCs invoke it after each health change, so subscribers
    /// read Health from it.
    /// </summary>
    public InstantEvent<int> OnHealthChanged_C;
    public AudioSource itemSource;
    public AudioSource instrumentSource;
    [SerializeField]
    private InteractionData interactionData;

    [field: SerializeField]
    public Boat MyBoat { get; private set; }

    public Vector3? ShowAt => default;

    /// <summary>
    /// Writes through Health are clamped to 0..100, so a 150 damage hit leaves 0, not -50;
    /// RegenerateHealthRpc and RespawnPartiallyTargetRpc write this field directly.
    /// </summary>
    private int health = 100;
    /// <summary>[0,100]</summary>
    public int Health
    {
        get => health;
        private set => health = Mathf.Clamp(value, 0, 100);
    }
    /// <summary>Is this player died?</summary>
    public bool IsDead => Health <= 0;
    /// <summary>
    /// Set both when the player really dies and when a lethal hit diverts them to the backrooms
    /// instead.
    /// </summary>
    public float TimeOfDeath { get; private set; }
    /// <summary>Is this player stuck in a web?</summary>
    public bool IsWebbed
    {
        get => isWebbed;
        // Toggles the web object on every copy, but only the owner's UI is told; Update also
        // forces crouch while webbed and Crouch refuses to stand up.
        set
        {
            if (isLocalPlayer)
            {
                InGameUI.Instance.SetIsWebbed(value);
            }
            webObject.SetActive(value);
            isWebbed = value;
        }
    }
    /// <summary>when the backrooms set this boolean to true, so it doesnt create an unusual bug</summary>
    public bool StoppedByBlackScreen { get; set; }
    [SerializeField]
    private float groundCheckRadius = 0.25f;
    [SerializeField]
    private float fovMoveSpeed = 14f;

    private float voicechatVolume = 1f;
    /// <summary>
    /// Volumes above 1 are split: playback stays capped at 1 and the excess becomes distortion, so
    /// 1.4 gives volume 1 and distortion 0.4, while 0.5 gives 0.5 and 0. With no playback only the
    /// stored value changes.
    /// </summary>
    public float VoicechatVolume
    {
        get => voicechatVolume;
        set
        {
            voicechatVolume = value;
            if (playback == null) return;
            playback.PlaybackVolume = Mathf.Min(value, 1f);
            playback.GetComponent<AudioDistortionFilter>().distortionLevel = Mathf.Max(value - 1f,0);
        }
    }

    public bool IsPlayingInstrument => instrumentSource.isPlaying;

    public Interior CurrentInterior
    {
        get => currentInterior;
        // Only when this player is the one the local camera follows does the setter turn the old
        // interior's camera-inside state off before switching and the new one on after; for anyone
        // else just the field changes.
        private set
        {
            if (PlayerClient.Enabled && ClientSpectatingPlayer == this && currentInterior != null)
            {
                currentInterior.SetCameraInside(false);
            }
            currentInterior = value;
            if (PlayerClient.Enabled && ClientSpectatingPlayer == this && currentInterior != null)
            {
                currentInterior.SetCameraInside(true);
            }
        }
    }

    public bool IsRealPlayer => true;

    public float ChargingFov { get; set; }
    /// <summary>
    /// Throwing charge: while true the controller focus multiplier is halved, HandleMovement cuts
    /// speed to 20 percent and LateUpdate adds ChargingFov to the target field of view.
    /// </summary>
    public bool IsCharging
    {
        get => isThrowing;
        set
        {
            isThrowing = value;
            ControllerDetector.throwingFocusMultiplier = value ? 0.5f : 1f;
        }
    }

    public PlayerInteraction Interaction => interaction;
    public PlayerInventory Inventory => inventory;
    public PlayerSync Syncer => syncer;
    public PlayerAnimator Anims => anims;
    public PlayerInput CurrentInput => currentInput;
    public Camera Cam => cam;
    public bool IsMine => isMine;

    public bool InCutscene
    {
        get => _inCutscene;
        // Hides the model root while in a cutscene on every copy; for the owner it also switches
        // cameras, UI and held item, and voice routing is refreshed because a cutscene counts as
        // not playable.
        set
        {
            _inCutscene = value;
            modelRotationTransform.gameObject.SetActive(!value);

            if (isMine)
            {
                InGameUI.Instance.SetIsSpectating(value);
                InGameUI.Instance.SetInCutscene(value, IsDead);
                if (InGameUI.TryGetInventory(out var inventoryUI))
                {
                    inventoryUI.SetShowingEmote(false);
                }

                if (value)
                {
                    // Holding jump during the cutscene makes lastJump true afterwards, so the
                    // rising-edge jump test in HandleMovement cannot fire from a key still held
                    // when the cutscene ends.
                    currentInput.jump = true;
                    // Clearing CameraBasics.Current and disabling the camera and its listener
                    // leaves the cutscene in charge of what is seen and heard.
                    CameraBasics.Current = null;
                    cam.enabled = false;
                    cam.GetComponent<AudioListener>().enabled = false;
                    TPSCamera.Instance.IsCameraActive = false;
                    interaction.SwitchItem(null);
                }
                else
                {
                    // Leaving a cutscene puts the owner's model back to shadows-only; a living
                    // owner gets the first-person camera and the selected hotbar item, a dead one
                    // stays in spectating UI.
                    SetPlayerModelVisible(false);
                    if (!IsDead)
                    {
                        ReturnToNormalCamera();
                        interaction.SwitchItem(inventory.GetSlot(interaction.HotbarIndex));
                    }
                    else
                    {
                        InGameUI.Instance.SetIsSpectating(true);
                    }
                }
            }

            ResetProximityChat();
        }
    }

    /// <summary>
    /// Checks each reason in turn and returns true at the first one whose bit is not in
    /// ignoreFlags; being destroyed cannot be ignored. Example: dead and in a cutscene with
    /// ignoreFlags = IsDead still returns true because of InCutscene.
    /// </summary>
    public bool IsNotTargettableFlags(IgnoreNotTargettable ignoreFlags)
    {
        if (MarkedAsDestroyed) return true;
        if (IsDead && (ignoreFlags & IgnoreNotTargettable.IsDead) != IgnoreNotTargettable.IsDead) return true;
        if (InCutscene && (ignoreFlags & IgnoreNotTargettable.InCutscene) != IgnoreNotTargettable.InCutscene) return true;
        if (isBeingDragged.Enabled && (ignoreFlags & IgnoreNotTargettable.IsBeingDragged) != IgnoreNotTargettable.IsBeingDragged) return true;
        if (_isBeingEaten.Enabled && (ignoreFlags & IgnoreNotTargettable.IsBeingEaten) != IgnoreNotTargettable.IsBeingEaten) return true;
        if (InBackrooms && (ignoreFlags & IgnoreNotTargettable.InBackrooms) != IgnoreNotTargettable.InBackrooms) return true;
        return false;
    }

    public bool IsPlayable => !IsNotPlayable;
    /// <summary>
    /// Not playable means no input or movement: dead, in a cutscene, being dragged or destroyed.
    /// IsNotTargettable adds being in the backrooms and being eaten on top of that.
    /// </summary>
    public bool IsNotPlayable => IsDead || InCutscene || isBeingDragged.Enabled || MarkedAsDestroyed;
    public bool IsTargettable => !IsNotTargettable;
    public bool IsNotTargettable => IsNotPlayable || InBackrooms || _isBeingEaten.Enabled;

    /// <summary>
    /// Both use the current collider height, so crouching lowers the head point; HeadHeight(0.5f)
    /// is halfway up the collider.
    /// </summary>
    public Vector3 DefaultHeadHeight => transform.position + new Vector3(0f, cc.height, 0f);
    public Vector3 HeadHeight(float normalized) => transform.position + new Vector3(0f, cc.height * normalized, 0f);

    /// <summary>
    /// Once set, later lethal hits can no longer divert this player to the backrooms;
    /// TakeDamageOnServer sets it when the detour happens.
    /// </summary>
    public bool LostBackroomsChance { get; set; }
    public bool InBackrooms { get; private set; }

    #region backrooms code
    
    //backrooms code
    public bool HasGroundCollision { get; private set; } = true;
    [field: SerializeField]
    public float MoveSpeedMultiplier { get; set; } = 1f;

    //
    public void SetInteriorOnServer(Interior interior, bool? inside = null)
    {
        SetInteriorFunction(interior, inside);
        SetInteriorRpc(interior, inside);
    }
    [ClientRpc]
    private void SetInteriorRpc(Interior interior, bool? inside)
    {
        SetInteriorFunction(interior, inside);
    }
    /// <summary>
    /// A null inside only records the interior without moving. True teleports to the inside point
    /// and yaw, false clears the interior and teleports to the outside point; both reset pitch to
    /// level.
    /// </summary>
    private void SetInteriorFunction(Interior interior, bool? inside)
    {
        //do things
        if (inside.HasValue)
        {
            if (inside.Value)
            {
                CurrentInterior = interior;
                Teleport(interior.insidePos);
                data.yaw = interior.insideYaw;
            }
            else
            {
                CurrentInterior = null;
                Teleport(interior.outsidePos);
                data.yaw = interior.outsideYaw;
            }

            data.pitch = 0;
        }
        else
        {
            CurrentInterior = interior;
        }
    }

    #endregion

    public Transform followTransform;
    public Transform viewTransform;
    public GameObject webObject;
    [SerializeField]
    private Transform cameraPunchTransform;
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private Transform groundCheckTransform;
    [SerializeField]
    private Transform modelRotationTransform;
    [SerializeField]
    private Transform disappearanceTransform;
    [SerializeField]
    private SkinnedMeshRenderer normalRenderer;
    [SerializeField]
    private SkinnedMeshRenderer decapRenderer;
    [SerializeField]
    private SkinnedMeshRenderer explodedRenderer;
    [SerializeField]
    private GameObject tracheaObject;
    [SerializeField]
    private GameObject gasmaskRenderer;
    [SerializeField]
    private Transform headBone;
    [SerializeField]
    private FakeParent dragParent;
    [SerializeField]
    private PlayerBob chaseBob;
    [SerializeField]
    private PlayerBobPreset bobPresetChase;
    [SerializeField]
    private PlayerBobPreset bobPresetNormal;
    [SerializeField]
    private BoxCollider dimdikCollider;
    [SerializeField]
    private Rigidbody dimdikRb;
    [SerializeField]
    private GameObject christmasHat;

    //dissonance
    [Space]
    public VoicePlayback playback;
    public VoiceBroadcastTrigger broadcast;
    public VoicePlayerState voicestate;
    //
    private AudioReverbFilter reverbFilter;
    private AudioHighPassFilter highPassFilter;
    private AudioOcclusion audioOcclusion;
    
    public const float PLAYER_RADIUS = 0.3f;
    private Rigidbody[] ragdollRbs;
    float invertYSign, invertScrollSign;
    private PlayerSync syncer;
    private PlayerInventory inventory;
    private CharacterController cc;
    private PlayerInteraction interaction;
    private Cooldown noDamageCooldown;
    private ItemSway sway;
    private PlayerAnimator anims;
    public MoveConfig config;
    public PlayerMoveData data;
    private SwimData swimData;
    float defaultFov, defaultHeight;
    Vector3 defaultCameraPosition, defaultAnimsPos;
    float defaultSlopeHeight;
    float defaultSlopeAngle;
    PlayerInput currentInput;
    float tickSendTimer;
    bool initialized = false;
    bool isMine = false;
    private Cooldown surfaceCheckCooldown;
    public byte playerIndex;
    private static CommActivationMode savedMode;
    private float ticksPerSecond;
    [SerializeField]
    private AnimationCurve paranoiaMoveSpeedCurve;
    bool invincibleByBackrooms = false;
    IEnumerator regenerateRoutine;

    
    [SerializeField]
    private Transform spectatorTransform;
    private Transform SpectateTransform => spectatorTransform;
    
    public MultiplayerAuthenticator.AuthRequestMessage PlayerData { get; private set; }
    private int currentSpectatingIndex = -1;

    public Vector3? lastGroundPosition;
    public Vector3 lastPlatformPosition;
    public Quaternion? lastGroundRotation;

    public Cooldown disappearCooldown = new Cooldown();

    /// <summary>
    /// Editor-only drawing; the null check covers edit time, when the runtime fields have not been
    /// filled.
    /// </summary>
    private void OnDrawGizmos()
    {
        //ground check gizmo
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(groundCheckTransform.position, groundCheckRadius);

        //so it doenst break when u go to edittime
        if (data == null || cc == null) return;

        //last safe position gizmo
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(data.lastSafePosition, cc.radius);
    }

    /// <summary>
    /// Caches components and records the prefab's default height, camera position, model offset,
    /// slope limit, step offset and field of view, which crouching, respawn and Smallify restore
    /// later.
    /// </summary>
    private void Awake()
    {
        syncer = GetComponent<PlayerSync>();
        cc = GetComponent<CharacterController>();
        sway = GetComponentInChildren<ItemSway>();
        anims = GetComponentInChildren<PlayerAnimator>();
        broadcast = GetComponent<VoiceBroadcastTrigger>();

        //sadece bi kez cagriliyor
        defaultHeight = cc.height;
        defaultCameraPosition = viewTransform.localPosition;
        defaultAnimsPos = anims.transform.localPosition;
        defaultSlopeAngle = cc.slopeLimit;
        defaultSlopeHeight = cc.stepOffset;

        defaultFov = cam.fieldOfView;
        targetFov = defaultFov;

        //
        ragdollRbs = modelRotationTransform.GetComponentsInChildren<Rigidbody>(true).ExceptItem(dimdikRb).ToArray();
        foreach(var rb in ragdollRbs)
        {
            rb.mass *= 0.1f;
        }

        //
        AllPlayers.Add(this);
        GameData.AddCharacter(this);

        //
        syncer.Initialize(this);

        //
        foreach(var rb in ragdollRbs)
        {
            rb.isKinematic = true;
            rb.interpolation = RigidbodyInterpolation.None;
        }
    }

    private void OnDestroy()
    {
        // Marked destroyed first so IsNotTargettableFlags and IsNotPlayable already report true to
        // anything reacting to the events below.
        if(IsMine) VoiceBroadcastTrigger.ClientBroadcast = null;
        MarkedAsDestroyed = true;

        //
        GameData.SanityAdders.Remove(this);
        GameData.RemoveCharacter(this);
        // OnPlayerLeft fires only when the player was actually in the list, so a second removal
        // stays silent.
        if (AllPlayers.Remove(this)) OnPlayerLeft?.Invoke(this);
        //
        
        if (constraintClient.Enabled) OnPlayerClientSetConstraintNull?.Invoke(this);

        //
        OnVoiceComponentLeft();

        //
        if (NetworkServer.active) DropAllItemsOnServer();

        //
        if (isMine)
        {
            // The owner removes its camera shaker and clears PlayerClient before announcing that
            // the local player is gone.
            CameraBasics.RemoveShaker(cam.transform.parent.GetComponent<CameraShaker>());
            PlayerClient = new Optional<PlayerController>(null);

            OnPlayerClientDestroyed?.Invoke();
        }



        SaveSocket.OnSettingsChanged.UnsubscribeToEvent(OnSettingsChanged);
    }

    public bool MarkedAsDestroyed { get; private set; }
    public bool ConsideredExplodable => !IsNotTargettable;
    public MoveConfig MoveConfig => config;
    public PlayerMoveData Data => data;
    public SwimData SwimData => swimData;
    public NetworkIdentity Identity => netIdentity;

    /// <summary>
    /// Called from OnDeserialize with the initial state; goes through CurrentInterior so camera
    /// flags update.
    /// </summary>
    public void SetUserData(MultiplayerAuthenticator.AuthRequestMessage userData,Interior interior)
    {
        this.PlayerData = userData;
        CurrentInterior = interior;
    }

    /// <summary>
    /// Safe to call twice thanks to the initialized flag. Runs the per-role setup: server-only
    /// cooldowns, inventory where it is authoritative, owner-only camera, UI and voice wiring, and
    /// camera shutdown for remote copies.
    /// </summary>
    public void Initialize()
    {
        if (initialized) return;
        initialized = true;

        isMine = isLocalPlayer;
        data.lastSafePosition = transform.position;
        // Holds the seconds between network sends, 1 / sendRate; with sendRate 30 it is about
        // 0.033, and Update divides elapsed time by it to count ticks.
        ticksPerSecond = 1f / NetworkManager.singleton.sendRate;

        //
        OnHealthChanged_C = new InstantEvent<int>(() => true, () => Health, true);

        //
        if(isServer)
        {
            // Both cooldowns are created only when isServer, so damage invincibility checks and
            // SetZoomieEating depend on running on the server.
            zoomieCooldown = new Cooldown();

            noDamageCooldown = new Cooldown();
            // Two seconds of spawn protection; IsInvincible checks this cooldown.
            noDamageCooldown.SetCooldown(2f);
        }

        //
        if (isLocalPlayer || isServer)
        {
            // Only the owner and the server hold a five-slot inventory; other clients leave it
            // unset.
            inventory = new PlayerInventory(5);
            AddDefaultItems();
        }

        interaction = new PlayerInteraction(this, anims, syncer, inventory, interactionData);
        // Renderers named "Feet" are left out, so SetPlayerModelVisible never changes how the feet
        // render.
        playerModelRenderers = modelRotationTransform.GetComponentsInChildren<Renderer>(true).Where(x => x.name!="Feet").ToArray();
        //
        
        foreach (var x in modelRotationTransform.GetComponentsInChildren<Collider>(true)) x.enabled = false;

        // health and sanity calculator
        GameData.SanityAdders.Add(this);
        
        if (isLocalPlayer) //im inited by local
        {
            swimData = new SwimData();

            VoiceBroadcastTrigger.ClientBroadcast = broadcast;
            
            // The owner removes every HDRP light, and its Light, from its own model.
            foreach (var light in modelRotationTransform.GetComponentsInChildren<HDAdditionalLightData>(true))
            {
                var realLight = light.GetComponent<Light>();
                Destroy(light);
                Destroy(realLight);
            }

            foreach (var x in playerModelRenderers) x.renderingLayerMask = 2;

            //
            CameraBasics.AddShaker(cam.transform.parent.gameObject.AddComponent<CameraShaker>());

            surfaceCheckCooldown = new Cooldown();
            voicestate = InitUI.Instance.Comms.FindPlayer(InitUI.Instance.Comms.LocalPlayerName);

            CameraBasics.Current = cam;
            // Setting PlayerClient before OnPlayerClientSet is invoked lets listeners read the new
            // local player.
            PlayerClient = new Optional<PlayerController>(this);

            OnPlayerClientSet.Invoke();

            // cursor update
            InGameUI.RecalculateCursorLock();
            // The owner's model renders only its shadow from the start.
            SetPlayerModelVisible(false);

            //
            InGameUI.Instance.SetHealth(Health, false);
            InGameUI.Instance.SetIsSpectating(false);
            InGameUI.Instance.SetIsDead(false);
            InGameUI.FadeInOut?.Invoke(0f);

            //
            this.InvokeIn(1f, () =>
            {
                InitUI.Instance.connectingLoadingObject.SetActive(false);
            });

            // Head bob and lean components read the same move data object that HandleMovement
            // writes.
            foreach (var bob in GetComponentsInChildren<PlayerBob>()) bob.Initialize(data);
            GetComponentInChildren<PlayerLean>().Initialize(data);

            {
                if (InGameUI.TryGetInventory(out var Inventory)) Inventory.SetInventory(this, inventory);
            }
        }
        else
        {
            // Remote copies must not render or listen through their own camera; only the owner's
            // camera stays active.
            cam.GetComponent<AudioListener>().enabled = false;
            cam.enabled = false;
        }

        ResetChristmasHats();

        this.syncer.enabled = true;
        this.anims.Initialize(this,config);

        OnPlayerJoined?.Invoke(this);

        SaveSocket.OnSettingsChanged.SubscribeToEvent(OnSettingsChanged);

        //
        SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetSceneByName("Players"));
    }

    /// <summary>
    /// Turns saved settings into look and scroll sign flips and a voice activation mode; Toggle
    /// maps to Open and AlwaysActive to VoiceActivation.
    /// </summary>
    private void OnSettingsChanged(SettingsSave save)
    {
        invertYSign = save.invertY ? -1f : 1f;
        invertScrollSign = save.invertScroll ? -1f : 1f;

        //
        switch (save.voicechat)
        {
            case VoiceChatMode.Deactivated:
                savedMode = CommActivationMode.None;
                break;
            case VoiceChatMode.PushToTalk:
                savedMode = CommActivationMode.PushToTalk;
                break;
            case VoiceChatMode.Toggle:
                savedMode = CommActivationMode.Open;
                break;
            case VoiceChatMode.AlwaysActive:
                savedMode = CommActivationMode.VoiceActivation;
                break;
        }

        //fix mode changing to PTT or Toggle
        if (!IsNotPlayable || IsNotPlayable && PlayerClient.Value.IsNotPlayable)
        {
            broadcast.Mode = savedMode;
        }

        //
        broadcast.ActivationFader.Volume = save.voicechatInputVolume * 2;
    }

    /// <summary>
    /// Only the owner simulates. Order per frame: keep last input edges, read input, steer the
    /// camera, run movement in substeps, handle emotes, fart and crouch, smooth camera offsets,
    /// then send as many sync ticks as time allows.
    /// </summary>
    private void Update()
    {
        if (!initialized) return;

        //
        if (isLocalPlayer)
        {
            // Previous-frame values let later steps react only to changes: emote UI toggles, fart
            // presses, jump presses and emote slot presses.
            bool lastEmote = currentInput.emote, lastFart = currentInput.fart, lastJump = currentInput.jump;
            var lastToolSwitchIndex = currentInput.toolSwitchIndex;

            currentInput = GetPlayerInput();
            var deltaTime = Time.deltaTime;

            // showing voicechat icon
            InGameUI.Instance.SetVoiceChat(broadcast.IsVoiceActivated);

            // A dead owner cycles the spectated player with each Fire1 press.
            if (IsDead && Input.GetButtonDown("Fire1"))
            {
                SpectateNext();
            }

            interaction.UpdateScript(currentInput, deltaTime);

            //
            if (InChase)
            {
                // During a chase the view drifts slowly even without input.
                data.yaw += Mathf.Sin(Time.time * 0.5f) * deltaTime * 15f;
                data.pitch += Mathf.Cos(Time.time) * deltaTime * 5f;
            }

            //
            if (syncer.Drunkness > 0f)
            {
                // Drunkness scales a larger camera wobble and also steers movement input; the
                // clamp keeps each axis in -1..1 after the push, so full forward plus wobble stays
                // at 1.
                data.yaw += Mathf.Sin(Time.time * 0.5f) * deltaTime * 70f * syncer.Drunkness;
                data.pitch += Mathf.Cos(Time.time) * deltaTime * 15f * syncer.Drunkness;

                currentInput.x += Mathf.Sin(Time.time * 2f) * syncer.Drunkness;
                currentInput.z += Mathf.Cos(Time.time * 2f) * 0.3f * syncer.Drunkness;

                currentInput.x = Mathf.Clamp(currentInput.x,-1f,1f);
                currentInput.z = Mathf.Clamp(currentInput.z, -1f, 1f);
            }

            //
            HandleCamera(ref currentInput);

            //
            sway.UpdateScript(currentInput, deltaTime);

            // Movement runs only when playable and unconstrained; a constrained player is
            // positioned by UpdateConstraint in LateUpdate instead.
            if (!IsNotPlayable && !constraintClient.Enabled)
            {
                var stepThreshold = 1f / 60f;
                if (deltaTime < stepThreshold)
                {
                    HandleMovement(currentInput, lastJump, deltaTime);
                }
                else
                {
                    // Long frames are split into 1/60 s steps plus a remainder. With deltaTime
                    // 0.04: CeilToInt(2.4) - 1 = 2 full steps, then 0.04 - 0.0333 = 0.0067 s in a
                    // last step, keeping each integration step at or below 1/60 s.
                    var neededStepCount = Mathf.CeilToInt(deltaTime / stepThreshold) - 1;
                    for (int i = 0; i < neededStepCount; i++)
                    {
                        HandleMovement(currentInput, lastJump, stepThreshold);
                    }

                    var remainingTime = deltaTime - neededStepCount * stepThreshold;
                    if (remainingTime > 0f) HandleMovement(currentInput, lastJump, remainingTime);
                }
            }

            //fart stuff, kind of emote related?
            InventoryUI Inventory;
            // The emote wheel UI is touched only when the emote button state changes.
            if(currentInput.emote!=lastEmote)
            {
                if(InGameUI.TryGetInventory(out Inventory))
                {
                    Inventory.SetShowingEmote(currentInput.emote);
                }
            }

            // An emote starts only on the frame a slot is first chosen while the emote button is
            // held and the player stands on ground.
            if(currentInput.emote && currentInput.toolSwitchIndex!=-1 && lastToolSwitchIndex==-1 && data.isGrounded)
            {
                PlayEmoteCmd(currentInput.toolSwitchIndex);
            }
            else if (anims.IsEmoting)
            {
                //we were moving...
                if (!data.isGrounded || (anims.EmoteStartPoint - data.groundPosition).WithoutYAxisSqrMgntd() > (data.isSmall ? SMALL_MULTIPIER * SMALL_MULTIPIER : 1f))
                {
                    StopEmoteCmd();
                }
            }

            if (currentInput.fart && !lastFart)
            {
                syncer.IFarted();
            }

            //
            bool crouch = currentInput.crouch || isWebbed || forceCrouchConstraint;
            if (data.isSwimming) crouch = false; //dont crouch when swimming

            // Crouch may refuse to stand up when blocked, so data.isCrouching can stay true while
            // crouch is false.
            if (crouch != data.isCrouching)
            {
                Crouch(crouch);
            }

            //handle camera transform localposes
            viewTransform.localPosition = Vector3.Lerp(viewTransform.localPosition, data.isCrouching ? config.crouchedCameraPosition : defaultCameraPosition, deltaTime * 25f);
            cameraPunchTransform.localRotation = Quaternion.Slerp(cameraPunchTransform.localRotation, Quaternion.identity, Time.deltaTime * 2.25f);

            //have we ticked?
            tickSendTimer += Time.unscaledDeltaTime / ticksPerSecond;
            while (tickSendTimer >= 1f)
            {
                tickSendTimer -= 1f;
                syncer.SyncPlayerClientToServer(in currentInput, data);
            }
        }

    }
    /// <summary>
    /// Advances currentSpectatingIndex through SpectatorSystem and parents the third-person camera
    /// to that player's spectator point; a null result returns the camera to the local body.
    /// Interiors and voice groups are refreshed because ClientSpectatingPlayer changed.
    /// </summary>
    private void SpectateNext()
    {
        var player = SpectatorSystem.GetNextSpectator(ref currentSpectatingIndex);
        if (player != null)
        {
            var holder = player.SpectateTransform;

            TPSCamera.Instance.transform.position = holder.position;
            TPSCamera.Instance.TargetDistanceMultiplier = player.data.isSmall ? 0.1f : 1f;
            TPSCamera.Instance.fakeParent.SetParent(holder);
            Debug.Log("watching someone!");

            //
            InGameUI.Instance.ShowSpectatingName(player.PlayerData.username);
        }
        else
        {
            TPSCamera.Instance.TargetDistanceMultiplier = data.isSmall ? 0.1f : 1f;
            TPSCamera.Instance.transform.position = spectatorTransform.position;
            TPSCamera.Instance.fakeParent.SetParent(spectatorTransform);
            Debug.Log("watching yourself!");

            //
            InGameUI.Instance.ShowSpectatingName(null);
        }

        //
        ResetInteriors();

        //
        ResetAudioGroups();
    }

    /// <summary>
    /// Runs on every copy: eases the field of view toward the target (plus ChargingFov while
    /// charging), keeps the item audio source 1 m in front of the camera and applies any
    /// constraint.
    /// </summary>
    private void LateUpdate()
    {
        //fov handle
        var targetCurrentFov = targetFov + (IsCharging ? ChargingFov : 0f);
        itemSource.transform.position = GetRay().GetPoint(1f);
        cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, targetCurrentFov, Time.deltaTime * fovMoveSpeed);

        // UpdateConstraint snaps the body to the constraint target after the frame's other
        // movement, and turns yaw with it.
        UpdateConstraint();

        if (isLocalPlayer) UpdateTPSCameraIfNeeded(false);
    }

    /// <summary>
    /// Lets the owner ask the server for a fixed 100 damage, force 30 hit; the server still applies
    /// every TakeDamageOnServer rule.
    /// </summary>
    [Command]
    private void TakeDamagePleaseCmd()
    {
        TakeDamageOnServer(new DamageContext()
        {
            damage = 100,
            force = 30f
        });
    }

    [Command]
    public void TakeDamagePleaseCmd(DamageContext context)
    {
        TakeDamageOnServer(context);
    }

    //control stuff
    private PlayerInput GetPlayerInput()
    {
        if (InGameUI.IsGamePaused || IsNotPlayable || StoppedByBlackScreen)
        {
            var noInput = PlayerInput.None;
            if (InCutscene) noInput.jump = true;
            return noInput;
        }

        // Sums the mouse axis with its joystick counterpart so either device turns the camera.
        static float Mouse(string name) => Input.GetAxisRaw(name) + Input.GetAxisRaw($"{name} Joy");

        var controller3SchenePlayer = SaveSocket.CurrentSave.settings.enableController;

        // Arcade constraints remap use and jump to the ArcadeEnter and ArcadeBack buttons and
        // disable slot selection.
        if (IsArcadeConstraint && constraintClient.Enabled)
        {
            if (controller3SchenePlayer)
            {
                return new PlayerInput()
                {
                    crouch = Input.GetKey(KeyCode.LeftControl) || Input.GetAxisRaw("Crouch Joy") > 0.5f,
                    toolSwitchIndex = -1,
                    camX = Mouse("Mouse X"),
                    camY = Mouse("Mouse Y"),
                    x = Input.GetAxisRaw("HorizontalMovement") + Input.GetAxisRaw("Horizontal Joy") + Input.GetAxisRaw("DpadHorizontal"),
                    z = Input.GetAxisRaw("VerticalMovement") + Input.GetAxisRaw("Vertical Joy") + Input.GetAxisRaw("DpadVertical"),
                    useItem = Input.GetButton("ArcadeEnter"),
                    jump = Input.GetButton("ArcadeBack"),
                    interact = Input.GetButton("Interact") && !InGameUI.ClickedOnInteract,
                };
            }

            return new PlayerInput()
            {
                crouch = Input.GetKey(KeyCode.LeftControl),
                toolSwitchIndex = -1,
                toolSwitchIndexScroll = Math.Sign(invertScrollSign * Input.mouseScrollDelta.y),
                camX = Input.GetAxisRaw("Mouse X"),
                camY = Input.GetAxisRaw("Mouse Y"),
                x = Input.GetAxisRaw("HorizontalMovement"),
                z = Input.GetAxisRaw("VerticalMovement"),
                useItem = Input.GetButton("ArcadeEnter"),
                jump = Input.GetButton("ArcadeBack"),
                interact = Input.GetButton("Interact") && !InGameUI.ClickedOnInteract,
            };
        }

        var emote = Input.GetButton("Emote") && !constraintClient.Enabled;
        int toolSwitchIndex = -1;
        if (!constraintClient.Enabled)
        {
            // Number keys pick slots: key 1 gives index 0 up to key 5 giving 4, key 0 gives -1
            // like no key, and a later key held at the same time overrides an earlier one.
            for (int key = (int)KeyCode.Alpha0; key <= (int)KeyCode.Alpha5; key++)
            {
                if (Input.GetKey((KeyCode)key)) toolSwitchIndex = key - (int)KeyCode.Alpha0 - 1;
            }
        }

        //
        if (emote && controller3SchenePlayer && !constraintClient.Enabled)
        {
            if (Input.GetAxis("DpadHorizontal") < 0) toolSwitchIndex = 0;
            else if (Input.GetAxis("DpadVertical") < 0) toolSwitchIndex = 1;
            else if (Input.GetAxis("DpadHorizontal") > 0) toolSwitchIndex = 2;
            else if (Input.GetAxis("DpadVertical") > 0) toolSwitchIndex = 3;
        }

        if (controller3SchenePlayer)
        {
            // SkipJumpThisFrame blocks jump until the button is released, which clears the flag.
            bool jumpDown = !InGameUI.SkipJumpThisFrame && Input.GetButton("Jump");
            if (Input.GetButtonUp("Jump")) InGameUI.SkipJumpThisFrame = false;


            //most important controls here:
            return new PlayerInput()
            {
                crouch = Input.GetKey(KeyCode.LeftControl) || Input.GetAxisRaw("Crouch Joy") > 0.5f,
                fart = !emote && (Input.GetKey(KeyCode.H) || Input.GetAxisRaw("DpadHorizontal") > 0.5f),
                toolSwitchIndex = toolSwitchIndex,
                toolSwitchIndexScroll = Math.Sign(invertScrollSign * Input.mouseScrollDelta.y + (Input.GetButtonDown("NextInventory") ? -1f : 0f) + (Input.GetButtonDown("PreviousInventory") ? 1f : 0f)),
                camX = Mouse("Mouse X"),
                camY = Mouse("Mouse Y"),
                x = Input.GetAxisRaw("HorizontalMovement") + Input.GetAxisRaw("Horizontal Joy"),
                z = Input.GetAxisRaw("VerticalMovement") + Input.GetAxisRaw("Vertical Joy"),
                emote = emote,
                jump = jumpDown,
                interact = Input.GetButton("Interact") && !InGameUI.ClickedOnInteract,
                useItem = Input.GetButton("Fire1"),
                drop = Input.GetButton("Drop") || Input.GetAxisRaw("DpadHorizontal") < -0.5f,
                run = Input.GetKey(KeyCode.LeftShift)
            };
        }

        //when we are on pc (:
        return new PlayerInput()
        {
            crouch = Input.GetKey(KeyCode.LeftControl),
            fart = !emote && Input.GetKey(KeyCode.H),
            toolSwitchIndex = toolSwitchIndex,
            toolSwitchIndexScroll = Math.Sign(invertScrollSign * Input.mouseScrollDelta.y),
            camX = Input.GetAxisRaw("Mouse X"),
            camY = Input.GetAxisRaw("Mouse Y"),
            x = Input.GetAxisRaw("HorizontalMovement"),
            z = Input.GetAxisRaw("VerticalMovement"),
            emote = emote,
            jump = Input.GetButton("Jump"),
            interact = Input.GetButton("Interact") && !InGameUI.ClickedOnInteract,
            useItem = Input.GetButton("Fire1"),
            drop = Input.GetButton("Drop"),
            run = Input.GetKey(KeyCode.LeftShift)
        };
    }

    /// <summary>Handles player camera and colliders</summary>
    private void HandleCamera(ref PlayerInput input)
    {
        //camera control
        var cx = input.camX * ControllerDetector.CameraRotationMultiplier;
        var cy = input.camY * invertYSign * ControllerDetector.CameraRotationMultiplier;

        data.yaw = Mathf.Repeat(data.yaw + cx, 360f);
        data.pitch = Mathf.Clamp(data.pitch - cy, -89f, 89f);

        //sync all player bodies to match with data
        if (constraintClient.Enabled)
        {
            var constraintEuler = constraintClient.Value.eulerAngles;
            // Constrained to its own body, the reference angles come from lastCameraEuler,
            // recorded by SetConstraintCurrent or set by SetZoomieEatingRpc.
            if(constraintClient.Value==transform)
            {
                constraintEuler = lastCameraEuler;
            }

            // A zero limit pulls the view back to the constraint's angle at rate 15 and discards
            // that look input; otherwise the view is clamped to ±limit around it. Example:
            // pitchLimit 30, constraint pitch 10, view pitch 55 → 40.
            if (pitchLimit == 0f)
            {
                input.camX = 0;
                constraintEuler.x = data.pitch = Mathf.LerpAngle(data.pitch, constraintEuler.x, Time.deltaTime * 15f);
            }
            else
            {
                data.pitch = constraintEuler.x = MathUtils.ClampAngle(data.pitch, constraintEuler.x - pitchLimit, constraintEuler.x + pitchLimit);
            }

            if (yawLimit == 0f)
            {
                input.camY = 0;
                constraintEuler.y = data.yaw = Mathf.LerpAngle(data.yaw, constraintEuler.y, Time.deltaTime * 15f);
            }
            else
            {
                data.yaw = constraintEuler.y = MathUtils.ClampAngle(data.yaw, constraintEuler.y - yawLimit, constraintEuler.y + yawLimit);
            }
        }

        //
        UpdateFPSCamera();
    }
    /// <summary>Handles player movement and colliders</summary>
    private void HandleMovement(in PlayerInput input, bool lastJump, float deltaTime)
    {
        //
        var targetVelocity = Quaternion.Euler(0f, data.yaw, 0f) * new Vector3(input.x, 0f, input.z);
        // Noclip also applies pitch so looking up flies up; normalizing stops diagonal input (1,
        // 0, 1), length 1.41, from being faster than straight input.
        if (data.noclip) targetVelocity = Quaternion.Euler(data.pitch, data.yaw, 0f ) * new Vector3(input.x, 0f, input.z);
        if (targetVelocity.sqrMagnitude > 1f) targetVelocity.Normalize();

        //
        var targetSpeed = config.baseMoveSpeed;

        // Speed modifiers multiply: base, paranoia curve, 0.2 while charging, 0.5 crouched,
        // slowest slower, 0.05 webbed, 0.1 small, then MoveSpeedMultiplier. Noclip replaces the
        // first ones with its own speed. Example: base 5, curve 1, crouched and small gives 0.25.
        targetSpeed *= paranoiaMoveSpeedCurve.Evaluate(syncer.Paranoia);
        if (IsCharging) targetSpeed *= 0.2f;
        if (data.isCrouching) targetSpeed *= 0.5f;
        if (data.noclip) targetSpeed = config.noclipSpeed * (Input.GetKey(KeyCode.LeftShift) ? 5 : 1);
        if (Slowers.Count > 0) targetSpeed *= Slowers.Min(x => x.SpeedMultiplier);
        if (IsWebbed) targetSpeed *= 0.05f;
        if (data.isSmall) targetSpeed *= 0.1f;

        //
        targetSpeed *= MoveSpeedMultiplier;

        //
        targetVelocity *= targetSpeed;

        //
        data.velocityXZ.y = 0f;

        float acceleration, deceleration;
        if (data.noclip)
        {
            acceleration = config.noclipAcceleration;
            deceleration = config.noclipDeceleration;
        }
        else if (data.forcedAcceleration.HasValue)
        {
            acceleration = data.forcedAcceleration.Value;
            deceleration = data.forcedAcceleration.Value;
        }
        else if (data.isGrounded)
        {
            acceleration = config.groundedAcceleration;
            deceleration = config.groundedDeceleration;
        }
        else
        {
            acceleration = config.airAcceleration;
            deceleration = config.airDeceleration;
        }
        // Eases velocity toward the target, using acceleration while any input is held and
        // deceleration otherwise. With rate 10 and dt 1/60 each step closes one sixth of the gap;
        // forcedAcceleration 0 freezes velocity.
        data.velocityXZ += ((input.x != 0f || input.z != 0f ? acceleration : deceleration) * deltaTime) * (targetVelocity - data.velocityXZ);

        //ground check
        bool lastGrounded = data.isGrounded;
        bool solidGround = false;

        // Ground is tested only while not rising, so a fresh jump is not cancelled by the ground
        // it leaves.
        if (data.velocityY <= 0f && !data.noclip)
        {
            var groundCheckRadius = this.groundCheckRadius;
            if (data.isSmall) groundCheckRadius *= SMALL_MULTIPIER;

            //
            if (Physics.CheckSphere(groundCheckTransform.position, groundCheckRadius, LayerManager.PlayerClipLayer, QueryTriggerInteraction.Ignore))
            {
                data.isGrounded = true;
            }
            else if (HasGroundCollision && Physics.CheckSphere(groundCheckTransform.position, groundCheckRadius, LayerManager.PlayerGroundLayer, QueryTriggerInteraction.Ignore))
            {
                data.isGrounded = true;
                solidGround = true;
            }
            else
            {
                data.isGrounded = false;
            }
        }

        //y velocity
        if (data.noclip)
        {
            // Noclip eases vertical velocity like the horizontal one and adds a direct float term,
            // and it never reports grounded.
            data.velocityY += ((input.x != 0f || input.z != 0f ? acceleration : deceleration) * deltaTime) * (targetVelocity.y - data.velocityY);
            transform.position += data.noclipFloatY * deltaTime * targetSpeed * Vector3.up;

            data.isGrounded = false;
        }
        else
        {
            //custom smaller gravity
            var scaler = data.isSmall ? SMALL_MULTIPIER : 1f;

            //gravity, jump
            if (!data.isGrounded)
            {
                // Small players fall at a tenth of normal gravity.
                data.velocityY += Physics.gravity.y * deltaTime * config.gravityMultiplier * scaler;
            }
            else
            {
                // While grounded vertical velocity is pinned to groundedYVelocity. A jump fires on
                // the frame jump is first pressed, with paranoia below 8 and no slower preventing
                // it.
                data.velocityY = config.groundedYVelocity * scaler;
                if (input.jump && !lastJump && syncer.Paranoia < 8f && !IsJumpingPrevented())
                {
                    //custom smaller gravity
                    var scaler2 = data.isSmall ? SMALL_MULTIPIER : 1f;
                    // Launch speed sqrt(2·g·h·gravityMultiplier): with g 9.81, h 1 and multiplier
                    // 2 that is about 6.26. Small players get 0.01 inside the root, a tenth of the
                    // speed, which under a tenth of the gravity reaches a tenth of the height.
                    data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * scaler2 * config.jumpHeight * config.gravityMultiplier * scaler);

                    data.isGrounded = false;
                }
            }
        }

        //
        if (SeagateThink.ProjectPointOnWater(transform.position.WithoutYAxis(), out var waterLevel))
        {
            ((ITelvivanCharacter)this).Swim(in input, waterLevel, deltaTime);
        }
        else
        {
            // Swim only checks for water beneath the horizontal position and leaves the state to
            // the swim code; elsewhere swimming is switched off.
            data.isSwimming = false;
        }

        //slop angle fix
        if (lastGrounded != data.isGrounded)
        {
            // Step offset applies only while grounded, so the controller does not climb ledges in
            // mid-air; it is scaled by body size, 0.1 when small.
            if (data.isGrounded)
            {
                cc.stepOffset = defaultSlopeHeight * transform.localScale.x;
            }
            else
            {
                cc.stepOffset = 0f;
            }
        }

        //
        if (solidGround)
        {
            data.lastSafePosition = transform.position;
        }

        //
        var sizeMultiplier = data.isSmall ? SMALL_MULTIPIER : 1f;
        // Speed as a fraction of full walking speed for this size: a small player moving 0.5 with
        // base 5 gives 0.5 / 0.5 = 1.
        data.normalizedSpeed = data.velocityXZ.magnitude / (config.baseMoveSpeed * sizeMultiplier);

        if (data.noclip)
            transform.position += (data.velocityXZ.AsOfY(data.velocityY) * deltaTime);
        else
            cc.Move(data.velocityXZ.AsOfY(data.velocityY) * deltaTime);

        data.position = transform.position;
        // On moving ground the position is kept relative to the ground's last pose (inverse
        // rotation times offset), so emote drift is measured in the ground's frame.
        data.groundPosition = lastGroundPosition.HasValue ? Quaternion.Inverse(lastGroundRotation.Value) * (data.position - lastGroundPosition.Value) : data.position;

        //below the safe zone? thats bad i should teleport this guy to start
        if (transform.position.y < -50f && !data.noclip)
        {
            // Falling below y = -50 outside noclip returns the player to the spawn point.
            Teleport(MultiplayerNetworkManager.spawnPoint);
        }
    }

    /// <summary>
    /// True when any current slower forbids jumping; also blocks being pushed in GetPushedBitchCmd.
    /// </summary>
    private bool IsJumpingPrevented()
    {
        foreach (var stickable in Slowers)
        {
            if (stickable.PreventJumping) return true;
        }

        return false;
    }

    /// <summary>
    /// Owner only: on hits made while moving down, at most every 0.5 s, reads the Surface type
    /// above the collider into data.surface for footstep use elsewhere.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (!isLocalPlayer) return;
        if (surfaceCheckCooldown.InCooldown()) return;

        if (hit.moveDirection.y < -0.3f)
        {
            //
            surfaceCheckCooldown.SetCooldown(isLocalPlayer ? 0.5f : 2f);

            var comp = hit.collider.GetComponentInParent<Surface>();
            if (comp != null)
            {
                data.surface = comp.GetSurfaceType();
            }

            return;
        }
    }

    #region DAMAGE PLAYER MECHANIC
    /// <summary>
    /// Damage is refused during the backrooms grace second, the spawn or escape cooldown, while the
    /// game is finishing, or whenever the active scene is named "InGame". noDamageCooldown is
    /// created in Initialize only when isServer.
    /// </summary>
    public bool IsInvincible
    {
        get
        {
            return invincibleByBackrooms
                || noDamageCooldown.InCooldown()
                || (MultiplayerNetworkManager.IsGameFinishing ||
                    SceneManager.GetActiveScene().name == "InGame");
        }
    }

    /// <summary>
    /// Converts an explosion at a point into a damage context and runs the normal server damage
    /// path.
    /// </summary>
    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        var context = DamageContext.CreateFromExplosion(position, force);
        return TakeDamageOnServer(context);
    }

    [ServerCallback]
    public bool TakeDamageOnServer(in DamageContext context)
    {
        if (!NetworkServer.active) return false;
        if (IsDead) return false;

        //snowballs always hit, they deal no damage
        if (context.damageType == DamageType.Snowball)
        {
            // A snowball sends the unchanged health, so clients only play its effects.
            TakeDamageRpc(Health, context);

            return true;
        }
        else if (IsInvincible) return false;

        // While dragged, only the grabber's own damage type gets through.
        if (isBeingDragged.Enabled)
        {
            if (context.damageType != DamageType.Osmis)
            {
                return false;
            }
        }

        //
        int damage = context.damage;
        var damageMultiplier = context.damageType switch
        {
            DamageType.Turret => 0.6f,
            DamageType.Car => 0.9f,
            _ => 1f
        };
        // Turret hits deal 60 percent and car hits 90 percent: 75 from a turret becomes 45. A
        // result of 0 or less is ignored.
        damage = Mathf.RoundToInt(damage * damageMultiplier);

        //apply damage
        if (damage <= 0) return false;
        Health -= damage;
        // Any landed hit cancels regeneration; it restarts below only if the player survives.
        if (regenerateRoutine != null)
            StopCoroutine(regenerateRoutine);

        //spawn to backrooms situation check
        if (IsDead && !LostBackroomsChance)
        {
            //if the map says no, do not continue
            if (StaticInstanceNetworked<MapThinkBase>.Instance == null || StaticInstanceNetworked<MapThinkBase>.Instance.CanGoToBackrooms())
            {
                const float chance = 0.6f;
                //critical hit is definitely lower bc, u know, 1HIT KILL!!!!
                if (UnityEngine.Random.value <= chance * (1f - context.backroomsDeMultiplier))
                {
                    LostBackroomsChance = true;
                    TimeOfDeath = Time.time;
                    InBackrooms = true;
                    invincibleByBackrooms = true;
                    Health = 100; //fully heal
                    DropAllItemsOnServer();
                    // The seed is chosen once on the server so every client picks the same
                    // backrooms spawn point.
                    TeleportToBackroomsRpc(UnityEngine.Random.Range(-1000,1000));

                    this.InvokeIn(1f, () =>
                    {
                        invincibleByBackrooms = false;
                    });

                    return false;
                }
            }
        }

        //
        TakeDamageRpc(Health, context);

        //potentially dead lol
        if (IsDead)
        {
            DieOnServer(context);
        }
        else
        {
            //potential regenerate
            regenerateRoutine = RegenerateRoutine();
            StartCoroutine(regenerateRoutine);
        }

        return true;
    }

    /// <summary>
    /// Waits 5 s, then adds 20 health every 5 s until full or dead. From 30: 50 at 5 s, 70 at 10 s,
    /// 90 at 15 s, and 100 at 20 s because the setter clamps.
    /// </summary>
    IEnumerator RegenerateRoutine()
    {
        var waiter = new WaitForSeconds(5f);
        yield return waiter;

        while (Health < 100 && !IsDead)
        {
            Health += 20;
            // Each step is pushed to clients; the server has already updated its own value.
            RegenerateHealthRpc(Health);
            yield return waiter;
        }
    }

    [ClientRpc]
    private void RegenerateHealthRpc(int newHealth)
    {
        //only do for not server
        if (!isServer) health = newHealth;

        //
        OnHealthChanged_C?.Invoke();

        if (isLocalPlayer)
        {
            InGameUI.Instance.SetHealth(Health, true);
        }
    }

    [ClientRpc]
    void TeleportToBackroomsRpc(int seed)
    {
        CurrentInterior = BackroomsManager.Instance.interior;

        InChase = false;
        syncer.Drunkness = 0f;
        Smallify(true);
        SetConstraint(null);
        CantSetConstraintNull = false;
        Health = 100;
        OnHealthChanged_C.Invoke();
        isBeingDragged.Value = null;
        SetZoomieEating(null);
        InBackrooms = true;
        OnPlayerFallenToBackrooms?.Invoke(this);

        //play da sound
        SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position,14,1f,1f));
        
        //
        SetGroundCollision(true);
        syncer.DidntDieDueToBackrooms();
        anims.PlayIdleAnimation();

        // System.Random with the server's seed makes the same spawnpoint choice on each client.
        var spawnPoint = BackroomsManager.Instance.GetRandomSpawnpoint(new System.Random(seed));
        var euler = spawnPoint.eulerAngles;

        Teleport(spawnPoint.position);
        SoundManager.PlayClientside3DAudio(new Audio3DMessage(spawnPoint.position, 15, 1f, 1f));
        data.yaw = euler.y;
        data.pitch = euler.x;

        if (isLocalPlayer)
        {
            SetPlayerModelVisible(false);
            // The owner's camera is restored one frame later, after the teleport has settled.
            TryUtils.InvokeInFrames(this,1,()=>
            {
                ReturnToNormalCamera();
            });
            inventory.ClearInventory();

            //
            InGameUI.Instance.FallenToBackrooms();

            InGameUI.Instance.SetHealth(health, false);
        }
    }

    /// <summary>
    /// The owner reports escaping; the server ignores it unless still in the backrooms, grants 4 s
    /// of invincibility and sends everyone a non-silent escape to the spawn point.
    /// </summary>
    [Command]
    public void IEscapedBackroomsCmd()
    {
        if (!InBackrooms) return;

        noDamageCooldown.SetCooldown(4f);
        InBackrooms = false;

        EscapeTheBackroomsRpc(MultiplayerNetworkManager.spawnPoint, false);
    }


    [ClientRpc]
    void EscapeTheBackroomsRpc(Vector3 pos, bool isSilent)
    {
        IEnumerator Work()
        {
            SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position, 16, 1f, 1f));
            SoundManager.PlayClientside3DAudio(new Audio3DMessage(pos, 16, 1f, 1f));
            if (isLocalPlayer)
            {
                InitUI.Instance.Fade(1f);
            }

            yield return new WaitForSeconds(5f);

            // Only a player still marked in the backrooms interior is moved to the spawn interior.
            if (CurrentInterior == BackroomsManager.Instance.interior) CurrentInterior = MultiplayerNetworkManager.spawnInterior;

            Teleport(pos);
            yield return new WaitForSeconds(1f);

            StoppedByBlackScreen = false;
            if (isLocalPlayer)
            {
                InitUI.Instance.Fade(0f);
            }

            //yozogat thing
            if (NetworkServer.active && YozgatThink.HasYT())
            {
                yield return new WaitForSeconds(0.25f);
                YozgatThink.ZoomieManager.StunAtPoint(data.position, 5f);
            }
        }

        //
        Health = 100;
        // Health and backrooms state reset at once on every copy, even while the timed teleport is
        // still waiting.
        InBackrooms = false;
        data.forcedAcceleration = null;

        if (!isSilent)
        {
            StoppedByBlackScreen = true;
            StartCoroutine(Work());
        }
        else if (CurrentInterior == BackroomsManager.Instance.interior)
        {
            CurrentInterior = MultiplayerNetworkManager.spawnInterior;
        }

        OnPlayerRespawned?.Invoke(this, true);
        OnHealthChanged_C.Invoke();

        if (isLocalPlayer)
        {
            InGameUI.Instance.SetHealth(100, false);
            InGameUI.Instance.StopBeingInBackrooms();
        }
    }

    /// <summary>Lose some health and get hit animation</summary>
    [ClientRpc]
    void TakeDamageRpc(int health, DamageContext context)
    {
        //only do for not server
        if (!isServer) this.Health = health;

        //
        OnHealthChanged_C.Invoke();

        //
        SetSanityDisappearance(false);

        if(context.damageType==DamageType.Zoomie)
        {
            CameraPunch(-15, (Random.value > 0.5f ? 1f : -1f) * Random.Range(5, 10));
        }

        //effects
        if (context.damageType == DamageType.Turret)
        {
            CameraPunch(-15, (Random.value > 0.5f ? 1f : -1f) * Random.Range(5, 10));
            BloodManager.Instance.SpawnBloodExplosion(context.position, context.normal);
            BloodManager.Instance.SpawnGib(context.position);
        }
        else if (context.damageType == DamageType.Bottle && !IsDead)
        {
            // Bottle knockback is 3 m/s away from the hit point; a hit below 0.9 m above the feet
            // also pops the player up with a normal jump's launch speed.
            data.velocityXZ = -(context.position - data.position).normalized * 3f;

            if (context.position.y < Position.y + 0.9f)
            {
                data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * config.jumpHeight * config.gravityMultiplier);
                data.isGrounded = false;
            }

            CameraPunch(-15, 0f);
            syncer.Drunkness = 1f;
        }
        else if (context.damageType == DamageType.Snowball)
        {
            if (isLocalPlayer)
            {
                // The snow overlay shows only when the snowball struck within 0.5 m of
                // three-quarter body height; the push that follows has no vertical pop.
                InGameUI.Instance.SnowScreen(Mathf.Abs(context.position.y - HeadHeight(0.75f).y) < 0.5f);
            }
            CameraPunch(-5f, (Random.value > 0.5f ? 1f : -1f) * Random.Range(5, 10));
            GetPushedByForceOnClient(-context.normal * 4f, null, null, true);
        }

        //
        if (isLocalPlayer)
        {
            InGameUI.Instance.SetHealth(health, true);         
        }
    }

    /// <summary>
    /// Server-side death: disables the controller, announces the death, clears room volumes, tells
    /// clients to ragdoll using the last synced velocity plus a server-chosen random direction,
    /// drops items, then ends the game.
    /// </summary>
    private void DieOnServer(DamageContext context)
    {
        cc.enabled = false;
        Health = 0; //just in case :)

        TimeOfDeath = Time.time;
        OnPlayerDied?.Invoke(this);

        if(TryGetComponent(out RoomEntity roomEntity))
        {
            roomEntity.ClearVolumes();
        }
        InBackrooms = false;

        DieRpc(context,syncer.LatestSync.velocityXZ.AsOfY(syncer.LatestSync.velocityY), UnityEngine.Random.onUnitSphere);

        DropAllItemsOnServer();

        //
        MultiplayerNetworkManager.EndGame(true);
    }

    /// <summary>dead people lose all their items</summary>
    private void DropAllItemsOnServer()
    {
        var usePosition = (forceItemDropPosition.HasValue ? forceItemDropPosition.Value : data.lastSafePosition) + new Vector3(0f,.4f,0f);
        var useRotation = Quaternion.Euler(0f, data.yaw, 0f);

        //
        if(SpawnManager.Instance!=null)
        {
            for (int i = 0; i < inventory.slotsCount; i++)
            {
                var nullableData = inventory.GetSlot(i).AsItemData();
                if(nullableData.HasValue)
                    SpawnManager.SpawnDroppedItem(usePosition, useRotation, nullableData.Value, -1);
            }
        }

        //
        forceItemDropPosition = null;
        inventory.ClearInventory();
    }

    /// <summary>Lose some health and get hit animation</summary>
    [ClientRpc]
    private void DieRpc(DamageContext context, Vector3 playerVelocity, Vector3 randomVelocity)
    {
        cc.enabled = false;

        InChase = false;
        syncer.Drunkness = 0f;

        //
        StoppedByBlackScreen = false;

        //
        isBeingDragged.Value = null;
        SetZoomieEating(null);
        Slowers.Clear();

        //
        instrumentSource.Stop();

        modelRotationTransform.gameObject.SetActive(true);
        // -1 sets every bit, so the controller ignores all layers while dead.
        cc.excludeLayers = -1;

        // The server already set health and fired OnPlayerDied in DieOnServer, so only pure
        // clients do it here.
        if (!isServer)
        {
            Health = 0; //just in case :)
            OnPlayerDied?.Invoke(this);
        }

        ClearSafeTriggers();
        ClearMovableGrounds();
        ActiveVoiceFilters.Clear();
        VoiceFilterThink();

        InBackrooms = false;

        //
        if (context.damageType != DamageType.Silent)
        {
            var audioType = (context.damageType == DamageType.Explotano) ? 24 : 10;
            SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position, audioType, 1f, 1f));
        }

        //
        if (currentWebRoutine != null) StopCoroutine(currentWebRoutine);
        currentWebRoutine = null;
        IsWebbed = false;
        foreach (var col in modelRotationTransform.GetComponentsInChildren<Collider>(true)) col.enabled = true;

        if(!isLocalPlayer)
        {
            // Two seconds later, if still dead, remote corpses get GetInsaneOnFirstSeenClientSided
            // attached to the model root.
            this.InvokeIn(2f, () =>
            {
                if (!IsDead) return;
                modelRotationTransform.gameObject.AddComponent<GetInsaneOnFirstSeenClientSided>().Initialize(spectatorTransform,2f,15f,true);
            });
        }

        //
        SetConstraint(null);
        dragParent.SetParent(null);
        CantSetConstraintNull = false;

        //
        decapRenderer.enabled = context.deathType == DeathType.Decap;
        explodedRenderer.enabled = context.deathType == DeathType.Explotano;

        tracheaObject.SetActive(context.deathType == DeathType.Explotano);
        normalRenderer.enabled = context.deathType == DeathType.Normal;
        gasmaskRenderer.SetActive(context.deathType != DeathType.Explotano && context.deathType != DeathType.Decap);

        if(context.deathType == DeathType.Explotano)
        {
            BloodManager.Instance.SpawnGibs(headBone.position);
        }

        //
        SetPlayerModelVisible(true);
        syncer.ParanoiaGainedTotal = 0;

        Vector3 useVelocity;
        if (context.deathType == DeathType.Explotano)
        {
            useVelocity = (HeadHeight(0.5f) - context.position).normalized * context.force;
            useVelocity.y += 2f;
        }
        else
        {
            //wow i solved the explanation with zero word and everything! fantastik!!!
            var newVelocity = playerVelocity;
            // Non-explosive deaths keep the last movement but use the size of vertical speed, at
            // least 2, so a falling body is thrown upward; the flattened random direction times
            // force is added. Example: random (0.6, 0.8, 0) becomes (0.6, 0.16, 0), normalized
            // (0.966, 0.258, 0), and with force 30 adds about 29 sideways and 7.7 up.
            newVelocity.y = Mathf.Max(Mathf.Abs(newVelocity.y),2f);
            newVelocity = newVelocity.ClampMagnitude(5f, 30f);

            //very crucial for ragdoll explosion to happen i think
            //this one is so important. decreasing y velocity does the thing because who cares about it?
            randomVelocity.y *= 0.2f;
            randomVelocity.Normalize();
            useVelocity = newVelocity + randomVelocity * context.force;
        }

        // Normal-size players go limp as a ragdoll; small players instead enable the single dimdik
        // body and freeze on the point animation with speed 0.
        if (!data.isSmall)
        {
            dimdikCollider.enabled = false;
            dimdikRb.isKinematic = true;

            anims.SetAnimations(false);

            foreach (var rb in ragdollRbs)
            {
                rb.isKinematic = false;
                rb.velocity = useVelocity;
                rb.interpolation = RigidbodyInterpolation.Interpolate;
            }
        }
        else
        {
            dimdikCollider.enabled = true;
            dimdikRb.isKinematic = false;

            anims.SetAnimations(true);
            anims.SetSpeed(0f);
            anims.PlayPointAnimation();
        }
        

        // Transforms are synced to physics and every animator is ticked once with zero time so the
        // chosen pose is applied at once, before the rig is switched off and the held item
        // removed.
        Physics.SyncTransforms(); //unity'e daha fazla zahmet etmek yani
        foreach (var anim in anims.anims)
        {
            anim.Update(0f);
        }
        anims.SetRig(false);
        interaction.ClearItemInHands();

        //
        if (isLocalPlayer)
        {
            Destroy(GetComponent<DexterVision>());

            //
            syncer.IDied();

            // set camera mode to death mode
            InGameUI.Instance.SetIsSpectating(true);
            InGameUI.Instance.SetIsDead(true);

            // Only when the third-person camera was off does it start from the first-person pitch
            // and yaw.
            var wasCameraInactive = !TPSCamera.Instance.IsCameraActive;
            TPSCamera.Instance.IsCameraActive = true;
            if (wasCameraInactive)
                TPSCamera.Instance.SetLook(data.pitch, data.yaw);

            TPSCamera.Instance.transform.position = spectatorTransform.position;
            TPSCamera.Instance.fakeParent.SetParent(spectatorTransform);

            // spectate someone when u die in 2 seconds
            this.InvokeIn(2f, SpectateNext);
        }
        else if(PlayerClient.Value.currentSpectatingIndex == SpectatorSystem.GetPlayerIndex(this))
        {
            this.InvokeIn(2f, SpectateNext);
        }

        ResetProximityChat();
    }
    #endregion

    #region RESPAWN MECHANIC
    /// <summary>
    /// Restores controller, spawn protection, default items and health on the server, stuns nearby
    /// zoomies, and notifies the owner. A living player only gets pulled silently out of the
    /// backrooms; the full respawn broadcast runs only for a dead player.
    /// </summary>
    public void RespawnOnServer()
    {
        cc.enabled = true;
        cc.excludeLayers = 0;
        noDamageCooldown.SetCooldown(2f);
        inventory.ClearInventory();
        AddDefaultItems();
        currentSpectatingIndex = -1;

        // wasDead must be read before Health is reset to 100, which would make IsDead false.
        var wasDead = IsDead;
        Health = 100;

        if (YozgatThink.HasYT())
        {
            YozgatThink.ZoomieManager.StunAtPoint(data.position, 5f);
        }

        data.pitch = 0f;
        RespawnPartiallyTargetRpc();

        if (!wasDead)
        {
            if (InBackrooms)
            {
                // Silent escape: the RPC keeps the player where they are and only swaps the
                // interior.
                EscapeTheBackroomsRpc(Vector3.zero, true);
                InBackrooms = false;
            }
            return;
        }

        InBackrooms = false;
        OnPlayerRespawned?.Invoke(this, false);
        RespawnRpc();
    }

    /// <summary>
    /// Owner-only half of the respawn: resets hats, health, pitch, spectating and UI. The host
    /// already refilled the inventory on the server, so only remote owners do it here.
    /// </summary>
    [TargetRpc]
    private void RespawnPartiallyTargetRpc()
    {
        //
        ResetChristmasHats();

        //
        health = 100;
        data.pitch = 0f;
        currentSpectatingIndex = -1;
        InGameUI.Instance.SetHealth(health, false);

        if (!isServer)
        {
            inventory.ClearInventory();
            AddDefaultItems();
        }

        //
        InGameUI.Instance.WaitingForOtherPlayersState(false);
        InGameUI.Instance.StopBeingInBackrooms();

        //no body else is dead
        foreach (var p in AllPlayers)
        {
            p.SetSanityDisappearance(false);
        }
    }

    /// <summary>
    /// Runs on every copy to undo the death: controller back on, default size and ground collision,
    /// ragdoll bodies frozen and zeroed, normal renderer back, constraint and drag cleared,
    /// animations and rig restored, and the owner back in first person holding slot 0.
    /// </summary>
    [ClientRpc]
    private void RespawnRpc()
    {
        cc.enabled = true;
        cc.excludeLayers = 0;
        anims.ForceRotation = null;

        if (!isServer)
        {
            Health = 100;
            OnPlayerRespawned?.Invoke(this, false);
        }

        OnHealthChanged_C.Invoke();

        // do the normal stuff
        InBackrooms = false;
        InChase = false;

        //
        instrumentSource.Stop();

        data.forcedAcceleration = null;

        SetGroundCollision(true);
        Smallify(true);

        currentSpectatingIndex = -1;

        dimdikCollider.enabled = false;
        dimdikRb.isKinematic = true;
        targetFov = defaultFov;

        isBeingDragged.Value = null;
        SetZoomieEating(null);

        //disable all colliders
        foreach (var rd in modelRotationTransform.GetComponentsInChildren<Collider>(true))
        {
            rd.enabled = false;
        }

        foreach (var rd in ragdollRbs)
        {
            rd.velocity = Vector3.zero;
            rd.isKinematic = true;
            rd.interpolation = RigidbodyInterpolation.None;
        }

        //
        CantSetConstraintNull = false;
        // Removes the component DieRpc may have added to a remote corpse.
        Destroy(modelRotationTransform.gameObject.GetComponent<GetInsaneOnFirstSeenClientSided>());
        constraintClient.Value = null;
        data.isConstrainted = false;

        dragParent.SetParent(null);
        dragParent.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

        //
        normalRenderer.enabled = true;
        decapRenderer.enabled = false;
        explodedRenderer.enabled = false;

        tracheaObject.SetActive(false);
        gasmaskRenderer.SetActive(true);

        anims.SetSpeed(1f);
        anims.SetAnimations(true);
        anims.SetRig(true);
        anims.PlayIdleAnimation();
        foreach (var anim in anims.anims)
        {
            anim.Update(0f);
        }
        // The owner sees only its shadow; other clients see the full model.
        SetPlayerModelVisible(!isLocalPlayer);
        interaction.ClearItemInHands();

        if (isLocalPlayer)
        {
            //
            InGameUI.Instance.SetIsDead(false);
            InGameUI.Instance.SetIsSpectating(false);
            InGameUI.Instance.SetHealth(Health, false);
            InGameUI.Instance.ChangeHaveBasketballState(false);

            //

            ReturnToNormalCamera();
            interaction.HotbarIndex = 0;
            interaction.SwitchItem(inventory.GetSlot(0));
        }

        ResetProximityChat();
    }

    /// <summary>
    /// Gives the fixed starting item, passing this player's index.
    /// </summary>
    private void AddDefaultItems()
    {
        inventory.AddItem(4, 9, playerIndex);
    }

    /// <summary>
    /// Static and applied to every registered player: hats show only at Christmas time and only
    /// while the "InGame" scene is active.
    /// </summary>
    private static void ResetChristmasHats()
    {
        var enableChristmasHat = ChristmasManager.IsChristmasTime && SceneManager.GetActiveScene().name=="InGame";
        foreach (var p in AllPlayers)
        {
            p.christmasHat.SetActive(enableChristmasHat);
        }
    }
    #endregion

    #region VOICECHAT
    /// <summary>
    /// Sets voice routing for every other player against the local one. Both not playable: flat 2D
    /// audio without occlusion, so spectators hear each other anywhere. Other not playable, local
    /// playable: 3D with occlusion. Other playable, local not: other's broadcast mode set to None.
    /// Both playable: normal 3D.
    /// </summary>
    public static void ResetProximityChat()
    {
        foreach (var p in AllPlayers)
        {
            if (p == PlayerClient.Value) //client-player relationship
                continue;

            if (p.IsNotPlayable && PlayerClient.Value.IsNotPlayable) //we are both dead or in a cutscene
            {
                p.broadcast.Mode = savedMode;

                if (p.playback != null)
                {
                    p.playback.AudioSource.spatialBlend = 0f;
                    p.audioOcclusion.enabled = false;
                }

                continue;
            }

            //p is dead and client is not dead
            if (p.IsNotPlayable && !PlayerClient.Value.IsNotPlayable)
            {
                p.broadcast.Mode = savedMode;

                if (p.playback != null)
                {
                    p.playback.AudioSource.spatialBlend = 1f;
                    p.audioOcclusion.enabled = true;
                    p.audioOcclusion.EnableReverbFilter();
                }

                continue;
            }

            //p is not dead but client is dead
            if (!p.IsNotPlayable && PlayerClient.Value.IsNotPlayable)
            {
                p.broadcast.Mode = CommActivationMode.None;
                continue;
            }

            //no one is dead
            if (!p.IsNotPlayable && !PlayerClient.Value.IsNotPlayable)
            {
                p.broadcast.Mode = savedMode;

                if (p.playback != null)
                {
                    p.playback.AudioSource.spatialBlend = 1f;
                    p.audioOcclusion.enabled = true;
                    p.audioOcclusion.EnableReverbFilter();
                }
            }
        }
    }

    /// <summary>
    /// Picks a mixer group by size relative to the player the camera follows: same size, the
    /// followed player itself or both dead gives normal; a small speaker heard by a big listener
    /// goes high-pitched, the opposite low-pitched.
    /// </summary>
    public static void ResetAudioGroups()
    {
        var controlled = ClientSpectatingPlayer;

        foreach (var p in AllPlayers)
        {
            if (p.playback == null) continue;

            if (p == controlled || p.data.isSmall == controlled.data.isSmall || (p.IsDead && PlayerClient.Value.IsDead)) //normal mode
            {
                p.playback.AudioSource.outputAudioMixerGroup = GameData.VoiceChatNormal;
            }
            else if (p.data.isSmall && !controlled.data.isSmall)
            {
                p.playback.AudioSource.outputAudioMixerGroup = GameData.VoiceChatHighPitched;
            }
            else if (!p.data.isSmall && controlled.data.isSmall)
            {
                p.playback.AudioSource.outputAudioMixerGroup = GameData.VoiceChatLowPitched;
            }
        }
    }
    #endregion

    /// <summary>
    /// Turns the camera-inside flag off on every interior, then on for the interior of the followed
    /// player, if any.
    /// </summary>
    static void ResetInteriors()
    {
        var allInteriors = FindObjectsByType<Interior>(FindObjectsSortMode.None);
        foreach (var x in allInteriors) x.SetCameraInside(false);

        var myInterior = ClientSpectatingPlayer.CurrentInterior;
        if (myInterior != null) myInterior.SetCameraInside(true);
    }

    /// <summary>
    /// Bundles this player, the current input and the slot for inventory item logic.
    /// </summary>
    public PlayerInventoryContext GetInventoryContext(InventorySlot slot)
    {
        return new PlayerInventoryContext(this,currentInput,slot);
    }

    /// <summary>
    /// Crouching down is never blocked. Standing up is refused while webbed or when a capsule from
    /// crouch height to full height overlaps the ground layer; the capsule radius shrinks to a
    /// tenth when small.
    /// </summary>
    private void Crouch(bool targetState)
    {
        if (data.isCrouching && !targetState)
        {
            //when any obstacle is blocking my way, i cant uncrouch myself
            if (IsWebbed) return;

            var radius = cc.radius;
            if (data.isSmall) radius *= SMALL_MULTIPIER;

            if (Physics.CheckCapsule(
                transform.position + Vector3.up * (config.crouchHeight + cc.radius),
                transform.position + Vector3.up * (defaultHeight - cc.radius),
                radius,
                LayerManager.PlayerGroundLayer, QueryTriggerInteraction.Ignore)) return;
        }

        //yuh
        ApplyCrouching(targetState);
    }
    /// <summary>Models the player collider and modelheight based on data</summary>
    private void ApplyCrouching(bool state)
    {
        data.isCrouching = state;

        //apply model
        if (data.isCrouching)
        {
            cc.height = config.crouchHeight;
            cc.center = new Vector3(0, config.crouchHeight * 0.5f, 0);
        }
        else
        {
            cc.height = defaultHeight;
            cc.center = new Vector2(0, defaultHeight * 0.5f);
        }

        //to make it sync on other clients
        if (!isLocalPlayer) viewTransform.localPosition = state ? config.crouchedCameraPosition : defaultCameraPosition;
    }

    public PlayerActionTracker ActionTracker => syncer.ActionTracker;

    /// <summary>Returns you transform to default in case you're not in the constraint or diying</summary>
    public bool ReturnToNormalCamera()
    {
        if (IsDead || InCutscene) return false;

        TPSCamera.Instance.IsCameraActive = false;
        CameraBasics.Current = cam;

        return true;
    }

    public void SetCameraValues(float currentPitch, float currentYaw)
    {
        data.pitch = currentPitch;
        data.yaw = currentYaw;
        viewTransform.rotation = Quaternion.Euler(data.pitch, data.yaw, 0f);
    }

    /// <summary>
    /// Ray from the camera along its view; LateUpdate, line-of-sight tests and boomerang catching
    /// use it.
    /// </summary>
    public Ray GetRay() => new(cam.transform.position, cam.transform.forward);

    public Vector3 CameraForward => cam.transform.forward;

    #region LOBBY AREA
    /// <summary>
    /// On the host's own player the live input is used; every other case rebuilds input from the
    /// latest sync.
    /// </summary>
    public PlayerInput LastInputOnServer
    {
        get
        {
            if (!isServer || !IsMine)
            {
                return syncer.RecreatedInputFromLatestSync;
            }
            return currentInput;
        }
    }

    /// <summary>
    /// The initial state writes steamId, username, Health, playerIndex and interior; OnDeserialize
    /// must read them in this exact order.
    /// </summary>
    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            writer.Write(PlayerData.steamId);
            writer.Write(PlayerData.username);
            writer.Write(Health);
            writer.Write(playerIndex);
            writer.WriteNetworkBehaviour(CurrentInterior);
        }

        base.OnSerialize(writer, initialState);
    }
    /// <summary>
    /// Joining clients initialize remote players here: the initial state sets user data and
    /// interior, then calls Initialize.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            PlayerData = new()
            {
                steamId = reader.ReadULong(),
                username = reader.ReadString()
            };
            Health = reader.ReadInt();
            playerIndex = reader.ReadByte();
            var interior = reader.ReadNetworkBehaviour<Interior>();
            Debug.Log("reading!");

            SetUserData(PlayerData,interior);
            Initialize();
        }

        base.OnDeserialize(reader, initialState);
    }
    #endregion

    //IInteractable implementation
    public bool CanInteract(PlayerController player) => !IsDead;
    public void OnStartedLooking(PlayerController player)
    {
    }

    public void OnStoppedLooking()
    {
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit) => false;
    /// <summary>
    /// Interacting with another player asks the server to push them 5 m/s horizontally away; if
    /// they were hidden by sanity disappearance, revealing them asks the server for 30 sanity for
    /// the local player.
    /// </summary>
    public void Interact(PlayerController interactingPlayerWhichIsUs)
    {
        var pushForce = transform.position - interactingPlayerWhichIsUs.transform.position;
        pushForce.y = 0f;

        GetPushedBitchCmd(pushForce.normalized * 5f);
        if (SetSanityDisappearance(false))
        {
            PlayerClient.Value.syncer.IncreaseSanityPleaseCmd(30f);
        }
    }

    //
    //ZoordInteractions
    public void GetPushedByCharacterOnServer(ITelvivanCharacter pusher, Vector3 force)
    {
        GetPushedBitchRpc(pusher, force);
    }
    /// <summary>
    /// Any client may call this (no authority needed); conn names the pusher. Pushes are refused
    /// unless the target is grounded, unconstrained and not jump-blocked, and a small pusher cannot
    /// push a normal-size target.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void GetPushedBitchCmd(Vector3 force, NetworkConnectionToClient conn = null)
    {
        if (!GetPlayerFromConnection(conn, out var player)) return;
        if (!data.isGrounded || data.isConstrainted || IsJumpingPrevented() || (!data.isSmall && player.data.isSmall)) return;

        GameData.OnPushed?.Invoke(player, this);

        // The pusher's animation plays on every client, while the push itself goes to the target.
        player.PlayPushAnimationRpc();
        GetPushedBitchRpc(player,force);
    }

    /// <summary>
    /// Sent to the owner of this player, who applies the velocity. Horizontal force is cut to 10
    /// percent only when both are small; the upward pop uses the jump formula times both
    /// multipliers, so a small player pushed by a big one rises at sqrt(0.1) of normal launch
    /// speed.
    /// </summary>
    [TargetRpc]
    private void GetPushedBitchRpc(ITelvivanCharacter pusher, Vector3 force)
    {
        if (pusher.IsRealPlayer)
            ((PlayerController)pusher).SetSanityDisappearance(false);

        //calculate velocity
        float fromMultiplier = data.isSmall && pusher.Data.isSmall ? 0.1f : 1f;
        float toMultiplier = data.isSmall ? 0.1f : 1f;

        //
        data.velocityXZ = force * fromMultiplier;

        //custom smaller gravity
        data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * fromMultiplier * toMultiplier * config.jumpHeight * config.gravityMultiplier);
        data.isGrounded = false;

        //apply camera
        CameraPunch(Random.Range(5,12),0f);
    }

    [ClientRpc]
    public void PlayPushAnimationRpc()
    {
        anims.PlayPushAnimation();

        //
        SoundManager.PlayClientside3DAudio(new(transform.position + new Vector3(0f, 0.5f, 0f), 11, 1f, 1f));
    }

    #region EMOTING SECTION
    /// <summary>
    /// Rejects emote indices outside the animator's emote table before recording and broadcasting.
    /// </summary>
    [Command]
    void PlayEmoteCmd(int emoteIndex)
    {
        if (emoteIndex < 0 || emoteIndex >= PlayerAnimator.HASH_ANIM_EMOTES.Length) return;

        ActionTracker.RecordEmoteStart();
        GameData.OnStartedEmoting?.Invoke(this, emoteIndex);
        PlayEmoteRpc(emoteIndex);
    }

    /// <summary>
    /// The owner switches to third person around its spectator point, shows its full model and puts
    /// away the held item while emoting.
    /// </summary>
    [ClientRpc]
    private void PlayEmoteRpc(int emoteIndex)
    {
        //
        if (isLocalPlayer)
        {
            TPSCamera.Instance.transform.position = spectatorTransform.position;
            TPSCamera.Instance.fakeParent.SetParent(spectatorTransform);

            InGameUI.Instance.SetIsSpectating(true);
            SetPlayerModelVisible(true);

            TPSCamera.Instance.IsCameraActive = true;

            TPSCamera.Instance.SetLook(data.pitch, data.yaw);
            interaction.SwitchItem(null);
        }

        //
        anims.StartEmoting(emoteIndex);

        // On moving ground the start point is stored relative to the ground's last pose, matching
        // data.groundPosition used by the drift check in Update.
        if(lastGroundPosition.HasValue)
        {
            var relativePositionRightNow = data.position - lastGroundPosition.Value;
            anims.EmoteStartPoint = Quaternion.Inverse(lastGroundRotation.Value) * relativePositionRightNow;
        }
    }

    [Command]
    void StopEmoteCmd()
    {
        // Both halves ignore dead players, whose camera and model are handled by the death code.
        if (IsDead) return;

        ActionTracker.RecordEmoteEnd();
        GameData.OnStoppedEmoting?.Invoke(this);
        StopEmoteRpc();
    }

    [ClientRpc]
    private void StopEmoteRpc()
    {
        if (IsDead) return;

        if (isLocalPlayer)
        {
            InGameUI.Instance.SetIsSpectating(false);
            SetPlayerModelVisible(false);
            ReturnToNormalCamera();
            interaction.SwitchItem(inventory.GetSlot(interaction.HotbarIndex));

            if (InGameUI.TryGetInventory(out var Inventory))
            {
                Inventory.SetShowingEmote(false);
            }
        }
        anims.StopEmoting();
    }
    #endregion

    /// <summary>
    /// Writes one byte of per-item data on the server; out-of-range slots and slots whose item no
    /// longer matches itemIndex are rejected.
    /// </summary>
    [Command]
    public void UpdateItemDataCmd(int inventoryIndex, byte itemIndex, byte itemData)
    {
        if (inventoryIndex < 0 || inventoryIndex >= inventory.slotsCount) return;

        var slot = inventory.GetSlot(inventoryIndex);
        if (slot.itemIndex != itemIndex)
        {
            Debug.LogError("bu nasil yasanabilir????");
            return;
        }

        slot.data = itemData;
    }

    public bool HasLineOfSightToPosition(Vector3 pos, float width = 45f, int range = 60, float proximityAwareness = -1f, bool dontCareAboutPitch = false)
    {
        return EntityUtils.HasLineOfSightToPosition(GetRay(), pos, width, range, proximityAwareness, dontCareAboutPitch);
    }

    /// <summary>
    /// Remote copies copy the synced move data; collider height changes only when the crouch flag
    /// actually flips.
    /// </summary>
    public void OnSyncDataCame(in PlayerSyncData oldData, in PlayerSyncData newData)
    {
        data.ApplySyncData(newData);
        if (oldData.isCrouching != newData.isCrouching)
        {
            ApplyCrouching(newData.isCrouching);
        }
    }

    #region GRABBING OSMIS
    /// <summary>
    /// Starts a grab on every copy: the player becomes dragged and collides with nothing, the owner
    /// goes third person, and a coroutine plays the grab animation after grabAnimationAfter seconds
    /// and attaches the body to the grabber at trackAfterSeconds. Example: 0.5 and 1.2 give the
    /// animation at 0.5 s and attachment at 1.2 s.
    /// </summary>
    [ClientRpc]
    public void GetGrabbedRpc(Osmis osmis, float grabAnimationAfter, float trackAfterSeconds)
    {
        IEnumerator GrabRoutine()
        {
            //tracking prep
            yield return new WaitForSeconds(grabAnimationAfter);
            anims.PlayGrabAnimation();

            //
            yield return new WaitForSeconds(trackAfterSeconds - grabAnimationAfter);
            dragParent.SetParent(osmis.DragTransfrom, false);

            dragParent.TeleportFollow(osmis.DragTransfrom.position, osmis.DragTransfrom.rotation);
            anims.PlayGrabStruggleAnimation();

            //
            grabRoutine = null;
        }

        dragParent.SetParent(null);
        dragParent.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

        isBeingDragged.Value = osmis;

        cc.excludeLayers = -1;
        SetSanityDisappearance(false);

        if (isLocalPlayer)
        {
            InGameUI.Instance.SetIsSpectating(true);
            SetPlayerModelVisible(true);

            TPSCamera.Instance.IsCameraActive = true;

            TPSCamera.Instance.SetLook(data.pitch, data.yaw);
            TPSCamera.Instance.transform.position = spectatorTransform.position;
            TPSCamera.Instance.fakeParent.SetParent(spectatorTransform);
        }

        anims.PlayGrabDamageAnimation();
        grabRoutine = GrabRoutine();
        StartCoroutine(grabRoutine);
    }

    /// <summary>
    /// Stops any pending grab steps and clears the drag. If saved, the player is teleported to
    /// where the drag parent left the body, collisions and idle animation return, and the owner
    /// gets first person back.
    /// </summary>
    [ClientRpc]
    public void GrabEndRpc(bool saved)
    {
        SetSanityDisappearance(false);

        if (grabRoutine != null) StopCoroutine(grabRoutine);

        isBeingDragged.Value = null;

        if (saved)
        {
            InGameUI.Instance.SetIsSpectating(false);
            Teleport(dragParent.transform.position);

            cc.excludeLayers = 0;

            anims.SetAnimations(true);

            anims.PlayIdleAnimation();
            foreach (var anim in anims.anims)
            {
                anim.Update(0f);
            }
            SetPlayerModelVisible(!isLocalPlayer);

            if (isLocalPlayer)
            {
                ReturnToNormalCamera();
            }
        }
    }

    /// <summary>
    /// The owner skips this move; other copies apply it through their controller.
    /// </summary>
    [ClientRpc]
    public void ForceMoveRpc(Vector3 forceMove)
    {
        if (isMine) return;

        cc.Move(forceMove);
    }
    #endregion

    #region CONSTRAINTER SECTION
    private Cooldown zoomieCooldown;
    /// <summary>
    /// The transform the player is pinned to; empty means free. Setting it to the player's own
    /// transform freezes the body but keeps camera limits.
    /// </summary>
    private Optional<Transform> constraintClient;
    public Optional<Transform> ConstraintClient => constraintClient;
    /// <summary>
    /// When true, pushes and backrooms handling leave the constraint in place; zoomie eating sets
    /// it.
    /// </summary>
    public bool CantSetConstraintNull { get; set; }
    public bool IsArcadeConstraint { get; set; }
    private bool forceCrouchConstraint;
    private float pitchLimit, yawLimit;
    private float lastConstraintAngle;

    private float constraintStartTime;
    private float targetFov;
    private Vector3 lastCameraEuler;

    /// <summary>
    /// Moves through the controller so collisions apply and keeps data.position in step.
    /// </summary>
    public void ForceMove(Vector3 couldntMove)
    {
        cc.Move(couldntMove);
        data.position = transform.position;
    }

    /// <summary>
    /// Pins the player in place on its own body; the current view angles become the reference that
    /// HandleCamera clamps or pulls toward.
    /// </summary>
    public void SetConstraintCurrent()
    {
        lastCameraEuler = viewTransform.eulerAngles;
        SetConstraint(transform);
    }

    /// <summary>
    /// Assigning the same transform again is a no-op, limits included. Any change zeroes velocity.
    /// Null releases: limits, arcade mode, forced interactable, field of view and collisions reset.
    /// A target sets limits, field of view and ignores the Default layer so the carrier does not
    /// shove the controller.
    /// </summary>
    public void SetConstraint(Transform constraint, float pitchLimit = 0f, float yawLimit = 0f, Optional<float> targetFov = default, bool forceCrouch = false)
    {
        //no need to change this
        if (constraintClient.Value == constraint) return;

        //
        constraintClient.Value = constraint;
        data.velocityXZ = Vector3.zero;
        data.velocityY = 0f;
        data.normalizedSpeed = 0f;
        this.forceCrouchConstraint = forceCrouch;

        //all null
        if (constraint == null)
        {
            this.pitchLimit = pitchLimit;
            this.yawLimit = yawLimit;

            interaction.ForceInteractable = null;
            IsArcadeConstraint = false;
            OnPlayerClientSetConstraintNull?.Invoke(this);

            //camera reset, important for consistency
            constraintStartTime = Time.time;
            this.targetFov = defaultFov;

            //
            data.isConstrainted = false;
            cc.excludeLayers = 0;
        }
        else
        {
            // Only a foreign target forces grounded; pinning to the own body keeps the current
            // state.
            if (constraint != transform)
            {
                data.isGrounded = true;
            }

            //
            data.isSwimming = false;
            cc.excludeLayers = LayerMask.GetMask("Default"); //constraint must fix this and set proper object's layer once
            this.pitchLimit = pitchLimit;
            this.yawLimit = yawLimit;

            //once and for all setup
            constraintStartTime = Time.time;
            lastConstraintAngle = constraint.eulerAngles.y;
            data.isConstrainted = true;
            this.targetFov = targetFov.Enabled ? targetFov.Value : defaultFov;
        }

        // The owner always puts away the held item and pauses general interaction for 0.5 s on any
        // constraint change.
        if (isLocalPlayer)
        {
            interaction.SwitchItem(null); //no one can use items when cutscene or when being grabbed or something.
            InGameUI.Instance.generalInteractionCooldownFix.SetCooldown(0.5f);
        }
    }

    /// <summary>
    /// Runs every LateUpdate for foreign targets: eases toward the target for the first 0.3 s, then
    /// snaps to it, and turns yaw by the target's own turn. Example: target yaw goes from 0 to 10,
    /// DeltaAngle(10, 0) is -10, so yaw grows by 10.
    /// </summary>
    private void UpdateConstraint()
    {
        if (!constraintClient.Enabled || constraintClient.Value == transform) return;

        if (Time.time - constraintStartTime > 0.3f)
        {
            transform.position = constraintClient.Value.position;
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, constraintClient.Value.position, Time.deltaTime * 15f);
        }

        //camera rotation stay
        float y = constraintClient.Value.eulerAngles.y;
        data.yaw -= Mathf.DeltaAngle(y, lastConstraintAngle);
        data.position = transform.position;

        // fix camera
        UpdateFPSCamera();

        //
        lastConstraintAngle = y;
    }
    #endregion

    private void UpdateFPSCamera()
    {
        viewTransform.rotation = Quaternion.Euler(data.pitch, data.yaw, 0f);
    }
    /// <summary>
    /// Updates the third-person camera only while it is active, or while the local player is dead
    /// or emoting; force snaps its fake parent instead of the normal update.
    /// </summary>
    private void UpdateTPSCameraIfNeeded(bool force)
    {
        if (!TPSCamera.Instance.IsCameraActive)
        {
            if (!PlayerClient.Value.IsDead)
            {
                if (!PlayerClient.Value.anims.IsEmoting)
                {
                    return;
                }
            }
        }
        
        if (force)
        {
            TPSCamera.Instance.UpdateFakeParent();
        }
        else
        {
            TPSCamera.Instance.UpdateScript();
        }
    }

    #region WEB STUFFY
    IEnumerator currentWebRoutine;

    /// <summary>
    /// Every hit restarts the 3 s web, so overlapping hits extend it instead of stacking.
    /// </summary>
    [ClientRpc]
    public void GetWebbedIdiotRpc()
    {
        Debug.Log("ag yedimmmm");

        if (currentWebRoutine != null) StopCoroutine(currentWebRoutine);
        currentWebRoutine = WebRoutine();
        StartCoroutine(currentWebRoutine);
    }

    private IEnumerator WebRoutine()
    {
        IsWebbed = true;
        yield return new WaitForSeconds(3f);
        IsWebbed = false;
        currentWebRoutine = null;
    }
    #endregion

    #region ZORTING OBJECTS
    /// <summary>
    /// Resolves a command's sender to its player. A null connection (a host calling its own
    /// command) becomes the local connection. Any exception while reading the identity yields false
    /// and null; with makeSureTargettable an untargettable player also yields false.
    /// </summary>
    public static bool GetPlayerFromConnection(NetworkConnectionToClient conn, out PlayerController ply, bool makeSureTargettable = true)
    {
        // A command called in place on the host gets no sender filled in; the sender is the host's own client.
        conn ??= NetworkServer.localConnection;
        if (conn != null)
        {
            try
            {
                ply = conn.identity.GetComponent<PlayerController>();
                if (makeSureTargettable && !ply.IsTargettablePlayer())
                {
                    return false;
                }

                return true;
            }
            catch { }

            ply = null;
            return false;
        }
        else
        {
            ply = null;
            return false;
        }
    }

    /// <summary>
    /// Score = 1 + normalizedSpeed + closeness, where closeness falls from 1 at distance 0 to 0 at
    /// range; crouching halves it. Example: normalizedSpeed 1, 10 m away, range 40: 1 + 1 + 0.75 =
    /// 2.75, or 1.375 crouched.
    /// </summary>
    public float GetStealthiness(Vector3 from, float range)
    {
        float a = 1f + data.normalizedSpeed + Mathf.Clamp01(1f - (from - Position).WithoutYAxis().magnitude / range);
        if (data.isCrouching)
        {
            a *= 0.5f;
        }

        return a;
    }

    public bool IsTelvivanTriggerable => true;
    public float MoveSpeed => config.baseMoveSpeed;
    #endregion

    #region RITUAL SECTION
    public void StartRitual(PlayerController chosenOne)
    {
        anims.StartRitual(chosenOne);
    }

    public void StopRitual()
    {
        anims.StopRitual();
        if (NetworkServer.active)
        {
            StopEmoteRpc();
        }
    }
    #endregion

    #region CHASE SECTION
    private bool inChase;
    /// <summary>
    /// Writing the current value does nothing. Entering a chase sets gravity multiplier 1, base
    /// speed 7.5 and the chase bob; leaving sets 2 and 5 and the normal bob, directly on config.
    /// </summary>
    public bool InChase
    {
        get => inChase;
        set
        {
            if (value == inChase) return;

            //
            inChase = value;
            if (value)
            {
                config.gravityMultiplier = 1f;
                config.baseMoveSpeed = 7.5f;

                chaseBob.preset = bobPresetChase;
            }
            else
            {
                config.gravityMultiplier = 2f;
                config.baseMoveSpeed = 5f;

                chaseBob.preset = bobPresetNormal;
            }
        }
    }
    #endregion

    #region Moving With the ground
    private readonly HashSet<MoveWithGround> allCurrentGrounds = new();
    public HashSet<MoveWithGround> CurrentGrounds => allCurrentGrounds;
    
    /// <summary>Call this whenever the CurrentGrounds list changes, so the it decides which ground should we send updates to</summary>
    public void ThinkActiveGround()
    {
        MoveWithGround highestPriority = null;
        int topPriority = int.MinValue;
        foreach(MoveWithGround g in CurrentGrounds)
        {
            if (g.Priority > topPriority)
            {
                highestPriority = g;
                topPriority = g.Priority;
            }
        }

        if(highestPriority == null || data.currentGround == null || !CurrentGrounds.Contains(data.currentGround) || topPriority > data.currentGround.Priority)
        {
            ActiveCurrentGround = highestPriority;
        }
    }

    /// <summary>Active ground, send updates to here</summary>
    public MoveWithGround ActiveCurrentGround
    {
        get => data.currentGround;
        set
        {
            if (value == null)
            {
                lastGroundPosition = null;
                lastGroundRotation = null;
                MyBoat = null;
            }
            else
            {
                lastGroundPosition = value.GroundPosition;
                lastGroundRotation = value.GroundRotation;
                MyBoat = value.GetComponentInParent<Boat>();
            }
            if (isLocalPlayer) data.currentGround = value;
        }
    }

    /// <summary>only for local</summary>
    public event Action<IMoveWithGround> ForceEndMovingWithGround;

    /// <summary>Force removes all safe triggers, so the killed crew can say "omg im here?" and gets in the same safe triggers he was before</summary>
    private void ClearSafeTriggers()
    {
        foreach (var safeTrigger in SafeTriggers)
        {
            safeTrigger.RemoveCharacter(this, false);
        }

        SafeTriggers.Clear();
    }

    /// <summary>
    /// Detaches from every moving ground before emptying the set.
    /// </summary>
    private void ClearMovableGrounds()
    {
        foreach (var currentGround in CurrentGrounds)
        {
            currentGround.RemoveStickable(this,false);
        }

        CurrentGrounds.Clear();
    }

    /// <summary>
    /// Only the active ground is followed. The owner, unless noclipping or force-pushed, is
    /// carried: the offset from the ground's old origin is rotated by the pose change and added to
    /// the new origin, then applied through the controller. Example: a 90° turn about y moves an
    /// offset of (2, 0, 0) to (0, 0, -2) and adds 90 to yaw.
    /// </summary>
    public void UpdateCurrentMovingGroundPosition(MoveWithGround ground, Vector3 groundPosition, Quaternion groundRotation)
    {
        //stop getting updates from other grounds
        if (ActiveCurrentGround != ground) return;

        if (isLocalPlayer && !data.noclip && !data.forcedAcceleration.HasValue)
        {
            if (constraintClient.Enabled)
            {
                UpdateConstraint();
            }
            else
            {
                //touch predictors
                {
                    //rotate it around, and telvivan telvivan to it!
                    var rotationDifference = groundRotation * Quaternion.Inverse(lastGroundRotation.Value);
                    var relativeMovementRotated = (transform.position - lastGroundPosition.Value);
                    var ofCourseFinal = rotationDifference * relativeMovementRotated;
                    var correctPosition = groundPosition + ofCourseFinal;

                    //if not noclipping, use charactercontroller
                    cc.Move(correctPosition - transform.position);

                    data.yaw = MathUtils.NormalizeAngle(data.yaw + rotationDifference.eulerAngles.y);
                }

                //camera to sync as well
                UpdateTPSCameraIfNeeded(true);
            }
        }

        // The new pose is stored in every case, so the next delta starts from here even when this
        // copy did not move.
        lastGroundPosition = groundPosition;
        lastGroundRotation = groundRotation;
    }
    #endregion

    #region BACKROOMS EVENTS
    /// <summary>
    /// Turning ground collision off makes the controller ignore the ground layer, so the player
    /// falls through, and adds the pit voice filter; turning it on removes both effects.
    /// </summary>
    public void SetGroundCollision(bool state)
    {
        HasGroundCollision = state;
        cc.excludeLayers = state ? 0 : LayerManager.GroundLayer;

        if (!state)
        {
            AddVoiceFilter(Pit.PitFilter);
        }
        else
        {
            RemoveVoiceFilter(Pit.PitFilter);
        }
    }

    /// <summary>
    /// Drops constraint, moving grounds, safe triggers, voice filters and slowers first. The body
    /// is moved with collision detection off, then placed exactly with the controller disabled,
    /// syncing physics between steps. Physics.autoSyncTransforms is left false afterwards whatever
    /// it was before. The drag parent is reset now and again 0.4 s later.
    /// </summary>
    public void Teleport(Vector3 pos)
    {
        interaction.ForceInteractable = null;
        CantSetConstraintNull = false; //not matter anymore
        SetConstraint(null);

        //
        ClearMovableGrounds();
        ClearSafeTriggers();

        ActiveVoiceFilters.Clear();
        Slowers.Clear();
        VoiceFilterThink();

        //
        {
            Physics.autoSyncTransforms = true;

            //
            cc.detectCollisions = false;
            Physics.SyncTransforms(); //unity'e daha fazla zahmet etmek yani

            //
            cc.Move(pos - transform.position);
            Physics.SyncTransforms(); //unity'e daha fazla zahmet etmek yani

            //
            cc.enabled = false;
            transform.position = pos;
            Physics.SyncTransforms(); //unity'e daha fazla zahmet etmek yani
            cc.detectCollisions = true;
            cc.enabled = true;

            Physics.autoSyncTransforms = false;
        }

        //
        data.position = pos;

        Debug.DrawRay(pos, Vector3.up * 15f, Color.red, 15f); //was there
        
        //teleport camera as well
        UpdateTPSCameraIfNeeded(true);

        //ragdoll fix
        dragParent.SetParent(null);
        dragParent.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

        this.InvokeIn(0.4f, () =>
        {
            dragParent.SetParent(null);
            dragParent.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        });
    }
    #endregion

    #region ICHARACTER IMPLEMENTATION
    public float YVelocity { get => Data.velocityY; set => Data.velocityY = value; }
    public Vector3 XZVelocity { get => Data.velocityXZ; set => Data.velocityXZ = value.WithoutYAxis(); }
    /// <summary>
    /// Filled and emptied by safe triggers; ClearSafeTriggers empties it on death and Teleport.
    /// </summary>
    public ICollection<SafeTrigger> SafeTriggers => _safeTriggers;
    private readonly HashSet<SafeTrigger> _safeTriggers = new();
    public Vector3 Forward => MathUtils.Direction(data.yaw);
    public Vector3 FeetPosition => Position;
    public Vector3 Position => transform.position;
    #endregion

    #region SANITY RELATED
    // less the number is, less paranoia u need
    public float SanityReachThreshold
    {
        get
        {
            if (!IsPlayingInstrument) return SANITY_ADD_REACH_THRESHOLD;
            return SANITY_ADD_REACH_THRESHOLD * 2.5f;
        }
    }
    public const float SANITY_ADD_REACH_THRESHOLD = 40f;
    public const float SANITY_ADD_INRANGE_NORMAL = 0.1f;
    public const float SANITY_ADD_INRANGE_INSTRUMENT_PLAYING = 2f;

    /// <summary>
    /// Gain from a player in range: +2 while they play an instrument, +0.1 if they are someone
    /// else. Another player playing gives 2.1; oneself not playing gives 0 and returns false.
    /// </summary>
    public bool ShouldAddSanity(PlayerController player, out float add)
    {
        add = 0f;

        if (player.IsPlayingInstrument)
        {
            add += SANITY_ADD_INRANGE_INSTRUMENT_PLAYING;
        }

        if(player != this)
        {
            add += SANITY_ADD_INRANGE_NORMAL;
        }

        return add > 0f;
    }
    #endregion

    private IEnumerator grabRoutine;

    public Zoomie ZoomieEating => _isBeingEaten.Value;

    /// <summary>
    /// Server only. Setting the same value does nothing; starting to be eaten is refused during the
    /// 4 s cooldown, clearing is always allowed, and either change restarts the cooldown before
    /// broadcasting.
    /// </summary>
    public bool SetZoomieEating(Zoomie value)
    {
        if (!NetworkServer.active) return false;
        if (_isBeingEaten.Value == value) return false;

        if (value != null && zoomieCooldown.InCooldown()) return false;

        //
        zoomieCooldown.SetCooldown(4f);
        _isBeingEaten.Value = value;
        SetZoomieEatingRpc(value, value != null ? value.transform.position : Vector3.zero);

        return true;
    }

    /// <summary>
    /// Every copy loops the eaten clip and places the zoomie at the server's position facing the
    /// player. The owner is moved 1 m in front of it, pinned with a locked constraint, zoomed to 50
    /// field of view, made to look at it 5° down, and can only interact with it. Clearing stops the
    /// sound and releases the owner.
    /// </summary>
    [ClientRpc]
    private void SetZoomieEatingRpc(Zoomie zoomie, Vector3 syncPosition)
    {
        if (zoomie != null)
        {
            itemSource.pitch = 1f;
            itemSource.clip = YozgatThink.ZoomieManager.getEatenClip;
            itemSource.Play();
            itemSource.loop = true;

            zoomie.transform.SetPositionAndRotation(syncPosition, Quaternion.LookRotation((Position - syncPosition).WithoutYAxis()));
        }
        else
        {
            itemSource.clip = null;
            itemSource.Stop();
            itemSource.loop = false;
        }
        
        //i will get kissed
        if (isLocalPlayer)
        {
            if (zoomie != null)
            {
                interaction.ForceInteractable = zoomie;
                InGameUI.Instance.ShowHint(UIHints.EToInteract);
                // The jumpscare sound plays halfway between the zoomie and a point twice the body
                // height above the player.
                AudioPooling.UseVfx().PlaySound((syncPosition + HeadHeight(2f)) * 0.5f, YozgatThink.ZoomieManager.jumpscareClip, 1f, 1f);
                transform.position = syncPosition + zoomie.transform.forward;
                SetConstraintCurrent();
                targetFov = 50f;
                CantSetConstraintNull = true;

                lastCameraEuler = (Quaternion.LookRotation((syncPosition - Position).WithoutYAxis()) * Quaternion.Euler(5f, 0f, 0f)).eulerAngles;
            }
            else
            {
                interaction.ForceInteractable = null;
                CantSetConstraintNull = false;
                SetConstraint(null);
            }
        }
    }

    /// <summary>
    /// Plays the jumpscare on every copy as a cutscene and ends it after JumpscareDuration; a dead
    /// local player sees this model during it.
    /// </summary>
    [ClientRpc]
    private void GetJumpscaredRpc(JumpscareKiller killer)
    {
        InCutscene = true;
        if (PlayerClient.Value.IsDead) modelRotationTransform.gameObject.SetActive(true);
        InChase = false;
        if (isLocalPlayer) killer.JumpscareAndGoBackToNormal();

        this.InvokeIn(killer.JumpscareDuration, () =>
        {
            InCutscene = false;
        });
    }

    /// <summary>
    /// Server only and ignored while dead or already in a cutscene. After KillTime it deals a
    /// silent decapitation of 150 damage, above full health, with backroomsDeMultiplier 1, which
    /// makes the backrooms chance 0.
    /// </summary>
    public void GetJumpscared(JumpscareKiller killer)
    {
        if (!NetworkServer.active || IsDead || InCutscene) return;
        InCutscene = true;
        GetJumpscaredRpc(killer);

        this.InvokeIn(killer.KillTime, () =>
        {
            var ctx = new DamageContext()
            {
                damage = 150, //u cant just bypass it without anomaly
                backroomsDeMultiplier = 1f,
                damageType = DamageType.Silent,
                deathType = DeathType.Decap,

                position = Position,
                force = 1f,
                normal = Vector3.up
            };
            TakeDamageOnServer(ctx);
        });

        this.InvokeIn(killer.JumpscareDuration, () =>
        {
            InCutscene = false;
        });
    }

    /// <summary>
    /// Owner only and only with camera effects enabled; the added angles are eased back to zero by
    /// Update.
    /// </summary>
    public void CameraPunch(float x, float y = 0f)
    {
        if (!isLocalPlayer || !SaveSocket.CurrentSave.settings.cameraEffects) return;

        cameraPunchTransform.localEulerAngles += new Vector3(x, y, 0f);
    }

    /// <summary>
    /// Owner only: stops an instrument in the hand of a living player.
    /// </summary>
    public void ForceStopInstrumental()
    {
        if (!IsMine) return;
        if (IsDead) return;

        if (interaction.CurrentItemInHand != null && interaction.CurrentItemInHand is InstrumentItem instrument)
        {
            Debug.Log("elimdeki enstrumani durdurmam lazim!!!");
            instrument.ForceStop();
        }
    }

    /// <summary>
    /// Sent to the owner. Horizontal velocity is the forward direction times power; the vertical
    /// part, raised to at least jumpHeight, is used as a jump height in the launch formula. Small
    /// players get 10 percent sideways and a tenth of the launch speed.
    /// </summary>
    [TargetRpc]
    private void GetBoxedTargetRpc(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        //calculate velocity
        var velocity = cameraForward * power;

        //make him jump higher
        velocity.y = Mathf.Max(config.jumpHeight,velocity.y);


        var multiplier = data.isSmall ? 0.1f : 1f;
        data.velocityXZ = velocity.WithoutYAxis() * multiplier;

        //custom smaller gravity
        data.velocityY = Mathf.Sqrt(Physics.gravity.y * -2f * multiplier * multiplier * velocity.y * config.gravityMultiplier);
        data.isGrounded = false;
        CameraPunch(power, 0f);
    }

    public void OnBoxedOnServer(Vector3 cameraPos, Vector3 cameraForward, float power)
    {
        GetBoxedTargetRpc(cameraPos, cameraForward,power);
    }

    #region VOICECHAT SECTION
    /// <summary>
    /// Voice filters currently affecting how this player is heard; the highest priority one is
    /// applied by VoiceFilterThink.
    /// </summary>
    private readonly HashSet<VoiceFilter> ActiveVoiceFilters = new();
    public event Action<VoicePlayback> OnPlaybackSpawnedOrDestroyed;
    /// <summary>
    /// Stores the voice components for this player, notifies listeners and refreshes proximity
    /// routing.
    /// </summary>
    public void OnVoiceComponentArrived(VoicePlayerState state,VoicePlayback playback)
    {
        voicestate = state;
        this.playback = playback;

        reverbFilter = playback.AudioSource.GetComponent<AudioReverbFilter>();
        highPassFilter = playback.AudioSource.GetComponent<AudioHighPassFilter>();
        audioOcclusion = playback.AudioSource.GetComponent<AudioOcclusion>();

        //
        OnPlaybackSpawnedOrDestroyed?.Invoke(playback);

        //
        ResetProximityChat();
    }
    public void AddVoiceFilter(VoiceFilter filter)
    {
        if (ActiveVoiceFilters.Add(filter)) VoiceFilterThink();
    }

    public void RemoveVoiceFilter(VoiceFilter filter)
    {
        if (ActiveVoiceFilters.Remove(filter)) VoiceFilterThink();
    }

    VoiceFilter currentFilter;

    /// <summary>
    /// Dead players get no filter. Otherwise the highest priority wins, and with &gt;= a later
    /// filter of equal priority replaces an earlier one; nothing is applied when the choice did not
    /// change.
    /// </summary>
    void VoiceFilterThink()
    {
        VoiceFilter highestPriorityFilter = null;
        Debug.Log("voice filter dusunuyor...");

        if (!IsDead)
        {
            foreach (var x in ActiveVoiceFilters)
            {
                if (highestPriorityFilter == null || x.priority >= highestPriorityFilter.priority)
                    highestPriorityFilter = x;
            }
        }

        //
        if (currentFilter == highestPriorityFilter) return;
        currentFilter = highestPriorityFilter;

        SetActiveFilter(currentFilter);
    }

    /// <summary>
    /// No filter restores the default hearing range, normal occlusion and a 10 Hz high-pass cutoff.
    /// A filter sets its own range and cutoff when given, plus its reverb preset. Small players
    /// hear at a tenth of the range.
    /// </summary>
    void SetActiveFilter(VoiceFilter filter)
    {
        if (playback == null) return;
        var mult = data.isSmall ? SMALL_MULTIPIER : 1f;

        if (filter == null)
        {
            playback.AudioSource.maxDistance = DEFAULT_HEAR_DISTANCE * mult;
            audioOcclusion.SetNormal();
            highPassFilter.cutoffFrequency = 10f;
            return;
        }

        playback.AudioSource.maxDistance = (filter.maxDistance.Enabled ? filter.maxDistance.Value : DEFAULT_HEAR_DISTANCE) * mult;
        reverbFilter.reverbPreset = filter.reverbPreset;
        highPassFilter.cutoffFrequency = filter.highPassValue.Enabled ? filter.highPassValue.Value : 10f;
    }

    /// <summary>
    /// Notifies listeners with null before dropping the playback reference; nothing happens if none
    /// is set.
    /// </summary>
    public void OnVoiceComponentLeft()
    {
        if (playback == null) return;

        OnPlaybackSpawnedOrDestroyed?.Invoke(null);
        playback = null;
    }
    #endregion

    /// <summary>
    /// Sends the push to the owner, who applies it.
    /// </summary>
    public void GetPushedByForceOnServer(Vector3 force, float? yVelocity = null, float? accelTime = null)
    {
        GetPushedByForceTargetRpc(force, yVelocity, accelTime);
    }

    [TargetRpc]
    void GetPushedByForceTargetRpc(Vector3 force, float? yVelocity, float? accelTime)
    {
        GetPushedByForceOnClient(force, yVelocity, accelTime);
    }

    /// <summary>
    /// Releases the constraint unless it is locked, then sets velocity directly and freezes it for
    /// accelTime seconds (0.5 by default) by forcing acceleration to 0, also blocking swimming.
    /// Unless dontJump, the player pops up with the given speed or a normal jump's speed.
    /// </summary>
    public void GetPushedByForceOnClient(Vector3 force, float? yVelocity = null, float? accelTime = null, bool dontJump = false)
    {
        if (!CantSetConstraintNull) SetConstraint(null);
        data.forcedAcceleration = 0f;
        data.forceNoSwim = true;

        //
        data.velocityXZ = force.WithoutYAxis();
        if (!dontJump)
        {
            data.velocityY = (yVelocity.HasValue) ? yVelocity.Value : Mathf.Sqrt(Physics.gravity.y * -2f * config.jumpHeight * config.gravityMultiplier); //custom smaller gravity
            data.isGrounded = false;
        }

        //
        var useAccelTime = (accelTime.HasValue) ? accelTime.Value : 0.5f;
        this.InvokeIn(useAccelTime, () =>
        {
            data.forcedAcceleration = null;
            data.forceNoSwim = false;
        });
    }

    public Transform Transform => transform;

    /// <summary>
    /// Casts a capsule matching the controller, from the feet up, along direction.
    /// </summary>
    public bool CapsuleCast(Vector3 direction, out RaycastHit hit, float maxDistance, LayerMask layerMask)
    {
        return Physics.CapsuleCast(Position + new Vector3(0f, cc.radius, 0f), Position + new Vector3(0f, cc.height - cc.radius, 0f), cc.radius, direction, out hit, maxDistance, layerMask, QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Only the owner handles the hit; others return true. Facing the boomerang within about 26°
    /// horizontally (dot at least 0.9) catches it and returns false. Otherwise the owner asks the
    /// server for 75 damage and is pushed 15 m/s away.
    /// </summary>
    public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
    {
        //hope this wont cause bug tho
        if (!isMine) return true;

        //if the boomerang is looking at me, try to pick it up
        var ray = GetRay();
        var dirFlat = ray.direction.WithoutYAxis().normalized;
        var directionToObject = (checkPosition - ray.origin).WithoutYAxis().normalized;

        if ( Vector3.Dot(dirFlat, directionToObject) >= 0.9f)
        {
            boomerang.GetComponent<ItemOnGround>().Interact(this);
            return false; //consume the boomerang
        }

        //
        var hittedDirection = (Position - checkPosition).WithoutYAxis().normalized;

        //was 400, but it is instakill on normal
        TakeDamagePleaseCmd(new DamageContext()
        {
            position = checkPosition,
            normal = hittedDirection,
            damage = 75,
            force = 5f,
            damageType = DamageType.Boomerang
        });
        GetPushedByForceOnClient(hittedDirection * 15f,null, null);

        CameraPunch(30f, 0f);
        return true;
    }

    /// <summary>
    /// The argument means restore; calling for the current size does nothing. The size flag flips
    /// first so the voice filter and audio group refresh see it. Shrinking scales to 0.1, thins the
    /// skin width and puts the held item away; restoring returns scale, skin width and model
    /// offset.
    /// </summary>
    public void Smallify(bool turnBackToNormal)
    {
        if (data.isSmall == !turnBackToNormal) return;
        data.isSmall = !turnBackToNormal;

        VoiceFilterThink();
        ResetAudioGroups();

        if (!turnBackToNormal)
        {
            // Camera distance is scaled only for the local player or the player the local client
            // is spectating.
            if(isMine || PlayerClient.Value.currentSpectatingIndex == SpectatorSystem.GetPlayerIndex(this))
            {
                TPSCamera.Instance.TargetDistanceMultiplier = SMALL_MULTIPIER;
            }

            //de-synced due to head bobbing thing
            interaction.SwitchItem(null);
            cc.skinWidth = 0.0001f;
            transform.localScale = Vector3.one * SMALL_MULTIPIER;
            anims.transform.localPosition = new Vector3(0, -0.011f, 0);
        }
        else
        {
            if (isMine || PlayerClient.Value.currentSpectatingIndex == SpectatorSystem.GetPlayerIndex(this))
            {
                TPSCamera.Instance.TargetDistanceMultiplier = 1f;
            }

            cc.skinWidth = 0.08f;
            transform.localScale = Vector3.one * 1f;
            anims.transform.localPosition = defaultAnimsPos;
        }
    }

    public bool CanBeSeenByClient { get; set; }
    public bool DisappearedOnClient { get; private set; } = false;
    /// <summary>
    /// Returns true only when the state changed; hiding moves the model 5000 units down instead of
    /// disabling it.
    /// </summary>
    public bool SetSanityDisappearance(bool state)
    {
        if (state == DisappearedOnClient) return false;

        DisappearedOnClient = state;
        disappearanceTransform.localPosition = state ? Vector3.down * 5000f : Vector3.zero;

        return true;
    }

    private Renderer[] playerModelRenderers;

    /// <summary>
    /// Hiding keeps shadow casting, so the first-person owner still sees its own shadow.
    /// </summary>
    public void SetPlayerModelVisible(bool state)
    {
        if (state)
        {
            foreach (var rd in playerModelRenderers)
            {
                rd.shadowCastingMode = ShadowCastingMode.On;
            }
        }
        else
        {
            foreach (var rd in playerModelRenderers)
            {
                rd.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            }
        }
    }

    //zoomie and grab
    //BEWARE THIS IS SERVER SIDE CODE
    public Optional<Zoomie> _isBeingEaten;
}
