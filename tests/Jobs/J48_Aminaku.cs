/*
 * Tests the Aminaku swarm and its boss. Swarm builds a walker prefab whose navmesh agent has speed
 * 5. It then spawns a ZortageneAminakuManager whose rest point is its own transform. Its put-back
 * height curve is keyed 0, 1, 0 at times 0, 0.5 and 1. The first test follows the swarm from
 * picking the Aminaking to the walkers vanishing. The second serialises a full swarm into a
 * trimmed copy. The third runs AminakuBoss through leg and jewel hits and reads the story flag.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
    public class J48_AminakuTests
    {
        readonly HostedGame game;

        public J48_AminakuTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            game.Local.data.noclip = true; // (no ground under the player)
        }

        ZortageneAminakuManager Swarm(Vector3 rest)
        {
            GameObject walker = Driver.Prefab("Aminaku");
            walker.AddComponent<Animator>();
            walker.AddComponent<NavMeshAgent>().speed = 5f;
            walker.AddComponent<Aminaku>();
            return EnemyScene.Spawn<ZortageneAminakuManager>("Aminakus", m =>
            {
                TestWorld.Set(m, "aminakuPrefab", walker.GetComponent<Aminaku>());
                m.transform.position = rest;
                TestWorld.Set(m, "aminakingRestPoint", m.transform);
                TestWorld.Set(m, "putBackYCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
            });
        }

        [Fact]
        public void J48_PickingTheKingSpawnsTheSwarmThatChasesAndCarriesItBack()
        {
            Vector3 rest = new Vector3(0f, 0f, 0f);
            // A single vent at x 30, where every walker is expected to start.
            TestWorld.Vents(new Vector3(30f, 0f, 0f));
            EnemyScene.Pool(EnemyScene.DroppedItemPrefab());
            var swarm = Swarm(rest);
            DroppedItem king = SpawnManager.SpawnDroppedItem(rest, Quaternion.identity, new ItemData((byte)AllItems.Aminaking, 0), 3);

            // The pickup happens 10 units from the rest point. By the next step the item is gone,
            // the player is the target and 53 walkers stand at the vent.
            game.Local.Teleport(new Vector3(10f, 0f, 0f));
            king.Interact(game.Local);
            Driver.Step();
            Assert.True(king == null);
            Assert.Same(game.Local, swarm.Target);
            Assert.Equal(53, swarm.Aminakus.Count);
            Assert.All(swarm.Aminakus, a => Assert.Equal(new Vector3(30f, 0f, 0f), a.StartPoint));

            Driver.RunFor(5f);
            // 0.01 is a squared distance: every walker is within 0.1 units of the player
            // horizontally.
            Assert.True(swarm.Aminakus.All(a => (a.transform.position - game.Local.Position).WithoutYAxisSqrMgntd() < 0.01f));

            // Dropped far from the rest point: the swarm waits 3 s, gathers at it and carries it back.
            DroppedItem dropped = SpawnManager.SpawnDroppedItem(new Vector3(20f, 0f, 0f), Quaternion.identity, new ItemData((byte)AllItems.Aminaking, 0));
            // Spawning a dropped king clears the target at once. After 2.5 s the item has not
            // moved, and within 1200 frames it lands exactly on the rest point.
            Assert.Null(swarm.Target);
            Driver.RunFor(2.5f);
            Assert.Equal(20f, dropped.transform.position.x, 2);
            Driver.RunUntil(() => (dropped.transform.position - rest).magnitude < 0.01f, 1200);
            Assert.Equal(rest, dropped.transform.position);

            // At rest the walkers go back to their vent and vanish there.
            Driver.RunUntil(() => swarm.Aminakus.Count == 0, 1200);
            Assert.Empty(swarm.Aminakus);
        }

        [Fact]
        public void LateJoinerSpawnsOnlyTheShortfallAndGetsTheTarget()
        {
            TestWorld.Vents(new Vector3(30f, 0f, 0f));
            var swarm = Swarm(Vector3.zero);
            // Calling OnAnyItemPicked directly with a null item starts the swarm on the local
            // player without a pickup. The snapshot is then written as an initial state.
            swarm.Call("OnAnyItemPicked", game.Local, null);
            Driver.Step();
            Assert.Equal(53, swarm.Aminakus.Count);
            var writer = new Mirror.NetworkWriter();
            swarm.OnSerialize(writer, true);

            // The joiner's own copy of the swarm: its target unknown, 13 walkers already there.
            foreach (Aminaku a in swarm.Aminakus.Skip(13).ToList())
            {
                Object.Destroy(a.gameObject);
            }
            swarm.GetType().GetProperty("Target").SetValue(swarm, null);
            Driver.Step();
            // Reading the full snapshot back restores the target and spawns only the 40 missing
            // walkers, returning to 53.
            swarm.OnDeserialize(new Mirror.NetworkReader(writer.ToArraySegment()), true);
            Driver.Step();
            Assert.Same(game.Local, swarm.Target);
            Assert.Equal(53, swarm.Aminakus.Count);
        }

        [Fact]
        public void BossLimpsOnOneLegFallsOnBothGetsUpAndLosesOnTheThirdJewel()
        {
            var story = EnemyScene.Make<SeagateThink>("Seagate", s => TestWorld.Set(s, "dontReadSaveFile", true)).Story;
            var boss = EnemyScene.Spawn<AminakuBoss>("Boss", b =>
            {
                // With getupTime at 2 s and one Belly object in the fallen set, its activation can
                // be read directly.
                TestWorld.Set(b, "getupTime", 2f);
                var fallen = (MassActivation)TestWorld.Get(b, "activateWhenFallen");
                TestWorld.Set(fallen, "objects", new[] { new GameObject("Belly") });
                TestWorld.Set(fallen, "inverseObjects", new GameObject[0]);
            });
            var left = (ActivateByHit)TestWorld.Get(boss, "leftLegHittable");
            var right = (ActivateByHit)TestWorld.Get(boss, "rightLegHittable");
            var anim = (Animator)TestWorld.Get(boss, "anim");
            GameObject belly = ((GameObject[])TestWorld.Get(TestWorld.Get(boss, "activateWhenFallen"), "objects"))[0];
            Driver.Step();
            Assert.False(belly.activeSelf);

            // One leg hit hides that leg's hittable and starts Limping. A hit on the other leg
            // drops it onto its belly and shows Belly. After 2.1 s it gets up, both hittables
            // return and Belly is off, and a right-only hit then gives LimpingRight.
            boss.OnLeftLegHit();
            Assert.False(left.gameObject.activeSelf);
            Assert.Equal(Animator.StringToHash("Limping"), anim.GetCurrentAnimatorStateInfo(0).shortNameHash);
            boss.OnRightLegHit();
            Assert.Equal(Animator.StringToHash("FallOnBellyRight"), anim.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.True(belly.activeSelf);

            Driver.RunFor(2.1f);
            Assert.Equal(Animator.StringToHash("GetUp"), anim.GetCurrentAnimatorStateInfo(0).shortNameHash);
            Assert.False(belly.activeSelf);
            Assert.True(left.gameObject.activeSelf && right.gameObject.activeSelf);
            boss.OnRightLegHit();
            Assert.Equal(Animator.StringToHash("LimpingRight"), anim.GetCurrentAnimatorStateInfo(0).shortNameHash);

            // Two jewel hits leave beatenAminakuBoss false; the third sets it.
            boss.HitJewel();
            boss.HitJewel();
            Assert.False(story.beatenAminakuBoss);
            boss.HitJewel();
            Assert.True(story.beatenAminakuBoss);
        }
    }
}
