/*
 * Drives the in-game heads-up display through a single scene-wide instance. Each frame, Update
 * turns Interact, Escape, Enter, ReadNote and Tab presses into actions on popups, notes, pause,
 * chat and the tab menu, then eases the sanity and presence effects toward targets set by other
 * code. Gameplay code calls the public methods to show interaction prompts, hints, objectives,
 * subtitles, charge and drill indicators, the damage overlay and death or spectate states. Start
 * hides the panels and subscribes to network, player, money, collectible, chat and controller
 * events, and OnDestroy unsubscribes from each of them. Any panel that needs the mouse calls
 * RecalculateCursorLock when it opens or closes, which also updates IsGamePaused.
 */
using System;
using System.Linq;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using System.Collections.Generic;
using DG.Tweening;


/// <summary>
/// The static helpers below read StaticInstance&lt;InGameUI&gt;.Instance and treat a null instance
/// as "no HUD loaded".
/// </summary>
public class InGameUI : StaticInstance<InGameUI>
{
    public static Action<float> FadeInOut;

    [SerializeField] private InventoryUI inventory;
    [SerializeField] private GameObject pauseMenu;
    [SerializeField] private GameObject returnToLobbyButton;
    [SerializeField] private GameObject ingameObject;
    [SerializeField] private GameObject spectateObject;
    [SerializeField] private GameObject isDeadObject;

    [Space]
    [SerializeField] private EscapePlayerUI escapePlayerPrefab;
    [SerializeField] private Transform escapePlayerParent;
    [SerializeField] private TMP_Text playerCountIndicatorText;
    /// <summary>
    /// Maps a joined player to their escape-list row. Only rows whose Initialize returned true are
    /// stored. Indexer assignment replaces any row already stored for the same player.
    /// </summary>
    private readonly Dictionary<PlayerController, EscapePlayerUI> escapePlayers = new();

    [Space]
    [SerializeField] private CanvasGroup healthCanvas;

    [Space]
    [SerializeField] private DeadPlayerVoiceUI deadPlayerPrefab;
    [SerializeField] private Transform deadPlayerParent;
    /// <summary>
    /// Maps each joined player to their dead-voice row. Unlike escape rows, these are stored
    /// without checking the result of Initialize.
    /// </summary>
    private readonly Dictionary<PlayerController, DeadPlayerVoiceUI> deadPlayers = new();

    [Space]
    [SerializeField] private GameObject chatMessageObject;
    [SerializeField] private Transform chatMessageParent;
    [SerializeField] private GameObject chatSendIndicatorObject;
    [SerializeField] private GameObject chatInformationObject;
    [SerializeField] private TMP_InputField chatSendField;
    /// <summary>
    /// Chat-open state is read from the send indicator's active flag. Opening and closing the chat
    /// field toggle that object, and RecalculateCursorLock reads this property, so the chat pauses
    /// the game while it is open.
    /// </summary>
    public bool IsChatFieldOpen => this.chatSendIndicatorObject.activeSelf;

    [Space]
    [SerializeField] private Button continueButton;

    /// <summary>
    /// Start captures these anchored positions before anything moves the prompts, so the reset
    /// methods can return a prompt that was following a world point.
    /// </summary>
    private Vector2 interactionDefaultPosition;
    private Vector2 lookableDefaultPosition;
    private RectTransform interactionRectTransform;
    private RectTransform lookableRectTransform;

    [Space]
    [SerializeField] private GameObject voiceRecordObject;

    [SerializeField] private TMP_Text interactionText;
    [SerializeField] private Image interactionImage;
    [SerializeField] private Animator interactionImageAnimator;
    [SerializeField] private Animator interactionAnimator;
    [SerializeField] private GameObject interactionObject;
    [SerializeField] private GameObject infoObject;
    [SerializeField] private GameObject lookableObject;
    [SerializeField] private TMP_Text infoText;
    [SerializeField] private AudioClip infoClip;
    [SerializeField] private GameObject waitingForOtherPlayersInGameObject;
    [SerializeField] private AudioClip waitingForOtherPlayersStartClip;
    [SerializeField] private AudioClip waitingForOtherPlayersCloseClip;
    [SerializeField] private AudioClip interactionItemPreviewClip;
    [SerializeField] private CanvasGroup interactionHoldCanvas;
    [SerializeField] private Image interactHoldFillImage;
    /// <summary>
    /// Indexed by casting an InteractionSprite value to int, so the array order must match the enum
    /// values.
    /// </summary>
    [SerializeField, LabeledArray(typeof(InteractionSprite))] private Sprite[] interactionSprites;
    [SerializeField] private Image interactionCollectImage;
    /// <summary>
    /// Each field holds a running coroutine so that a later call can stop it before starting a new
    /// one. Most of these coroutines set their field back to null when they finish.
    /// </summary>
    private IEnumerator interactionRoutine, fillInteractionRoutine, showInfoTextEnumerator, waitingForOtherPlayersRoutine;
    /// <summary>
    /// Makes the first ShowInteraction of this instance also show the interact hint, and only once.
    /// </summary>
    private bool hasReceivedInteractionHint;

    /// <summary>
    /// The tab-menu state last applied. Update calls ShowTabMenu only when the computed state
    /// differs from this, and the objective fades skip their auto-fade while it is true.
    /// </summary>
    private bool tabState;

    [Space]
    [Header("Paranoia")]
    [SerializeField] private CanvasGroup paranoiaCanvas;
    private IEnumerator paranoiaRoutine;

    [Space]
    [Header("Sanity")]
    [SerializeField] private CanvasGroup insanityGroup;
    [SerializeField] private GameObject aboutToDieDueToSanityObject;
    /// <summary>
    /// Easing rate for the insanity effect. Each frame the shown value moves Time.deltaTime * 2 of
    /// the remaining gap, about 3.3% per frame at 60 fps.
    /// </summary>
    [SerializeField] private float sanityLerp = 2f;
    [SerializeField] private Volume insanityVolume;

    [Space]
    [SerializeField] private Image insanityImage;
    [SerializeField] private Sprite[] insanitySprites;
    [SerializeField] private AudioClipMultiple insanitySpriteClips;
    [SerializeField] private AudioSource insanitySpriteSource;

    /// <summary>
    /// knownInsanity is the eased value that is actually displayed. targetInsanity is only written
    /// by SetSanity.
    /// </summary>
    private float knownInsanity, targetInsanity;

    [Space]
    [Header("Dexter Presence")]
    [SerializeField] private CanvasGroup dexterPresenceGroup;
    [SerializeField] private VolumeMultiplier dexterPreseneceVolume;
    [SerializeField] private float dexterPresenceVolumeLerp = 2f;
    [SerializeField] private Volume dexterPresenceVolume;
    /// <summary>
    /// Same known/target easing pattern as sanity, stepped by UpdateDexterPresenceWeight at
    /// dexterPresenceVolumeLerp.
    /// </summary>
    private float knownDexterPresence, targetDexterPresence;
    [SerializeField] private VolumeMultiple dexterClosingSource;

    [Space]
    [Header("Notes")]
    [SerializeField] private GameObject noteScreen;
    [SerializeField] private GameObject noteReadScreen;
    [SerializeField] private GameObject noteReadPrompt;
    [SerializeField] private TMP_Text noteReadText;
    [SerializeField] private Image noteImage;
    [SerializeField] private AudioClip noteOpenClip;
    [SerializeField] private AudioClip noteReadClip;

    [Space]
    [Header("Cinematic Skipping")]
    [SerializeField] private CanvasGroup skipGroup;
    [SerializeField] private Image skipImage;
    [SerializeField] private GameObject waitingOtherPlayersToSkipObject;
    [SerializeField] private Image skipPromptImage;
    [SerializeField] private Sprite skipPromptKeyboard;
    [SerializeField] private Sprite skipPromptController;
    private IEnumerator skipRoutine;

    [SerializeField] private Button inviteFriendsButton;

    [SerializeField] private AudioClip chatMessageClip;
    [SerializeField] private AudioClip chatToggleClip;

    [Space]
    [SerializeField] private Slider chargeSlider;
    [SerializeField] private Image chargeImage;
    /// <summary>
    /// Indexed by casting ChargeSliderType to int, so Default uses element 0 and MidWeighted uses
    /// element 1.
    /// </summary>
    [SerializeField, LabeledArray(typeof(ChargeSliderType))] private Sprite[] chargeSprites;

