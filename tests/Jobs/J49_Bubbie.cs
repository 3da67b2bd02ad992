/*
 * Tests Bubbie, which flings the player into the air, eats them midair, and releases an air
 * current that carries a character along a line of points. The constructor starts a fresh hosted
 * game with the player boat at (0, 0, 10). Spawn builds the enemy with fixed timers, and its
 * Airways path is made from the points given. The tests count the OnAirwaysStarted and
 * OnAirwaysFinished events to see when the current begins and ends.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J49_BubbieTests
    {
        readonly HostedGame game;

        public J49_BubbieTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            EnemyScene.PlayerBoat(new Vector3(0f, 0f, 10f));
        }

        static Bubbie Spawn(params Vector3[] airway)
        {
            return EnemyScene.Spawn<Bubbie>("Bubbie", b =>
            {
                // The state starts Unset, and the minimum and maximum action timers are both 0, so
                // the wait before an action is fixed rather than random.
                TestWorld.Set(b, "bubbieState", BubbieState.Unset);
                TestWorld.Set(b, "actionTimerMin", 0f);
                TestWorld.Set(b, "actionTimerMax", 0f);
                TestWorld.Set(b, "sendFlyingStartTime", 1f);
                var points = new GameObject("Points");
                foreach (Vector3 p in airway)
                {
                    TestWorld.Child(points, "Point").transform.position = p;
                }
                // The airway points are placed under one parent, and repulse's parent is pointed
                // at it, so the current follows them in child order.
                TestWorld.Set(TestWorld.Get(b, "repulse"), "parent", points.transform);
            });
        }

        [Fact]
        public void J49_FlingsThePlayerEatsMidairAndTheAirCurrentCarriesThemBackToTheBoat()
        {
            // The current runs from 5 m up at z = 10 to 5 m up at z = 20.
            Bubbie bubbie = Spawn(new Vector3(0f, 5f, 10f), new Vector3(0f, 5f, 20f));
            var anim = (Animator)TestWorld.Get(bubbie, "bubbieAnimator");
            var airways = (Airways)TestWorld.Get(bubbie, "repulse");
            PlayerController p = game.Local;
            int started = 0, finished = 0;
            airways.OnAirwaysStarted += c => started++;
            airways.OnAirwaysFinished += c => finished++;
            float peak = 0f;
            // While waiting for EatMidair, the wait records the player's highest point, for up to
            // 60 × 12 steps.
            Driver.RunUntil(() => { peak = Mathf.Max(peak, p.Position.y); return anim.GetCurrentAnimatorStateInfo(0).IsName("EatMidair"); }, 60 * 12);
            // The fling lifts the player to between 19 and 21 m.
            Assert.InRange(peak, 19f, 21f);
            // Only the fling and the meal have happened so far, and no current has started.
            Assert.Equal(0, started);

            // Still midair where the current begins when Bubbie has eaten: it carries them point by point.
            p.data.noclip = true;
            p.data.velocityY = 0f;
            p.Teleport(new Vector3(0f, 5f, 3f));
            // The current starts once and finishes near the last point at z = 20, releasing the
            // player moving toward -z.
            Driver.RunUntil(() => finished > 0, 60 * 4);
            Assert.Equal(1, started);
            Assert.True((p.Position - new Vector3(0f, 5f, 20f)).magnitude < 1f);
            Assert.True(p.data.velocityXZ.z < 0f);
            // Once the current is done, Bubbie's state returns to Idle.
            Assert.Equal(BubbieState.Idle, TestWorld.Get(bubbie, "bubbieState"));

            // One time only: it idles from then on.
            Driver.RunFor(6f);
            Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("EatMidair"));
        }

        [Fact]
        public void ACharacterStillTravellingWhenTheWindowEndsIsFinishedAndThrown()
        {
            // The last point is 200 m away, so the player cannot arrive before the 2 s window set
            // below ends.
            Bubbie bubbie = Spawn(new Vector3(0f, 5f, 10f), new Vector3(0f, 5f, 200f));
            var anim = (Animator)TestWorld.Get(bubbie, "bubbieAnimator");
            var airways = (Airways)TestWorld.Get(bubbie, "repulse");
            TestWorld.Set(airways, "stayActiveFor", 2f);
            PlayerController p = game.Local;
            int started = 0, finished = 0;
            airways.OnAirwaysStarted += c => started++;
            airways.OnAirwaysFinished += c => finished++;
            Driver.RunUntil(() => anim.GetCurrentAnimatorStateInfo(0).IsName("EatMidair"), 60 * 12);

            p.data.noclip = true;
            p.data.velocityY = 0f;
            p.Teleport(new Vector3(0f, 5f, 3f));
            Driver.RunUntil(() => started > 0, 60 * 4);
            Driver.RunFor(2.5f);
            // 2.5 s covers the 2 s window. The current started once and finished once, with the
            // player still short of z = 100.
            Assert.Equal(1, started);
            Assert.Equal(1, finished);
            Assert.True(p.Position.z < 100f);
            // After release the player is still under a forced acceleration, which clears within
            // 60 × 10 steps.
            Driver.RunUntil(() => p.data.forcedAcceleration == null, 60 * 10);
            Assert.Null(p.data.forcedAcceleration);
        }

        [Fact]
        public void WithNoTargettablePlayerItHopsButFlingsAndEatsNobody()
        {
            // A single point at the origin is enough, since no current is expected to run.
            Bubbie bubbie = Spawn(new Vector3(0f, 0f, 0f));
            var anim = (Animator)TestWorld.Get(bubbie, "bubbieAnimator");
            int started = 0;
            ((Airways)TestWorld.Get(bubbie, "repulse")).OnAirwaysStarted += c => started++;
            // The cutscene makes the only player untargettable, and noclip keeps them off the
            // ground.
            game.Local.InCutscene = true;
            game.Local.data.noclip = true;

            Driver.RunFor(10f);
            // After 10 s Bubbie is in SendFlying but the player has not risen. No current started,
            // and the state has stayed on SendEveryoneFlyingAndEatMidair.
            Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("SendFlying"));
            Assert.True(game.Local.data.velocityY <= 0f);
            Assert.Equal(0, started);
            Assert.Equal(BubbieState.SendEveryoneFlyingAndEatMidair, TestWorld.Get(bubbie, "bubbieState"));
        }
    }
}
