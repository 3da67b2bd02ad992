/*
 * Tests for seats (ForceLook), the ladder, the trampoline, the spooktrain and the shrink booth,
 * all acting on the host's local player. The constructor resets the world and hosts a game for
 * each test. Seat and Door build networked ForceLook and Cabinet objects inactive, wire their
 * private fields and events, then activate and spawn them. Several tests depend on timing: a wait
 * of 0.6 s before a second Interact, the train's boarding delay, and the booth's staged process.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J30_SeatsLadderRideTests
    {
        /// <summary>
        /// The local player of the game hosted in the constructor, new for each test.
        /// </summary>
        readonly PlayerController me;

        public J30_SeatsLadderRideTests()
        {
            TestWorld.Fresh();
            me = TestWorld.Host().Local;
        }

        /// <summary>
        /// The seat's constraint is the transform of its "View" child. Every occupancy event is
        /// assigned an instance so listeners can be attached, and the seat is placed before it is
        /// activated and spawned.
        /// </summary>
        public static ForceLook Seat(Vector3 at)
        {
            var go = InteractableWorld.Net("Seat");
            go.SetActive(false);
            var seat = go.AddComponent<ForceLook>();
            seat.Set("constraintTransform", go.Child("View").transform).Set("OnOccupiedStateChange", new UnityEvent<bool>());
            seat.OnStartedOccupied = new UnityEvent();
            seat.OnStoppedOccupied = new UnityEvent();
            seat.OnStartedOccupiedServer = new UnityEvent<ITelvivanCharacter>();
            seat.OnStoppedOccupiedServer = new UnityEvent();
            go.transform.position = at;
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            return seat;
        }

        [Fact]
        public void J30_Seat_GivesTheOccupierAConstraint_OnlyTheOccupierReleases()
        {
            // The seat is one unit in front of the player.
            ForceLook seat = Seat(me.Position + Vector3.forward);
            ITelvivanCharacter occupier = null;
            seat.OnStartedOccupiedServer.AddListener(c => occupier = c);
            // With its default rotation the seat faces away from the player and cannot be used.
            // Turned to look back at the player, it can.
            Assert.False(seat.CanInteract(me));
            seat.transform.rotation = Quaternion.LookRotation(Vector3.back);
            Assert.True(seat.CanInteract(me));

            // Occupying reports the occupier on the server, constrains the player to the seat's
            // transform and forces the seat as the player's interactable.
            seat.Interact(me);
            Assert.Same(me, occupier);
            Assert.Equal(seat.ConstraintTransform, me.ConstraintClient.Value);
            Assert.Same(seat, me.Interaction.ForceInteractable);
            // Once occupied, the seat refuses further interaction.
            Assert.False(seat.CanInteract(me));
            var other = new GameObject("Other");
            other.SetActive(false);
            // A second character cannot take an occupied seat, so SetOccuppier returns false. The
            // object stays inactive.
            Assert.False(seat.SetOccuppier(other.AddComponent<SkinwalkerBrainless>()));

            // Waits 0.6 s before interacting again, and that second Interact by the occupier
            // releases the constraint and clears the occupier.
            Driver.RunFor(0.6f);
            seat.Interact(me);
            Assert.False(me.ConstraintClient.Enabled);
            Assert.Null(seat.OccupierServer);
        }

        [Fact]
        public void J30_Ladder_ForwardClimbsToTheTop_AndDismounts()
        {
            // A plain GameObject, not networked.
            var go = new GameObject("Ladder");
            var ladder = go.AddComponent<Ladder>();
            Transform Point(string name, Vector3 at)
            {
                var t = go.Child(name).transform;
                t.position = at;
                return t;
            }
            // Climbing runs from Start at the foot to End 4 m up. StartFinal is one metre behind
            // the foot and EndFinal one metre past the top, where the climber steps off.
            ladder.Set("start", Point("Start", Vector3.zero)).Set("startFinal", Point("StartFinal", new Vector3(0f, 0f, -1f)))
                .Set("end", Point("End", new Vector3(0f, 4f, 0f))).Set("endFinal", Point("EndFinal", new Vector3(0f, 4f, 1f)));
            ladder.Interact(me);
            Driver.SetAxis("VerticalMovement", 1f);
            Driver.RunFor(1f);
            // After one second of holding forward, the climber is partway up, between 2 and 4 m.
            Assert.InRange(me.Position.y, 2f, 4f);
            // The climb must finish at EndFinal, within 0.01, inside the given step bound.
            Assert.True(Driver.RunUntil(() => Vector3.Distance(me.Position, new Vector3(0f, 4f, 1f)) < 0.01f, 90));

            // Leaving a seat after the climb does not cut the next climb short.
            ForceLook seat = Seat(me.Position + Vector3.forward);
            seat.transform.rotation = Quaternion.LookRotation(Vector3.back);
            seat.Interact(me);
            Driver.RunFor(0.6f);
            seat.Interact(me);
            Assert.False(me.ConstraintClient.Enabled);
            // The ladder's forceLeaveLadder flag is still false after the seat is left, so the
            // next climb is not cut short.
            Assert.False((bool)ladder.Get("forceLeaveLadder"));
            // Puts the player back at the foot for the second climb.
            me.transform.position = Vector3.zero;
            ladder.Interact(me);
            Driver.RunFor(1f);
            Assert.InRange(me.Position.y, 2f, 4f);
            Assert.True(Driver.RunUntil(() => Vector3.Distance(me.Position, new Vector3(0f, 4f, 1f)) < 0.01f, 90));

            // A second interact while climbing keeps the climb at one speed.
            Driver.Step();
            // Back at the foot once more for the double-interact check.
            me.transform.position = Vector3.zero;
            ladder.Interact(me);
            Driver.RunFor(0.25f);
            ladder.Interact(me);
            Driver.RunFor(0.25f);
            Assert.InRange(me.Position.y, 1.5f, 2f); // 0.5 s at 4 m/s, not twice that
        }

        [Theory]
        [InlineData(true, 50f, 70.711f)]
        [InlineData(false, 12f, 8f)]
        public void J30_Trampoline_LaunchesTheCharacterUp_AndSetsItsXZ(bool fixedXZ, float minY, float speedXZ)
        {
            var pad = new GameObject("Trampoline");
            var trampoline = pad.AddComponent<Tramboline>();
            // An empty clip list leaves the trampoline no sound to play.
            trampoline.Set("min", minY).Set("trambolineClips", new AudioClipMultiple { clips = new AudioClip[0] });
            if (!fixedXZ)
            {
                // With zero fixed XZ velocity, the player's own XZ speed is scaled by 4 and
                // clamped to 1..8. For example, 3 × 4 = 12 is clamped to the expected 8.
                trampoline.Set("xzVelocity", Vector3.zero).Set("playerXZVelocityMultiplier", new Optional<float>(4f))
                    .Set("playerXZVelocityMin", 1f).Set("playerXZVelocityMax", 8f);
            }
            var trigger = pad.Child<TrambolineTrigger>("Trigger");
            trigger.OnEntered = new UnityEvent<ITrambolinable>();
            // The trigger's entered event is routed to the trampoline, as the scene would do.
            trigger.OnEntered.AddListener(trampoline.OnTrambolinableEntered);
            me.XZVelocity = new Vector3(3f, 0f, 0f);
            // The player is falling at -5, so the launch must replace that value with the minimum
            // upward speed.
            me.YVelocity = -5f;

            Driver.Send(trigger.gameObject, "OnTriggerEnter", me.GetComponent<CharacterController>());
            Assert.Equal(minY, me.YVelocity);
            Assert.Equal(speedXZ, me.XZVelocity.magnitude, 3);
            // The launch also marks the character as not grounded.
            Assert.False(me.data.isGrounded);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J30_Spooktrain_RidesALapFiveSecondsAfterBoarding_LockedIn_OnlyIfTheRiderStillPlays(bool inCutscene)
        {
            // The wagon is a seat at the origin, at the start of a 20-unit straight track.
            ForceLook wagon = Seat(Vector3.zero);
            var go = InteractableWorld.Net("Train");
            go.SetActive(false);
            var track = go.Child<UnityEngine.Splines.SplineContainer>("Track");
            track.Spline = new UnityEngine.Splines.Spline(new[] { new UnityEngine.Splines.BezierKnot(Vector3.zero), new UnityEngine.Splines.BezierKnot(new Vector3(0f, 0f, 20f)) });
            go.AddComponent<Spooktrain>().Set("splineContainer", track).Set("wagons", new[] { wagon }).Set("moveSpeed", 0.5f).Set("acceleration", 50f);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);

            wagon.Interact(me);
            me.InCutscene = inCutscene;
            // Nothing moves during the first 4.9 s after boarding.
            Driver.RunFor(4.9f);
            Assert.Equal(0f, wagon.transform.position.z);
            // By 5.9 s a ride has started, unless the rider is in a cutscene, in which case the
            // wagon stays at the start.
            Driver.RunFor(1f);
            if (inCutscene)
            {
                Assert.Equal(0f, wagon.transform.position.z);
                return;
            }
            Assert.InRange(wagon.transform.position.z, 6f, 12f);
            // A push during the ride does not free the rider, who stays constrained to the wagon.
            me.GetPushedByForceOnClient(Vector3.forward);
            Assert.Equal(wagon.ConstraintTransform, me.ConstraintClient.Value);
            // Waits for the ride's lock on the rider to lift, then a little longer.
            Assert.True(Driver.RunUntil(() => !me.CantSetConstraintNull, 150));
            Driver.RunFor(0.1f);
            // After the lap the wagon is back near the start and stays there.
            float stop = wagon.transform.position.z;
            Assert.InRange(stop, 0f, 1f); // back at the start
            Driver.RunFor(1f);
            Assert.Equal(stop, wagon.transform.position.z);

            // Boarding again and leaving before the start runs no ride and locks no one.
            wagon.Interact(me);
            Driver.RunFor(0.6f);
            wagon.Interact(me);
            Driver.RunFor(0.6f);
            wagon.Interact(me);
            // The first of these boardings was 5.7 s ago (0.6 + 0.6 + 4.5), past the five-second
            // start, so its timer must not have carried over after that boarding was left.
            Driver.RunFor(4.5f);
            Assert.Equal(stop, wagon.transform.position.z);
            Assert.False(me.CantSetConstraintNull);
        }

        /// <summary>
        /// Builds a networked Cabinet with a 90° open angle on its "Joint" child and a linear open
        /// curve.
        /// </summary>
        static Cabinet Door(string name)
        {
            var go = InteractableWorld.Net(name);
            go.SetActive(false);
            var door = go.AddComponent<Cabinet>().Set("cabinetJoint", go.Child("Joint").transform).Set("openAngle", 90f)
                .Set("openCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            door.OnToggled = new UnityEvent<bool>();
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            return door;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void J30_ShrinkBooth_ClosesFadesShrinksTheOneInside_ThenOpensTheExit_SkippingWhoLeftPlay(bool inCutscene)
        {
            // Door is the booth's entrance and TinyDoor its exit.
            Cabinet door = Door("Door"), tinyDoor = Door("TinyDoor");
            var go = InteractableWorld.Net("Booth");
            go.SetActive(false);
            var booth = go.AddComponent<Smallifier>().Set("door", door).Set("tinyDoor", tinyDoor)
                .Set("col", go.AddComponent<BoxCollider>()).Set("smokeParticle", go.Child<ParticleSystem>("Smoke"));
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            // At spawn the entrance is open and the exit is shut.
            Assert.True(door.IsOpen);
            Assert.False(tinyDoor.IsOpen);

            booth.Activate(); // no one inside
            Assert.True(door.IsOpen);
            // (the stand-in's overlap query finds no one in the box: the process Activate starts for the one player found)
            booth.StartCoroutine((System.Collections.IEnumerator)booth.Call("Process", me, false));
            // The entrance shuts at once when the process starts.
            Assert.False(door.IsOpen);
            Driver.RunFor(2.1f);
            // The cutscene flag is set 2.1 s into the process, before the shrinking step, so a
            // player who has left play is skipped.
            me.InCutscene = inCutscene;
            Driver.RunFor(3f);
            // After 5.1 s in total the player is small, unless in a cutscene.
            Assert.Equal(!inCutscene, me.data.isSmall);
            // Places the booth one unit in front of the player, facing the player.
            booth.transform.SetPositionAndRotation(me.Position + Vector3.forward, Quaternion.LookRotation(Vector3.back));
            Assert.Equal(inCutscene, booth.CanInteract(me)); // only normal-sized players, from the front
            Assert.False(door.IsOpen);
            Assert.True(tinyDoor.IsOpen);
            // Clears the cutscene flag before the player interacts with the booth.
            me.InCutscene = false;

            // Interacting resets the booth: the entrance opens again and the exit closes.
            booth.Interact(me);
            Assert.True(door.IsOpen);
            Assert.False(tinyDoor.IsOpen);
        }
    }
}