    [Space]
    [SerializeField] private AudioClip chargeStart;

    [Space]
    [Header("Ceilingwalker")]
    [SerializeField] private GameObject webbedUi;

    [Space]
    [Header("Drill")]
    [SerializeField] private GameObject drillObject;
    [SerializeField] private Image drillPlayerPrefab;
    [SerializeField] private Transform drillPlayerParent;
    [SerializeField] private Color drillActivePlayerColor = Color.white;
    [SerializeField] private Color drillInactivePlayerColor = Color.grey;

    [Space]
    [SerializeField] private AudioClip drillPushCountUpperClip;
    [SerializeField] private AudioClip drillPushCountLowerClip;
    [SerializeField] private AudioClip drillStartLookingClip;
    /// <summary>
    /// Previous pushing count, used to choose the rising or falling sound. It is reset to 0 when
    /// the interaction is hidden and on death.
    /// </summary>
    private int lastDrillPushingCount;

    /// <summary>
    /// Limits drill push sounds to at most one per second.
    /// </summary>
    private readonly Cooldown pushSoundCooldown = new();

    [Space]
    [Header("Backrooms")]
    [SerializeField] private AudioSource backroomsSource;
    [SerializeField] private Volume backroomsVolume;
    private IEnumerator backroomsRoutine;
    /// <summary>
    /// Handle returned by the ambience RegisterVolumeSetter in FallenToBackrooms. It is reset to -1
    /// after StopBeingInBackrooms unregisters it.
    /// </summary>
    private int ambienceVolumeIndex = -1;

    [Space]
    [Header("Tab Menu")]
    [SerializeField] private Animator tabMenuAnimator;
    [SerializeField] private TMP_Text tabMenuMoneyText;
    [SerializeField] private TMP_Text tabMenuSecretsText;
    private IEnumerator tabMenuRoutine;

    [Space]
    [Header("Money")]
    [SerializeField] private Transform moneyAdditionParent;
    [SerializeField] private GameObject moneyAdditionPrefab;

    [Space]
    [Header("Hints")]
    [SerializeField] private Animator hintAnimator;
    [SerializeField] private LocalizedTextUI hintText;
    [SerializeField] private Image hintPrompt;
    /// <summary>
    /// Indexed by casting UIHints to int. Each entry carries the text plus a keyboard sprite and a
    /// controller sprite.
    /// </summary>
    [SerializeField, LabeledArray(typeof(UIHints))] private UIHint[] hints;
    [SerializeField] private AudioClip hintClip;
    private IEnumerator hintRoutine;

    [Space]
    [Header("Subtitles")]
    [SerializeField] private Transform subtitlesParent;
    [SerializeField] private GameObject subtitlePrefab;

    [Space]
    [Header("Objectives")]
    [SerializeField] private Transform objectivesParent;
    [SerializeField] private GameObject objectivePrefab;
    [SerializeField] private CanvasGroup objectiveGroup;
    /// <summary>
    /// Objectives whose row has been spawned and not yet completed. CompleteObjective uses it to
    /// find a row, and ActivateObjective uses it to reorder rows by uiPriority.
    /// </summary>
    private readonly Dictionary<Objective, GameObject> activeObjectives = new();

    [SerializeField] private AudioClip objectiveStartClip;
    [SerializeField] private AudioClip objectiveCompleteClip;

    [Space]
    [Header("Spectate Player")]
    [SerializeField] private GameObject spectatePlayerObject;
    [SerializeField] private TMP_Text spectatePlayerText;

    [Space]
    [Header("Basketball")]
    [SerializeField] private Animator haveBallAnimator;

    [Space]
    [Header("Crosshair")]
    [SerializeField] private Animator crosshairAnimator;
    [SerializeField] private Animator hitMarker;
    /// <summary>
    /// Tracks the last SetCrosshairState value so HitMarker can be ignored while the crosshair is
    /// hidden.
    /// </summary>
    private bool crosshairIsShown;

    [Space]
    [Header("Snow Screen")]
    [SerializeField] private Animator snowScreenHeadshotAnimator;
    [SerializeField] private Animator snowScreenNormalAnimator;
    private IEnumerator snowScreenHeadhsotRoutine;

    /// <summary>
    /// Rewritten on every Update from GetButtonDown, so it is true only during the frame of the
    /// press.
    /// </summary>
    public static bool ClickedOnInteract { get; private set; }

    /// <summary>
    /// Animator state hashes are computed once and shared, including with other classes that
    /// cross-fade to In and Out.
    /// </summary>
    public readonly static int HASH_ANIM_IN = Animator.StringToHash("In");
    public readonly static int HASH_ANIM_OUT = Animator.StringToHash("Out");

    /// <summary>
    /// Written only by RecalculateCursorLock and by the reset in Start.
    /// </summary>
    public static bool IsGamePaused { get; private set; }

    public static bool TryGetInventory(out InventoryUI inv)
    {
        // Returns false both when no HUD instance exists and when the inventory reference is
        // unassigned. In both cases inv is null.
        if (StaticInstance<InGameUI>.Instance != null && StaticInstance<InGameUI>.Instance.inventory != null)
        {
            inv = StaticInstance<InGameUI>.Instance.inventory;
            return true;
        }

        inv = null;
        return false;
    }

    public static void RecalculateCursorLock()
    {
        // Starts unpaused and ORs in every reason to free the cursor. For example, with the pause
        // menu closed but a note open, state becomes true, so the cursor is unlocked and visible.
        var state = false;

        // With no HUD instance only the player and scene checks below count.
        if (StaticInstance<InGameUI>.Instance != null)
        {
            state |= StaticInstance<InGameUI>.Instance.pauseMenu.activeSelf;
            state |= StaticInstance<InGameUI>.Instance.noteScreen.activeSelf;
            state |= StaticInstance<InGameUI>.Instance.noteReadScreen.activeSelf;
            state |= StaticInstance<InGameUI>.Instance.IsChatFieldOpen;
        }

        // Having no enabled local player also counts as paused, so the cursor stays free until a
        // player exists.
        state |= !PlayerController.PlayerClient.Enabled;

        // While the menu or splash scene is loaded, the cursor stays unlocked whatever the panels
        // show.
        state |= SceneManager.GetSceneByName("MainMenu").IsValid();
        state |= SceneManager.GetSceneByName("SplashScreen").IsValid();

        IsGamePaused = state;

        // Cursor lock and visibility always follow the combined flag together.
        Cursor.lockState = IsGamePaused ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = IsGamePaused;
    }

