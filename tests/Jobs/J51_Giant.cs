/*
 * Tests how YozgatGiant moves along a patrol route, plus a single footstep. Giant spawns one with
 * a 1 s stepTime. It builds a Route object whose child points, in order, go to SetPatrolPath. The
 * tests read the private mover transform as the body position, and the left foot's transform,
 * trigger and animator for the step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J51_GiantTests
    {
        readonly HostedGame game;

        public J51_GiantTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            game.Local.data.noclip = true; // (no ground under the player)
        }

        static YozgatGiant Giant(params Vector3[] route)
        {
            var giant = EnemyScene.Spawn<YozgatGiant>("Giant", g => TestWorld.Set(g, "stepTime", 1f));
            var parent = new GameObject("Route");
            foreach (Vector3 p in route)
            {
                TestWorld.Child(parent, "Point").transform.position = p;
            }
            giant.SetPatrolPath(parent.transform);
            return giant;
        }

        [Fact]
        public void J51_WalksItsRouteFiveTimesFasterWithNobodyNear()
        {
            game.Local.Teleport(new Vector3(0f, 0f, -100f));
            YozgatGiant giant = Giant(new Vector3(0f, 0f, 100f), new Vector3(0f, 0f, 0f));
            var mover = (Transform)TestWorld.Get(giant, "mover");
            // For 2.9 s the mover stays at the origin; in the next second it covers 20 to 25.1
            // units toward z 100.
            Driver.RunFor(2.9f);
            Assert.Equal(Vector3.zero, mover.position);

            // Nobody within 70: 25 units a second toward the first point.
            Driver.RunFor(1f);
            Assert.InRange(mover.position.z, 20f, 25.1f);
            // It must pass z 99 within 240 more frames.
            Assert.True(Driver.RunUntil(() => mover.position.z > 99f, 60 * 4));

            // Back toward the second point; with the player within 70 it slows to 5 units a second.
            game.Local.Teleport(new Vector3(0f, 0f, 60f));
            // Heading back from z 100 with the player at z 60, one second moves it 5 units toward
            // 0.
            Driver.RunFor(3f);
            float z = mover.position.z;
            Driver.RunFor(1f);
            Assert.Equal(-5f, mover.position.z - z, 1);
        }

        [Fact]
        public void DontLoopStopsAtTheLastPoint()
        {
            game.Local.Teleport(new Vector3(0f, 0f, -100f));
            YozgatGiant giant = Giant(new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 0f));
            // With DontLoop set, the out-and-back route ends at its last point, the origin. After
            // 8 s the mover is within 1 unit of it and stays put for 5 s more.
            giant.DontLoop = true;
            var mover = (Transform)TestWorld.Get(giant, "mover");
            Driver.RunFor(8f);
            Vector3 end = mover.position;
            Assert.True(end.magnitude < 1f);
            Driver.RunFor(5f);
            Assert.Equal(end, mover.position);
        }

        [Fact]
        public void AStepLiftsTheFootAndLandsItWithAStompNoise()
        {
            YozgatGiant giant = Giant(new Vector3(0f, 0f, 0f));
            var noises = new List<EnemyHearableSoundData>();
            // Every noise the world server hears is collected, so the stomp can be picked out.
            WorldServer.OnSoundHeard += noises.Add;
            var foot = (Transform)TestWorld.Get(giant, "leftFootTransform");
            var trigger = (BoxCollider)TestWorld.Get(giant, "leftDeathTrigger");
            var target = new Vector3(3f, 0f, 4f);

            // The server sends each footfall where its ray meets the ground (the stand-in's ray meets none).
            giant.Call("StepRpc", true, target, Vector3.up, Quaternion.identity);
            // At 0.5 s the left death trigger is a trigger and the foot animator plays Step. By
            // 1.1 s, past the 1 s stepTime, the trigger is solid again and the foot sits at the
            // target. By then exactly one stomp has been heard, with frequency 1.5 and amplitude
            // 10.
            Driver.RunFor(0.5f);
            Assert.True(trigger.isTrigger);
            Assert.True(((Animator)TestWorld.Get(giant, "leftFootAnimator")).GetCurrentAnimatorStateInfo(0).IsName("Step"));
            Driver.RunFor(0.6f);
            Assert.False(trigger.isTrigger);
            Assert.Equal(target, foot.position);
            var stomp = Assert.Single(noises);
            Assert.Equal(1.5f, stomp.frequency);
            Assert.Equal(10f, stomp.amplitude);
        }
    }
}
