/*
 * Tests the grappling hook. The constructor hands over the hook, finds the scene's
 * GrapplingHookManager and steps one frame. Point creates a hook point under a new parent
 * registered with the manager, offset from the origin of the player's view ray. Press and Release
 * hold or let go of Fire1 for one frame. The tests check the swing on a 9-unit rope, the starting
 * power in the hook's powerLeftXZ and powerLeftY fields, and the upward push from a hook at eye
 * level.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J26_GrapplingHookTests
    {
        readonly HostedGame game;
        readonly GrapplingHookItem hook;
        readonly GrapplingHookManager hooks;
        PlayerController Local => game.Local;

        public J26_GrapplingHookTests()
        {
            TestWorld.Fresh();
            game = UsedItemWorld.Play();
            hook = ItemWorld.Hand<GrapplingHookItem>(Local, AllItems.GrapplingHook);
            Local.Inventory.AddItem(0, (byte)AllItems.GrapplingHook);
            hooks = TestWorld.Scene<GrapplingHookManager>("GrapplingHookManager");
            Driver.Step();
        }

        /// A hook point, as a boat's point parent holds them, at the given offset from the player's view.
        Transform Point(Vector3 offset)
        {
            var parent = new GameObject("GrapplingPoints").transform;
            var point = TestWorld.Child(parent.gameObject, "Point").transform;
            point.position = Local.GetRay().origin + offset;
            hooks.AddGrapplingHookPointParent(parent);
            return point;
        }

        static void Press()
        {
            Driver.Hold("Fire1", true);
            Driver.Step();
        }

        static void Release()
        {
            Driver.Hold("Fire1", false);
            Driver.Step();
        }

        [Fact]
        public void J26_HoldingTheHookSwingsThePlayerOnANineMetreRope()
        {
            Transform point = Point(new Vector3(0f, 3f, 20f));
            Press();
            // While hooked, forcedAcceleration is 0 and the player is off the ground.
            Assert.Equal(0f, Local.data.forcedAcceleration);
            Assert.False(Local.data.isGrounded);
            Driver.RunFor(.5f);
            // Within 0.5 s the player is pulled to within 9 units of the point.
            Assert.InRange((point.position - Local.Position).magnitude, 0f, 9f);

            // Without ground under it the player hangs on the rope, not falling away.
            Driver.RunFor(3.5f);
            Assert.InRange((point.position - Local.Position).magnitude, 8.9f, 9.2f);
            Release();
            Assert.Null(Local.data.forcedAcceleration);
            Driver.RunFor(1f);
            // After release, the player moves away past 9.5 units.
            Assert.InRange((point.position - Local.Position).magnitude, 9.5f, 100f);
        }

        [Theory]
        [InlineData(5f)]
        [InlineData(20f)]
        [InlineData(55f)]
        public void Power_GrowsPastNineMetresUpToThree(float ahead)
        {
            TestWorld.Set(hooks, "maxDistance", 60f);
            Transform point = Point(Local.CameraForward * ahead);
            float distance = (point.position - Local.Position).magnitude;
            Press();
            // The power is 2 plus 0.03 per unit beyond 9, capped at 1, minus one frame's drain at
            // 4 per second. Ignoring the drain, 5 gives 2, about 20 gives 2.33, and 55 gives 46 x
            // 0.03 = 1.38, capped to 3.
            float power = 2f + Mathf.Clamp((distance - 9f) * .03f, 0f, 1f) - 4f * Driver.FrameTime;
            Assert.Equal(power, (float)TestWorld.Get(hook, "powerLeftXZ"), 3);
            Assert.Equal(power, (float)TestWorld.Get(hook, "powerLeftY"), 3);
        }

        [Fact]
        public void GroundedStartJumpsAndALevelHookBoostsUpOncePerHook()
        {
            Transform point = Point(new Vector3(0f, 3f, 20f));
            PlayerWorld.Ground(Local);
            Press();
            // The usual jump speed, sqrt(2 g h), with gravity scaled by gravityMultiplier.
            float jump = Mathf.Sqrt(-2f * Physics.gravity.y * Local.config.jumpHeight * Local.config.gravityMultiplier);
            Assert.InRange(Local.data.velocityY, jump - .5f, jump);
            Release();
            // A second hook without ground under the player adds only 0.5 to 1 upward.
            Press();
            Assert.InRange(Local.data.velocityY, .5f, 1f);
            Release();

            // The point is moved level with the player, 20 units straight ahead.
            point.position = Local.Position + Local.Forward * 20f;
            for (int hookNo = 0; hookNo < 2; hookNo++)
            {
                Press();
                float boosted = Local.data.velocityY;
                Assert.InRange(boosted, 17f, 20f);
                Driver.Step();
                // Each of the two hooks gives a boost of 17 to 20, and the upward speed is lower
                // by the next frame.
                Assert.True(Local.data.velocityY < boosted);
                Release();
            }
        }
    }
}