    private void Start()
    {
        // Default positions are captured before any call can move the prompts.
        interactionRectTransform = (RectTransform)interactionObject.transform;
        interactionDefaultPosition = interactionRectTransform.anchoredPosition;

        lookableRectTransform = (RectTransform)lookableObject.transform;
        lookableDefaultPosition = lookableRectTransform.anchoredPosition;

        lookableObject.SetActive(false);

        insanityImage.enabled = false;

        // Health 100 gives overlay alpha 1 - 100/100 = 0, so the damage overlay starts hidden.
        SetHealth(100, false);

        paranoiaCanvas.alpha = 0f;

        skipGroup.alpha = 0f;

        interactionObject.SetActive(false);
        interactionImage.enabled = false;

        waitingForOtherPlayersInGameObject.SetActive(false);
        waitingOtherPlayersToSkipObject.SetActive(false);

        noteScreen.SetActive(false);
        noteReadScreen.SetActive(false);
        SetIsWebbed(false);

        IsGamePaused = false;
        // Also runs RecalculateCursorLock, which sets the initial cursor state from the freshly
        // hidden panels.
        SetPauseStatus(false);

        // Starts the 0.25 s DisableInteraction coroutine, which resets the collect sprite and
        // hides the prompt object.
        StopShowingInteraction();

        interactHoldFillImage.fillAmount = 0f;
        interactionHoldCanvas.alpha = 0f;

        // An empty ad text means there is no ad, so CloseNoteScreen and ReadNote fall back to
        // normal note behaviour.
        this.targetAdText = string.Empty;
        this.noteReadPrompt.SetActive(false);

        this.spectatePlayerObject.SetActive(false);

        this.haveBallAnimator.gameObject.SetActive(false);

        // The crosshair is hidden through its CanvasGroup alpha, and its animator state is left
        // untouched.
        this.crosshairAnimator.GetComponent<CanvasGroup>().alpha = 0f;

        this.drillObject.SetActive(false);

        this.tabMenuAnimator.gameObject.SetActive(false);

        this.objectiveGroup.alpha = 0f;

        ShowChargeSlider(false);

        SetVoiceChat(false);

        this.infoObject.SetActive(false);

        this.hintAnimator.gameObject.SetActive(false);

        this.returnToLobbyButton.SetActive(false);

        // Events wrapped with SubscribeToEvent and plain C# events are both used here, and
        // OnDestroy undoes each one with the matching call.
        MultiplayerNetworkManager.OnServerStart.SubscribeToEvent(OnServerStart);
        MultiplayerNetworkManager.OnServerStop += OnServerStop;
        PlayerController.OnPlayerClientSet.SubscribeToEvent(OnClientSet);
        PlayerController.OnPlayerJoined += PlayerController_OnPlayerJoined;
        PlayerController.OnPlayerLeft += PlayerController_OnPlayerLeft;
        PlayerController.OnPlayerClientDestroyed += PlayerController_OnPlayerClientDestroyed;

        WorldServer.OnMoneyChanged.SubscribeToEvent(OnMoneyChanged);
        WorldServer.OnCollectiblesChanged.SubscribeToEvent(OnCollectiblesChanged);

        ChatSystem.OnChatMessageReceived += OnChatMessageReceived;

        this.chatSendIndicatorObject.SetActive(false);
        this.chatInformationObject.SetActive(false);

        // Registers a silent volume setter on the closing source. DexterComingState later writes
        // slot 0 of that same source.
        StartDexterPresence();

        ControllerDetector.OnControllerTypeChanged.SubscribeToEvent(ControllerDetector_OnControllerTypeChanged);
    }

    private void OnDestroy()
    {
        // These events are static, so unsubscribing stops them from calling into this destroyed
        // object.
        MultiplayerNetworkManager.OnServerStart.UnsubscribeToEvent(OnServerStart);
        MultiplayerNetworkManager.OnServerStop -= OnServerStop;
        PlayerController.OnPlayerClientSet.UnsubscribeToEvent(OnClientSet);
        PlayerController.OnPlayerJoined -= PlayerController_OnPlayerJoined;
        PlayerController.OnPlayerLeft -= PlayerController_OnPlayerLeft;
        PlayerController.OnPlayerClientDestroyed -= PlayerController_OnPlayerClientDestroyed;

        WorldServer.OnMoneyChanged.UnsubscribeToEvent(OnMoneyChanged);
        WorldServer.OnCollectiblesChanged.UnsubscribeToEvent(OnCollectiblesChanged);

        ChatSystem.OnChatMessageReceived -= OnChatMessageReceived;

        ControllerDetector.OnControllerTypeChanged.UnsubscribeToEvent(ControllerDetector_OnControllerTypeChanged);
    }

    private void OnServerStart()
    {
        // The return-to-lobby button is visible only between server start and server stop on this
        // process.
        this.returnToLobbyButton.SetActive(true);
    }

    private void OnServerStop()
    {
        this.returnToLobbyButton.SetActive(false);
    }

    public void SetPauseStatus(bool state)
    {
        pauseMenu.SetActive(state);

        // With a controller there is no pointer, so focus is placed on the continue button to
        // allow navigation.
        if (state && ControllerDetector.IsUsingController)
            continueButton.Select();

        RecalculateCursorLock();
    }

    public void SetGame(bool inGame)
    {
        ingameObject.SetActive(inGame);
    }

    /// <summary>
    /// ShowNoteOnScreen refuses to run while this cooldown is active, and both opening and closing
    /// a note set it to 0.5 s. A note therefore cannot be reopened within half a second of being
    /// shown or closed.
    /// </summary>
    public readonly Cooldown generalInteractionCooldownFix = new Cooldown();

    private void Update()
    {
        // Only one of Interact, Escape, Enter and ReadNote is handled per frame, in that order. If
        // Interact and Escape are pressed on the same frame, only Interact is processed.
        ClickedOnInteract = Input.GetButtonDown("Interact");
        if (ClickedOnInteract)
        {
            CalculateInteract();
        }
        else if (Input.GetButtonDown("Escape"))
        {
            CalculateEscape();
        }
        else if (Input.GetButtonDown("Enter"))
        {
            CalculateEnter();
        }
        else if (Input.GetButtonDown("ReadNote"))
        {
            // ReadNote acts only while a note or the read prompt is visible.
            if (noteReadPrompt.activeSelf || noteScreen.activeSelf)
            {
                // Sets the static flag on this press; no code in this class clears it.
                SkipJumpThisFrame = true;

                // When an ad text is pending, it replaces the read-screen body before the toggle,
                // so the read screen shows the ad rather than the last note.
                if (this.targetAdText != string.Empty)
                {
                    this.noteReadText.horizontalAlignment = HorizontalAlignmentOptions.Center;
                    this.noteReadText.verticalAlignment = VerticalAlignmentOptions.Middle;

                    FontManager.ApplyGameFontToCurrent(this.noteReadText);
                    this.noteReadText.text = this.targetAdText;
                }

                // Toggles the full-text screen, so repeated ReadNote presses open and close it.
                noteReadScreen.SetActive(!noteReadScreen.activeSelf);

                if (noteReadScreen.activeSelf)
                    InitUI.PlayUISFX(noteReadClip);

                RecalculateCursorLock();
            }
        }

        // The tab menu shows only while Tab is held and nothing else has focus. For example, if
        // chat opens while Tab is held, the value turns false and the menu closes.
        var tabState = !IsGamePaused && !this.IsChatFieldOpen && !noteScreen.activeSelf && Input.GetButton("Tab");
        // Comparing against the stored state means ShowTabMenu runs once per change, not on every
        // frame Tab is held.
        if (this.tabState != tabState)
        {
            ShowTabMenu(tabState);
        }

        // Both easing steps run every frame, including while paused.
        UpdateSanity();
        UpdateDexterPresenceWeight();
    }

    /// <summary>
    /// It can be interacted with an item ONLY when it's not on the note screen.
    /// </summary>
    private void CalculateInteract()
    {
        // While a note is open, Interact only closes it. Otherwise this method does nothing.
        if (noteScreen.activeSelf)
        {
            CloseNoteScreen();
            return;
        }
    }

    private void CalculateEscape()
    {
        // Close any active popups
        if (InitUI.PopupManager.GetPopupCount > 0)
        {
            // Escape answers "No" on the first popup only. Further popups need further presses.
            InitUI.PopupManager.GetPopup(0).ClickNo_Btn();
            return;
        }

        if (StaticInstance<InitUI>.Instance.IsSettingsOpen)
        {
            StaticInstance<InitUI>.Instance.CloseSettings_Btn();
            return;
        }

        if (noteReadScreen.activeSelf)
        {
            noteReadScreen.SetActive(false);
            RecalculateCursorLock();
            return;
        }
        else if (noteScreen.activeSelf)
        {
            CloseNoteScreen();
            return;
        }
        else if (PlayerController.PlayerClient.Enabled && PlayerController.PlayerClient.Value.ConstraintClient.Enabled && !PlayerController.PlayerClient.Value.CantSetConstraintNull)
        {
            PlayerController.PlayerClient.Value.SetConstraint(null);
            return;
        }
        else if (IsChatFieldOpen)
        {
            this.CloseChatSendField();
            return;
        }

        // Pause toggles only outside the menu and splash scenes. SetPauseStatus then recalculates
        // the cursor lock.
        if (!SceneManager.GetSceneByName("MainMenu").IsValid() && !SceneManager.GetSceneByName("SplashScreen").IsValid())
            SetPauseStatus(!pauseMenu.activeSelf);
    }

    private void CalculateEnter()
    {
        // Close any active popups
        if (InitUI.PopupManager.GetPopupCount > 0)
        {
            InitUI.PopupManager.GetPopup(0).ClickYes_Btn();
            return;
        }

        if (noteScreen.activeSelf)
        {
            CloseNoteScreen();
            return;
        }

        // With the chat field open, Enter sends its text. With it closed, Enter opens it, so two
        // presses open and then send.
        if (IsChatFieldOpen)
        {
            this.SendChat_Btn();
            return;
        }

        // Chat cannot be opened from the menu or splash scene.
        if (SceneManager.GetSceneByName("MainMenu").IsValid() || SceneManager.GetSceneByName("SplashScreen").IsValid())
            return;

        OpenChatSendField();
    }

