/*
 * Boots the game under the test driver and checks what each stage of startup leaves behind: the
 * splash and init scenes, Steam state, popups, save files, transport and language. Each test
 * starts from TestWorld.Fresh, then calls Program.Boot and advances simulated time with
 * Driver.RunFor or Driver.Step before asserting. One test drives App.LoadSceneAndUnloadOther
 * directly. The last test runs the real Host.dll as a child process and inspects its console
 * output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class J01_BootTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this constructor resets the shared static
        /// world before each one.
        /// </summary>
        public J01_BootTests()
        {
            TestWorld.Fresh();
        }

        /// <summary>
        /// SceneManager returns an invalid scene for a name that is not loaded, so this reads as
        /// "is loaded".
        /// </summary>
        static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).IsValid();

        [Fact]
        public void J01_BootPlaysSplashToMainMenuAndQuitsOnTheSteamPopup()
        {
            // Counts raises of OnReturnedToMainMenu so the test can require exactly one once the
            // menu appears.
            int returned = 0;
            Action onReturned = () => returned++;
            App.OnReturnedToMainMenu += onReturned;
            Program.Boot();
            // One second in, the splash is still showing over init, and Steam is not running, so
            // the test expects one popup and Initialized false.
            Driver.RunFor(1f);

            Assert.True(Loaded(App.SCENE_SPLASHSCREEN) && Loaded(App.SCENE_INIT) && !Loaded(App.SCENE_MAIN_MENU));
            Assert.False(SteamManager.Initialized);
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
            Assert.Equal("english", LocalizationSystem.CurrentLocalizationName);
            // Boot writes these three files under persistentDataPath; the file name is passed as
            // the assert message so a failure says which one is missing.
            foreach (string save in new[] { "settings", "finished", "enemiesseen" })
            {
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, save + ".json")), save);
            }
            Assert.True(App.INIT_FROM_MAIN_MENU);
            Assert.IsType<Scenes.SteamTransport>(Transport.active);
            // An avatar that was never loaded gives the default avatar, and asking for it does not
            // add a cache entry.
            Assert.Same(GameData.DefaultAvatar, App.GetAvatarMayBeUnknown(new CSteamID(7)));
            Assert.False(App.loadedAvatars.ContainsKey(7));

            // Running for the full splash length unloads the splash and makes MainMenu the active
            // scene.
            Driver.RunFor((float)Scenes.SplashLength);
            Assert.False(Loaded(App.SCENE_SPLASHSCREEN));
            Assert.Equal(App.SCENE_MAIN_MENU, SceneManager.GetActiveScene().name);
            Assert.NotNull(MainMenuManager.Instance);
            Assert.Equal(1, returned);
            Assert.False(Driver.QuitRequested);

            // The popup answers itself 15 s after it was raised.
            Driver.RunFor(15f - 1f - (float)Scenes.SplashLength + 0.1f);
            Assert.True(Driver.QuitRequested);
            Assert.Equal(0, InitUI.PopupManager.GetPopupCount);
        }

        [Fact]
        public void SkipEndsTheSplashAndConfirmingTheSteamPopupQuits()
        {
            Program.Boot();
            // A few frames let the boot get going before Submit skips the splash.
            Driver.Step(3);
            Driver.Press("Submit");
            Driver.RunFor(0.5f);
            Assert.True(Loaded(App.SCENE_MAIN_MENU) && !Loaded(App.SCENE_SPLASHSCREEN));

            // Enter confirms the open Steam popup, and the quit request shows one frame later.
            Driver.Press("Enter");
            Driver.Step();
            Assert.True(Driver.QuitRequested);
        }

        [Fact]
        public void WithSteamRunningTheBootTakesSteamsLanguageAndRunsCallbacksEveryFrame()
        {
            SteamStandIn.SetRunning(76561198000000001, "Ayla", "turkish");
            // A minimal language file at the path the system looks up, so switching to Steam's
            // language can load it.
            File.WriteAllText(LocalizationSystem.GetLanguagePathByName("turkish"), "{\"lang\":{}}");
            Program.Boot();
            Driver.RunFor((float)Scenes.SplashLength + 1f);

            Assert.True(SteamManager.Initialized);
            Assert.Equal("turkish", LocalizationSystem.CurrentLocalizationName);
            Assert.Equal(0, InitUI.PopupManager.GetPopupCount);

            // An invite arrives through the Steam callback queue and raises one popup. Unlike the
            // Steam-failure popup, it does not quit the game after 20 s.
            SteamStandIn.Post(new LobbyInvite_t { m_ulSteamIDLobby = 5 });
            Driver.Step();
            Assert.Equal(1, InitUI.PopupManager.GetPopupCount);
            Driver.RunFor(20f);
            Assert.False(Driver.QuitRequested);
        }

        [Fact]
        public void LoadSceneReportsLoadedScenesAveragesProgressActivatesAndUnloads()
        {
            // LoadSceneAndUnloadOther takes this component. DontDestroyOnLoad keeps it out of the
            // scenes being unloaded.
            var runner = new GameObject("Runner").AddComponent<Runner>();
            UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
            // Lives in the starting scene. Unity's destroyed-object null check tells whether that
            // scene was unloaded when a callback ran.
            var marker = new GameObject("Marker");
            var reported = new List<string>();
            var progress = new List<float>();
            float completedAt = -1f;
            int returned = 0;
            Action onReturned = () => returned++;
            App.OnReturnedToMainMenu += onReturned;
            // The asserts require the following. Only the scene in the second array is reported,
            // and it is reported while the marker still exists. Progress rises from 0 to 1. The
            // first listed scene becomes active. The old scene and "Test" end unloaded while
            // Players stays loaded. Completion falls between 1 and 1.2 s with the final argument
            // 1.
            App.LoadSceneAndUnloadOther(runner, new[] { App.SCENE_MAIN_MENU, "Test", App.SCENE_PLAYERS }, new[] { "Test" }, true,
                (scene, _) => reported.Add(scene + (marker != null ? " kept" : " gone")), () => completedAt = Time.time, progress.Add, 1f);
            Driver.RunFor(2f);

            Assert.Equal(new[] { "Test kept" }, reported);
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(0f, progress[0]);
            Assert.Equal(1f, progress[^1]);
            Assert.Equal(App.SCENE_MAIN_MENU, SceneManager.GetActiveScene().name);
            Assert.Equal(1, returned);
            Assert.True(marker == null && !Loaded("Test") && Loaded(App.SCENE_PLAYERS));
            Assert.InRange(completedAt, 1f, 1.2f);
        }

        /// <summary>The program itself, as the README starts it: -nosplash goes straight to MainMenu, -lang picks the language.</summary>
        [Fact]
        public void TheProgramWithNoSplashAndLangReachesMainMenuAndEndsByItself()
        {
            // The temporary folder is the program's working directory, so its lang folder and the
            // data/persistent files it writes can be checked there.
            string folder = Directory.CreateTempSubdirectory("j01-").FullName;
            Directory.CreateDirectory(Path.Combine(folder, "lang"));
            File.WriteAllText(Path.Combine(folder, "lang", "turkish.json"), "{\"lang\":{}}");
            var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "-nosplash", "-lang", "turkish" })
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using Process program = Process.Start(start);
            program.StandardInput.Close();
            // Both streams are read to the end before waiting, so all output is collected once the
            // process exits.
            string output = program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
            // 30 s bound so a program that never quits fails the test instead of hanging it.
            Assert.True(program.WaitForExit(30000));

            Assert.Contains("[host] scene loaded: MainMenu (Single)", output);
            Assert.DoesNotContain("splash screen ended", output);
            // The program's log line for switching to the language given by -lang.
            Assert.Contains("Dil turkish yapiliyor", output);
            Assert.Contains("SteamAPI_Init() failed", output);
            Assert.Contains("[host] the game quit", output);
            Assert.DoesNotContain("Exception", output);
            Assert.True(File.Exists(Path.Combine(folder, "data", "persistent", "settings.json")));
        }

        /// <summary>
        /// An empty component that exists only to be passed as the runner.
        /// </summary>
        class Runner : MonoBehaviour
        {
        }
    }
}
