/*
 * Tests the bowling lane. The constructor adds a Bowling component to an inactive GameObject and
 * fills its references with TestWorld.Fill. It also turns off gravity on the pin prefab and sets
 * the pin spacing, all before activating the object, and 15 pins exist once it is active. Balls
 * are handed to the lane by sending OnTriggerEnter with the ball's collider. Each round's result
 * arrives through the static Bowling.OnBowlingReset event and is recorded in rounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J23_BowlingTests
    {
        readonly HostedGame game;
        readonly Bowling lane;
        readonly Transform pins;
        /// <summary>
        /// One tuple per OnBowlingReset call, in order: lane, fallen pins, balls and total pins.
        /// </summary>
        readonly List<(Bowling lane, int fallen, int balls, int total)> rounds = new List<(Bowling, int, int, int)>();
        PlayerController Local => game.Local;

        public J23_BowlingTests()
        {
            TestWorld.Fresh();
            game = UsedItemWorld.Play();
            // The lane as the map holds it; the lane's floor holds the pins up.
            var go = new GameObject("Lane");
            // Inactive while the fields are set, so Unity runs the component's Awake and OnEnable
            // only after SetActive(true), with the values in place.
            go.SetActive(false);
            lane = TestWorld.Fill(go.AddComponent<Bowling>(), 0);
            ((Rigidbody)TestWorld.Get(lane, "skittlePrefab")).useGravity = false;
            TestWorld.Set(lane, "skittleOffsetX", .3f);
            TestWorld.Set(lane, "skittleOffsetZ", .3f);
            pins = (Transform)TestWorld.Get(lane, "skittleParent");
            go.SetActive(true);
            Bowling.OnBowlingReset += (l, fallen, balls, total) => rounds.Add((l, fallen, balls, total));
        }

        /// <summary>
        /// A bowling ball placed 10 units up with no velocity, for tests that need a ball without
        /// throwing one.
        /// </summary>
        static DroppedItem Ball() => SpawnManager.SpawnDroppedItemWithData(Vector3.up * 10f, Quaternion.identity, new ItemData((byte)AllItems.BowlingBall, 0), -1, Vector3.zero, Vector3.forward, 0f);

        /// <summary>
        /// Uses the first collider found on the item or its children.
        /// </summary>
        void Enter(DroppedItem item) => Driver.Send(lane.gameObject, "OnTriggerEnter", item.GetComponentInChildren<Collider>());

        [Fact]
        public void J23_AThrownBallRollsDownTheLaneAndTheFallenPinsAreCounted()
        {
            ItemWorld.Hand<BowlingBallItem>(Local, AllItems.BowlingBall);
            Local.Inventory.AddItem(0, (byte)AllItems.BowlingBall);
            Assert.Equal(15, pins.childCount);

            Driver.Hold("Fire1", true);
            Driver.Step(80);
            // Set just before the release frame, so the throw picks up this velocity.
            Local.data.velocityXZ = new Vector3(3f, 0f, 1f);
            Driver.Hold("Fire1", false);
            Driver.Step();
            var ball = UsedItemWorld.Only<BowlingBall>();
            var body = ball.GetComponent<Rigidbody>();
            // Power after 80 frames, (sin(1.333 s x 2) + 1) / 2 = 0.7286, folds to 0.2714: (0.2714 + 0.5) x 15 = 11.57 along the
            // facing, plus only the sideways part of the player's velocity.
            Assert.Equal(11.57f, Vector3.Dot(body.velocity, Local.Forward), 1);
            Assert.Equal(3f, body.velocity.x, 3);
            Assert.True(ball.GetComponent<AudioSource>().isPlaying);
            Assert.False(Local.Inventory.Contains(AllItems.BowlingBall));

            Enter(ball.GetComponent<DroppedItem>());
            Transform[] standing = Enumerable.Range(0, 15).Select(i => pins.GetChild(i)).ToArray();
            // Three pins are upset by hand: one rotated 90 degrees, one tilted 50 degrees, one
            // moved 3 units forward. The 3 fallen in the result shows that all three count.
            standing[0].Rotate(90f, 0f, 0f);
            standing[1].Rotate(0f, 0f, 50f);
            standing[2].position += Vector3.forward * 3f;
            // 5.1 s after the ball enters, one round is reported: 3 fallen, 1 ball, 15 pins.
            Driver.RunFor(5.1f);
            Assert.Equal(new[] { (lane, 3, 1, 15) }, rounds);

            // Two seconds later a fresh set stands; a ball lost below the world is back where it was thrown.
            Driver.RunFor(2f);
            // The old pins are destroyed and 15 new ones stand upright.
            Assert.True(standing.All(p => p == null));
            Assert.Equal(15, pins.childCount);
            Assert.All(Enumerable.Range(0, 15), i => Assert.Equal(Vector3.up, pins.GetChild(i).up));
            Assert.InRange(ball.transform.position.y, -50f, 0f);
        }

        [Fact]
        public void Round_OneAtATimeIgnoresOtherItemsAndWaitsForPower()
        {
            // A flashlight entering the lane starts no round.
            Enter(SpawnManager.SpawnDroppedItem(Vector3.zero, Quaternion.identity, new ItemData((byte)AllItems.Flashlight, 0)));
            Driver.RunFor(6f);
            Assert.Empty(rounds);

            // With the power off, a ball starts no round either, even after 6 s.
            lane.SetPowerState(false);
            Enter(Ball());
            Driver.RunFor(6f);
            Assert.Empty(rounds);
            // A second ball enters while the power is still off, and then the power comes back.
            // The round counts both balls, and 0 fallen because no pin was touched.
            Enter(Ball());
            lane.SetPowerState(true);
            Driver.RunFor(5.1f);
            Assert.Equal(new[] { (lane, 0, 2, 15) }, rounds);
        }
    }
}
