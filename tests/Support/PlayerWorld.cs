using UnityEngine;

namespace Tests
{
    /// The hosted game the player jobs (J09-J14) run in.
    public static class PlayerWorld
    {
        /// Loads the settings as the start does, then hosts a game with its local player (whose paranoia speed
        /// curve is 1).
        public static HostedGame Play()
        {
            SaveSocket.Load();
            HostedGame game = TestWorld.Host();
            TestWorld.Set(game.Local, "paranoiaMoveSpeedCurve", AnimationCurve.Linear(0f, 1f, 10f, 1f));
            return game;
        }

        /// Where the physics' ground check would find ground under the player for its next movement step.
        public static void Ground(PlayerController p)
        {
            p.data.isGrounded = true;
            p.data.velocityY = 1e-4f;
        }
    }
}