    public void SetVoiceChat(bool isRecording)
    {
        // The recording indicator stays hidden while the dead-state object is active, even if
        // voice is being recorded.
        voiceRecordObject.SetActive(isRecording && !isDeadObject.activeSelf);
    }

    private void OnClientSet(PlayerController controller)
    {
    }

    private void PlayerController_OnPlayerClientDestroyed()
    {
        // When the local player object is destroyed, the note screen and any interaction prompt
        // are cleared.
        noteScreen.SetActive(false);
        StopShowingInteraction();
    }


    private void PlayerController_OnPlayerJoined(PlayerController ply)
    {
        SpawnEscapePlayer(ply);
        SpawnDeadPlayer(ply);
        UpdatePlayerCountText();

        // Each joined player adds one drill icon, which starts inactive. Icons are not linked to
        // players; only their count matters to UpdateDrillPlayersPushingCount.
        Instantiate(this.drillPlayerPrefab, this.drillPlayerParent).color = this.drillInactivePlayerColor;
    }

    private void PlayerController_OnPlayerLeft(PlayerController ply)
    {
        DestroyEscapePlayer(ply);
        DestroyDeadPlayer(ply);
        UpdatePlayerCountText();

        // A leaving player removes the last drill icon. DestroyImmediate drops childCount at once,
        // so a join or leave later in the same frame sees the correct count.
        DestroyImmediate(this.drillPlayerParent.GetChild(this.drillPlayerParent.childCount - 1).gameObject);
    }

    private void UpdatePlayerCountText()
    {
        // For example, 3 players with maxConnections 4 shows "(3/4)".
        TryUtils.Try(() =>
        {
            playerCountIndicatorText.text = $"({PlayerController.AllPlayers.Count}/{Mirror.NetworkManager.singleton.maxConnections})";
        });
    }

    /*-------------------------------------------------*/
    public void ShowInteraction(LocalizedString? str = null)
    {
        // The first prompt shown by this instance also shows the interact hint.
        if (!hasReceivedInteractionHint)
        {
            this.hasReceivedInteractionHint = true;
            ShowHint(UIHints.EToInteract);
        }

        // Stops a pending DisableInteraction, so a prompt shown within 0.25 s of
        // StopShowingInteraction is not hidden by the older coroutine.
        if (interactionRoutine != null)
            StopCoroutine(interactionRoutine);

        interactionObject.SetActive(true);

        FontManager.ApplyGameFontToCurrent(this.interactionText);
        // A null string gives an empty label, for a prompt that shows only the icon.
        interactionText.text = str != null ? str.Value.SimpleLocalize() : string.Empty;

        this.interactionAnimator.CrossFadeInFixedTime(HASH_ANIM_IN, 0f, 0);
    }

    public void ShowInteractionWithItemIcon(AllItems item)
    {
        // The item enum value is cast to a byte id for the item lookup.
        ShowInteractionWithIcon(GameData.FindItem((byte)item).itemIcon);
    }

    public void ShowInteractionWithIcon(Sprite sprite)
    {
        InitUI.PlayUISFX(interactionItemPreviewClip);

        interactionImage.sprite = sprite;
        interactionImage.enabled = true;
        this.interactionImageAnimator.CrossFadeInFixedTime(HASH_ANIM_IN, 0f, 0);
    }

    public void StopShowingInteraction()
    {
        // Hiding the interaction also hides the drill panel and resets its pushing count and the
        // hold fill, so the next prompt starts clean.
        lastDrillPushingCount = 0;
        drillObject.SetActive(false);
        interactHoldFillImage.fillAmount = 0f;

        if (interactionRoutine != null)
            StopCoroutine(interactionRoutine);

        interactionAnimator.CrossFadeInFixedTime(HASH_ANIM_OUT, 0f, 0);

        // The icon plays its Out animation only if it was showing.
        if (interactionImage.enabled)
        {
            interactionImageAnimator.CrossFadeInFixedTime(HASH_ANIM_OUT, 0f, 0);
        }

        interactionRoutine = DisableInteraction();
        StartCoroutine(interactionRoutine);
    }

    /// <summary>
    /// Waits 0.25 s for the Out animations, then deactivates the prompt and resets the collect
    /// sprite to Normal. ShowInteraction stops it if called before it finishes.
    /// </summary>
    private IEnumerator DisableInteraction()
    {
        yield return new WaitForSeconds(0.25f);

        UpdateInteractionSprite(InteractionSprite.Normal);
        interactionObject.SetActive(false);
        interactionImage.enabled = false;

        interactionRoutine = null;
    }

    public void ResetInteractionPosition()
    {
        interactionRectTransform.anchoredPosition = interactionDefaultPosition;
    }

    public void ChangeInteractionPosition(Vector3 pos)
    {
        if (CameraBasics.Current == null)
            return;

        // The prompt follows a world point converted to screen space.
        var screenPos = CameraBasics.Current.WorldToScreenPoint(pos);

        // A negative z means the point is behind the camera. In that case the prompt returns to
        // its default anchor instead of being projected.
        if (screenPos.z < 0f)
        {
            ResetInteractionPosition();
            return;
        }

        interactionRectTransform.position = screenPos;
    }

    public void UpdateFillInteraction(float value)
    {
        // Expected range is 0..1, the image fill fraction.
        interactHoldFillImage.fillAmount = value;
    }

    public void UpdateInteractionSprite(InteractionSprite sprite)
    {
        // No range check is done, so the enum value must have a matching sprite.
        interactionCollectImage.sprite = interactionSprites[(int)sprite];
    }

    public void ShowLookable()
    {
        lookableObject.SetActive(true);
    }

    public void StopShowingLookable()
    {
        lookableObject.SetActive(false);
    }

    /// <summary>
    /// Same behind-camera handling as ChangeInteractionPosition, applied to the lookable marker.
    /// </summary>
    public void ChangeLookablePosition(Vector3 pos)
    {
        if (CameraBasics.Current == null)
            return;

        var screenPos = CameraBasics.Current.WorldToScreenPoint(pos);

        if (screenPos.z < 0f)
        {
            ResetLookablePosition();
            return;
        }

        lookableRectTransform.position = screenPos;
    }

    public void ResetLookablePosition()
    {
        lookableRectTransform.anchoredPosition = lookableDefaultPosition;
    }


    /// <summary>
    /// Fades the hold canvas in or out over 0.2 s. Each call restarts from a fixed start (0 when
    /// showing, 1 when hiding), not from the current alpha, and resets the fill to 0.
    /// </summary>
    public void FillInteractionState(bool state)
    {
        if (fillInteractionRoutine != null)
            StopCoroutine(fillInteractionRoutine);

        fillInteractionRoutine = FillInteractionStateCoroutine();
        StartCoroutine(fillInteractionRoutine);

        interactHoldFillImage.fillAmount = 0f;

        IEnumerator FillInteractionStateCoroutine()
        {
            var timePassed = 0f;

            while (timePassed < 1f)
            {
                // Dividing by 0.2 makes the value reach 1 after 0.2 s, about 12 frames at 60 fps.
                timePassed += Time.deltaTime / 0.2f;

                interactionHoldCanvas.alpha = state ? timePassed : 1f - timePassed;

                yield return null;
            }

            // Sets the exact end alpha, since the last step can overshoot 1.
            interactionHoldCanvas.alpha = state ? 1 : 0;
        }
    }

    public void StartShakingInteraction()
    {
        // DOTween shake lasting 15 s, with strength 50 on the vertical axis only, vibrato 1,
        // randomness 0, no snapping and fade-out enabled.
        interactionObject.transform.DOShakePosition(15, Vector3.up * 50, 1, 0f, false, true, ShakeRandomnessMode.Harmonic)
            .SetEase(Ease.InOutCubic);
    }

    public void StopShakingInteraction()
    {
        // Completing the tweens jumps the shake to its end. With fade-out enabled, that is the
        // rest position.
        interactionObject.transform.DOComplete();
    }

