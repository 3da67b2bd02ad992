/*
 * Runs a networked arcade cabinet: a menu, a game supplied by subclasses through the abstract
 * hooks, and a local leaderboard. StartMenu shows the cabinet and enables Update. On the server,
 * Update then drains a fixed-interval tick accumulator, either moving through the menu from the
 * first player's input or calling TickServer with all inputs. Ticks that change something call
 * SetDirty, so OnSerialize sends the state, page and button index and clients replay them in
 * OnDeserialize. Game start runs as a ClientRpc, and EndGame or GameOver return to the menu, with
 * GameOver also merging scores into the leaderboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;

public abstract class ArcadeBase : NetworkBehaviour
{
    #region INSPECTORFIELDS
    [SerializeField] private RectTransform selectionTransform;
    [SerializeField] private GameObject shutdownIndicator;
    [SerializeField] private GameObject mainMenuObject;
    [SerializeField] protected GameObject gameplayerObject;
    [SerializeField] protected AudioSource arcadeSource;
    [SerializeField] protected GameObject controllerTutorial;
    [SerializeField] protected GameObject keyboardTutorial;
    [Space]
    [SerializeField] private AudioClip mainMenuMusicClip;
    [SerializeField] private AudioClip gameplayMusicClip;
    [SerializeField] private AudioClip introClip;
    [SerializeField] private AudioClip gameStartClip;
    [SerializeField] private AudioClip gameOverClip;
    [SerializeField] private AudioClip menuEnterClip;
    [SerializeField] private AudioClip menuSwitchClip;
    [Space]
    [SerializeField, LabeledArray(typeof(ArcadePages))] private ArcadePage[] pages;
    [SerializeField] private int currentButtonIndex;
    [SerializeField] private ArcadePages currentPage;
    [Space]
    [SerializeField] private ArcadeLeaderboardItem leaderboardPrefab;
    [SerializeField] private Transform leaderboardParent;
    #endregion

    /// <summary>
    /// Accumulates frame time so ticks run at TickInterval regardless of frame rate, with leftover
    /// time carried into the next frame.
    /// </summary>
    private float tickTimer;
    /// <summary>
    /// One row per username, keeping that user's best score.
    /// </summary>
    private readonly Dictionary<string, ArcadeLeaderboardItem> leaderboard = new Dictionary<string, ArcadeLeaderboardItem>();

    public ArcadeState State => state;
    protected abstract float TickInterval { get; }

    protected abstract void Initialize();
    protected abstract void StartGameLogic();
    protected abstract void EndGameLogic();
    protected abstract void Interpolate(float deltaTime);
    protected ArcadeState state;
    protected PlayerController[] interactingPlayersRef;
    /// <summary>
    /// Sized by StartMenu and read on every server tick; menu navigation uses only element 0.
    /// </summary>
    public PlayerInput[] lastInputs;
    protected abstract bool TickServer(PlayerInput[] inputs, float deltaTime);
    public abstract void ResetGameState();

    private void Awake()
    {
        // Keeps Update from ticking until StartMenu has allocated lastInputs.
        enabled = false;
        ControllerDetector.OnControllerTypeChanged.SubscribeToEvent(ControllerDetector_OnControllerTypeChanged);
    }
    private void OnDestroy()
    {
        ControllerDetector.OnControllerTypeChanged.UnsubscribeToEvent(ControllerDetector_OnControllerTypeChanged);
    }

    private void ControllerDetector_OnControllerTypeChanged(bool isUsingController)
    {
        controllerTutorial.SetActive(isUsingController);
        keyboardTutorial.SetActive(!isUsingController);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Forces the previous state into the game group so the next call sees a group change and
        // starts the menu music.
        state = ArcadeState.InGame;
        SetArcadeState(ArcadeState.NotPlaying);
        Initialize();
    }

    public void StartMenu(PlayerController[] interactingPlayersRef, int playerCount)
    {
        this.interactingPlayersRef = interactingPlayersRef;
        // Fresh default inputs each session, one per player.
        lastInputs = new PlayerInput[playerCount];
        SetArcadeState(ArcadeState.InMenu);
        currentPage = ArcadePages.MainMenu;
        ShowPage(currentPage);
        currentButtonIndex = 0;
        MoveSelectionToCurrentButton();
        enabled = true;
        // Only the server sends the RPC, so the intro plays once on each client rather than once
        // per caller.
        if (NetworkServer.active)
            PlayIntroRpc();
    }

    [ClientRpc]
    private void PlayIntroRpc()
    {
        arcadeSource.PlayOneShot(introClip);
    }

    private void MoveSelectionToCurrentButton() => selectionTransform.position = pages[(int)currentPage].buttons[currentButtonIndex].position;

    public void StartGameNow()
    {
        StartGameNowRpc();
    }

    [ClientRpc]
    private void StartGameNowRpc()
    {
        // Clears inputs left over from the menu so the first game tick sees no held buttons.
        for (int i = 0; i < lastInputs.Length; i++)
        {
            lastInputs[i] = new PlayerInput();
        }
        SetArcadeState(ArcadeState.InGame);
        StartGameLogic();
    }

    private void SetArcadeState(ArcadeState state)
    {
        // NotPlaying and InMenu share the menu visuals; music restarts only when switching between
        // the menu group and InGame, so going from InMenu to NotPlaying keeps the track playing.
        switch (state)
        { 
            case ArcadeState.NotPlaying:
            case ArcadeState.InMenu:
                mainMenuObject.SetActive(true);
                gameplayerObject.SetActive(false);
                if (this.state != ArcadeState.NotPlaying && this.state != ArcadeState.InMenu)
                {
                    arcadeSource.clip = mainMenuMusicClip;
                    arcadeSource.Play();
                }
                break;
            case ArcadeState.InGame:
                mainMenuObject.SetActive(false);
                gameplayerObject.SetActive(true);
                if (this.state != ArcadeState.InGame)
                {
                    arcadeSource.clip = gameplayMusicClip;
                    arcadeSource.Play();
                    arcadeSource.PlayOneShot(gameStartClip);
                    arcadeSource.PlayOneShot(menuEnterClip);
                }
                break;
        }
        // Assigned after the switch because the checks above compare against the previous state.
        this.state = state;
    }

    public void EndGame()
    {
        ResetGameState();
        EndGameLogic();
        SetArcadeState(ArcadeState.NotPlaying);
        currentPage = ArcadePages.MainMenu;
        ShowPage(currentPage);
        currentButtonIndex = 0;
        MoveSelectionToCurrentButton();
        // Disabling stops Update, so no further ticks run until StartMenu re-enables it.
        enabled = false;
    }

    private void Update()
    {
        if (state == ArcadeState.InGame)
            Interpolate(Time.deltaTime);
        tickTimer += Time.deltaTime;
        // Several ticks can run in one long frame; for example, with a 0.05 interval and a 0.12
        // frame, two ticks run and 0.02 carries over.
        while (tickTimer >= TickInterval)
        {
            tickTimer -= TickInterval;
            // Clients still drain the timer but never simulate; they follow the server through
            // OnDeserialize.
            if (!isServer) continue;
            switch (state)
            {
                case ArcadeState.InMenu:
                    if (!NavigateMenuWithInput(lastInputs[0])) continue;
                    break;
                case ArcadeState.InGame:
                    // A false result from the subclass means nothing changed, so SetDirty is
                    // skipped.
                    if (!TickServer(lastInputs, TickInterval)) continue;
                    break;
                default:
                    continue;
            }
            SetDirty();
        }
    }

    /// <summary>
    /// Forward input (positive z) becomes -1, moving to the previous button; useItem acts as enter
    /// and jump as back.
    /// </summary>
    private bool NavigateMenuWithInput(in PlayerInput input) => NavigateMenu(-Math.Sign(input.z), input.useItem, input.jump);

    private int lastVerticalMovement;
    private bool lastEnter, lastBack;
    private bool NavigateMenu(int verticalMovement, bool enter, bool back)
    {
        bool changed = true;
        int lastButtonIndex = currentButtonIndex;
        bool changedThisTick = HandleMenuButtons(verticalMovement, enter, back);
        // Edge-triggered: holding a direction moves once, because the index only changes on the
        // tick the direction differs from the last one. A page change also re-evaluates the index
        // against the new page's button count.
        if (verticalMovement != lastVerticalMovement || changedThisTick)
        {
            // With three buttons, index 0 and a movement of -1 gives MathUtils.Mod(-1, 3).
            currentButtonIndex = MathUtils.Mod(currentButtonIndex + verticalMovement, pages[(int)currentPage].buttons.Length);
            ShowPage(currentPage);
            // The selection is moved one frame later, after ShowPage has activated the page.
            TryUtils.InvokeInFrames(this, 1, MoveSelectionToCurrentButton);
            changedThisTick |= changed;
        }

        if (currentButtonIndex != lastButtonIndex)
            arcadeSource.PlayOneShot(menuSwitchClip);

        lastEnter = enter;
        lastBack = back;
        lastVerticalMovement = verticalMovement;
        return changedThisTick;
    }

    public virtual void OnPlayerTypeSelection(int selectionIndex) { }


    private bool HandleMenuButtons(int verticalMovement, bool enter, bool back)
    {
        // Only the press edge counts, so holding back does not repeatedly leave pages. Back on the
        // main menu does nothing but still reports a change.
        if (back && !lastBack)
        {
            switch (currentPage)
            {
                case ArcadePages.PlayType:
                case ArcadePages.Highscores:
                case ArcadePages.GameOver:
                    currentPage = ArcadePages.MainMenu;
                    arcadeSource.PlayOneShot(menuEnterClip);
                    break;
            }
            return true;
        }

        if (enter && !lastEnter)
        {
            switch (currentPage)
            {
                case ArcadePages.MainMenu:
                    switch (currentButtonIndex)
                    {
                        case 0:
                            // A cabinet with no PlayType page skips mode selection and starts the
                            // game directly from the first main-menu button.
                            if (pages[(int)ArcadePages.PlayType].pageObject == null)
                            {
                                StartGameNow();
                            }
                            else
                            {
                                currentPage = ArcadePages.PlayType;
                                arcadeSource.PlayOneShot(menuEnterClip);
                            }
                            break;
                        case 1:
                            currentPage = ArcadePages.Highscores;
                            arcadeSource.PlayOneShot(menuEnterClip);
                            break;
                    }
                    break;
                case ArcadePages.PlayType:
                    // The subclass hook receives the chosen index before the game starts.
                    OnPlayerTypeSelection(currentButtonIndex);
                    StartGameNow();
                    break;
                case ArcadePages.Highscores:
                case ArcadePages.GameOver:
                    currentPage = ArcadePages.MainMenu;
                    arcadeSource.PlayOneShot(menuEnterClip);
                    break;
            }
            return true;
        }

        return false;
    }

    public virtual void GameOver(IEnumerable<(string, ulong)> scoresToUpdate, object data)
    {
        ResetGameState();
        SetArcadeState(ArcadeState.InMenu);
        currentPage = ArcadePages.GameOver;
        ShowPage(currentPage);
        currentButtonIndex = 0;

        MoveSelectionToCurrentButton();
        arcadeSource.PlayOneShot(gameOverClip);
        // Scores are merged after the cabinet switches to the game-over page.
        foreach ((string username, ulong score) in scoresToUpdate)
            UpdateLeadorboardScore(username, score);
    }

    private void ShowPage(ArcadePages page)
    {
        // Null page objects are skipped here, but the requested page must have an object, or the
        // activation below fails.
        for (int i = 0; i < pages.Length; i++)
        {
            if (pages[i].pageObject != null)
                pages[i].pageObject.SetActive(false);
        }
        pages[(int)page].pageObject.SetActive(true);
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.Write((int)state);
        // Page and button index go only in delta updates while in the menu; OnDeserialize reads
        // them under the same condition, so both sides must keep this order.
        if (!initialState && state == ArcadeState.InMenu)
        {
            writer.Write((int)currentPage);
            writer.Write(currentButtonIndex);
        }

        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        SetArcadeState((ArcadeState)reader.ReadInt());
        // This check uses the state just applied, which matches the condition the writer used.
        if (!initialState && state == ArcadeState.InMenu)
        {
            ArcadePages lastPage = currentPage;
            int lastButtonIndex = currentButtonIndex;
            currentPage = (ArcadePages)reader.ReadInt();
            currentButtonIndex = reader.ReadInt();
            TryUtils.Try(() =>
            {
                // A page change plays the enter sound and takes priority over a button-change
                // sound.
                if (currentPage != lastPage)
                    arcadeSource.PlayOneShot(menuEnterClip);
                else
                if (currentButtonIndex != lastButtonIndex)
                    arcadeSource.PlayOneShot(menuSwitchClip);
                ShowPage(currentPage);
                TryUtils.InvokeInFrames(this, 1, MoveSelectionToCurrentButton);
            });
        }
        base.OnDeserialize(reader, initialState);
    }

    public enum ArcadeState
    {
        NotPlaying,
        InMenu,
        InGame,
    }

    public enum ArcadePages
    {
        MainMenu,
        PlayType,
        Highscores,
        GameOver,
    }

    [Serializable]
    public struct ArcadePage
    {
        public GameObject pageObject;
        public RectTransform[] buttons;
    }

    /// <summary>
    /// The parse throws if the string is not a non-negative integer that fits in a ulong.
    /// </summary>
    public void SetJimmysScore(string score) => UpdateLeadorboardScore("JIMMY ", ulong.Parse(score));

    public void UpdateLeadorboardScore(string username, ulong score)
    {
        if (leaderboard.TryGetValue(username, out var item))
        {
            // An equal or lower score returns early, leaving the order and grade texts untouched.
            if (score <= item.Score) return;
            item.UpdateScore(score);
        }
        else
        {
            var obj = Instantiate(leaderboardPrefab, leaderboardParent);
            obj.Initialize(username, score);
            obj.gameObject.SetActive(true);
            leaderboard.Add(username, obj);
        }

        // Ranks by descending score through sibling order, so each row's grade comes from its
        // position in the hierarchy.
        var orderedList = leaderboard.OrderByDescending(x => x.Value.Score).ToArray();
        for (int i = 0; i < orderedList.Length; i++)
        {
            orderedList[i].Value.transform.SetSiblingIndex(i);
        }

        foreach (var v in leaderboard)
            v.Value.UpdateGradeText();
    }


    /// <summary>
    /// Saturating add: with player at MaxValue - 5 and 10 to add, only 5 is added and the total
    /// stops at MaxValue instead of wrapping.
    /// </summary>
    protected void AddScore(ref ulong player, ulong amountToAdd) => player += UlongMin(ulong.MaxValue - player, amountToAdd);

    private static ulong UlongMin(ulong a, ulong b) => a < b ? a : b;

    /// <summary>
    /// Both coroutines finish immediately after toggling the shutdown indicator; overrides can
    /// yield extra steps.
    /// </summary>
    public virtual IEnumerator OnShutdown()
    {
        shutdownIndicator.SetActive(true);
        yield break;
    }

    public virtual IEnumerator OnOpen()
    {
        shutdownIndicator.SetActive(false);
        yield break;
    }
}
