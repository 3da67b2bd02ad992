/*
 * Covers the Naber Mudur pieces: a charger car spawned against a target player, a spline-following
 * chaser and the navmesh query filter manager. The constructor pools a charger prefab with four
 * tire transforms. It also spawns the manager and wires it into a YozgatThink map object. Charger
 * spawns a car through SpawnManager and writes it into the manager's activeCharger field, so the
 * timings below count from that spawn. Remote players joined with game.Join record the messages
 * they get, which is how sounds and explosions are checked.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Splines;
using Xunit;

namespace Tests
{
    public class J45_NaberMudurTests
    {
        readonly HostedGame game;
        readonly PlayerController me;
        readonly NaberMudurCharger prefab;
        readonly NaberMudurManager manager;

        public J45_NaberMudurTests()
        {
            TestWorld.Fresh();
            game = Foes.Host();
            me = game.Local;
            GameObject car = Driver.Prefab("Charger");
            car.AddComponent<NetworkIdentity>();
            car.AddComponent<CharacterController>();
            prefab = TestWorld.Fill(car.AddComponent<NaberMudurCharger>(), 0);
            TestWorld.Set(prefab, "allTires", TestWorld.Parts<Transform>(car, 4));
            Foes.Pool(prefab);
            // The Yozgat map brain and its Mudur manager.
            var map = new GameObject("Map");
            // Unity delays Awake for a component added to an inactive object. Keeping the map
            // inactive means YozgatThink wakes only after its mudurManager field is set below.
            map.SetActive(false);
            map.AddComponent<NetworkIdentity>();
            manager = new GameObject("Mudur").AddComponent<NetworkIdentity>().gameObject.AddComponent<NaberMudurManager>();
            NetworkServer.Spawn(manager.gameObject);
            TestWorld.Set(map.AddComponent<YozgatThink>(), "mudurManager", manager);
            map.SetActive(true);
        }

        NaberMudurCharger Charger(Vector3 at, bool onFloor)
        {
            if (onFloor)
            {
                // This changes the shared prefab, so it holds for every charger spawned from it
                // afterwards in the same test.
                prefab.gameObject.AddComponent<StandsOnFloor>();
            }
            // As the manager spawns and holds it (its 70 m ring spawn point rests on a ground raycast, which
            // finds nothing here).
            var charger = SpawnManager.SpawnMudurCharger(at, Quaternion.identity, me);
            TestWorld.Set(manager, "activeCharger", charger);
            return charger;
        }

        [Fact]
        public void J45_ChargerWindsUpThenChargesForTwentySeconds()
        {
            game.Join(7, "Other");
            var charger = Charger(new Vector3(0f, 0f, -70f), true);
            // At 2.9 s it still sits at z -70, but its lights are on. By 4.9 s it has passed -65
            // at more than 10 units a second.
            Driver.RunFor(2.9f);
            Assert.Equal(-70f, charger.transform.position.z);
            Assert.True(((GameObject)TestWorld.Get(charger, "lightsObject")).activeSelf);
            Driver.RunFor(2f);
            Assert.True(charger.transform.position.z > -65f);
            Assert.True((float)TestWorld.Get(charger, "velocity") > 10f);
            Driver.RunFor(4f);
            var cc = charger.GetComponent<CharacterController>();
            // With the controller off for a single step, the car makes no progress in that frame.
            // This happens at about 8.9 s, past the 5 s mark.
            cc.enabled = false;
            Driver.Step();
            cc.enabled = true;
            Driver.RunFor(14f);
            // One slow frame past the 5 s mark, then normal driving: the stuck sound goes out once, not every frame after.
            Assert.Single(game.Remotes[0].Received<Audio3DMessage>(), m => m.index == (int)AudioNetworkedClips.MudurCantMove);
            Assert.True(charger != null);
            // The car still exists about 22.9 s after spawn and is gone by 25.1 s.
            Driver.RunFor(2.2f);
            Assert.True(charger == null);
        }

        [Fact]
        public void J45_StompNearbySendsItFlyingAndExploding()
        {
            // Count is read before the join, so this index names the player who joins next.
            var remote = game.Remotes.Count;
            game.Join(7, "Other");
            var charger = Charger(new Vector3(0f, 0f, -20f), true);
            Driver.RunFor(1f);
            // A giant-stomp noise 5 units from the car throws it above y 10 within a second. About
            // 2 s later it explodes, and the new remote gets exactly one ExplosionMessage.
            WorldServer.IMadeSoundOnServer(new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, new Vector3(0f, 0f, -15f), Vector3.up, WorldServer.FREQ_GIANTSTOMP, 1f, null));
            Driver.RunFor(1f);
            Assert.True(charger.transform.position.y > 10f);
            Driver.RunFor(2.1f);
            Assert.True(charger == null);
            Assert.Single(game.Remotes[remote].Received<ExplosionMessage>());
        }

        /// With nothing under it the car falls; below y -6 it explodes after the 5 s mark, heard only with a player
        /// within 56 units (in reach, height aside).
        [Theory]
        [InlineData(30f, 1)]
        [InlineData(200f, 0)]
        public void J45_FallenCarExplodes_SentOnlyNearPlayers(float distance, int explosions)
        {
            game.Join(7, "Other");
            // With no floor component, the car spawns at -distance on z. A range of 30 falls
            // inside the 56-unit reach, so the remote gets one explosion; at 200 it gets none.
            var charger = Charger(new Vector3(0f, 0f, -distance), false);
            // It still exists at 7.9 s and is gone by 8.6 s.
            Driver.RunFor(7.9f);
            Assert.True(charger != null);
            Driver.RunFor(0.7f);
            Assert.True(charger == null);
            Assert.Equal(explosions, game.Remotes[0].Received<ExplosionMessage>().Count);
        }

        [Fact]
        public void J45_ChaserFollowsSplineStopsAtComplicationAndEnds()
        {
            var go = new GameObject("Chaser");
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            var chaser = TestWorld.Fill(go.AddComponent<NaberMudurChaser>(), 0);
            var spline = TestWorld.Child(go, "Spline").AddComponent<SplineContainer>();
            // A straight 15-unit spline whose one blocking complication sits at its halfway point,
            // position 0.5.
            spline.Spline = new Spline(new[] { new BezierKnot(new Vector3(0f, 0f, 0f)), new BezierKnot(new Vector3(0f, 0f, 15f)) });
            var block = new NaberMudurChaser.MudurComplication { cantMoveUntilResolved = true, position = 0.5f, OnReachedComplication = new UnityEvent<NaberMudurChaser.MudurComplication>() };
            int started = 0, ended = 0;
            var onStart = new UnityEvent();
            onStart.AddListener(() => started++);
            var onEnd = new UnityEvent();
            onEnd.AddListener(() => ended++);
            TestWorld.Set(chaser, "splineContainer", spline);
            TestWorld.Set(chaser, "complications", new[] { block });
            TestWorld.Set(chaser, "allTires", TestWorld.Parts<Transform>(go, 4));
            TestWorld.Set(chaser, "OnChaseStarted", onStart);
            TestWorld.Set(chaser, "OnChaseEnded", onEnd);
            go.SetActive(true);
            NetworkServer.Spawn(go);
            // Spawning the active object starts the chase once. A 2 s duration over 15 units means
            // 7.5 units a second.
            Assert.Equal(1, started);
            Assert.Equal(2f, chaser.CalculateDuration(), 3);
            // At 1.5 s the car would have reached 11.25, but the block holds it at 7.5. Once
            // resolved, the last 7.5 units take 1 s, so after 1.1 s it sits at 15, the chase has
            // ended once and the chaser is disabled.
            Driver.RunFor(1.5f);
            Assert.Equal(7.5f, chaser.Car.position.z, 1);
            block.resolved = true;
            Driver.RunFor(1.1f);
            Assert.Equal(15f, chaser.Car.position.z, 1);
            Assert.Equal(1, ended);
            Assert.False(chaser.enabled);
        }

        [Fact]
        public void J45_QueryFiltersComeFromTemplateAgents()
        {
            var go = new GameObject("Filters");
            go.SetActive(false);
            var filters = TestWorld.Fill(go.AddComponent<NavMeshQueryFilterManager>(), 0);
            // The template agent is changed while its object is still inactive. The filter made on
            // activation therefore carries type 42 and all areas, and the template is destroyed by
            // the next step.
            var dexter = (NavMeshAgent)TestWorld.Get(filters, "dexterNavMesh");
            dexter.agentTypeID = 42;
            go.SetActive(true);
            Assert.Equal(42, NavMeshQueryFilterManager.DexterFilter.agentTypeID);
            Assert.Equal(NavMesh.AllAreas, NavMeshQueryFilterManager.DexterFilter.areaMask);
            Driver.Step();
            Assert.True(dexter == null);
        }
    }
}
