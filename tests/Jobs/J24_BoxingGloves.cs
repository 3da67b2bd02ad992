/*
 * Tests the boxing gloves in a two-player game. The constructor gives the gloves one punch clip,
 * reads their BoxableTrigger and puts the gloves in slot 0. A punch is charged by holding Fire1,
 * or started directly with HitCmd. It lands when OnTriggerEnter is sent to the trigger with a
 * target's collider, and hits are counted as BoxHit clips sent to the first remote.
 */
using System;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J24_BoxingGlovesTests
    {
        readonly HostedGame game;
        readonly PlayerController other;
        readonly BoxingGlovesItem gloves;
        readonly BoxableTrigger trigger;
        PlayerController Local => game.Local;

        public J24_BoxingGlovesTests()
        {
            TestWorld.Fresh();
            game = UsedItemWorld.Play();
            other = game.Join(2, "other");
            gloves = ItemWorld.Hand<BoxingGlovesItem>(Local, AllItems.BoxingGloves);
            TestWorld.Set(gloves, "punchClips", new AudioClipMultiple { clips = new[] { TestWorld.Clip("clip") } });
            trigger = (BoxableTrigger)TestWorld.Get(gloves, "boxTrigger");
            Local.Inventory.AddItem(0, (byte)AllItems.BoxingGloves);
            Driver.Step();
        }

        void Punch(Collider target) => Driver.Send(trigger.gameObject, "OnTriggerEnter", target);

        /// <summary>
        /// Counts only BoxHit among the clips remote 0 received.
        /// </summary>
        int BoxHits => Array.FindAll(UsedItemWorld.Sounds(game.Remotes[0]), c => c == AudioNetworkedClips.BoxHit).Length;

        [Fact]
        public void J24_AChargedPunchLungesAndLaunchesThePlayerItLands()
        {
            Driver.Hold("Fire1", true);
            Driver.Step(45);
            Assert.True(gloves.BoxingInProgress);
            Driver.Hold("Fire1", false);
            Driver.Step();

            // While the punch runs, forcedAcceleration is held at 0; once the punch ends it is
            // null again.
            Assert.Equal(0f, Local.data.forcedAcceleration);
            Assert.True(trigger.gameObject.activeSelf);
            // Power after 45 frames: (sin(0.75 s x 2) + 1) / 2 = 0.99875, so Lerp(9, 35) = 34.967.
            Assert.Equal(34.967f, trigger.Power, 3);
            float power = trigger.Power;
            Assert.Equal(Local.CameraForward, trigger.CameraForward);
            Assert.True(Local.Inventory.Contains(AllItems.BoxingGloves));
            Assert.True(Local.itemSource.isPlaying);

            Vector3 lunge = Local.data.velocityXZ;
            Punch(other.GetComponent<Collider>());
            Assert.Equal(1, BoxHits);
            // Landing a hit cuts the puncher's own lunge to a fifth.
            Assert.Equal(lunge * .2f, Local.data.velocityXZ);
            // The target gets camera forward times the power, flattened onto XZ, and leaves the
            // ground.
            Assert.Equal((Local.CameraForward * power).WithoutYAxis(), other.data.velocityXZ);
            Assert.False(other.data.isGrounded);

            Driver.RunFor(.4f);
            // The trigger is off by 0.4 s, and the whole punch has ended by 0.5 s.
            Assert.False(trigger.gameObject.activeSelf);
            Driver.RunFor(.1f);
            Assert.Null(Local.data.forcedAcceleration);
            Assert.False(gloves.BoxingInProgress);
        }

        [Theory]
        [InlineData(float.NaN, 9f)]
        [InlineData(100f, 35f)]
        public void HitCmd_ClampsThePowerAClientSends(float sent, float used)
        {
            gloves.Call("HitCmd", sent);
            Assert.Equal(used, trigger.Power);
        }

        [Fact]
        public void Trigger_SkipsItsOwnerSafeCharactersAndWorksOnlyForATargettableOwner()
        {
            gloves.Call("HitCmd", 20f);
            // Punching one's own collider does nothing.
            Punch(Local.GetComponent<Collider>());
            var safe = new GameObject("NoBoxing").AddComponent<SafeTrigger>();
            safe.SafeFlags = SafeFlags.NoBoxing;
            // The other player is inside a NoBoxing SafeTrigger, so the punch that follows does
            // not hit.
            Driver.Send(safe.gameObject, "OnTriggerEnter", other.GetComponent<Collider>());
            Punch(other.GetComponent<Collider>());
            Driver.Step();
            Assert.Equal(0, BoxHits);

            Driver.Send(safe.gameObject, "OnTriggerExit", other.GetComponent<Collider>());
            // After the target leaves the zone, the owner is killed with 150 damage; a dead
            // owner's trigger lands no hit.
            Assert.True(Local.TakeDamageOnServer(new DamageContext { damage = 150, force = 1f, normal = Vector3.up, backroomsDeMultiplier = 1f }));
            Punch(other.GetComponent<Collider>());
            Driver.Step();
            Assert.Equal(0, BoxHits);
        }
    }
}