    public void ShowInfoText(LocalizedString str)
    {
        // While a message is showing, later messages are dropped rather than queued until the 3 s
        // display ends.
        if (showInfoTextEnumerator != null)
            return;

        showInfoTextEnumerator = CoroutineShowInfoText();
        StartCoroutine(CoroutineShowInfoText());


        IEnumerator CoroutineShowInfoText()
        {
            InitUI.PlayUISFX(infoClip);

            infoObject.SetActive(true);

            FontManager.ApplyGameFontToCurrent(this.infoText);
            infoText.text = str.SimpleLocalize();

            yield return new WaitForSeconds(3f);

            infoText.text = string.Empty;
            infoObject.SetActive(false);

            // Clearing the field at the end is what allows the next message to be shown.
            showInfoTextEnumerator = null;
        }
    }

    public void WaitingForOtherPlayersState(bool activated)
    {
        // Stops a pending hide, so a panel re-shown within 0.83 s of closing is not deactivated by
        // the old coroutine.
        if (waitingForOtherPlayersRoutine != null)
            StopCoroutine(waitingForOtherPlayersRoutine);

        if (!activated)
        {
            var anim = waitingForOtherPlayersInGameObject.GetComponent<Animator>();
            anim.CrossFadeInFixedTime(HASH_ANIM_OUT, 0f, 0);

            InitUI.PlayUISFX(waitingForOtherPlayersCloseClip);

            waitingForOtherPlayersRoutine = DisableRoutine();
            StartCoroutine(waitingForOtherPlayersRoutine);

            IEnumerator DisableRoutine()
            {
                // 0.83 s gives the Out animation time to play before the object is deactivated.
                yield return new WaitForSeconds(0.83f);

                waitingForOtherPlayersInGameObject.SetActive(false);
            }

            return;
        }

        waitingForOtherPlayersInGameObject.SetActive(true);

        var anim2 = waitingForOtherPlayersInGameObject.GetComponent<Animator>();
        anim2.CrossFadeInFixedTime(HASH_ANIM_IN, 0f, 0);

        InitUI.PlayUISFX(waitingForOtherPlayersStartClip);
    }

    private void SpawnEscapePlayer(PlayerController player)
    {
        var escapeUi = Instantiate(escapePlayerPrefab, escapePlayerParent);
        // Only rows whose Initialize succeeds are tracked in escapePlayers.
        if (!escapeUi.Initialize(player))
            return;

        escapePlayers[player] = escapeUi;
    }

    private void DestroyEscapePlayer(PlayerController player)
    {
        // Remove returns false for an untracked player, so leaving without a stored row does
        // nothing.
        if (escapePlayers.Remove(player, out var escapeUI))
        {
            Destroy(escapeUI.gameObject);
        }
    }

    private void SpawnDeadPlayer(PlayerController player)
    {
        var deadUI = Instantiate(deadPlayerPrefab, deadPlayerParent);
        deadUI.Initialize(player);

        deadPlayers[player] = deadUI;
    }

    private void DestroyDeadPlayer(PlayerController player)
    {
        if (deadPlayers.Remove(player, out var deadUI))
        {
            Destroy(deadUI.gameObject);
        }
    }

    /*-------------------------------------------------*/
    public void SetHealth(int health, bool lerp)
    {
        // Kills any running fade first, so an older tween cannot overwrite the new value.
        this.healthCanvas.DOKill();

        // Health 0 hides the overlay entirely instead of making it fully opaque.
        if (health == 0)
        {
            this.healthCanvas.alpha = 0;
            return;
        }

        // Overlay opacity is 1 - health/100: health 75 gives 0.25, and health 40 gives 0.6. With
        // lerp the change fades over 0.5 s.
        if (lerp)
            this.healthCanvas.DOFade(1f - health / 100f, 0.5f);
        else
            this.healthCanvas.alpha = 1f - health / 100f;
    }

    public void SetIsSpectating(bool state)
    {
        // The spectate view and the in-game view are mutually exclusive.
        spectateObject.SetActive(state);
        ingameObject.SetActive(!state);

        if (!state)
        {
            this.snowScreenHeadshotAnimator.gameObject.SetActive(false);

            // Force snowscreen to be in idle status
            this.snowScreenNormalAnimator.Play(HASH_ANIM_IN, 0, 1f);
            // Update(0f) applies the pose set by Play at normalized time 1 right away instead of
            // on the next animator tick.
            this.snowScreenNormalAnimator.Update(0f);
        }
    }

    public void SetIsDead(bool state)
    {
        // The dead view and the in-game view are mutually exclusive.
        isDeadObject.SetActive(state);
        ingameObject.SetActive(!state);

        if (state)
        {
            this.lastDrillPushingCount = 0;

            this.aboutToDieDueToSanityObject.SetActive(false);
            // Backrooms audio and effects are stopped 15 s after death rather than immediately.
            TryUtils.InvokeIn(this, 15f, StopBeingInBackrooms);

            this.waitingForOtherPlayersInGameObject.SetActive(false);

            this.spectatePlayerText.text = string.Empty;
            this.spectatePlayerObject.SetActive(true);

            // Closing the note also recalculates the cursor lock.
            this.CloseNoteScreen();
        }
        else
        {
            // On revival, the insanity target returns to 0 and the effect eases out through
            // UpdateSanity.
            SetSanity(0f);

            this.haveBallAnimator.gameObject.SetActive(false);

            this.spectatePlayerObject.SetActive(false);

            // On revival, the backrooms effect stops at once rather than after the 15 s delay.
            StopBeingInBackrooms();
        }
    }


    /*-------------------------------------------------*/
    public void SetParanoia(float value)
    {
        // Restarting from the current alpha avoids a jump when paranoia changes mid-fade.
        if (paranoiaRoutine != null)
            StopCoroutine(paranoiaRoutine);

        paranoiaRoutine = CoroutineSetParanoia();
        StartCoroutine(paranoiaRoutine);

        IEnumerator CoroutineSetParanoia()
        {
            var start = paranoiaCanvas.alpha;
            // Paranoia is scaled to at most a fifth of full opacity: value 1 gives alpha 0.2, and
            // 0.5 gives 0.1.
            var target = value * .2f;

            var timePassed = 0f;

            while (timePassed < 1f)
            {
                // The fade takes 0.65 s.
                timePassed += Time.deltaTime / 0.65f;

                paranoiaCanvas.alpha = Mathf.Lerp(start, target, timePassed);

                yield return null;
            }

            paranoiaCanvas.alpha = target;
            paranoiaRoutine = null;
        }
    }

    /*-------------------------------------------------*/
    public void SetSanity(float sanityNormalized)
    {
        // Only sets the target. UpdateSanity eases the shown value toward it every frame.
        this.targetInsanity = sanityNormalized;
    }

    private void UpdateSanity()
    {
        // Mathf.Lerp clamps t to 0..1. For example, from 0 toward 1 with deltaTime 0.016 and lerp
        // 2, the first frame gives 0.032; a frame longer than 0.5 s snaps straight to the target.
        this.knownInsanity = Mathf.Lerp(this.knownInsanity, this.targetInsanity, Time.deltaTime * this.sanityLerp);

        this.insanityGroup.alpha = this.knownInsanity;
        // The same eased value drives both the overlay alpha and the post-process volume weight.
        this.insanityVolume.weight = this.knownInsanity;
    }

    public void IAmAboutToDieDueToSanity()
    {
        // The warning is hidden again by SetIsDead(true) and by FallenToBackrooms, not here.
        this.aboutToDieDueToSanityObject.SetActive(true);
    }

    /*-------------------------------------------------*/
    public void ShowInsanityObject()
    {
        // Shows one random insanity sprite with a sound for 0.1 s, then hides the image.
        StartCoroutine(CoroutineShowInsanityObject());

        IEnumerator CoroutineShowInsanityObject()
        {
            this.insanityImage.enabled = true;

            this.insanitySpriteClips.PlayOneShot(this.insanitySpriteSource);
            // Random.Range with ints excludes the upper bound, so every index from 0 to Length-1
            // can be picked.
            yield return StartCoroutine(ShowInsanityJumpscare(UnityEngine.Random.Range(0, this.insanitySprites.Length)));

            this.insanityImage.enabled = false;
        }
    }

    /// <summary>
    /// One cached WaitForSeconds is reused by every jumpscare to avoid an allocation per sprite.
    /// </summary>
    private static readonly WaitForSeconds zeroOneWaiter = new WaitForSeconds(0.1f);

