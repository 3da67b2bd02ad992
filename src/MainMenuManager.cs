/*
 * Runs the main menu's multiplayer entry. Players can host or join through Steam lobbies or a
 * direct address, browse friends' and public lobbies, and then load the game scenes and start
 * Mirror as host or client. Steam callbacks are registered in Awake and disposed in OnDestroy.
 * Joining runs JoinLobby, then ProceedToJoinLobby (at once or after OnLobbyDataDownloaded), then
 * OnLobbyEntered, then StartGame(false). Hosting runs HostForReal_Btn, then OnLobbyCreated, then
 * StartGame(true). The direct buttons call StartGame themselves. StartGame runs once per instance
 * because isGameStarted guards it, and PLAYER_COUNT is static state shared by every hosting path.
 */
using DG.Tweening;
using Mirror;
using Steamworks;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenuManager : StaticInstance<MainMenuManager>
{
    /// <summary>
    /// Holds the host's player limit. SetMaxPlayersCount overwrites it and CreateLobby uses it as
    /// the member limit; being static, it keeps the last chosen value across menu reloads.
    /// </summary>
    public static int PLAYER_COUNT = 4;

    [SerializeField] private TMP_Text realVersionText;
    [SerializeField] private TMP_Text versionText;
    [SerializeField] private Camera cam;

    [SerializeField] private GameObject feedbackButton;

    [Space]
    [SerializeField] private GameObject joinGamePanel;
    [SerializeField] private GameObject joinFriendsScroll;
    [SerializeField] private Selectable joinFriendsBackButton;
    [SerializeField] private Transform joinFriendsParent;
    [SerializeField] private JoinableFriendUI joinFriendPrefab;

    [SerializeField] private GameObject joinPublicScroll;
    [SerializeField] private Transform joinPublicParent;
    [SerializeField] private GameObject joinPublicRefreshingObject;
    [SerializeField] private JoinablePublicLobbyUI joinPublicPrefab;

    [SerializeField] private GameObject joinFriendsButton;
    [SerializeField] private GameObject joinPublicButton;

    [SerializeField] private GameObject noLobbiesFoundObject;

    [Space]
    [SerializeField] private Selectable hostButton;
    [SerializeField] private GameObject hostSettingsPanel;
    [SerializeField] private TMP_Dropdown hostSettingsLobbyTypeDropdown;
    [SerializeField] private TMP_Dropdown hostSettingsPlayerCountDropdown;
    [SerializeField] private AudioSource mainMenuSource;

    [Space]
    [SerializeField] private GameObject directHostPanel;
    [SerializeField] private GameObject directJoinPanel;
    [SerializeField] private TMP_InputField directJoinIPField;

    /// <summary>
    /// Each CallResult tracks one outstanding asynchronous Steam call, and its IsActive state is
    /// used below to refuse overlapping requests of the same kind.
    /// </summary>
    private CallResult<LobbyCreated_t> m_LobbyCreated;
    private CallResult<LobbyEnter_t> m_LobbyEnter;
    private Callback<GameLobbyJoinRequested_t> e_GameLobbyJoinRequested_t;
    private Callback<LobbyInvite_t> e_LobbyInvite_t;
    private Callback<LobbyDataUpdate_t> e_LobbyDataUpdate_t;
    private CallResult<LobbyMatchList_t> m_LobbyMatchList;

    /// <summary>
    /// Set once by StartGame and never cleared here. It stops a second start and also ends the join
    /// loading popup.
    /// </summary>
    private bool isGameStarted;
    /// <summary>
    /// Steam id of the lobby whose data request is pending; 0 means none, and while it is nonzero
    /// JoinLobby ignores further requests.
    /// </summary>
    private ulong waitForMetadata;
    /// <summary>
    /// Key under which the host writes the lobby's display name; OnLobbyMatchList reads it back for
    /// the public list.
    /// </summary>
    private const string LOBBY_DATA_NAME = "name";

    /// <summary>
    /// Static, so the +connect_lobby launch argument is acted on only by the first menu load whose
    /// id parsed and joined without throwing.
    /// </summary>
    private static bool connectionAttemptedOnce;

    private void OnInvitedToALobby(LobbyInvite_t callback)
    {
        // Joining happens only if the player confirms the invite popup, and then it goes through
        // the same JoinLobby path as every other join.
        InitUI.PopupManager.ShowPopup(AllPopups.InviteGame, delegate
        {
            JoinLobby((CSteamID)callback.m_ulSteamIDLobby);
        });
    }



    protected override void Awake()
    {
        base.Awake();

        LocalizationSystem.OnLocalizationChanged.SubscribeToEvent(OnLocalizationChanged);

        // These registrations are disposed in OnDestroy so Steam no longer calls handlers on a
        // destroyed menu.
        m_LobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
        m_LobbyEnter = CallResult<LobbyEnter_t>.Create(OnLobbyEntered);
        e_GameLobbyJoinRequested_t = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequested);
        e_LobbyInvite_t = Callback<LobbyInvite_t>.Create(OnInvitedToALobby);
        e_LobbyDataUpdate_t = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataDownloaded);
        m_LobbyMatchList = new CallResult<LobbyMatchList_t>(OnLobbyMatchList);

        feedbackButton.SetActive(false);
    }

    private void OnDestroy()
    {
        LocalizationSystem.OnLocalizationChanged.UnsubscribeToEvent(OnLocalizationChanged);

        m_LobbyCreated.Dispose();
        m_LobbyEnter.Dispose();
        e_GameLobbyJoinRequested_t.Dispose();
        e_LobbyInvite_t.Dispose();
        e_LobbyDataUpdate_t.Dispose();
        m_LobbyMatchList.Dispose();

        SaveSocket.OnSaveDataLoadedForTheFirstTime.UnsubscribeToEvent(OnSaveLoaded);
    }

    private void OnLocalizationChanged((string, Localization) tuple)
    {
        FontManager.ApplyGameFontToCurrent(hostSettingsLobbyTypeDropdown.itemText, hostSettingsLobbyTypeDropdown.captionText);

        // Option order matters: HostForReal_Btn maps index 0 to friends-only and any other index
        // to public.
        hostSettingsLobbyTypeDropdown.options = new List<TMP_Dropdown.OptionData> {
            new TMP_Dropdown.OptionData(new LocalizedString("ui_option_host_friendsonly").SimpleLocalize()),
            new TMP_Dropdown.OptionData(new LocalizedString("ui_option_host_public").SimpleLocalize())
        };
    }

    private void OnLobbyDataDownloaded(LobbyDataUpdate_t callback)
    {
        // Data updates for lobbies other than the one JoinLobby is waiting on are ignored.
        if (callback.m_ulSteamIDLobby == waitForMetadata) {
            waitForMetadata = 0;

            // m_bSuccess is compared with 1; any other value clears the wait and shows the
            // unknown-error popup instead of joining.
            if(callback.m_bSuccess == 1) {
                ProceedToJoinLobby((CSteamID)callback.m_ulSteamIDLobby);
            }
            else {
                Debug.LogError("request ettik, ama error geldi! " + callback.m_bSuccess);
                InitUI.PopupManager.ShowPopup(AllPopups.UnknownError);
            }
        }
    }

    public void JoinLobby(CSteamID lobbyId)
    {
        // Only one lobby data request is tracked at a time, so a second join while one is pending
        // is dropped silently.
        if(waitForMetadata != 0) {
            return;
        }

        waitForMetadata = (UInt64)lobbyId;
        if(!SteamMatchmaking.RequestLobbyData(lobbyId)) {
            Debug.Log("request edemedik!");
            waitForMetadata = 0;

            var p = InitUI.PopupManager.ShowPopup(AllPopups.UnknownError);
            p.AddToDescription($"\"lobby data couldn't be requested\"");


            return;
        }

        // A member limit of 0 is treated as metadata not yet available, so the join waits for
        // OnLobbyDataDownloaded. A nonzero limit means the data is already local and the join
        // continues immediately.
        int memberLimit = SteamMatchmaking.GetLobbyMemberLimit(lobbyId);
        if(memberLimit == 0) {
            Debug.Log("request ettik, simdi bekliyoz!");
        }
        else {
            ProceedToJoinLobby(lobbyId);
        }
    }

    private void ProceedToJoinLobby(CSteamID lobbyId)
    {
        // Clears the pending id here too, because the immediate path from JoinLobby never passes
        // through OnLobbyDataDownloaded.
        waitForMetadata = 0;

        int numMembers = SteamMatchmaking.GetNumLobbyMembers(lobbyId);
        int memberLimit = SteamMatchmaking.GetLobbyMemberLimit(lobbyId);
        Debug.Log($"{numMembers} members in the lobby, but the lobby can hold {memberLimit} members");

        // Example: 4 members with a limit of 4 shows the full-room popup, while 3 of 4 proceeds to
        // the Steam join.
        if (numMembers >= memberLimit) {
            InitUI.PopupManager.ShowPopup(AllPopups.FullRoom);
            return;
        }

        // Only one lobby entry attempt may be in flight.
        if (m_LobbyEnter.IsActive()) {
            Debug.LogError("You are alrady trying to join a lobby!");
            return;
        }

        m_LobbyEnter.Set(SteamMatchmaking.JoinLobby(lobbyId));
        // The loading popup ends once StartGame sets isGameStarted, or when the entry result came
        // back without starting a game.
        InitUI.PopupManager.ShowPopup(AllPopups.Loading).SetAsLoadingPopup(new WaitUntil(() => isGameStarted || !m_LobbyEnter.IsActive()));
    }

    // Start is called before the first frame update
    void Start()
    {
        // Resets the menu and the persistent in-game UI state, which matters when returning here
        // from a finished game.
        directHostPanel.SetActive(false);
        directJoinPanel.SetActive(false);

        realVersionText.text = Application.version;

        CameraBasics.Current = cam;
        StaticInstance<InGameUI>.Instance.SetSkipPercentage(0);
        StaticInstance<InGameUI>.Instance.SetIsSpectating(false);
        StaticInstance<InGameUI>.Instance.SetIsDead(false);
        StaticInstance<InGameUI>.Instance.SetGame(false);
        StaticInstance<InGameUI>.Instance.SetVoiceChat(false);
        StaticInstance<InGameUI>.Instance.CloseChatSendField();

        StaticInstance<InitUI>.Instance.EndLoading();

        SaveSocket.OnSaveDataLoadedForTheFirstTime.SubscribeToEvent(OnSaveLoaded);

        // Launch arguments are scanned only until one join attempt has succeeded without throwing.
        if(connectionAttemptedOnce) {
            return;
        }

        // Looks for "+connect_lobby" followed by a lobby id. A missing or unparsable id throws
        // inside the try, leaving connectionAttemptedOnce false.
        string[] args = Environment.GetCommandLineArgs();
        for(int i = 0; i < args.Length; i++) {
            if(args[i] == "+connect_lobby") {
                try {
                    JoinLobby((CSteamID)ulong.Parse(args[i + 1]));
                    connectionAttemptedOnce = true;
                }
                catch {

                }
            }
        }
    }

    private void OnSaveLoaded(SaveData data)
    {
        // With controller input enabled, focus starts on the host button so the menu can be
        // navigated without a mouse.
        if(data.settings.enableController) {
            hostButton.Select();
        }
    }

    public void Host_Btn()
    {
        // Only opens the host panels; hosting starts from HostForReal_Btn or
        // HostForRealDirect_Btn.
        hostSettingsPanel.SetActive(true);
        directHostPanel.SetActive(true);
    }

    public void HostForRealDirect_Btn()
    {
        ((MultiplayerNetworkManager)NetworkManager.singleton).SetTransport(false);
        // Applies the dropdown's player count before hosting so Mirror's connection limit matches.
        SetMaxPlayersCount();
        
        // No Steam lobby exists on the direct path, so friend invites are turned off.
        StaticInstance<InGameUI>.Instance.SetFriendsInvitable(false);

        StartGame(true);
    }

    public void JoinForRealDirect_Btn()
    {
        ((MultiplayerNetworkManager)NetworkManager.singleton).SetTransport(false);

        string ip;
        // A blank or whitespace-only field falls back to "localhost".
        if(!string.IsNullOrWhiteSpace(directJoinIPField.text)) {
            ip = directJoinIPField.text;
        } else {
            ip = "localhost";
        }

        NetworkManager.singleton.networkAddress = ip;

        StaticInstance<InGameUI>.Instance.SetFriendsInvitable(false);

        StartGame(false);
    }

    public void HostForReal_Btn()
    {
        // Refuses a second lobby creation while one is still pending.
        if (m_LobbyCreated.IsActive()) {
            return;
        }

        // Dropdown value 0 gives a friends-only lobby and any other value gives a public one.
        ELobbyType lobbyType = hostSettingsLobbyTypeDropdown.value == 0 ? ELobbyType.k_ELobbyTypeFriendsOnly : ELobbyType.k_ELobbyTypePublic;
        SetMaxPlayersCount();
        m_LobbyCreated.Set(SteamMatchmaking.CreateLobby(lobbyType, PLAYER_COUNT));
        Debug.Log($"Creating a {lobbyType} lobby with {PLAYER_COUNT} players can join.");

        // The loading popup closes once OnLobbyCreated sets lobbyCreateResultCame; the second
        // callback resets the flag so the next host attempt waits again.
        InitUI.PopupManager.ShowPopup(AllPopups.Loading).SetAsLoadingPopup(new WaitUntil(() => lobbyCreateResultCame), () => { lobbyCreateResultCame = false; } );
    }

    private void SetMaxPlayersCount()
    {
        // Dropdown index plus one: index 0 allows 1 player and index 3 allows 4.
        PLAYER_COUNT = hostSettingsPlayerCountDropdown.value + 1;
        ((MultiplayerNetworkManager)NetworkManager.singleton).maxConnections = PLAYER_COUNT;
    }

    public void JoinPublic_Open_Btn()
    {
        // Shows the public list and swaps the tab buttons so the friends button is offered, then
        // refreshes.
        directJoinPanel.SetActive(true);
        joinGamePanel.SetActive(true);
        joinFriendsScroll.SetActive(false);
        joinPublicScroll.SetActive(true);
        joinFriendsButton.SetActive(true);
        joinPublicButton.SetActive(false);
        noLobbiesFoundObject.SetActive(false);

        RequestLobbyList();
    }

    public void JoinFriends_Open_Btn()
    {
        directJoinPanel.SetActive(true);
        try {
            // Remembers the focused control so closing the panel can restore it; the catch covers
            // the case where nothing is selected.
            lastSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
        }
        catch { }
        joinGamePanel.SetActive(true);
        joinFriendsScroll.SetActive(true);
        joinPublicScroll.SetActive(false);
        joinFriendsButton.SetActive(false);
        joinPublicButton.SetActive(true);
        noLobbiesFoundObject.SetActive(false);

        // Removes last time's rows with DestroyImmediate so childCount is already 0 before the new
        // rows are added and counted.
        for (int i = joinFriendsParent.childCount - 1; i >= 0; i--) {
            DestroyImmediate(joinFriendsParent.GetChild(i).gameObject);
        }

        // Get friends list
        var friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        int joinableFriendCount = 0;
        for (int i = 0; i < friendCount; i++) {
            var friend = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
            var gameInfo = new FriendGameInfo_t();

            bool inFriendGame = SteamFriends.GetFriendGamePlayed(friend, out gameInfo);
            // A friend is listed only when playing this app with a valid lobby id.
            if (inFriendGame && gameInfo.m_steamIDLobby.IsValid() && gameInfo.m_gameID == SteamManager.APP_ID) {
                joinableFriendCount++;
                var friendiUI = Instantiate(joinFriendPrefab, joinFriendsParent);
                friendiUI.Initialize(gameInfo.m_steamIDLobby, SteamFriends.GetFriendPersonaName(friend), App.GetAvatarMayBeUnknown(friend));
            }
        }

        if(joinableFriendCount == 0) {
            noLobbiesFoundObject.SetActive(true);
        }

        // Waits one frame so the new rows exist before controller navigation is wired.
        if(SaveSocket.CurrentSave.settings.enableController) {
            TryUtils.InvokeInFrames(this, 1, delegate
            {
                // Navigation is a struct, so each copy must be assigned back to the Selectable for
                // the change to take effect.
                var nav    = joinFriendsBackButton.navigation;
                int count = joinFriendsParent.childCount;
                if(count == 0) {
                    nav.selectOnUp   = null;
                    nav.selectOnDown = null;
                } else {
                    // The list wraps. The back button goes up to the last row and down to the
                    // first. With 3 rows, row 0 goes up to the back button and row 2 goes down to
                    // it.
                    nav.selectOnUp   = joinFriendsParent.GetChild(count - 1).GetComponent<Selectable>();
                    nav.selectOnDown = joinFriendsParent.GetChild(0        ).GetComponent<Selectable>();

                    for(int i = 0; i < count; i++) {
                        var sel = joinFriendsParent.GetChild(i).GetComponent<Selectable>();
                        var nav2 = sel.navigation;
                        nav2.selectOnUp   = i == 0         ? joinFriendsBackButton : joinFriendsParent.GetChild(i - 1).GetComponent<Selectable>();
                        nav2.selectOnDown = i == count - 1 ? joinFriendsBackButton : joinFriendsParent.GetChild(i + 1).GetComponent<Selectable>();
                        sel.navigation = nav2;
                    }
                }

                // The back button's new navigation is applied only while a controller is in use.
                if(ControllerDetector.IsUsingController) {
                    joinFriendsBackButton.navigation = nav;
                    joinGamePanel.GetComponentInChildren<Button>().Select();
                }
            });
        }
    } 
    
    private Selectable lastSelectable;

    public void JoinFriends_Close_Btn()
    {
        // Closes the join and host panels together, since both flows share this back action.
        directJoinPanel.SetActive(false);
        joinGamePanel.SetActive(false);
        hostSettingsPanel.SetActive(false);
        directHostPanel.SetActive(false);

        if(lastSelectable != null) {
            lastSelectable.Select();
        }
    }

    private bool lobbyCreateResultCame = false;

    private void OnLobbyCreated(LobbyCreated_t callback, bool bIOFailure)
    {
        // Set before the failure check so the hosting loading popup closes even when creation
        // fails.
        lobbyCreateResultCame = true;

        if (bIOFailure) {
            Debug.LogError("There was an error when creating a lobby!");
            return;
        }

        SteamManager.CurrentLobby = (CSteamID)callback.m_ulSteamIDLobby;
        Debug.Log($"Successfully created a lobby. ID: {callback.m_ulSteamIDLobby}");
        // Only an OK result starts the game, and the lobby name is written afterwards.
        if(callback.m_eResult == EResult.k_EResultOK) {
            ((MultiplayerNetworkManager)NetworkManager.singleton).SetTransport(true);
            StaticInstance<InGameUI>.Instance.SetFriendsInvitable(true);
            StartGame(true);
        }

        // The persona name plus "'s room" is passed through MathUtils.Truncate with 21. If setting
        // that name fails, "Broken Lobby" is written instead.
        string lobbyName = SteamFriends.GetPersonaName() + "'s room";
        lobbyName = MathUtils.Truncate(lobbyName, 21);

        if (!SteamMatchmaking.SetLobbyData((CSteamID)callback.m_ulSteamIDLobby, LOBBY_DATA_NAME, lobbyName)) {
            SteamMatchmaking.SetLobbyData((CSteamID)callback.m_ulSteamIDLobby, LOBBY_DATA_NAME, "Broken Lobby");
        }
    }

    private void OnLobbyEntered(LobbyEnter_t callback, bool bIOFailure)
    {
        if (bIOFailure) {
            Debug.LogError("There was an error when connecting to a lobby!");
            return;
        }

        // Any refused entry returns here; the join loading popup then ends because m_LobbyEnter is
        // no longer active.
        if (callback.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess) {
            Debug.LogError("Lobby entry was refused! " + callback.m_EChatRoomEnterResponse);
            return;
        }

        SteamManager.CurrentLobby = (CSteamID)callback.m_ulSteamIDLobby;
        Debug.Log($"Successfully joined a lobby. ID: {callback.m_ulSteamIDLobby}");

        // Keeps a lobby entry from starting a second game once one is running.
        if (isGameStarted) {
            return;
        }

        ((MultiplayerNetworkManager)NetworkManager.singleton).SetTransport(true);
        // The lobby owner's Steam id, as a string, becomes Mirror's network address for the
        // transport selected with true.
        NetworkManager.singleton.networkAddress = SteamMatchmaking.GetLobbyOwner((CSteamID)callback.m_ulSteamIDLobby).ToString();

        StaticInstance<InGameUI>.Instance.SetFriendsInvitable(true);
        StartGame(false);
    }

    private void OnLobbyJoinRequested(GameLobbyJoinRequested_t callback)
    {
        // Joins requested through the Steam overlay use the same JoinLobby path as invites and the
        // friends list.
        JoinLobby(callback.m_steamIDLobby);
    }

    public void RequestLobbyList()
    {
        if (m_LobbyMatchList.IsActive()) {
            return;
        }

        // The worldwide distance filter is added just before the request so it applies to this
        // search.
        SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide);
        m_LobbyMatchList.Set(SteamMatchmaking.RequestLobbyList());

        // Old rows are cleared and the refreshing indicator stays visible until OnLobbyMatchList
        // arrives.
        for (int i = joinPublicParent.childCount - 1; i >= 0; i--) {
            DestroyImmediate(joinPublicParent.GetChild(i).gameObject);
        }

        joinPublicRefreshingObject.SetActive(true);
        noLobbiesFoundObject.SetActive(false);
    }

    private void OnLobbyMatchList(LobbyMatchList_t lobbyMatchList, bool bIOFailure)
    {
        // The indicator is hidden first so it also goes away when the request fails.
        joinPublicRefreshingObject.SetActive(false);
        if(bIOFailure) {
            noLobbiesFoundObject.SetActive(true);
            Debug.LogError("Failed to retrieve lobby list.");
            return;
        }
        Debug.Log($"Received lobby list with {lobbyMatchList.m_nLobbiesMatching} lobbies found.");

        if(lobbyMatchList.m_nLobbiesMatching == 0) {
            noLobbiesFoundObject.SetActive(true);
        }

        // Creates one row per match; a missing or empty name shows "Broken Lobby", the same
        // fallback the host writes.
        for (uint i = 0; i < lobbyMatchList.m_nLobbiesMatching; i++) {
            CSteamID lobby = SteamMatchmaking.GetLobbyByIndex((int)i);
            var ui = Instantiate(joinPublicPrefab, joinPublicParent);

            string name = SteamMatchmaking.GetLobbyData(lobby, LOBBY_DATA_NAME);
            if(string.IsNullOrEmpty(name)) {
                name = "Broken Lobby";
            }

            ui.Initialize(lobby, name, SteamMatchmaking.GetNumLobbyMembers(lobby), SteamMatchmaking.GetLobbyMemberLimit(lobby));
        }
    }

    public void RefreshLobbies_Btn()
    {
        // Refreshes whichever list is visible; the friends view is rebuilt by reopening it.
        if (joinFriendsScroll.activeSelf) {
            JoinFriends_Open_Btn();
        }
        else {
            RequestLobbyList();
        }
        
    }

    private void StartGame(bool isHost)
    {
        // Guards against a second start from a duplicate callback or button press.
        if (isGameStarted) {
            return;
        }

        isGameStarted = true;

        // Switches to InitUI's black camera and shows the connecting state while scenes change.
        CameraBasics.Current = StaticInstance<InitUI>.Instance.blackSeeingCamera;
        StaticInstance<InitUI>.Instance.StartLoading();
        StaticInstance<InitUI>.Instance.connectingLoadingObject.SetActive(true);
        StaticInstance<InitUI>.Instance.waitingForOtherPlayersLoadingObject.SetActive(false);

        // Fades the menu music to silence over 0.62 seconds.
        mainMenuSource.DOFade(0, 0.62f);

        // Loads the InGame and Players scenes and unloads MainMenu. The lambda ends loading, then
        // starts Mirror as host or client, and turns the in-game UI on 0.25 seconds later.
        App.LoadSceneAndUnloadOther(StaticInstance<InGameUI>.Instance, new[] { "InGame", "Players" }, new[] { "MainMenu" }, true, null, () => {
            StaticInstance<InitUI>.Instance.EndLoading();

            if (isHost) {
                NetworkManager.singleton.StartHost();
            }
            else {
                NetworkManager.singleton.StartClient();
            }

            TryUtils.InvokeIn(StaticInstance<InitUI>.Instance, 0.25f, () => {
                StaticInstance<InGameUI>.Instance.SetGame(true); 
            });
        }, StaticInstance<InitUI>.Instance.UpdateLoadingFill);
    }
}
