/*
 * Tests the friendly skinwalker's trust: pushes raise it, it kills its target once trusted, the
 * kill is called off if the target turns to face it, crouching while it is in view raises trust,
 * reverse walkers pick their targets only in the backrooms, and mimicry is switched off when the
 * voice folder cannot be made. The constructor pools the prefab together with a Head prefab that
 * has a rigidbody, which is the head left behind after a kill.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J40_FriendlySkinwalkerTests
    {
        readonly PlayerController me;
        readonly FriendlySkinwalker prefab;

        public J40_FriendlySkinwalkerTests()
        {
            TestWorld.Fresh();
            prefab = Foes.Friendly();
            me = Foes.Host().Local;
            me.LostBackroomsChance = true;
            Foes.Pool(prefab, Driver.Prefab("Head").AddComponent<Rigidbody>());
        }

        /// <summary>
        /// Reads the private trustFactor by reflection.
        /// </summary>
        static float Trust(FriendlySkinwalker sk) => (float)TestWorld.Get(sk, "trustFactor");

        /// Five pushes give it trust 35 (ruthless: no onlooker stops it); it kills its target (150 Decap), leaves a head, runs away.
        [Fact]
        public void J40_TrustedWalkerKillsTargetThenRunsAway()
        {
            var sk = SpawnManager.SpawnSkinwalkerFriendly(new Vector3(0f, 0f, -3f), 0f);
            Foes.RunGrounded(sk, 0.5f);
            Assert.Same(me, sk.TargetPlayer);
            for (int i = 0; i < 5; i++)
            {
                sk.data.isGrounded = true;
                sk.Interact(me);
                // Every push after the first one starts it running away.
                Assert.Equal(i >= 1, sk.IsRunningAway);
            }
            // Five pushes give trust 35, which is 7 per push.
            Assert.Equal(35f, Trust(sk));
            // Gives the kill up to 40 runs of 0.25 s, 10 s in all.
            for (int i = 0; i < 40 && !me.IsDead; i++)
            {
                Foes.RunGrounded(sk, 0.25f);
            }
            Assert.True(me.IsDead);
            // The pooled Head, the only body with a Rigidbody, has been left behind.
            Assert.NotNull(Object.FindFirstObjectByType<Rigidbody>());
            // 3.5 s after the kill, trust is back to 0 and it has no target.
            Foes.RunGrounded(sk, 3.5f);
            Assert.Equal(0f, Trust(sk));
            Assert.Null(sk.TargetPlayer);
        }

        [Fact]
        public void J40_KillAbortedWhenTargetTurnsToSeeIt_OnlookerLosesSanity()
        {
            var sk = SpawnManager.SpawnSkinwalkerFriendly(new Vector3(0f, 0f, -2f), 0f);
            Foes.RunGrounded(sk, 0.5f);
            // Trust 21 is set directly, which is enough to start the kill behaviour.
            TestWorld.Set(sk, "trustFactor", 21f);
            Assert.True(Driver.RunUntil(() => TestWorld.Get(sk, "currentBehaviour") is FriendlySkinwalker.TryKill, 300));
            float sanity = me.Syncer.Sanity;
            // The walker is behind the player on -z, so turning to yaw 180 faces it.
            me.SetCameraValues(0f, 180f);
            Foes.RunGrounded(sk, 1f);
            Assert.False(me.IsDead);
            Assert.Equal(0f, Trust(sk));
            // Seeing it costs more than 80 sanity.
            Assert.True(me.Syncer.Sanity < sanity - 80f);
        }

        [Theory]
        [InlineData(0f, true)]
        [InlineData(180f, false)]
        public void J40_TrustGrowsWhenTargetCrouchesWhileSeeingIt(float yaw, bool grows)
        {
            var sk = SpawnManager.SpawnSkinwalkerFriendly(new Vector3(0f, 0f, 3f), 0f);
            sk.UsesCustomBehaviour = true;
            Foes.RunGrounded(sk, 0.5f);
            // It stands 3 units ahead on +z: yaw 0 keeps it in view and 180 does not. Holding
            // LeftControl crouches.
            me.SetCameraValues(0f, yaw);
            Driver.Hold("LeftControl", true);
            Foes.RunGrounded(sk, 1f);
            Assert.Equal(grows, Trust(sk) > 0.5f);
        }

        [Theory]
        [InlineData(false, false, true)]
        [InlineData(true, false, false)]
        [InlineData(true, true, true)]
        public void J40_ReverseWalkerOnlyTargetsBackroomsPlayers(bool reverse, bool inBackrooms, bool targets)
        {
            prefab.playReverse = reverse;
            // InBackrooms is set by reflection.
            typeof(PlayerController).GetProperty("InBackrooms").SetValue(me, inBackrooms);
            var sk = SpawnManager.SpawnSkinwalkerFriendly(new Vector3(0f, 0f, 3f), 0f);
            Foes.RunGrounded(sk, 0.5f);
            // A normal walker always targets the player; a reverse one targets them only in the
            // backrooms.
            Assert.Equal(targets, sk.TargetPlayer == me);
        }

        [Fact]
        public void J40_VoiceFolderThatCannotBeMadeDisablesMimicry()
        {
            // A file where the voice diagnostics folder would go keeps the folder from being
            // created.
            File.WriteAllText(Path.Combine(Application.dataPath, "..", "Dissonance_Diagnostics"), "");
            var sk = SpawnManager.SpawnSkinwalkerFriendly(Vector3.zero, 0f);
            Assert.True((bool)TestWorld.Get(sk, "disableAudioPlaying"));
        }
    }
}
