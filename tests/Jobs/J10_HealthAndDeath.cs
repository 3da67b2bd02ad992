/*
 * Tests for damage, regeneration, death, respawn, the backrooms second chance and pushing on a
 * fresh world. Hit builds a DamageContext with unit force and an upward normal. Tests call
 * TakeDamageOnServer directly and treat its return value as whether the hit landed.
 * TestWorld.OnMap comes before the damage checks that must land, since the first test expects a
 * hit before it to be refused.
 */
using System;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J10_HealthAndDeathTests
    {
        public J10_HealthAndDeathTests()
        {
            TestWorld.Fresh();
        }

        /// <summary>
        /// Only damage, type and the backrooms multiplier vary; force and normal are fixed.
        /// </summary>
        static DamageContext Hit(int damage, DamageType type = DamageType.General, float backroomsDeMultiplier = 1f) =>
            new DamageContext { damage = damage, damageType = type, force = 1f, normal = Vector3.up, backroomsDeMultiplier = backroomsDeMultiplier };

        [Fact]
        public void J10_HurtRegenerateDieAndRespawnInTheLobby()
        {
            PlayerController p = PlayerWorld.Play().Local;
            // Off the map the hit is expected to be refused.
            Assert.False(p.TakeDamageOnServer(Hit(50)));
            TestWorld.OnMap();
            int died = 0;
            Action<PlayerController> onDied = x => died++;
            PlayerController.OnPlayerDied += onDied;

            Assert.True(p.TakeDamageOnServer(Hit(50, DamageType.Car)));
            // A 50-point Car hit leaves 55, a loss of 45; the 30-point Car hit in the respawn test
            // costs 27, so in both cases Car damage costs nine tenths.
            Assert.Equal(55, p.Health);
            int told = -1;
            // SubscribeToEvent calls the handler at once with the current health, which the next
            // assert checks.
            p.OnHealthChanged_C.SubscribeToEvent(h => told = h);
            Assert.Equal(55, told);
            Driver.RunFor(5.1f);
            // 5.1 seconds of regeneration take health from 55 to 75, and the subscriber is told.
            Assert.Equal(75, p.Health);
            Assert.Equal(75, told);

            Assert.True(p.TakeDamageOnServer(Hit(150)));
            Assert.True(p.IsDead);
            // Once dead, further hits return false, and the death event has fired only once.
            Assert.False(p.TakeDamageOnServer(Hit(10)));
            Assert.Equal(1, died);
            Assert.False(p.Inventory.GetSlot(4).HasItem());
            Assert.True(TPSCamera.Instance.IsCameraActive);

            // Respawn comes within 600 frames, back at full health with the third-person camera
            // off.
            Assert.True(Driver.RunUntil(() => !p.IsDead, 60 * 10));
            PlayerController.OnPlayerDied -= onDied;
            Assert.Equal(100, p.Health);
            Assert.False(TPSCamera.Instance.IsCameraActive);
        }

        [Fact]
        public void J10_RespawnGivesTwoSecondsOfInvulnerability()
        {
            PlayerController p = PlayerWorld.Play().Local;
            TestWorld.OnMap();
            p.Inventory.ClearInventory();
            p.RespawnOnServer();
            // Respawning gives slot 4 item index 9, tagged with the player's own index.
            Assert.Equal(9, p.Inventory.GetSlot(4).itemIndex);
            Assert.Equal(p.playerIndex, p.Inventory.GetSlot(4).data);
            Assert.False(p.TakeDamageOnServer(Hit(30, DamageType.Turret)));
            Driver.RunFor(2f);
            // After 2 seconds a zero-damage hit still reports false, while a 30-point hit lands.
            Assert.False(p.TakeDamageOnServer(Hit(0)));
            Assert.True(p.TakeDamageOnServer(Hit(30, DamageType.Car)));
            Assert.Equal(73, p.Health);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J10_FirstLethalHitMaySendToTheBackrooms(bool lucky)
        {
            PlayerController p = PlayerWorld.Play().Local;
            TestWorld.OnMap();
            var backrooms = new GameObject("Backrooms").AddComponent<BackroomsManager>();
            backrooms.spawnPointsParent = new GameObject("Spawns").transform;
            for (int i = 0; i < 3; i++)
            {
                TestWorld.Child(backrooms.spawnPointsParent.gameObject, "Spawn").transform.position = new Vector3(100f + i, -20f, 0f);
            }
            backrooms.interior = new GameObject("Interior").AddComponent<Interior>();
            Driver.Step();
            MultiplayerNetworkManager.spawnPoint = new Vector3(7f, 3f, 7f);

            // Seed 2 makes the first Random.value at most 0.6 and seed 1 makes it larger;
            // reseeding means the damage call draws that same value.
            UnityEngine.Random.InitState(lucky ? 2 : 1);
            Assert.Equal(lucky, UnityEngine.Random.value <= 0.6f);
            UnityEngine.Random.InitState(lucky ? 2 : 1);
            // A 150-point hit that would kill: the lucky roll sends the player to the backrooms
            // instead, reporting false and keeping it alive.
            bool hurt = p.TakeDamageOnServer(Hit(150, backroomsDeMultiplier: 0f));
            Assert.Equal(!lucky, hurt);
            Assert.Equal(lucky, p.InBackrooms);
            Assert.Equal(lucky, !p.IsDead);
            if (!lucky)
            {
                return;
            }
            Assert.Equal(100, p.Health);
            Assert.False(p.Inventory.GetSlot(4).HasItem());
            // Placed at one of the three spawn points at x = 100, 101 or 102.
            Assert.InRange(p.transform.position.x, 100f, 102f);
            Assert.Same(backrooms.interior, p.CurrentInterior);

            Driver.Step();
            Assert.True(backrooms.CanInteract(p));
            backrooms.Interact(p);
            Assert.False(p.InBackrooms);
            Assert.True(p.StoppedByBlackScreen);
            // After leaving through Interact the player is behind a black screen: 3.9 seconds in
            // it still takes no damage, by 5.1 seconds it is back at the spawn point's x and z,
            // and by 6.1 seconds the screen is lifted and a lethal hit kills.
            Driver.RunFor(3.9f);
            Assert.False(p.TakeDamageOnServer(Hit(150)));
            Driver.RunFor(1.2f);
            // Back at the spawn point (still falling: nothing underfoot here).
            Assert.Equal(new Vector2(7f, 7f), new Vector2(p.transform.position.x, p.transform.position.z));
            Driver.RunFor(1f);
            Assert.False(p.StoppedByBlackScreen);
            Assert.True(p.TakeDamageOnServer(Hit(150)));
            Assert.True(p.IsDead);
        }

        [Theory]
        [InlineData("standing", true)]
        [InlineData("airborne", false)]
        [InlineData("small pusher", false)]
        public void J10_PushNeedsAGroundedTargetAndABigEnoughPusher(string state, bool pushed)
        {
            HostedGame game = PlayerWorld.Play();
            PlayerController target = game.Join(76561198000000002, "Bob");
            int raised = 0;
            GameData.OnPushed = (by, to) => raised++;
            target.data.isGrounded = state != "airborne";
            if (state == "small pusher")
            {
                game.Local.Smallify(false);
            }
            target.transform.position = new Vector3(0f, 0f, 1f);

            // A successful push raises OnPushed once, sets the target's horizontal speed to 5 and
            // clears isGrounded; an airborne target or a small pusher gets no push.
            target.Interact(game.Local);

            Assert.Equal(pushed ? 1 : 0, raised);
            Assert.Equal(pushed ? 5f : 0f, target.data.velocityXZ.magnitude, 3);
            // Grounded afterwards only when the push failed and the target started grounded.
            Assert.Equal(!pushed && state != "airborne", target.data.isGrounded);
            GameData.OnPushed = null;
        }
    }
}