    /// <summary>
    /// Swaps the sprite, then waits 0.1 s. Enabling the image is left to the caller, which must run
    /// this as a coroutine.
    /// </summary>
    public IEnumerator ShowInsanityJumpscare(int index)
    {
        this.insanityImage.sprite = insanitySprites[index];

        yield return zeroOneWaiter;
    }
    
    /*-------------------------------------------------*/
    private void StartDexterPresence()
    {
        // Registers the closing sound at zero volume when the HUD starts.
        dexterClosingSource.RegisterVolumeSetterInstant(0f);
    }
    
    public void SetDexterPresenceWeight(float dexterPresence)
    {
        // Only sets the target. UpdateDexterPresenceWeight eases toward it every frame.
        this.targetDexterPresence = dexterPresence;
    }

    private void UpdateDexterPresenceWeight()
    {
        // One eased value drives the audio multiplier, the overlay alpha and the post-process
        // weight together.
        this.knownDexterPresence = Mathf.Lerp(this.knownDexterPresence, this.targetDexterPresence, Time.deltaTime * this.dexterPresenceVolumeLerp);
        this.dexterPreseneceVolume.Volume = this.knownDexterPresence;
        this.dexterPresenceGroup.alpha = this.knownDexterPresence;
        this.dexterPresenceVolume.weight = this.knownDexterPresence;
    }

    public void DexterComingState(bool isComing)
    {
        // Sets the closing sound's slot 0 to full volume or to silence.
        dexterClosingSource.SetVolume(0, isComing ? 1f : 0f);
    }

    /*-------------------------------------------------*/

    public static bool SkipJumpThisFrame { get; set; }

    public void ShowNoteOnScreen(LocalizedString translation, Sprite note)
    {
        // Ignored within 0.5 s of a note being opened or closed.
        if (generalInteractionCooldownFix.InCooldown())
            return;

        InitUI.PlayUISFX(noteOpenClip);

        // Alignment and font are reset because the ad path in Update writes into the same text
        // component.
        this.noteReadText.horizontalAlignment = HorizontalAlignmentOptions.Center;
        this.noteReadText.verticalAlignment = VerticalAlignmentOptions.Middle;

        FontManager.ApplyGameFontToCurrent(this.noteReadText);
        noteReadText.text = translation.SimpleLocalize();

        // The note image and the read prompt are shown, and the full-text screen stays closed
        // until ReadNote is pressed.
        noteScreen.SetActive(true);
        noteReadPrompt.SetActive(true);

        noteImage.sprite = note;

        noteReadScreen.SetActive(false);

        // Starts the 0.5 s window that blocks another note from opening immediately.
        generalInteractionCooldownFix.SetCooldown(0.5f);

        InGameUI.RecalculateCursorLock();
    }

    public void CloseNoteScreen()
    {
        generalInteractionCooldownFix.SetCooldown(0.5f);

        noteScreen.SetActive(false);
        noteReadScreen.SetActive(false);

        // If an ad text is pending, the read prompt stays visible so ReadNote can still show the
        // ad after the note closes.
        if (this.targetAdText == string.Empty)
            this.noteReadPrompt.SetActive(false);

        InGameUI.RecalculateCursorLock();
    }

    public void SetSkipPercentage(float percentage)
    {
        // The value is the fill fraction of the skip circle.
        this.skipImage.fillAmount = percentage;

        // Controls how the circle is shown
        if (percentage == 1f)
        {
            this.waitingOtherPlayersToSkipObject.SetActive(true);
            this.skipGroup.alpha = 0f;
        }
        else
        {
            this.waitingOtherPlayersToSkipObject.SetActive(false);

            // Show Percentage
            if (percentage > 0f)
            {
                this.skipGroup.alpha = 1f;

                if (this.skipRoutine != null)
                {
                    StopCoroutine(this.skipRoutine);
                    this.skipRoutine = null;
                }
            }
            else
            {
                // At 0, a visible circle fades out once. For example, holding to 0.4 then
                // releasing leaves it visible for 1 s, after which it fades over 0.2 s.
                if (this.skipGroup.alpha > 0f && this.skipRoutine == null)
                {
                    this.skipRoutine = ShowSkipPercentage();
                    StartCoroutine(this.skipRoutine);
                }
            }
        }
    }

    private IEnumerator ShowSkipPercentage()
    {
        // Waits 1 s, then fades the circle out over 0.2 s. SetSkipPercentage cancels it if
        // progress resumes.
        yield return new WaitForSeconds(1f);

        var timePassed = 0f;

        while (timePassed < 1f)
        {
            // Alpha is set before the step, so the first frame of the fade is still fully visible.
            this.skipGroup.alpha = 1f - timePassed;

            timePassed += Time.deltaTime / 0.2f;

            yield return null;
        }

        this.skipGroup.alpha = 0f;
        this.skipRoutine = null;
    }

    public void SetFriendsInvitable(bool state)
    {
        this.inviteFriendsButton.interactable = state;
    }

    private void OpenChatSendField()
    {
        // Activating the indicator is what makes IsChatFieldOpen true.
        this.chatSendIndicatorObject.SetActive(true);
        this.chatInformationObject.SetActive(true);

        this.chatSendField.text = string.Empty;
        // Select followed by ActivateInputField gives the field keyboard focus so typing starts
        // right away.
        this.chatSendField.Select();
        this.chatSendField.ActivateInputField();

        InitUI.PlayUISFX(this.chatToggleClip);

        // The chat field now counts as paused, so the cursor is unlocked.
        RecalculateCursorLock();
    }

    public void CloseChatSendField()
    {
        // Returns early if already closed, so the toggle sound does not play twice.
        if (!this.chatSendIndicatorObject.activeSelf)
            return;

        InitUI.PlayUISFX(this.chatToggleClip);

        this.chatSendIndicatorObject.SetActive(false);
        this.chatInformationObject.SetActive(false);

        RecalculateCursorLock();
    }

    public void SendChat_Btn()
    {
        // Passes the field text to ChatSystem, then clears and closes the field.
        ChatSystem.SendChatMessage(this.chatSendField.text);

        this.chatSendField.text = string.Empty;
        this.CloseChatSendField();
    }

    private void OnChatMessageReceived(ChatMessageToClient msg)
    {
        var go = Instantiate(chatMessageObject, chatMessageParent);
        InitUI.PlayUISFX(this.chatMessageClip);

        var txt = go.GetComponentInChildren<TMP_Text>();
        FontManager.ApplyGameFontToCurrent(txt);

        // If user is dead, then chat will shown as red color
        if (msg.isSenderDead)
            txt.text = "<color=red>" + msg.username + "</color> : " + msg.message;
        else
            txt.text = msg.username + " : " + msg.message;

        // Height is fitted to the text now and again one frame later.
        txt.rectTransform.sizeDelta = new Vector2(txt.rectTransform.sizeDelta.x, txt.preferredHeight);

        // NOTE : This is for circumstance that went really wrong
        TryUtils.InvokeInFrames(this, 1, () =>
        {
            txt.rectTransform.sizeDelta = new Vector2(txt.rectTransform.sizeDelta.x, txt.preferredHeight);
        });

        // Each message line removes itself after 7.67 s.
        Destroy(go, 7.67f);
    }



    /*-------------------------------------------------*/
    public enum ChargeSliderType
    {
        /// <summary>
        /// Each value is also the index of its sprite in chargeSprites.
        /// </summary>
        Default = 0,
        MidWeighted = 1,
    }

    public void ChangeChargeSliderType(ChargeSliderType chargeType)
    {
        // No range check is done, so every enum value needs a sprite.
        chargeImage.sprite = chargeSprites[(int)chargeType];
    }

    public void ShowChargeSlider(bool state)
    {
        // The start sound plays only when the slider is shown.
        if (state)
            InitUI.PlayUISFX(chargeStart);

        chargeSlider.gameObject.SetActive(state);
    }

    public void UpdateChargeSlider(float value)
    {
        chargeSlider.value = value;
    }

