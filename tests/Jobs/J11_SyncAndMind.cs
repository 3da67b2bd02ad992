/*
 * Tests for PlayerSync: remote snapshot interpolation, jump tracking, sanity, friend groups and
 * the fart cooldown. Snapshot sends a PlayerSyncData with no input through the private
 * SendToServerCmd, and tests step the Driver so the result shows on the player. Groups are rebuilt
 * by calling PlayerSync.HandleGroups directly after the positions change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J11_SyncAndMindTests
    {
        public J11_SyncAndMindTests()
        {
            TestWorld.Fresh();
        }

        /// <summary>
        /// Only position, yaw and grounded are set; the other move fields keep their defaults.
        /// </summary>
        static void Snapshot(PlayerController p, Vector3 pos, float yaw, bool grounded)
        {
            var data = new PlayerMoveData { position = pos, yaw = yaw, isGrounded = grounded };
            p.Syncer.Call("SendToServerCmd", new PlayerSyncData(PlayerInput.None, data, null));
        }

        [Fact]
        public void J11_RemoteSnapshotsInterpolateAndCountJumps()
        {
            HostedGame game = PlayerWorld.Play();
            PlayerController bob = game.Join(76561198000000002, "Bob");
            var actions = new List<PlayerActionTracker.PlayerActionType>();
            bob.ActionTracker.OnAnyAction += (c, a) => actions.Add(a);
            var noises = new List<EnemyHearableSoundData>();
            Action<EnemyHearableSoundData> heard = n => noises.Add(n);
            WorldServer.OnSoundHeard += heard;

            Snapshot(bob, Vector3.zero, 0f, true);
            Driver.Step(2);
            Driver.FrameTime = 1f / 120f;
            // Going from grounded to not grounded between these two snapshots is counted as one
            // Jump action.
            Snapshot(bob, new Vector3(2f, 0f, 4f), 90f, false);
            Driver.Step();
            WorldServer.OnSoundHeard -= heard;

            // Half a send tick later the remote player is half way between its last two snapshots.
            Assert.Equal(new Vector3(1f, 0f, 2f), bob.transform.position);
            // Yaw is interpolated the same way: halfway from 0 to 90 is 45.
            Assert.Equal(45f, bob.viewTransform.rotation.eulerAngles.y, 2);
            Assert.Equal(new[] { PlayerActionTracker.PlayerActionType.Jump }, actions);
            // One jump in this window is expected to give a frequency of 0.5.
            Assert.Equal(0.5f, bob.ActionTracker.GetJumpFrequency());
            Assert.Contains(noises, n => n.source == NoiseSource.PLAYER && n.playerIndex == bob.playerIndex);
        }

        [Fact]
        public void J11_LowSanityWarnsThenExplodes()
        {
            PlayerController p = PlayerWorld.Play().Local;
            TestWorld.Set(p.Syncer, "sanityAboutToDieClips", new[] { AudioClip.Create("whisper", 1, 1, 1, false) });
            // 100 − 60 = 40; off the map it is back at 100 after 1.1 seconds.
            p.Syncer.DecreaseSanityPleaseCmd(60f);
            Assert.Equal(40f, p.Syncer.Sanity);
            Driver.RunFor(1.1f);
            Assert.Equal(100f, p.Syncer.Sanity);

            TestWorld.OnMap();
            var gib = Driver.Prefab("Gib");
            gib.AddComponent<MeshFilter>();
            TestWorld.Set(TestWorld.Scene<BloodManager>("BloodManager"), "gibPrefab", gib.AddComponent<Gib>());
            p.LostBackroomsChance = true;
            // Down to 5 on the map; after 7.1 seconds the +50 request leaves sanity at 5, and the
            // player dies within the following 5 seconds.
            p.Syncer.DecreaseSanityPleaseCmd(95f);
            Driver.RunFor(7.1f);
            p.Syncer.IncreaseSanityPleaseCmd(50f);
            Assert.Equal(5f, p.Syncer.Sanity);
            Assert.False(p.IsDead);

            Driver.RunFor(5f);
            Assert.True(p.IsDead);
            // Death spawns five gibs from the prefab set on the BloodManager, and all are gone six
            // seconds later.
            Assert.Equal(5, UnityEngine.Object.FindObjectsByType<Gib>(FindObjectsSortMode.None).Length);
            Driver.RunFor(6f);
            Assert.Empty(UnityEngine.Object.FindObjectsByType<Gib>(FindObjectsSortMode.None));
        }

        [Fact]
        public void J11_FriendsApartMakeLonelinessAndRejoiningHeals()
        {
            HostedGame game = PlayerWorld.Play();
            PlayerController me = game.Local;
            PlayerController bob = game.Join(76561198000000002, "Bob");
            TestWorld.OnMap();
            int alone = 0;
            me.Syncer.OnBecomeAlone += () => alone++;
            Assert.False(me.Syncer.IsAlone);
            Assert.Equal(2, me.Syncer.FriendGroup.AmountOfPlayersInGroup);

            // Sent twice so both of the last two snapshots hold the far position and interpolation
            // lands there.
            Snapshot(bob, new Vector3(20f, 0f, 0f), 0f, true);
            Snapshot(bob, new Vector3(20f, 0f, 0f), 0f, true);
            Driver.Step();
            // Twenty units apart, the two players form two groups and OnBecomeAlone fires once.
            PlayerSync.HandleGroups();
            Assert.True(me.Syncer.IsAlone);
            Assert.Equal(1, alone);
            Assert.Equal(2, PlayerSync.Groups.Count);
            me.Syncer.DecreaseSanityPleaseCmd(60f);
            // After more than 30 seconds alone, sanity has dropped below the 40 it was set to.
            Driver.RunFor(31f);
            Assert.True(me.Syncer.BeenAloneFor > 30f);
            float sanity = me.Syncer.Sanity;
            Assert.True(sanity < 40f);

            Snapshot(bob, me.transform.position, 0f, true);
            Snapshot(bob, me.transform.position, 0f, true);
            Driver.Step();
            PlayerSync.HandleGroups();
            Assert.False(me.Syncer.IsAlone);
            // Rejoining the group restores 50 sanity on top of what was left.
            Assert.Equal(sanity + 50f, me.Syncer.Sanity, 3);
            // An empty group has no center and throws.
            Assert.Throws<Exception>(() => new FriendsGroup().Center);
        }

        [Fact]
        public void J11_FartsHaveAFourSecondCooldown()
        {
            PlayerController p = PlayerWorld.Play().Local;
            var source = (AudioSource)TestWorld.Get(p.Syncer, "fartSource");
            // A second H press within the cooldown leaves the fart pitch at 0.5; after 4 seconds a
            // press gives pitch 1.
            Driver.Press("H");
            Driver.Step(2);
            Driver.Press("H");
            Driver.Step(2);
            Assert.Equal(0.5f, source.pitch);
            Driver.RunFor(4f);
            Driver.Press("H");
            Driver.Step();
            Assert.Equal(1f, source.pitch);
        }
    }
}
