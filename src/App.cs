/*
 * Holds static helpers for scene flow and Steam avatars. A hook that Unity runs before the splash
 * screen may jump to the main menu on -nosplash, loads the Init scene additively, then sets up
 * game data, fonts, language, save data and achievements, and records whether the game started
 * from a menu. LoadScene is a coroutine that additively loads and then unloads named scenes,
 * reporting progress and raising menu and play events; LoadSceneAndUnloadOther runs it on a given
 * MonoBehaviour. Avatars are fetched from Steam once per ID and cached.
 */
using Mirror;

using Newtonsoft.Json;

using Steamworks;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// An easy access point to do most common game tasks
/// </summary>
public static class App
{
    /// <summary>
    /// True when the splash or main menu scene was present at startup; when false, InGameUI is told
    /// it is running a game.
    /// </summary>
    public static bool INIT_FROM_MAIN_MENU { get; private set; }

    public const string SCENE_INIT = "Init";
    public const string SCENE_SPLASHSCREEN = "SplashScreen";
    public const string SCENE_WAITINGROOM = "InGame";
    public const string SCENE_MAIN_MENU = "MainMenu";
    public const string SCENE_PLAYERS = "Players";
    public const string MAP_ZORTAGENE = "ZortaganeMapOlan";
    public const string MAP_YOZGAT = "YozgatMapOlan";

    public static readonly string[] MAPS = new[] { MAP_ZORTAGENE, MAP_YOZGAT };

    /// <summary>
    /// Raised by LoadScene after loading, when the first requested scene is the main menu or the
    /// waiting room scene.
    /// </summary>
    public static event Action? OnReturnedToMainMenu;
    public static event Action? OnStartedPlaying;

    /// <summary>
    /// Keyed by the raw Steam ID; this class only adds entries, so each texture stays alive while
    /// cached.
    /// </summary>
    public static readonly Dictionary<ulong, Texture2D> loadedAvatars = new Dictionary<ulong, Texture2D>();

    /// <summary>
    /// Returns the red normal steamworks spineless smiley
    /// </summary>
    public static Texture2D GetAvatarMayBeUnknown(CSteamID steamId)
    {
        // Falls back to GameData.DefaultAvatar when Steam has no image ready.
        if (GetAvatar(steamId, out var avatar))
        {
            return avatar;
        }
        else
        {
            return GameData.DefaultAvatar;
        }
    }

    public static bool GetAvatar(CSteamID steamId, out Texture2D tex)
    {
        // On a cache miss, a failure to get the size or the pixels returns false without caching,
        // so a later call asks Steam again.
        if (!loadedAvatars.TryGetValue((ulong)steamId, out tex))
        {
            var imageId = SteamFriends.GetMediumFriendAvatar(steamId);

            if (!SteamUtils.GetImageSize(imageId, out var imageWidth, out var imageHeight))
            {
                return false;
            }

            // Four bytes per RGBA pixel, for example 64 × 64 × 4 = 16384 bytes.
            byte[] Image = new byte[imageWidth * imageHeight * 4];

            if (!SteamUtils.GetImageRGBA(imageId, Image, (int)(imageWidth * imageHeight * 4)))
            {
                return false;
            }

            // The RGBA32 format matches the raw byte layout that LoadRawTextureData receives;
            // Apply uploads the pixels to the GPU.
            tex = new Texture2D((int)imageWidth, (int)imageHeight, TextureFormat.RGBA32, false, true);
            tex.LoadRawTextureData(Image);
            tex.Apply();
            loadedAvatars.Add((ulong)steamId, tex);
        }
        return true;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    static async void OnBeforeSplashScreen()
    {
        if (SceneManager.GetSceneByName(App.SCENE_SPLASHSCREEN).IsValid())
        {
            // Case-insensitive scan for -nosplash; any exception while reading the arguments is
            // swallowed and the splash screen stays.
            var args = Environment.GetCommandLineArgs();
            bool noSplash = false;
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    if (args[i].ToLower() == "-nosplash")
                    {
                        noSplash = true;
                        break;
                    }
                }
            }
            catch { }

            if (noSplash)
            {
                SceneManager.LoadScene(App.SCENE_MAIN_MENU);
            }
        }

        // Init is loaded only if it is not already present, so starting from Init does not
        // duplicate it; the remaining setup waits until the load finishes.
        if (!SceneManager.GetSceneByName(App.SCENE_INIT).IsValid())
        {
            var op = SceneManager.LoadSceneAsync(App.SCENE_INIT, LoadSceneMode.Additive);
            while (!op.isDone)
            {
                await Task.Yield();
            }
        }

        GameData.Initialize();
        FontManager.Load();

        // Uses the language Steam reports and falls back to english if that file cannot be loaded.
        if (!LocalizationSystem.SetLanguage(SteamManager.SupposedGameLanguage))
        {
            LocalizationSystem.SetLanguage("english"); // set default language (backup)
        }