    public void CompleteAllObjectives()
    {
        InitUI.PlayUISFX(objectiveCompleteClip);

        // While the tab menu holds the objective panel open, the auto-fade is skipped. Otherwise
        // the panel shows for 2 s and fades over 1 s.
        if (!this.tabState)
        {
            this.objectiveGroup.DOKill();
            this.objectiveGroup.alpha = 1f;
            this.objectiveGroup.DOFade(0f, 1f).SetDelay(2f);
        }

        foreach (var p in this.activeObjectives)
        {
            // Each row plays its Out animation and is destroyed after 3 s.
            Destroy(p.Value, 3f);
            p.Value.GetComponentInChildren<Animator>().CrossFadeInFixedTime(HASH_ANIM_OUT, 0f);
        }

        // The map is cleared at once, so later CompleteObjective calls for these objectives return
        // early.
        this.activeObjectives.Clear();
    }

    public void AbortAllObjectives()
    {
        // Destroys every objective row without any sound or animation.
        for (var i = this.objectivesParent.childCount - 1; i >= 0; i--)
            Destroy(this.objectivesParent.GetChild(i).gameObject);

        this.activeObjectives.Clear();
    }

    public void ShowSpectatingName(string playerName)
    {
        // A null name clears the label. Otherwise the localized "ui_spectating" text is formatted
        // with the player name.
        if (playerName != null)
        {
            FontManager.ApplyGameFontToCurrent(this.spectatePlayerText);
            this.spectatePlayerText.text = new LocalizedString("ui_spectating", playerName).SimpleLocalize();
        }
        else
            this.spectatePlayerText.text = string.Empty;
    }

    public void SetInCutscene(bool cutsceneState, bool isDead)
    {
        // The spectate label shows only for a dead player outside a cutscene.
        this.spectatePlayerObject.SetActive(!cutsceneState && isDead);
    }

    public void ChangeHaveBasketballState(bool state)
    {
        if (!state)
        {
            this.haveBallAnimator.CrossFadeInFixedTime(HASH_ANIM_OUT, 0f, 0);

            // Waits 0.7 s for the Out animation before deactivating the ball indicator.
            TryUtils.InvokeIn(this, 0.7f, () => this.haveBallAnimator.gameObject.SetActive(false));
        }
        else
            this.haveBallAnimator.gameObject.SetActive(true);
    }

    public void SetCrosshairState(bool state)
    {
        this.crosshairIsShown = state;
        // Cross-fades over 0.2 s and records the state for HitMarker.
        this.crosshairAnimator.CrossFadeInFixedTime(state ? HASH_ANIM_IN : HASH_ANIM_OUT, 0.2f, 0);
    }

    public void HitMarker()
    {
        // Hit markers are ignored while the crosshair is hidden.
        if (!this.crosshairIsShown)
            return;

        // Both the crosshair and the marker cross-fade to the state hashed by
        // FlashlightItem.HASH_ANIM_ACTION.
        this.crosshairAnimator.CrossFadeInFixedTime(FlashlightItem.HASH_ANIM_ACTION, 0.2f, 0);
        this.hitMarker.CrossFadeInFixedTime(FlashlightItem.HASH_ANIM_ACTION, 0.2f, 0);
    }

    /*-------------------------------------------------*/
    public void SetIsWebbed(bool value)
    {
        webbedUi.SetActive(value);
    }

    public void StartLookingAtDrill()
    {
        InitUI.PlayUISFX(drillStartLookingClip);
        // The drill panel is hidden again by StopShowingInteraction.
        drillObject.SetActive(true);
    }

    public void UpdateDrillPlayersPushingCount(int count)
    {
        // A sound plays only if the panel is open, the count changed and the 1 s cooldown has
        // passed.
        if (drillObject.activeSelf && !pushSoundCooldown.InCooldown())
        {
            if (count > lastDrillPushingCount)
            {
                InitUI.PlayUISFX(drillPushCountUpperClip);
                pushSoundCooldown.SetCooldown(1f);
            }
            else if (count < lastDrillPushingCount)
            {
                InitUI.PlayUISFX(drillPushCountLowerClip);
                pushSoundCooldown.SetCooldown(1f);
            }
        }

        // The count is stored even during the cooldown, so a change inside that second makes no
        // sound and is not replayed later. For example, 1→2 plays the rising sound, and 2→3 half a
        // second later is silent.
        lastDrillPushingCount = count;

        var drillPlayerIndex = 0;
        // The first count active icons are colored active and the rest inactive. With count 2 and
        // 4 icons, two are active and two grey.
        foreach (var obj in drillPlayerParent.ChildrenActive())
        {
            obj.GetComponent<Image>().color = (drillPlayerIndex++ < count) ? drillActivePlayerColor : drillInactivePlayerColor;
        }
    }

    /*-------------------------------------------------*/

    public void BroILookedAtManSlender()
    {
        // Shows three distinct random insanity sprites in a row, 0.1 s each.
        StartCoroutine(CoroutineManSlender());

        IEnumerator CoroutineManSlender()
        {
            this.insanityImage.enabled = true;

            this.insanitySpriteClips.PlayOneShot(this.insanitySpriteSource);

            // Pairs each sprite with its index, shuffles by sorting on a fresh Guid, and takes up
            // to three. With fewer than three sprites, all of them are shown.
            foreach (var p in this.insanitySprites.Select((x, i) => (x, i)).OrderBy(_ => System.Guid.NewGuid()).Take(3))
            {
                yield return StartCoroutine(ShowInsanityJumpscare(p.i));
            }

            this.insanityImage.enabled = false;
        }
    }

    /*-------------------------------------------------*/
    public void FallenToBackrooms()
    {
        // Registering a zero setter mutes the ambience. The handle is kept for
        // StopBeingInBackrooms.
        if (StaticInstance<AmbienceManager>.Instance != null)
            ambienceVolumeIndex = StaticInstance<AmbienceManager>.Instance.VolumeMultiple.RegisterVolumeSetter(0f);

        this.aboutToDieDueToSanityObject.SetActive(false);

        // Falling to the backrooms leaves spectate mode and closes any note.
        SetIsSpectating(false);

        CloseNoteScreen();

        // Calling again restarts the full 65 s timer.
        if (backroomsRoutine != null)
            StopCoroutine(backroomsRoutine);

        backroomsRoutine = CoroutineBackrooms();
        StartCoroutine(backroomsRoutine);

        IEnumerator CoroutineBackrooms()
        {
            var timePassed = 0f;

            this.backroomsSource.volume = 1f;
            this.backroomsSource.Play();

            this.backroomsVolume.weight = 0f;

            while (timePassed < 1f)
            {
                // Dividing by 65 means the volume weight reaches 1 after about 65 s.
                timePassed += Time.deltaTime / 65f;

                backroomsVolume.weight = timePassed;

                yield return null;
            }

            this.backroomsVolume.weight = 1f;

            // When the timer completes, a local player, if present, sends a 100-damage command.
            if (PlayerController.PlayerClient.Enabled)
            {
                PlayerController.PlayerClient.Value.TakeDamagePleaseCmd(new DamageContext()
                {
                    position = PlayerController.PlayerClient.Value.Position,
                    normal = Vector3.up,

                    damage = 100,
                    damageType = DamageType.Explotano,
                    deathType = DeathType.Explotano,
                    force = 4,
                });
            }

            this.backroomsRoutine = null;
        }
    }

    public void StopBeingInBackrooms()
    {
        if (StaticInstance<AmbienceManager>.Instance != null)
        {
            // Releases the ambience mute registered by FallenToBackrooms and marks the handle as
            // released.
            StaticInstance<AmbienceManager>.Instance.VolumeMultiple.UnregisterVolumeSetter(ambienceVolumeIndex);
            ambienceVolumeIndex = -1;
        }

        // Stopping the routine here prevents the delayed damage from ever being sent.
        if (backroomsRoutine != null)
            StopCoroutine(backroomsRoutine);

        // The visual effect is cut at once, while the audio fades over about 1 s below.
        backroomsVolume.weight = 0f;

        StartCoroutine(DoerShutOffBackrooms());

        IEnumerator DoerShutOffBackrooms()
        {
            var timePassed = 0f;

            this.backroomsSource.volume = 1f;
            while (timePassed < 1f)
            {
                timePassed += Time.deltaTime;

                this.backroomsSource.volume = 1f - timePassed;

                yield return null;
            }

            this.backroomsSource.Stop();
        }
    }

    /*-------------------------------------------------*/
    private void OnMoneyChanged(int money)
    {
        // Money is shown as a plain integer on the tab menu.
        tabMenuMoneyText.text = money.ToString();
    }

