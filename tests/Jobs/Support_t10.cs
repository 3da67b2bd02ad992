using System;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// Helpers for J27–J38: scene-style field setting and a host without players.
    static class T10
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// Sets a field as the scene or prefab would (private serialized fields included).
        public static T Set<T>(this T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(this object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Any | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// Calls a method the network layer or a sibling would call.
        public static object Call(this object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, Any | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        /// A host with no player prefab (server and its own client), running.
        public static void StartServer()
        {
            var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            manager.playerPrefab = Driver.Prefab("Client");
            manager.playerPrefab.AddComponent<NetworkIdentity>();
            manager.StartHost();
            Driver.Step(3);
        }

        /// TestWorld.Host plus the scene parts these jobs reach that it leaves out: the HUD's hints and
        /// waiting panel animator, the blood manager, the sound manager and audio pool.
        public static HostedGame Host()
        {
            HostedGame game = TestWorld.Host();
            InGameUI hud = InGameUI.Instance;
            if (hud.Get("hints") is not UIHint[] { Length: > 0 })
            {
                var hints = new UIHint[Enum.GetValues(typeof(UIHints)).Length];
                for (int i = 0; i < hints.Length; i++)
                {
                    hints[i] = new UIHint { str = "hint" };
                }
                hud.Set("hints", hints);
            }
            var waiting = (GameObject)hud.Get("waitingForOtherPlayersInGameObject");
            if (waiting.GetComponent<Animator>() == null)
            {
                waiting.AddComponent<Animator>();
            }
            if (BloodManager.Instance == null)
            {
                TestWorld.Scene<BloodManager>("Blood");
            }
            if (TelvivanSoundManager.SM == null)
            {
                Sounds();
            }
            return game;
        }

        /// Moves the hosted game from the lobby to a map scene as the host changes maps, past the respawn's no-damage time.
        public static void OnMap()
        {
            Driver.RegisterScene("Map", () => { });
            MultiplayerNetworkManager.ChangeMap("Map");
            Driver.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Map", 200);
            Driver.RunFor(4f);
        }

        /// A networked scene object spawned on the running host.
        public static GameObject Net(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkIdentity>();
            return go;
        }

        public static T Child<T>(this GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        public static GameObject Child(this GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// An inactive cabinet screen with the parts ArcadeBase reads (pages: main menu 2 buttons, play type 2,
        /// highscores 1, game over 1); it wakes when the host spawns the scene's objects.
        public static T Arcade<T>(GameObject go, bool playTypePage) where T : ArcadeBase
        {
            go.SetActive(false);
            T arcade = go.AddComponent<T>();
            var leaderRow = Driver.Prefab("Row").AddComponent<ArcadeLeaderboardItem>();
            foreach (string f in new[] { "gradeText", "usernameText", "scoreText" })
            {
                leaderRow.Set(f, leaderRow.gameObject.Child<TMPro.TMP_Text>(f));
            }
            var pages = new ArcadeBase.ArcadePage[4];
            int[] buttons = { 2, 2, 1, 1 };
            for (int i = 0; i < 4; i++)
            {
                pages[i].pageObject = i == 1 && !playTypePage ? null : go.Child("Page" + i);
                pages[i].buttons = new RectTransform[buttons[i]];
                for (int b = 0; b < buttons[i]; b++)
                {
                    pages[i].buttons[b] = go.Child<RectTransform>("Button" + b);
                }
            }
            arcade.Set("pages", pages).Set("selectionTransform", go.Child<RectTransform>("Selection"))
                .Set("shutdownIndicator", go.Child("Shutdown")).Set("mainMenuObject", go.Child("Menu"))
                .Set("gameplayerObject", go.Child("Gameplay")).Set("arcadeSource", go.AddComponent<AudioSource>())
                .Set("controllerTutorial", go.Child("Pad")).Set("keyboardTutorial", go.Child("Keys"))
                .Set("leaderboardPrefab", leaderRow).Set("leaderboardParent", go.Child("Board").transform)
                .Set("gameOverClip", Clip("over")).Set("gameplayMusicClip", Clip("music"));
            return arcade;
        }

        public static AYellowpaper.InterfaceReference<I, MonoBehaviour> Ref<I>(MonoBehaviour value) where I : class
            => new AYellowpaper.InterfaceReference<I, MonoBehaviour> { Value = value as I };

        /// The Init scene's sound manager and audio pool (a clip for every networked sound).
        public static void Sounds()
        {
            var go = new GameObject("Sound");
            go.SetActive(false);
            go.AddComponent<TelvivanAudioPooling>();
            var data = new SoundDataScriptable();
            data.networkedClips = new AudioClip[Enum.GetValues(typeof(AudioNetworkedClips)).Length];
            for (int i = 0; i < data.networkedClips.Length; i++)
            {
                data.networkedClips[i] = Clip("Networked" + i);
            }
            go.AddComponent<TelvivanSoundManager>().Set("soundData", data);
            go.SetActive(true);
        }

        public static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
    }
}
