/*
 * Tests the basketball court mini-game on a hosted game: picking up and holding the ball, charging
 * and releasing a throw, scoring by distance, scoreboard digits, refused pickups, steals, aim
 * assist and the ways the ball gets dropped. The constructor builds the court inactive, wires
 * hoops, two-digit scoreboards, winner objects, the ball and both triggers by reflective Set, then
 * activates and spawns it. Pick, Hold and Basket drive the triggers and hoops the way play would.
 * A static hoop event writes the last hoop index into entered, which the asserts read.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J37_BasketballTests
    {
        readonly HostedGame game;
        readonly PlayerController me;
        readonly Basketball court;
        readonly BasketballBall ball;
        readonly BasketballHoop[] hoops = new BasketballHoop[2];
        readonly BasketballThrowTrigger thrower;
        readonly BasketballPickTrigger picker;
        readonly AdPanel[][] digits = { new AdPanel[2], new AdPanel[2] };
        readonly DigitalScoreboard[] boards = new DigitalScoreboard[2];
        readonly GameObject[] winners = new GameObject[2];
        /// <summary>
        /// Starts at -2 so that an assert of 0 shows the hoop event really fired, rather than
        /// matching a default.
        /// </summary>
        int entered = -2;

        /// A court around the player: hoop 0 twelve units ahead (+z), hoop 1 twelve behind; 1 point
        /// within 4 units of the hoop, 2 within 8, 3 beyond.
        public J37_BasketballTests()
        {
            TestWorld.Fresh();
            SaveSocket.Load();
            game = TestWorld.Host();
            me = game.Local;
            TestWorld.OnMap();
            me.data.noclip = true; // (no ground under the player)
            Vector3 at = me.Position;
            var go = InteractableWorld.Net("Court");
            // Kept inactive while its fields are set, so the components only wake at
            // go.SetActive(true) below, with everything already wired.
            go.SetActive(false);
            go.transform.position = at;
            court = go.AddComponent<Basketball>();
            for (int i = 0; i < 2; i++)
            {
                hoops[i] = go.Child<BasketballHoop>("Hoop" + i);
                hoops[i].transform.position = at + new Vector3(0, 3, i == 0 ? 12 : -12);
                // hoopPoint is the hoop's own transform, so HoopPoint equals the position above;
                // the aim assist test aims at it.
                hoops[i].Set("hoopPoint", hoops[i].transform);
                var board = boards[i] = go.Child<DigitalScoreboard>("Board" + i);
                for (int d = 0; d < 2; d++)
                {
                    digits[i][d] = board.gameObject.Child<AdPanel>("Digit" + d);
                    digits[i][d].gameObject.AddComponent<MeshRenderer>();
                }
                // Digit 0 is the tens place and digit 1 the units place: a score of 2 reads {0,
                // 2}.
                board.Set("panels", digits[i]);
                winners[i] = go.Child("Winner" + i);
                winners[i].SetActive(false);
            }
            ball = go.Child<BasketballBall>("Ball");
            ball.transform.position = at + new Vector3(3, 1, 0);
            ball.gameObject.tag = "BasketballBall";
            ball.gameObject.AddComponent<Rigidbody>();
            ball.gameObject.AddComponent<SphereCollider>();
            var curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            // The same linear curve, 0 to 1, serves for both the ball's rise and its fall.
            ball.Set("goDownCurve", curve).Set("goUpCurve", curve);
            // A change speed of 0 keeps the power meter fixed at its middle, so every throw gets
            // the same power.
            thrower = go.Child<BasketballThrowTrigger>("Throw").Set("powerChangeSpeed", 0f);
            picker = go.Child<BasketballPickTrigger>("Pick").Set("ball", ball);
            court.Set("fieldCenterTransform", go.transform).Set("source", go.AddComponent<AudioSource>()).Set("hoops", hoops)
                .Set("ball", ball).Set("throwTrigger", thrower).Set("pickTrigger", picker).Set("winnerParticles", winners)
                .Set("scoreboards", boards).Set("consideredAsOnePointsDistance", 4f).Set("consideredAsTwoPointsDistance", 8f);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            // A static event, so one handler is added for each test instance.
            BasketballHoop.OnBallEneteredAnyHoop += Entered;
        }

        void Entered(int hoop) => entered = hoop;

        Rigidbody Body => ball.GetComponent<Rigidbody>();

        /// <summary>
        /// Makes the given player's character controller enter the pick trigger, as walking into it
        /// would.
        /// </summary>
        void Pick(PlayerController who) => Driver.Send(picker.gameObject, "OnTriggerEnter", who.GetComponent<CharacterController>());

        /// Holds interact on the throw trigger for the given seconds, then lets go (what PlayerInteraction does while looking).
        void Hold(float seconds)
        {
            thrower.OnStartedLooking(me);
            // Runs about seconds divided by the frame time frames, holding interact on each one.
            for (float t = 0; t < seconds; t += Driver.FrameTime)
            {
                thrower.LookUpdate(new PlayerInput { interact = true }, true, false, default);
                Driver.Step();
            }
            // This last update, with interact up, is the release that throws or cancels.
            thrower.LookUpdate(new PlayerInput(), false, false, default);
        }

        /// The ball comes down through a hoop after a throw from the given distance in front of it.
        void Basket(int hoop, float distance)
        {
            // The start point is distance units from the hoop toward the court center, at hoop
            // height: Basket(0, 6) throws from z = 12 - 6 = 6 relative to the court, a two-point
            // range since 4 < 6 <= 8.
            Vector3 from = hoops[hoop].transform.position + new Vector3(0, 0, hoop == 0 ? -distance : distance);
            // Registers a throw from that point; the points are judged from its horizontal
            // distance to the hoop.
            court.ThrowRpc(from, Vector3.zero);
            // A downward velocity makes the ball count as falling through the hoop; the third test
            // shows that an upward entry scores nothing.
            Body.velocity = Vector3.down;
            Driver.Send(hoops[hoop].gameObject, "OnTriggerEnter", ball.GetComponent<Collider>());
        }

        /// Seeds the generator so its next value falls below (or not) the threshold.
        internal static void WithRandom(bool below, float threshold)
        {
            // Tries seeds 1, 2, 3 and so on until the first Random.value lands on the wanted side
            // of threshold. It then re-seeds the same seed, so the game's next draw gives that
            // same value.
            for (int seed = 1; ; seed++)
            {
                Random.InitState(seed);
                // < binds tighter than ==, so this compares the result of (value < threshold) with
                // below.
                if (Random.value < threshold == below)
                {
                    Random.InitState(seed);
                    return;
                }
            }
        }

        [Fact]
        public void J37_PickDribbleThrowAndScore_GivesPointsSanityAndScoreboardDigits()
        {
            Pick(me);
            Assert.Same(me, court.ControllingPlayer);
            // A held ball is kinematic, so physics does not move it while it is carried.
            Assert.True(Body.isKinematic);
            Driver.RunFor(0.5f);
            Assert.True(Vector3.Distance(ball.transform.position, court.GetThrowPosition(me)) <= 1.5f);

            // Facing +x, level: the meter stands at its middle (speed 0), which is the full 50, pitched up 50 degrees.
            me.data.yaw = 90;
            me.data.pitch = 0;
            Driver.RunFor(0.5f);
            // 0.7 s of charging is past the half-second that the cancel test shows is needed for a
            // real throw.
            Hold(0.7f);
            Assert.Null(court.ControllingPlayer);
            Assert.False(me.IsCharging);
            Assert.True(ball.BallIsThrown);
            Assert.Equal(50f, Body.velocity.magnitude, 2);
            // The vertical part of a 50-unit throw pitched up 50 degrees is 50 * sin 50° ≈ 38.3.
            Assert.Equal(50f * Mathf.Sin(50 * Mathf.Deg2Rad), Body.velocity.y, 2);

            me.Syncer.Sanity = 10;
            Basket(0, 6);
            Assert.Equal(0, entered);
            // The basket raised sanity from 10 to 60.
            Assert.Equal(60, me.Syncer.Sanity);
            // A two-point basket from 6 units shows as tens 0, units 2 on hoop 0's board.
            Assert.Equal(new[] { 0, 2 }, System.Array.ConvertAll(digits[0], d => (int)d.Get("adIndex")));
        }

        [Theory]
        [InlineData(2f, 1)]
        [InlineData(6f, 2)]
        [InlineData(20f, 3)]
        public void J37_Points_ByHorizontalThrowDistance_ToTheHoopsTeam(float distance, int points)
        {
            // Hoop 1 adds to team2Score. From 2 units it gives 1 point (within 4), from 6 it gives
            // 2 (within 8), and from 20 it gives 3.
            Basket(1, distance);
            Assert.Equal(points, (int)court.Get("team2Score"));
            Assert.Equal(0, (int)court.Get("team1Score"));
            Assert.Equal(points, (int)digits[1][1].Get("adIndex"));
        }

        [Fact]
        public void J37_Hoop_UpwardEntryAndRepeatWithinASecondDoNotScore_WinThresholdResets()
        {
            court.Set("winThreshold", 5);
            // An upward throw straight into the hoop: the hoop event still fires, but no points
            // are scored.
            court.ThrowRpc(hoops[0].transform.position, Vector3.up);
            Driver.Send(hoops[0].gameObject, "OnTriggerEnter", ball.GetComponent<Collider>());
            Assert.Equal(0, entered);
            Assert.Equal(0, (int)court.Get("team1Score"));

            Basket(0, 20);
            // The second basket comes within a second of the first, so the score is 3 rather than
            // 6.
            Basket(0, 20);
            Assert.Equal(3, (int)court.Get("team1Score"));
            Driver.RunFor(1.1f);
            // After 1.1 s a third basket brings the score to 6, past the threshold of 5. Team 0's
            // winner object turns on, and the score and its digit go back to 0.
            Basket(0, 20);
            Assert.True(winners[0].activeSelf);
            Assert.Equal((0, 0), ((int)court.Get("team1Score"), (int)digits[0][1].Get("adIndex")));
        }

        [Fact]
        public void J37_Pickup_RefusedWhenCharging_Untargettable_BlackedOut_StaleOrInCooldown()
        {
            me.IsCharging = true;
            Pick(me);
            me.IsCharging = false;
            me.StoppedByBlackScreen = true;
            Pick(me);
            me.StoppedByBlackScreen = false;
            // A direct pickup command with no trigger entry just before it is refused too; the
            // test's title calls this case stale.
            court.IPickedTheBallCmd(me);
            Assert.Null(court.ControllingPlayer);

            PlayerController bob = game.Join(2, "Bob");
            court.IPickedTheBallCmd(null, bob.connectionToClient);
            Assert.Same(bob, court.ControllingPlayer);
            // A pickup right after a throw falls inside the cooldown and is refused.
            court.ThrowRpc(ball.transform.position, Vector3.up);
            court.IPickedTheBallCmd(null, bob.connectionToClient);
            Assert.Null(court.ControllingPlayer);
            Driver.RunFor(4f); // (past the joiner's no-damage time)
            // Once Bob has taken 500 damage, his pickup command is refused.
            bob.TakeDamageOnServer(new DamageContext { damage = 500, backroomsDeMultiplier = 1 });
            court.IPickedTheBallCmd(null, bob.connectionToClient);
            Assert.Null(court.ControllingPlayer);
        }

        [Fact]
        public void J37_Steal_OnlyFromInFrontOfTheHolder()
        {
            PlayerController bob = game.Join(2, "Bob");
            court.IPickedTheBallCmd(null, bob.connectionToClient);
            Driver.RunFor(0.9f);
            // Bob stands 2 units ahead of the local player on +z. At yaw 0 he faces away, so the
            // local player is behind him and cannot steal.
            bob.transform.position = me.Position + new Vector3(0, 0, 2);
            bob.data.yaw = 0;
            Pick(me);
            Assert.Same(bob, court.ControllingPlayer);

            // Turned around at yaw 180, Bob faces the local player, and the steal works.
            bob.data.yaw = 180;
            Pick(me);
            Assert.Same(me, court.ControllingPlayer);
        }

        [Fact]
        public void J37_Throw_ReleaseWithinHalfASecondCancels_AndOnlyTheHolderThrows()
        {
            Pick(me);
            Driver.RunFor(0.5f);
            // Released after 0.3 s, so the throw is cancelled and the ball stays held.
            Hold(0.3f);
            Assert.Same(me, court.ControllingPlayer);
            Assert.False(me.IsCharging);

            PlayerController bob = game.Join(2, "Bob");
            // The command comes from Bob, who is not the holder, so it is ignored.
            court.ThrowBallCmd(30f, bob.connectionToClient);
            Assert.Same(me, court.ControllingPlayer);
        }

        [Fact]
        public void J37_AimAssist_FacingTheHoop_SendsTheBallThroughIt()
        {
            Pick(me);
            Driver.RunFor(0.9f);
            me.transform.position = court.transform.position;
            me.data.yaw = 0;
            me.data.pitch = 0;
            // Sets up the next random draw to be at least 0.15 before the throw reads it.
            WithRandom(false, 0.15f);
            court.ThrowBallCmd(20f);
            Vector3 v = Body.velocity, from = ball.LastThrownPosition, hoop = hoops[0].HoopPoint;
            // t is the flight time until the ball reaches the hoop's z, taken from the horizontal
            // velocity alone.
            float g = -Physics.gravity.y, t = (hoop.z - from.z) / v.z;
            Assert.Equal(0f, v.x, 3);
            // Projectile height at time t must equal hoop height.
            Assert.Equal(hoop.y, from.y + v.y * t - g * t * t / 2, 2);
            // Vertical velocity at t is negative, so the ball is falling when it crosses the hoop.
            Assert.True(v.y - g * t < 0);
        }

        [Fact]
        public void J37_Drops_PushOneInThree_Death_KnockWithCooldown_AndFallResets()
        {
            PlayerController bob = game.Join(2, "Bob");
            Pick(me);
            // A draw below 2/3 keeps the ball in hand after a push; only a draw of 2/3 or more
            // drops it, one chance in three.
            WithRandom(true, 0.6666667f);
            GameData.OnPushed(bob, me);
            Assert.Same(me, court.ControllingPlayer);
            WithRandom(false, 0.6666667f);
            GameData.OnPushed(bob, me);
            Assert.Null(court.ControllingPlayer);

            Driver.RunFor(0.9f);
            Pick(me);
            // The holder's death drops the ball.
            me.TakeDamageOnServer(new DamageContext { damage = 500, backroomsDeMultiplier = 1 });
            Assert.Null(court.ControllingPlayer);

            ((IExplodable)ball).ExplotanoOnServer(ball.transform.position - Vector3.right, 10f);
            Assert.Equal(40f * Vector3.right, Body.velocity);
            ((IExplodable)ball).ExplotanoOnServer(ball.transform.position + Vector3.right, 10f);
            Assert.Equal(40f * Vector3.right, Body.velocity);

            // Below -30 the ball is returned within two steps to its start spot, (3, 1, 0) from
            // the court.
            ball.transform.position = new Vector3(0, -31, 0);
            Driver.Step(2);
            Assert.True(Vector3.Distance(court.transform.position + new Vector3(3, 1, 0), ball.transform.position) < 0.1f);
        }
    }
}
