using System;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// Helpers for J27–J38: a host without players, arcade screens, sounds.
    static class InteractableWorld
    {
        /// A host with no player prefab (server and its own client), running.
        public static void StartServer()
        {
            var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            manager.playerPrefab = Driver.Prefab("Client");
            manager.playerPrefab.AddComponent<NetworkIdentity>();
            manager.StartHost();
            Driver.Step(3);
        }

        /// A networked scene object spawned on the running host.
        public static GameObject Net(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkIdentity>();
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
                .Set("gameOverClip", TestWorld.Clip("over", 0.1f)).Set("gameplayMusicClip", TestWorld.Clip("music", 0.1f));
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
                data.networkedClips[i] = TestWorld.Clip("Networked" + i, 0.1f);
            }
            go.AddComponent<TelvivanSoundManager>().Set("soundData", data);
            go.SetActive(true);
        }
    }
}
