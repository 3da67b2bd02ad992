/*
 * Spawns one Mi 20 units out on z and checks it from outside through its position, velocity,
 * audio, death and the player's sanity. The constructor gives the pooled prefab a rigidbody
 * without gravity, an audio source and a single yell clip. Every test starts from that fresh world
 * and instance.
 */
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J44_MiTests
    {
        readonly HostedGame game;
        readonly PlayerController me;
        readonly Mi mi;

        public J44_MiTests()
        {
            TestWorld.Fresh();
            game = Foes.Host();
            me = game.Local;
            GameObject prefab = Driver.Prefab("Mi");
            prefab.AddComponent<NetworkIdentity>();
            prefab.AddComponent<Rigidbody>().useGravity = false;
            prefab.AddComponent<AudioSource>();
            var yells = new AudioClipMultiple { clips = new[] { AudioClip.Create("Yell", 44100, 1, 44100, false) } };
            var mip = prefab.AddComponent<Mi>();
            TestWorld.Set(mip, "yellClips", yells);
            Foes.Pool(mip);
            mi = SpawnManager.SpawnMi(new Vector3(0f, 2f, 20f));
        }

        [Fact]
        public void J44_FliesToTargetsHeadYellsAndFlinchesWhenHit()
        {
            Assert.Equal(20f, mi.transform.position.z);
            Foes.RunGrounded(null, 1f);
            var rb = mi.GetComponent<Rigidbody>();
            // One second in, it flies toward the player: faster than 5 along -z, yet under 7.5
            // overall.
            Assert.True(rb.velocity.z < -5f && rb.velocity.magnitude < 7.5f);
            // 9 is a squared horizontal distance, so this waits up to 600 frames for it to get
            // within 3 units, height ignored.
            Assert.True(Driver.RunUntil(() => (mi.transform.position - me.transform.position).WithoutYAxisSqrMgntd() < 9f, 600));
            Assert.False(mi.GetComponent<AudioSource>().isPlaying);
            Assert.True(Driver.RunUntil(() => mi.GetComponent<AudioSource>().isPlaying, 600));

            me.Syncer.Sanity = 50f;
            // The touch kills it, raises sanity from 50 to 80 and knocks it away faster than 30. A
            // second touch on the dead Mi changes nothing.
            mi.Interact(me);
            Assert.True(mi.IsDead);
            Assert.Equal(80f, me.Syncer.Sanity, 1);
            Assert.True(rb.velocity.magnitude > 30f);
            mi.Interact(me);
            Assert.Equal(80f, me.Syncer.Sanity, 1);
            Driver.RunFor(3.1f);
            Assert.True(mi == null);
        }

        [Fact]
        public void J44_BoxingDamageOnlyThroughBoxing_ExplosionPushesAway()
        {
            // A boxing hit through TakeDamageOnServer is refused and leaves it alive. An explosion
            // at z 21, 1 unit behind it, reports a hit and drives it along -z faster than 30.
            Assert.False(mi.TakeDamageOnServer(new DamageContext { damageType = DamageType.Boxing }));
            Assert.False(mi.IsDead);
            Assert.True(mi.ExplotanoOnServer(new Vector3(0f, 2f, 21f), 10f));
            Assert.True(mi.GetComponent<Rigidbody>().velocity.z < -30f);
        }

        [Fact]
        public void J44_NoTargetDestroysIt()
        {
            var house = new GameObject("House").AddComponent<SafeTrigger>();
            house.SafeFlags = SafeFlags.InHouse;
            // Entering an InHouse safe trigger leaves the Mi with no target, and it is gone within
            // two steps.
            Driver.Send(house.gameObject, "OnTriggerEnter", me.GetComponent<CharacterController>());
            Driver.Step(2);
            Assert.True(mi == null);
        }
    }
}
