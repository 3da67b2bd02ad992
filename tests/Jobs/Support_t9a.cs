using System;
using UnityEngine;

namespace Tests
{
    /// The hosted game the player jobs (J09-J14) run in.
    public static class PlayerWorld
    {
        /// Loads the settings as the start does, then hosts a game with its local player (whose prefab has a
        /// speed curve of 1 and, being local, no voice playback) and the sound data footsteps read.
        public static HostedGame Play()
        {
            ControllerDetector.throwingFocusMultiplier = 1f;
            SaveSocket.Load();
            HostedGame game = TestWorld.Host();
            TestWorld.Set(TelvivanSoundManager.SM, "soundData", new SoundDataScriptable
            {
                networkedClips = new AudioClip[Enum.GetValues<AudioNetworkedClips>().Length],
                footstepSounds = new AudioClipMultiple[Enum.GetValues<SurfaceType>().Length]
            });
            TestWorld.Set(game.Local, "paranoiaMoveSpeedCurve", AnimationCurve.Linear(0f, 1f, 10f, 1f));
            game.Local.playback = null;
            return game;
        }

        /// Moves the hosted game from the lobby to a map scene the way the host changes maps, and waits out
        /// the respawn's no-damage time there.
        public static void OnMap()
        {
            Driver.RegisterScene("Map", () => { });
            MultiplayerNetworkManager.ChangeMap("Map");
            Driver.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Map", 200);
            Driver.RunFor(4f);
        }

        /// A command (or rpc) of target run as its message arrives, where the caller is a test standing in for another machine.
        public static void Cmd(object target, string name, params object[] args) =>
            target.GetType().GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Invoke(target, args);

        /// Where the physics' ground check would find ground under the player for its next movement step.
        public static void Ground(PlayerController p)
        {
            p.data.isGrounded = true;
            p.data.velocityY = 1e-4f;
        }
    }
}
