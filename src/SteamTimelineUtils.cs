/*
 * Keeps the Steam Timeline game mode and state text in step with the game, and adds timeline
 * events when the local player dies or respawns. The entry point runs automatically after the
 * first scene load, waits one second, then subscribes to events; Application.quitting removes
 * those subscriptions. SetGamemode is the single path for mode changes. Death switches to
 * loading-screen mode, and respawn works the mode out again from the active scene.
 */
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SteamTimelineUtils
{    
    /// <summary>
    /// Unity calls this once after the first scene loads. The 1000 ms delay is awaited in an async
    /// void, so events raised before it ends are not seen.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static async void OnBeforeSplashScreen(){
        await System.Threading.Tasks.Task.Delay(1000);

        App.OnReturnedToMainMenu += App_OnReturnedToMainMenu;

        PlayerController.OnPlayerDied += PlayerController_OnPlayerDied;
        PlayerController.OnPlayerRespawned += PlayerController_OnPlayerRespawned;

        MultiplayerNetworkManager.OnMapLoaded.SubscribeToEvent(OnMapLoaded);

        Application.quitting += Application_quitting;
    }

    static void PlayerController_OnPlayerRespawned(PlayerController ply, bool escapedBackrooms)
    {
        // Remote players' respawns are ignored.
        if(!ply.isLocalPlayer) return;
        FireEvent("steam_effect", "You respawned", "Welcome back, pain...", 0,0, ETimelineEventClipPriority.k_ETimelineEventClipPriority_Standard);
        // This restores the scene-based mode that the death handler replaced with LoadingScreen.
        OnMapLoaded();
    }

    static void PlayerController_OnPlayerDied(PlayerController ply)
    {
        // Remote players' deaths are ignored.
        if(!ply.isLocalPlayer) return;
        FireEvent("steam_death", "You died", "Yo got zorted", 0,0, ETimelineEventClipPriority.k_ETimelineEventClipPriority_Standard);
        SetGamemode(ETimelineGameMode.k_ETimelineGameMode_LoadingScreen);
        
    }

    static void OnMapLoaded(){
        string activeScene = SceneManager.GetActiveScene().name;
        // "MainMenu" maps to Menus, "InGame" to Staging, and any other scene to Playing.
        if(activeScene == "MainMenu") {
            SetGamemode(ETimelineGameMode.k_ETimelineGameMode_Menus);
            return;
        }
        if(activeScene == "InGame"){
            SetGamemode(ETimelineGameMode.k_ETimelineGameMode_Staging);
            return;
        }
        SetGamemode(ETimelineGameMode.k_ETimelineGameMode_Playing);
    }

    static void Application_quitting(){
        Application.quitting -= Application_quitting;
        PlayerController.OnPlayerDied -= PlayerController_OnPlayerDied;
        PlayerController.OnPlayerRespawned -= PlayerController_OnPlayerRespawned;
        App.OnReturnedToMainMenu -= App_OnReturnedToMainMenu;
        MultiplayerNetworkManager.OnMapLoaded.UnsubscribeToEvent(OnMapLoaded);
    }

    private static void App_OnReturnedToMainMenu()
    {
        SetGamemode(ETimelineGameMode.k_ETimelineGameMode_Menus);
    }

    public static void SetGamemode(ETimelineGameMode gamemode){
        Debug.Log ($"setting gamemode to {gamemode}");
        SteamTimeline.SetTimelineGameMode(gamemode);
        // The description is cleared first, so a mode that falls to default ends up with no state
        // text.
        SteamTimeline.ClearTimelineStateDescription(0f);
        switch(gamemode){
            default:{
                break;
            }
            case ETimelineGameMode.k_ETimelineGameMode_Playing:{
                SteamTimeline.SetTimelineStateDescription($"In Game", 0f);
                break;
            }
            case ETimelineGameMode.k_ETimelineGameMode_Staging:{
                SteamTimeline.SetTimelineStateDescription($"In Waiting Room", 0f);
                break;
            }
            case ETimelineGameMode.k_ETimelineGameMode_Menus:{
                SteamTimeline.SetTimelineStateDescription($"Main Menu", 0f);
                break;
            }
            case ETimelineGameMode.k_ETimelineGameMode_LoadingScreen:{
                SteamTimeline.SetTimelineStateDescription($"Yo dead ass", 0f);
                break;
            }
        }
    }

    public static void FireEvent(string icon, string title, string description, float delay = 0.0f, float duration = 0.0f, ETimelineEventClipPriority priority = ETimelineEventClipPriority.k_ETimelineEventClipPriority_Standard){
        // Callers set delay, duration and priority; the literal 5 is passed unchanged for every
        // event.
        SteamTimeline.AddTimelineEvent(icon, title, description, 5, delay, duration, priority);
    }
}
