/*
 * Tests for the local player's movement, camera and shakes on a fresh PlayerWorld. Each test feeds
 * input through Driver axes and held keys, steps frames, and checks PlayerController.data, the
 * CharacterController and the camera objects. Walked gives the horizontal speed expected after a
 * number of frames, so the speed tests compare against an exact curve rather than a fixed number.
 */
using System;
using EZCameraShake;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J09_MovementTests
    {
        public J09_MovementTests()
        {
            TestWorld.Fresh();
        }

        /// <summary>
        /// Expected speed when each frame closes 1/60 of the gap to a target of 5 × factor,
        /// starting from rest. Example: factor 1 and 30 frames gives 5 × (1 − (59/60)^30) ≈ 5 ×
        /// 0.396 ≈ 1.98.
        /// </summary>
        static float Walked(float factor, int frames) => 5f * factor * (1f - Mathf.Pow(1f - 1f / 60f, frames));

        [Fact]
        public void J09_LookWalkFallAndComeBackAtSpawn()
        {
            PlayerController p = PlayerWorld.Play().Local;
            Assert.Same(p.Cam, CameraBasics.Current);
            Assert.True(p.Cam.GetComponent<AudioListener>().enabled);
            Assert.True(InitUI.Instance.connectingLoadingObject.activeSelf);
            // The spawn point is lifted to y = 5 so the respawn later in the test can be told
            // apart from the fall.
            MultiplayerNetworkManager.spawnPoint = new Vector3(3f, 5f, 3f);

            Driver.SetAxis("Mouse X", 9f);
            Driver.SetAxis("Mouse Y", -200f);
            // Mouse Y of -200 for ten frames overshoots by far, so the expected pitch of 89 below
            // reads as a cap.
            Driver.Step(10);
            Driver.SetAxis("Mouse X", 0f);
            Driver.SetAxis("VerticalMovement", 1f);
            Driver.Step(30);

            // Ten frames of Mouse X at 9 add up to the yaw of 90, compared to three decimal
            // places.
            Assert.Equal(90f, p.data.yaw, 3);
            // Pitch moves only because the saved settings reached the player's late subscription (invertY sign).
            Assert.Equal(89f, p.data.pitch);
            // Airborne (nothing underfoot): air acceleration toward 5 units/s along the yaw (+x).
            Assert.Equal(Walked(1f, 30), p.data.velocityXZ.x, 3);
            // Movement follows the yaw: the player advanced along +x while z stayed within 0.001
            // of zero.
            Assert.True(p.transform.position.x > 0.5f && Mathf.Abs(p.transform.position.z) < 1e-3f);
            Assert.True(p.data.velocityY < 0f && p.transform.position.y < 0f);
            // The syncer's latest snapshot carries the same horizontal velocity as the local
            // movement data.
            Assert.Equal(p.data.velocityXZ.x, p.Syncer.LatestSync.velocityXZ.x, 3);

            // The player falls with nothing underfoot until it is back above y = 0 within 400
            // frames, at which point it stands exactly at the spawn point set above.
            Assert.True(Driver.RunUntil(() => p.transform.position.y > 0f, 400));
            Assert.Equal(MultiplayerNetworkManager.spawnPoint, p.transform.position);
            // The connecting cover is lifted by InvokeIn on the player one second after it started.
            Assert.False(InitUI.Instance.connectingLoadingObject.activeSelf);
        }

        [Theory]
        [InlineData("crouch", 0.5f)]
        [InlineData("charging", 0.2f)]
        [InlineData("slowers", 0.3f)]
        [InlineData("webbed", 0.05f * 0.5f)]
        [InlineData("small", 0.1f)]
        public void J09_SpeedFactors(string cause, float factor)
        {
            PlayerController p = PlayerWorld.Play().Local;
            switch (cause)
            {
                case "crouch":
                    Driver.Hold("LeftControl", true);
                    break;
                case "charging":
                    p.IsCharging = true;
                    break;
                case "slowers":
                    // Two overlapping slowers at 0.5 and 0.3: the expected factor of 0.3 means the
                    // strongest one applies rather than their product 0.15.
                    foreach (float m in new[] { 0.5f, 0.3f })
                    {
                        var slower = new GameObject("Mud").AddComponent<PlayerSlower>();
                        TestWorld.Set(slower, "speedMultiplier", m);
                        Driver.Send(slower.gameObject, "OnTriggerEnter", p.GetComponent<CharacterController>());
                    }
                    break;
                case "webbed":
                    p.GetWebbedIdiotRpc();
                    break;
                case "small":
                    p.Smallify(false);
                    break;
            }
            // One step lets the slowdown take effect before forward input begins.
            Driver.Step();
            Driver.SetAxis("VerticalMovement", 1f);
            Driver.Step(30);

            // With yaw 0, walking forward runs along +z; for factor 0.5, Walked gives about 0.99
            // after 30 frames.
            Assert.Equal(Walked(factor, 30), p.data.velocityXZ.z, 3);
        }

        [Theory]
        [InlineData("calm", true)]
        [InlineData("paranoid", false)]
        [InlineData("sticky", false)]
        public void J09_JumpNeedsGroundCalmAndFreeFeet(string state, bool jumps)
        {
            PlayerController p = PlayerWorld.Play().Local;
            if (state == "paranoid")
            {
                TestWorld.OnMap();
                p.Syncer.AddParanoiaPleaseCmd(10f);
            }
            else if (state == "sticky")
            {
                // A multiplier of 1 leaves speed unchanged, so only preventJumping differs from
                // the calm case.
                var glue = new GameObject("Glue").AddComponent<PlayerSlower>();
                TestWorld.Set(glue, "speedMultiplier", 1f);
                TestWorld.Set(glue, "preventJumping", true);
                Driver.Send(glue.gameObject, "OnTriggerEnter", p.GetComponent<CharacterController>());
            }
            Driver.Step();

            // At spawn the player is airborne, so this press must not jump and vertical speed
            // stays negative.
            Driver.Press("Jump");
            Driver.Step(2);
            Assert.True(p.data.velocityY < 0f);

            PlayerWorld.Ground(p);
            Driver.Press("Jump");
            Driver.Step();

            // A granted jump sets vertical speed to sqrt(2 × 9.81 × 1 × 2) ≈ 6.264 and clears
            // isGrounded; a refused one leaves the player grounded with vertical speed -5.
            Assert.Equal(jumps ? Mathf.Sqrt(2f * 9.81f * 1f * 2f) : -5f, p.data.velocityY, 3);
            Assert.Equal(!jumps, p.data.isGrounded);
        }

        [Fact]
        public void J09_CrouchStaysWhileWebbedAndNoInputWhileBlackedOut()
        {
            PlayerController p = PlayerWorld.Play().Local;
            CharacterController cc = p.GetComponent<CharacterController>();
            Driver.Hold("LeftControl", true);
            Driver.Step();
            Assert.True(p.data.isCrouching);
            Assert.Equal(p.config.crouchHeight, cc.height);

            // Webbing keeps the crouch for a full 60 frames after the key is released; 2.1 more
            // seconds let the web wear off and the player stand back up to height 2.
            p.GetWebbedIdiotRpc();
            Driver.Hold("LeftControl", false);
            Driver.Step(60);
            Assert.True(p.data.isCrouching);
            Driver.RunFor(2.1f);
            Assert.False(p.IsWebbed);
            Assert.False(p.data.isCrouching);
            Assert.Equal(2f, cc.height);

            // With the black screen flag set, ten frames of mouse and forward input change neither
            // yaw nor speed.
            p.StoppedByBlackScreen = true;
            Driver.SetAxis("Mouse X", 10f);
            Driver.SetAxis("VerticalMovement", 1f);
            Driver.Step(10);
            Assert.Equal(0f, p.data.yaw);
            Assert.Equal(0f, p.data.velocityXZ.z);
        }

        [Fact]
        public void J09_ConstraintHoldsThePlayerOnItsTransform()
        {
            PlayerController p = PlayerWorld.Play().Local;
            Transform seat = new GameObject("Seat").transform;
            seat.position = new Vector3(4f, 1f, 2f);

            // While constrained the player stays exactly on the seat with zero horizontal speed
            // despite forward input; clearing the constraint lets the still-held input move it
            // past z = 2 within five frames.
            p.SetConstraint(seat);
            Assert.True(p.ConstraintClient.Enabled);
            Driver.SetAxis("VerticalMovement", 1f);
            Driver.RunFor(0.5f);
            Assert.Equal(seat.position, p.transform.position);
            Assert.Equal(Vector3.zero, p.data.velocityXZ);

            p.SetConstraint(null);
            Assert.False(p.ConstraintClient.Enabled);
            Driver.Step(5);
            Assert.True(p.transform.position.z > seat.position.z);
        }

        [Fact]
        public void J09_EmoteOrbitsTheThirdPersonCamera()
        {
            PlayerController p = PlayerWorld.Play().Local;
            Driver.Hold("Emote", true);
            Driver.Hold("Alpha2", true);
            Driver.SetAxis("Mouse X", 5f);
            // The player is grounded again before each of the four frames.
            for (int i = 0; i < 4; i++)
            {
                PlayerWorld.Ground(p);
                Driver.Step();
            }

            Assert.True(p.Anims.IsEmoting);
            TPSCamera tps = TPSCamera.Instance;
            Assert.True(tps.IsCameraActive);
            Assert.Same(tps.Cam, CameraBasics.Current);
            Assert.False(p.Cam.enabled);
            // Started at the player's yaw (5 after the first frame), then turned by the mouse in each LateUpdate.
            Assert.Equal(25f, tps.transform.rotation.eulerAngles.y, 2);
            // The camera sits 3 − 0.01 = 2.99 units back along its local -z.
            Assert.Equal(-(3f - 0.01f), ((Transform)TestWorld.Get(tps, "cameraTransform")).localPosition.z, 3);
        }

        [Fact]
        public void J09_ShakesReachEveryShakerByDistanceWhenEffectsAreOn()
        {
            PlayerController p = PlayerWorld.Play().Local;
            CameraShaker own = p.Cam.transform.parent.GetComponent<CameraShaker>();
            CameraShaker extra = new GameObject("Extra").AddComponent<CameraShaker>();
            // The extra shaker is registered with a multiplier of 2; registering the same shaker
            // twice throws ArgumentException.
            CameraBasics.AddShaker(extra, 2f);
            Assert.Throws<ArgumentException>(() => CameraBasics.AddShaker(extra));

            // With camera effects off, a shake adds nothing to the player's own shaker.
            SaveSocket.CurrentSave.settings.cameraEffects = false;
            CameraBasics.ShakeOnce(p.Cam.transform.position);
            Assert.Empty(own.ShakeInstances);

            SaveSocket.CurrentSave.settings.cameraEffects = true;
            CameraBasics.ShakeOnce(p.Cam.transform.position + new Vector3(0f, 0f, 6f));
            // A shake 6 units along +z from the camera gives the own shaker a magnitude of 0.75 ×
            // 3 = 2.25, and the extra shaker, with its multiplier of 2, gets 4.5.
            Assert.Equal(0.75f * 3f, own.ShakeInstances[0].Magnitude, 4);
            Assert.Equal(0.75f * 3f * 2f, extra.ShakeInstances[0].Magnitude, 4);
            // Removed at the end so the extra shaker does not stay registered in CameraBasics.
            CameraBasics.RemoveShaker(extra);
        }
    }
}