        SaveSocket.Load();
        SteamAchievementUtils.OnLoaded();
        UnityEngine.Rendering.DebugManager.instance.enableRuntimeUI = false;

        INIT_FROM_MAIN_MENU = SceneManager.GetSceneByName(SCENE_SPLASHSCREEN).IsValid() || SceneManager.GetSceneByName(SCENE_MAIN_MENU).IsValid();
        

        if (INIT_FROM_MAIN_MENU)
        {
            ((MultiplayerNetworkManager)NetworkManager.singleton).SetTransport(true);
        }

        if (InGameUI.Instance != null)
        {
            InGameUI.Instance.SetGame(!INIT_FROM_MAIN_MENU);
        }
    }

    /// <summary>
    /// The coroutine belongs to the given behaviour, so it stops if that object is destroyed or
    /// deactivated.
    /// </summary>
    public static void LoadSceneAndUnloadOther(
        MonoBehaviour behaviour,
        string[] loadScene,
        string[] unloadScene,
        bool setAsActive = false,
        Action<string, bool>? OnSceneLoaded = null,
        Action? OnEverythingComplete = null,
        Action<float>? OnPercentageChanged = null,
        float artificalLoading = 0)
    {
        behaviour.StartCoroutine(LoadScene(loadScene, unloadScene, setAsActive, OnSceneLoaded, OnEverythingComplete, OnPercentageChanged, artificalLoading));
    }

    /// <summary>
    /// Steps run in order: report 0, wait 20% of the artificial delay, load each missing scene,
    /// wait a frame and the other 80%, optionally set the first scene active, raise events, unload,
    /// rebuild light probes, then complete. Progress adds each scene's async progress and snaps to
    /// the scene count done; with two scenes, the first at 0.5 reports 0.25 and its completion
    /// reports 0.5. A non-null loadScenes must have at least one entry, because element 0 is read.
    /// </summary>
    public static IEnumerator LoadScene(
        string[] loadScenes,
        string[] unloadScenes,
        bool setAsActive = false,
        Action<string, bool> OnSceneLoaded = null,
        Action OnEverythingComplete = null,
        Action<float> OnPercentageChanged = null,
        float artificalLoading = 0)
    {
        if (loadScenes != null)
        {
            OnPercentageChanged?.Invoke(0);

            if (artificalLoading != 0) yield return new WaitForSeconds(artificalLoading * 0.2f);

            var progress = 0.0f;
            var maxProgress = loadScenes.Length;

            for (var i = 0; i < loadScenes.Length; i++)
            {
                var loadScene = loadScenes[i];

                // An already loaded scene is not loaded again; the callback gets false for it and
                // progress is not advanced.
                if (SceneManager.GetSceneByName(loadScene).IsValid())
                {
                    OnSceneLoaded?.Invoke(loadScene, false);
                }
                else
                {
                    var currentProgress = 0.0f;
                    var waiter = SceneManager.LoadSceneAsync(loadScenes[i], LoadSceneMode.Additive);

                    progress += waiter.progress - currentProgress;
                    OnPercentageChanged?.Invoke(progress / maxProgress);
                    currentProgress = waiter.progress;
                    while (!waiter.isDone)
                    {
                        progress += waiter.progress - currentProgress;
                        OnPercentageChanged?.Invoke(progress / maxProgress);
                        currentProgress = waiter.progress;
                        yield return null;
                    }

                    progress = i + 1;
                    OnPercentageChanged?.Invoke(progress / maxProgress);
                }
            }

            yield return null;

            if (artificalLoading != 0) yield return new WaitForSeconds(artificalLoading * 0.8f);

            if (setAsActive)
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(loadScenes[0]));
            }

            if (loadScenes[0] == SCENE_MAIN_MENU)
            {
                OnReturnedToMainMenu?.Invoke();
            }
            else if (loadScenes[0] == SCENE_WAITINGROOM)
            {
                OnStartedPlaying?.Invoke();
            }
        }

        // Only scenes that are currently loaded are unloaded, with one extra frame after each.
        if (unloadScenes != null)
        {
            for (var i = 0; i < unloadScenes.Length; i++)
            {
                var unloadScene = unloadScenes[i];
                if (SceneManager.GetSceneByName(unloadScene).IsValid())
                {
                    var waiter = SceneManager.UnloadSceneAsync(unloadScene);
                    while (!waiter.isDone)
                    {
                        yield return null;
                    }
                    yield return null;
                }
            }

            // Light probe data is rebuilt for the remaining scenes after any unload request.
            if (unloadScenes.Length != 0)
            {
                LightProbes.Tetrahedralize();
            }
        }

        OnEverythingComplete?.Invoke();
    }

    #region Executable Path
    static string executablePath;

    /// <summary>
    /// Computed once as the parent of the data folder and cached.
    /// </summary>
    public static string GetExecutablePath()
    {
        if (executablePath == null)
        {
            executablePath = Path.Combine(Application.dataPath, "..");
        }

        return executablePath;
    }

    #endregion
}