    private void OnCollectiblesChanged((int, int) collectibles)
    {
        // Nothing is collected or connection just initialized
        if (collectibles.Item1 != 0)
        {
            ShowInfoText(new LocalizedString("interact_collectibles", collectibles.Item1.ToString(), collectibles.Item2.ToString()));
        }

        tabMenuSecretsText.text = $"{collectibles.Item1}/{collectibles.Item2}";
    }

    private void ShowTabMenu(bool state)
    {
        // The objective panel fades with the tab menu over 0.5 s, replacing any auto-fade.
        this.tabState = state;

        this.objectiveGroup.DOKill();
        this.objectiveGroup.DOFade(state ? 1f : 0f, 0.5f);

        // Stops a pending deactivation, so reopening within 0.5 s is not hidden by a stale close.
        if (tabMenuRoutine != null)
            StopCoroutine(tabMenuRoutine);

        tabMenuRoutine = CoroutineTabWindow();
        StartCoroutine(tabMenuRoutine);

        IEnumerator CoroutineTabWindow()
        {
            tabMenuAnimator.gameObject.SetActive(true);
            tabMenuAnimator.CrossFadeInFixedTime(state ? HASH_ANIM_IN : HASH_ANIM_OUT, 0f, 0);

            yield return new WaitForSeconds(0.5f);

            // After 0.5 s the menu stays active only if it was opened, letting the Out animation
            // finish before it hides.
            tabMenuAnimator.gameObject.SetActive(state);

            tabMenuRoutine = null;
        }
    }

    /*-------------------------------------------------*/
    public void ShowMoneyAddition(int addition)
    {
        // For example, an addition of 50 shows "+50" for 3 s.
        var go = Instantiate(moneyAdditionPrefab, moneyAdditionParent);
        go.GetComponentInChildren<TMP_Text>().text = "+" + addition.ToString();
        Destroy(go, 3f);
    }

    public void ShowHint(UIHints hint)
    {
        // A new hint replaces the current one and gets its own full 3 s.
        if (hintRoutine != null)
            StopCoroutine(hintRoutine);

        InitUI.PlayUISFX(this.hintClip);

        var hintObj = hints[(int)hint];

        this.hintText.UpdateText(hintObj.str);
        // The prompt sprite matches the input device in use when the hint is shown and is not
        // updated afterwards.
        this.hintPrompt.sprite = ControllerDetector.IsUsingController ? hintObj.controllerSprite : hintObj.keyboardSprite;

        this.hintAnimator.gameObject.SetActive(true);
        this.hintAnimator.CrossFadeInFixedTime(HASH_ANIM_IN, 0f, 0);

        hintRoutine = DoerHideHint();
        StartCoroutine(hintRoutine);

        IEnumerator DoerHideHint()
        {
            yield return new WaitForSeconds(3f);
            this.hintAnimator.gameObject.SetActive(false);

            hintRoutine = null;
        }
    }

    public void ShowSubtitle(SubtitleDispenser.Speaker speaker, LocalizedString subtitle)
    {
        // Spawns a subtitle line with the speaker name colored by the speaker's RGB, with alpha
        // dropped by ToHtmlStringRGB.
        var go = Instantiate(subtitlePrefab, subtitlesParent);
        var txt = go.GetComponentInChildren<TMP_Text>();
        try
        {
            FontManager.ApplyGameFontToCurrent(txt);
            
            var hex = ColorUtility.ToHtmlStringRGB(speaker.color);
            txt.text = $"<color=#{hex}>" + speaker.name.SimpleLocalize() + "</color>: " + subtitle.SimpleLocalize();
            var parent = (RectTransform)txt.transform.parent;
            // The parent's width is fitted to the text's preferred width.
            parent.sizeDelta = new Vector2(txt.preferredWidth, parent.sizeDelta.y);
        }
        catch
        {
        }
        finally
        {
            // Exceptions while filling the text are swallowed, and finally still schedules removal
            // after 5 s.
            Destroy(go, 5f);
        }
    }

    /// <summary>
    /// Empty means no ad. Non-empty keeps the read prompt up and replaces the note body when
    /// ReadNote is pressed.
    /// </summary>
    private string targetAdText = string.Empty;

    public void ShowAd(LocalizedString? adName)
    {
        // The ad is localized once here, when it is set.
        if (adName is not null)
        {
            this.noteReadPrompt.SetActive(true);
            this.targetAdText = adName.Value.SimpleLocalize();
        }
        else
        {
            this.noteReadPrompt.SetActive(false);
            this.targetAdText = string.Empty;
        }
    }

    private void ControllerDetector_OnControllerTypeChanged(bool isUsingController)
    {
        // Only the skip prompt follows controller changes live.
        skipPromptImage.sprite = isUsingController ? skipPromptController : skipPromptKeyboard;
    }

    /*-------------------------------------------------*/

    public void ActivateObjective(Objective objective)
    {
        // The whole body runs 2 s after the call.
        TryUtils.InvokeIn(this, 2f, () =>
        {
            var go = Instantiate(objectivePrefab, objectivesParent);

            var txt = go.GetComponentInChildren<TMP_Text>();
            FontManager.ApplyGameFontToCurrent(txt);

            txt.text = objective.displayName.SimpleLocalize();

            // Fade ui if it has spawned before opening the ui
            if (!this.tabState)
            {
                this.objectiveGroup.DOKill();
                this.objectiveGroup.alpha = 1f;
                this.objectiveGroup.DOFade(0f, 1f).SetDelay(3f);
            }

            // Dictionary.Add throws if the same objective is already active.
            this.activeObjectives.Add(objective, go);

            InitUI.PlayUISFX(objectiveStartClip);

            var tmpIndex = 0;
            // Rows are reordered by ascending uiPriority, so a lower priority sits higher in the
            // list.
            foreach (var x in this.activeObjectives.OrderBy(x => x.Key.uiPriority))
                x.Value.transform.SetSiblingIndex(tmpIndex++);

            // An objective completed during the 2 s delay is completed as soon as its row exists,
            // since CompleteObjective had nothing to remove before.
            if (objective.completed)
                CompleteObjective(objective);
        });
    }

    public void CompleteObjective(Objective objective)
    {
        // Objectives without a row, such as those still inside ActivateObjective's 2 s delay, are
        // ignored.
        if (!this.activeObjectives.Remove(objective, out var objectiveUi))
            return;

        if (!this.tabState)
        {
            this.objectiveGroup.DOKill();
            this.objectiveGroup.alpha = 1f;
            this.objectiveGroup.DOFade(0f, 1f).SetDelay(2f);
        }

        InitUI.PlayUISFX(objectiveCompleteClip);

        // The row plays its Out animation and is destroyed 3 s later.
        Destroy(objectiveUi, 3f);
        objectiveUi.GetComponentInChildren<Animator>().CrossFadeInFixedTime(HASH_ANIM_OUT, 0f);
    }

    /*-------------------------------------------------*/

    public void SnowScreen(bool isHeadshot)
    {
        // A headshot shows its overlay for 3 s, plays Out, then deactivates after the Out clip's
        // length. The routine reference is passed by ref so a repeat headshot stops the pending
        // steps first.
        if (isHeadshot)
        {
            if (snowScreenHeadhsotRoutine != null)
                StopCoroutine(snowScreenHeadhsotRoutine);

            snowScreenHeadshotAnimator.gameObject.SetActive(true);
            snowScreenHeadshotAnimator.CrossFadeInFixedTime(HASH_ANIM_IN, 0f);

            TryUtils.InvokeIn(this, 3f, () =>
            {
                snowScreenHeadshotAnimator.CrossFadeInFixedTime(HASH_ANIM_OUT, 0f);

                TryUtils.InvokeIn(this, snowScreenHeadshotAnimator.GetAnimationClip(HASH_ANIM_OUT).length, () =>
                {
                    snowScreenHeadshotAnimator.gameObject.SetActive(false);
                }, ref snowScreenHeadhsotRoutine);
            },
            ref snowScreenHeadhsotRoutine);
        }
        else
        {
            // The normal variant only plays its In state.
            snowScreenNormalAnimator.CrossFadeInFixedTime(HASH_ANIM_IN, 0f, 0);
        }
    }

    /*-------------------------------------------------*/
}
