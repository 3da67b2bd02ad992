using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// Helpers for J65–J72: a death on a map.
    static class MapDeath
    {
        /// Kills the host's own player as a lethal hit on a map would (not in the lobby scene, after the spawn
        /// protection, without the backrooms chance).
        public static void KillLocal(HostedGame game)
        {
            Driver.RegisterScene("Map", () => { });
            SceneManager.LoadScene("Map", LoadSceneMode.Additive);
            Driver.RunFor(2f);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Map"));
            game.Local.TakeDamagePleaseCmd(new DamageContext { damage = 100, backroomsDeMultiplier = 1f });
            Driver.Step();
        }
    }
}
