/*
 * Runs a Mirror network session with its own scene flow instead of the built-in scene change.
 * ChangeMap on the server broadcasts CustomSceneChange. Each client loads the scene additively and
 * replies with MapLoaded. Once maploadedDatas has an entry for every connection, the server resets
 * those entries and, one second later, sends EveryoneIsReady with the previous scene's name.
 * Clients then unload that scene, respawn, fade in and fire OnMapLoaded. A second path, EndGame,
 * runs a timed routine that raises EndGamePointOfNoReturn, changes the map to "InGame" and
 * respawns everyone. Many static fields carry this state between the server and client callbacks
 * and are reset when the client stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using System.Linq;
using Steamworks;
using UnityEngine.SceneManagement;
using System;

using Rand = UnityEngine.Random;

public class MultiplayerNetworkManager : NetworkManager
{
    public static Vector3 spawnPoint;
    public static Interior spawnInterior;
    public static int lastSetCheckpointPriority = 0;
    
    /// <summary>
    /// Per-connection readiness for the current load: null means the client has not reported
    /// MapLoaded yet. Entries are set to null when a player is added and after each all-ready
    /// check.
    /// </summary>
    Dictionary<NetworkConnectionToClient, MapLoaded?> maploadedDatas = null;

    [SerializeField] private bool isFizzy = false;

    [SerializeField] private Transport fizzyTransport;
    [SerializeField] private Transport telepathyTransport;

    /// <summary>
    /// Incremented once per added player and not reset in this class; as a byte it wraps to 0 after
    /// 255 additions.
    /// </summary>
    private byte playersSoFar;

    public static readonly InstantEvent OnServerStart =
        new InstantEvent(() => NetworkServer.active);
    public static readonly InstantEvent OnClientStart =
        new InstantEvent(() => NetworkClient.active);
    /// <summary>
    /// Fires only when at least one player exists and no scene load is in progress.
    /// </summary>
    public static readonly InstantEvent OnMapLoaded =
        new InstantEvent(() => PlayerController.AllPlayers.Count > 0 && (loadingSceneAsync == null || loadingSceneAsync.isDone), true);

    #region Start
    public static event Action OnServerStop;
    public static event Action OnClientStop;

    public override void Start()
    {
        base.Start();

        // Start selects the Telepathy transport; switching to Fizzy needs an explicit
        // SetTransport(true).
        SetTransport(false);
    }
    #endregion
    #region OnStartServer
    public override void OnStartServer()
    {
        base.OnStartServer();

        // Outside the main-menu flow, OnMapLoaded fires when the first player joins, through
        // PlayerController_OnPlayerJoined.
        if (!App.INIT_FROM_MAIN_MENU)
        {
            PlayerController.OnPlayerJoined += PlayerController_OnPlayerJoined;
        }
        // The scene active when the server starts becomes the first scene that EveryoneIsReady
        // will ask clients to unload.
        sceneToUnload = SceneManager.GetActiveScene().name;

        // The true argument requires the sending connection to be authenticated.
        NetworkServer.RegisterHandler<MapLoaded>(OnAnyClientsMapIsLoaded, true);

        maploadedDatas = new();

        OnServerStart.Invoke();
        // A host started from the main menu straight into InGame gets no scene-change message, so
        // OnMapLoaded fires here instead.
        if (SceneManager.GetActiveScene().name == "InGame" && App.INIT_FROM_MAIN_MENU) OnMapLoaded.Invoke();
    }
    #endregion
    #region OnStopServer
    public override void OnStopServer()
    {
        PlayerController.OnPlayerJoined -= PlayerController_OnPlayerJoined;
        base.OnStopServer();

        ReachedEndGamePointOfNoReturn = false;
        maploadedDatas = null;
        OnServerStop?.Invoke();
    }
    #endregion
    #region OnDestroy
    public override void OnDestroy()
    {
        base.OnDestroy();

        PlayerController.OnPlayerJoined -= PlayerController_OnPlayerJoined;
    }
    #endregion
    #region PlayerJoined
    private void PlayerController_OnPlayerJoined(PlayerController ply)
    {
        // Only the first joining player triggers the event; later joins leave the count above 1.
        if (PlayerController.AllPlayers.Count == 1) OnMapLoaded.Invoke();
    }
    #endregion
    #region OnStartClient
    public override void OnStartClient()
    {
        base.OnStartClient();

        NetworkClient.RegisterHandler<EveryoneIsReady>(OnEveryoneIsReady_C);
        NetworkClient.RegisterHandler<CustomSceneChange>(CustomChangeSceneMessage);
        NetworkClient.RegisterHandler<KickMessage>(OnImKicked);
        NetworkClient.RegisterHandler<ReturnToLobbyMessage>(OnWantedToReturnToLobby);
        
        lookForReadyPlayersAfterThis = false;

        // The Players scene is loaded additively once, and only if it is not already present.
        if (!App.INIT_FROM_MAIN_MENU) //bunu sadece ilk acan kisi yapacak(main menu den gelmeyenler bi daha yapmasin tabi diye)
        if (!SceneManager.GetSceneByName("Players").IsValid()) 
            SceneManager.LoadScene("Players", LoadSceneMode.Additive);

        OnClientStart.Invoke();

        // The !NetworkServer.active check keeps a host from firing OnMapLoaded a second time after
        // OnStartServer already did.
        if (SceneManager.GetActiveScene().name == "InGame" && App.INIT_FROM_MAIN_MENU && !NetworkServer.active) OnMapLoaded.Invoke();
    }

    #endregion
    #region OnStopClient
    public override void OnStopClient()
    {
        base.OnStopClient();

        WorldItem.LastUniqueIndex = 0;

        NetworkClient.UnregisterHandler<EveryoneIsReady>();
        NetworkClient.UnregisterHandler<CustomSceneChange>();
        NetworkClient.UnregisterHandler<KickMessage>();

        NetworkClient.UnregisterHandler<ReturnToLobbyMessage>();
        
        // Clearing these statics lets a later session start without leftover readiness, win or
        // end-game flags.
        lookForReadyPlayersAfterThis = false;
        didWin = false;
        ReachedEndGamePointOfNoReturn = false;

        // A null loadingSceneAsync makes a running load coroutine abort and return to the main
        // menu.
        loadingSceneAsync = null;
        networkSceneName = string.Empty;
        sceneToUnload = string.Empty;

        OnClientStop?.Invoke();
    }
    #endregion

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        GameObject player = Instantiate(playerPrefab, spawnPoint, Quaternion.identity);
        player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";

        var pc = player.GetComponent<PlayerController>();
        // Each player gets the next value of playersSoFar, so indices follow the order of joining.
        pc.playerIndex = playersSoFar++; //bu buyuk ihtimal verimsiz bi kod olacak ( provide edilince player controllerlarin currenti set oluyor ( ve direk set ediyor (ama o sirada playercontrollerlarin connectionId'leri henuz olusmadigi icin bunla ugrasiyoduk
        // The connection's authenticationData must hold an AuthRequestMessage set during
        // authentication.
        pc.SetUserData((MultiplayerAuthenticator.AuthRequestMessage)conn.authenticationData, spawnInterior);
        NetworkServer.AddPlayerForConnection(conn, player);

        pc.Initialize();

        // The connection must be in the dictionary before CheckIfEverybodyIsReady indexes it by
        // connection; here it starts as not ready.
        maploadedDatas[conn] = null;
    }

    private void OnImKicked(KickMessage message)
    {
        ReturnToMainMenu(AllPopups.YouWereKicked);
    }

    public void SetTransport(bool isFizzy)
    {        
        if (isFizzy)
        {
            Transport.active = fizzyTransport;
            // The NetworkManagerHUD component is destroyed only when switching to Fizzy.
            Destroy(GetComponent<NetworkManagerHUD>());
            Debug.Log("fizzy olduk aga!");
        }
        else
        {
            Transport.active = telepathyTransport;
            Debug.Log("telepathy olduk aga!");
        }
    }

    public static bool ReturningToMainMenu { get; private set; } = false;

    public static void ReturnToMainMenu(AllPopups? popup = null)
    {
        // Repeated calls do nothing until the scene-load callback clears ReturningToMainMenu.
        if (ReturningToMainMenu) return;
        ReturningToMainMenu = true;

        CameraBasics.Current = StaticInstance<InitUI>.Instance.blackSeeingCamera;

        singleton.StopHost();
        lookForReadyPlayersAfterThis = false;
        if (SteamManager.CurrentLobby != null) SteamMatchmaking.LeaveLobby(SteamManager.CurrentLobby.Value);
        SteamManager.CurrentLobby = null;
        Debug.Log(SteamManager.CurrentLobby);
        InGameUI.FadeInOut?.Invoke(1);

        StaticInstance<InitUI>.Instance.connectingLoadingObject.SetActive(false);
        StaticInstance<InitUI>.Instance.waitingForOtherPlayersLoadingObject.SetActive(false);

        // MainMenu is loaded, and every other loaded scene except MainMenu and Init is unloaded.
        // Fade-out, unpausing and the optional popup happen only after that load completes.
        App.LoadSceneAndUnloadOther(singleton,
        new string[] { "MainMenu" },
        Enumerable.Range(0, SceneManager.loadedSceneCount).Select(x =>
        {
            return SceneManager.GetSceneAt(x).name;
        }).Where(x =>
        {
            return x != "MainMenu" && x != "Init";
        }).ToArray(), true, null, delegate
        {
            ReturningToMainMenu = false;
            InGameUI.FadeInOut?.Invoke(0);
            StaticInstance<InGameUI>.Instance.SetPauseStatus(false);

            if (popup != null) InitUI.PopupManager.ShowPopup(popup.Value);
        });
    }

    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();

        //closing millish seconds
        TryUtils.InvokeIn(this, 0.3f, delegate
        {
            if (!Application.isPlaying) return;

            ReturnToMainMenu(AllPopups.UnknownError);
        });
    }

    #region start
    /// <summary>
    /// The scene name the next EveryoneIsReady will ask clients to unload; after each all-ready
    /// message it becomes networkSceneName.
    /// </summary>
    public static string sceneToUnload;

    public void CustomChangeSceneMessage(CustomSceneChange msg)
    {
        StaticInstance<InGameUI>.Instance.SetFriendsInvitable(false);

        StartCoroutine(ChangeSceneScenario());

        IEnumerator ChangeSceneScenario()
        { 
            // Fades to black and freezes every player before the 0.25-second wait and the scene
            // work.
            StaticInstance<InitUI>.Instance.Fade(1);
            StaticInstance<InitUI>.Instance.waitingForOtherPlayersLoadingObject.SetActive(true);
            foreach (var ply in PlayerController.AllPlayers)
            {
                ply.StoppedByBlackScreen = true;
            }
        
            yield return new WaitForSeconds(0.25f);

            didWin = false;
            MapIsEnding = false;

            switch (msg.operation)
            {
                case SceneOperation.LoadAdditive:
                    // Only pure clients raise the end-game event here, because ChangeMap already
                    // raised it on the server. A throwing subscriber is swallowed so the load
                    // continues.
                    if (!NetworkServer.active)
                    {
                        try
                        {
                            EndGamePointOfNoReturn?.Invoke();
                        }catch{ }
                    }

                    PlushieTelvivan.peopleSpawnedWithPlushie = 0;
                    
                    lastSetCheckpointPriority = 0;
                    InitUI.StopAllUISFX();

                    // The scene is looked up both by name and by path before loading.
                    if (!SceneManager.GetSceneByName(msg.sceneName).IsValid() && !SceneManager.GetSceneByPath(msg.sceneName).IsValid())
                    {
                        StaticInstance<InitUI>.Instance.StartLoading();

                        NetworkClient.isLoadingScene = true;

                        // On a host, loading starts one second later than on pure clients.
                        if (NetworkServer.active) yield return new WaitForSeconds(1);

                        loadingSceneAsync = SceneManager.LoadSceneAsync(msg.sceneName, LoadSceneMode.Additive);

                        // Updates the loading bar each frame. If loadingSceneAsync is set to null,
                        // for example by OnStopClient, the client returns to the main menu and the
                        // coroutine ends.
                        do
                        {
                            StaticInstance<InitUI>.Instance.UpdateLoadingFill(loadingSceneAsync.progress);

                            if (ReturnToMainMenuIfNull(loadingSceneAsync)) yield break;
                            yield return null;
                        }
                        while (loadingSceneAsync != null && !loadingSceneAsync.isDone);

                        if (loadingSceneAsync == null)
                        {
                            ReturnToMainMenu(AllPopups.UnknownError);
                            yield break;
                        }

                        StaticInstance<InitUI>.Instance.UpdateLoadingFill(1);

                        // Waits one frame after the load completes before making the new scene
                        // active.
                        yield return null;

                        // Set server scene as active scene to spawn objects there
                        SceneManager.SetActiveScene(SceneManager.GetSceneByName(msg.sceneName));

                        StaticInstance<InitUI>.Instance.Comms.ResetMicrophoneCapture();

                        if (PlayerController.PlayerClient.Enabled) PlayerController.PlayerClient.Value.Teleport(spawnPoint);
                        // Only on the server is the local player's interior set to the spawn
                        // interior.
                        if (NetworkServer.active) PlayerController.PlayerClient.Value.SetInteriorOnServer(spawnInterior);

                        // MapLoaded is sent only after a fresh load; the already-loaded branch
                        // sends nothing, so the server keeps that client marked not ready.
                        NetworkClient.Send(new MapLoaded());
                    }
                    else
                    {
                        Debug.LogWarning($"Scene {msg.sceneName} is already loaded");
                        NetworkClient.isLoadingScene = false;
                    }
                    break;

                case SceneOperation.UnloadAdditive:
                    lastSetCheckpointPriority = 0;
                    spawnInterior = null;
                    ChristmasGift.giftsOpened = 0;

                    // The light-probe handler is attached only while the unload runs and is
                    // detached once it finishes.
                    LightProbes.needsRetetrahedralization += LightProbes_needsRetetrahedralization;
                    if (SceneManager.GetSceneByName(msg.sceneName).IsValid() || SceneManager.GetSceneByPath(msg.sceneName).IsValid())
                    {
                        loadingSceneAsync = SceneManager.UnloadSceneAsync(msg.sceneName, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
                        while (loadingSceneAsync != null && !loadingSceneAsync.isDone) yield return null;
                    }
                    else
                    {
                        Debug.LogWarning($"Cannot unload { msg.sceneName} with UnloadAdditive operation");
                        NetworkClient.isLoadingScene = false;
                    }
                    LightProbes.needsRetetrahedralization -= LightProbes_needsRetetrahedralization;
                    break;
            }
        }
    }
    /// <summary>
    /// Non-null while EndGameRoutine is running; CancelEndGame and IsGameFinishing both read it.
    /// </summary>
    private static IEnumerator endEnumerator;
    private void LightProbes_needsRetetrahedralization()
    {
        LightProbes.Tetrahedralize();
    }
    #endregion

    private static bool ReturnToMainMenuIfNull(object loadingSceneAsync)
    {
        if (loadingSceneAsync == null)
        {
            ReturnToMainMenu(AllPopups.UnknownError);
            return true;
        }
        return false;
    }

    #region everyone is ready
    /// <summary>
    /// Set by ChangeMap. Readiness checks run only while it is true, and EndGame, client stop and
    /// return to menu clear it.
    /// </summary>
    private static bool lookForReadyPlayersAfterThis;

    void OnEveryoneIsReady_C(EveryoneIsReady ready)
    {
        // On the host, receiving EveryoneIsReady triggers the broadcast that unloads the previous
        // scene on all clients.
        if (NetworkServer.active) UnloadScene(ready.sceneToUnload);

        StartCoroutine(OnMapLoaded_S());
    }

    /// <summary>
    /// The server first clears LostBackroomsChance and respawns every player. After 0.25 seconds
    /// every peer fades in, unfreezes players and fires OnMapLoaded. The waiting indicator is
    /// hidden 0.25 seconds after that.
    /// </summary>
    internal static IEnumerator OnMapLoaded_S()
    {
        if (NetworkServer.active)
        {
            foreach (var ply in PlayerController.AllPlayers)
            {
                ply.LostBackroomsChance = false;
                ply.RespawnOnServer();
            }
        }

        yield return new WaitForSeconds(0.25f);

        StaticInstance<InitUI>.Instance.Fade(0);
        StaticInstance<InitUI>.Instance.EndLoading();

        foreach (var ply in PlayerController.AllPlayers)
        {
            ply.StoppedByBlackScreen = false;
        }

        Debug.Log("on map loaded");
        OnMapLoaded.Invoke();

        yield return new WaitForSeconds(0.25f);

        StaticInstance<InitUI>.Instance.waitingForOtherPlayersLoadingObject.SetActive(false);
    }
    #endregion

    public static void ChangeMap(string newSceneName)
    {
        if (string.IsNullOrWhiteSpace(newSceneName))
        {
            Debug.LogError("ServerChangeScene empty scene name");
            return;
        }

        // Rejects a second change to the same scene while one is already loading; a different
        // scene name is still accepted.
        if (NetworkServer.isLoadingScene && newSceneName == networkSceneName)
        {
            Debug.LogError("Scene change is already in progress for " + newSceneName);
            return;
        }

        // The Steam lobby stops accepting joins once a map change starts.
        if (SteamManager.CurrentLobby != null) SteamMatchmaking.SetLobbyJoinable(SteamManager.CurrentLobby.Value, false);

        try
        {
            // A throwing subscriber is swallowed so the map change still goes out.
            EndGamePointOfNoReturn?.Invoke();
        }catch{ }
        
        NetworkServer.isLoadingScene = true;

        networkSceneName = newSceneName;

        // Enables the readiness check that OnAnyClientsMapIsLoaded performs for this load.
        lookForReadyPlayersAfterThis = true;

        // The server resets shared money and collectibles for the new map.
        StaticInstanceNetworked<WorldServer>.Instance.Money = 0;
        StaticInstanceNetworked<WorldServer>.Instance.Collectibles = 0;

        NetworkServer.SendToAll(new CustomSceneChange
        {
            sceneName = newSceneName,
            operation = SceneOperation.LoadAdditive
        });
    }

    public static void UnloadScene(string newSceneName)
    {
        if (string.IsNullOrWhiteSpace(newSceneName))
        {
            Debug.LogError("ServerChangeScene empty scene name");
            return;
        }

        NetworkServer.SendToAll(new CustomSceneChange
        {
            sceneName = newSceneName,
            operation = SceneOperation.UnloadAdditive
        });
    }

    void OnAnyClientsMapIsLoaded(NetworkConnectionToClient client, MapLoaded loaded)
    {
        // The report is stored even when no load is being tracked, but a check runs only after
        // ChangeMap.
        maploadedDatas[client] = loaded;

        if (!lookForReadyPlayersAfterThis) return;
        CheckIfEverybodyIsReady();
    }

    void CheckIfEverybodyIsReady()
    {
        MapLoaded? data;
        // Returns at the first connection still null; every connection must have an entry in
        // maploadedDatas.
        foreach (var conn in NetworkServer.connections)
        {
            data = maploadedDatas[conn.Value];
            if (data == null)
            {
                Debug.Log("hazir olmayan oyuncular vardi!");
                return;
            }
        }

        // Resetting every entry to null makes the next load start with all clients unready.
        foreach (var conn in NetworkServer.connections)
        {
            maploadedDatas[conn.Value] = null;
        }
        Debug.Log("herkes hazir!");
        // One second later, sends EveryoneIsReady and then advances sceneToUnload. From scene "A",
        // ChangeMap("B") leads to clients unloading "A", and sceneToUnload becomes "B".
        TryUtils.InvokeIn(this, 1, delegate
         {
             NetworkServer.SendToAll(new EveryoneIsReady
             {
                 sceneToUnload = sceneToUnload
             });
             sceneToUnload = networkSceneName;
         });
    }

    public override void OnServerDisconnect(NetworkConnectionToClient conn)
    {
        base.OnServerDisconnect(conn);

        if (maploadedDatas != null)
        {
            if (conn != null)
            {
                maploadedDatas.Remove(conn);
            }
            else
            {

                Debug.LogError("bir connection null idi, bu yuzden sikinti cikmasin diye ugrasiyoruz...");
                // A null connection cannot be removed by key, so the dictionary is rebuilt without
                // any null keys.
                maploadedDatas = maploadedDatas.Where(x => x.Key != null).ToDictionary(x => x.Key, x => x.Value);
            }
        }

        // One second after the disconnect, the game ends if all remaining players are dead.
        // Otherwise readiness is checked again, since the departed client no longer counts.
        TryUtils.InvokeIn(this, 1, delegate
        {
            if (EndGame(true)) { return; }
            if (lookForReadyPlayersAfterThis) CheckIfEverybodyIsReady();
        });
    }
    #region Game End
    static bool didWin = false;
    public static bool IsGameFinishing => didWin || endEnumerator != null;
    public static event Action EndGamePointOfNoReturn;
    public static bool ReachedEndGamePointOfNoReturn { get; private set; } = false;

    public static bool MapIsEnding { get; set; }

    public static bool DontWait5SecondsForEndGame { get; set; }

    /// <returns>true if the game was ended, false if already ended</returns>
    public static bool EndGame(bool deadCheck)
    {
        if (endEnumerator != null)
        {
            return false;
        }

        if (networkSceneName == "InGame" || SceneManager.GetActiveScene().name == "InGame") return false;

        //sahne degistirmeden oyunu bitirmenin anlami yok
        if (loadingSceneAsync != null) { return false; }

        //tekrar bitirmeye gerek yok
        if (didWin) { return false; }

        if (PlayerController.AllPlayers.Count == 0)
        {
            Debug.Log("oyuncu kalmadi ki bitirek oyunu :))");
            return false;
        }

        if (deadCheck)
        {
            //kimse ölmeden öldürüyordun hani hepsini
            foreach (var ply in PlayerController.AllPlayers)
            {
                if (!ply.IsDead)
                {
                    return false;
                }
            }
        }
        else
        {
            didWin = true;
        }

        Debug.Log("oyun bitti!");

        lookForReadyPlayersAfterThis = false;
        // The routine is stored so CancelEndGame can stop it and IsGameFinishing can report it.
        endEnumerator = EndGameRoutine();
        singleton.StartCoroutine(endEnumerator);
        return true;
    }

    static IEnumerator EndGameRoutine()
    {
        // DontWait5SecondsForEndGame is read when the routine first runs, which happens inside
        // StartCoroutine.
        if (!DontWait5SecondsForEndGame) yield return new WaitForSeconds(5);
 
        ReachedEndGamePointOfNoReturn = true;
        EndGamePointOfNoReturn?.Invoke();
        yield return new WaitForSeconds(0.5f);

        // Ends by moving everyone back to "InGame" and then respawning each player with no
        // interior.
        ChangeMap("InGame");
        yield return new WaitForSeconds(1);

        foreach (var ply in PlayerController.AllPlayers)
        {
            ply.RespawnOnServer();
            ply.SetInteriorOnServer(null);

            // Inventories are cleared on the server, or on a client only for its local player.
            if (NetworkServer.active || ply.isLocalPlayer) ply.Inventory.ClearInventory();
        }

        ReachedEndGamePointOfNoReturn = false;
        endEnumerator = null;
    }

    public static void CancelEndGame()
    {
        // A win cannot be cancelled; only a death-triggered end can be cancelled.
        if (didWin) return;
        ReachedEndGamePointOfNoReturn = false;
        if (endEnumerator != null) singleton.StopCoroutine(endEnumerator);
        endEnumerator = null;
    }
    #endregion

    #region kick
    public static void KickPlayer(NetworkConnectionToClient conn)
    {
        if (conn == null) return;
        try
        {
            conn.Send(new KickMessage());
            // The kick message is sent first. The disconnect is scheduled 0.5 seconds later on the
            // InitUI instance.
            TryUtils.InvokeIn(StaticInstance<InitUI>.Instance, 0.5f, delegate { conn.Disconnect(); });
        }
        catch (Exception e)
        {
            Debug.LogError("Error when kicking a player " + e.Message);
        }

    }

    #endregion

    #region return to lobby
    /// <summary>
    /// Refuses while already in "InGame" or while any player is in a cutscene.
    /// </summary>
    public static bool ReturnToLobby()
    {
        Scene scene = SceneManager.GetActiveScene();

        if (scene.name == "InGame") { return false; }

        foreach (var ply in PlayerController.AllPlayers) { if (ply.InCutscene) return false; }

        NetworkServer.SendToAll(new ReturnToLobbyMessage());

        return true;
    }

    void OnWantedToReturnToLobby(ReturnToLobbyMessage message)
    {
        // Every receiver shows loading and fades; only the server goes on to kill players.
        StaticInstance<InitUI>.Instance.StartLoading();
        StaticInstance<InitUI>.Instance.CustomFadeIn(0);

        if (!NetworkServer.active) return;

        DamageContext damageContext = new DamageContext
        {
            damage = 500,
            backroomsDeMultiplier = 1,
            damageType = DamageType.Silent,
            deathType = DeathType.Silent,
            force = 0
        };

        // Each player takes 500 silent damage. The flag is set only around this loop, so only an
        // end-game started during the loop skips the 5-second wait.
        DontWait5SecondsForEndGame = true;
        foreach (var p in PlayerController.AllPlayers)
        {
            p.TakeDamageOnServer(damageContext);
        }
        DontWait5SecondsForEndGame = false;
    }
    #endregion
}
