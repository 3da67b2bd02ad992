/*
 * Tests ambient critters and two lake-monster rules, each on a fresh world. Roaches builds a
 * CockroachManager whose spawn-point parent holds one child per route point, in order. The rat
 * test gives a Rat a three-point path, and the hint cat test turns the host camera away from the
 * cat and then toward it. The floor and boat tests spawn a FloorManager beside a LochNessMonster.
 * Time moves through Driver, and private fields are read and written with TestWorld.Get and Set.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J55_CrittersTests
    {
        public J55_CrittersTests() => TestWorld.Fresh();

        /// <summary>
        /// Each route point becomes a child under cockroachSpawnPointsParent, and count goes into
        /// amountOfCockroachesToSpawn.
        /// </summary>
        static CockroachManager Roaches(int count, params Vector3[] route)
        {
            GameObject prefab = Driver.Prefab("Cockroach");
            prefab.AddComponent<Cockroach>();
            return EnemyScene.Make<CockroachManager>("Cockroaches", m =>
            {
                TestWorld.Set(m, "cockroachPrefab", prefab.GetComponent<Cockroach>());
                TestWorld.Set(m, "amountOfCockroachesToSpawn", count);
                foreach (Vector3 p in route)
                {
                    TestWorld.Child(((Transform)TestWorld.Get(m, "cockroachSpawnPointsParent")).gameObject, "Point").transform.position = p;
                }
            });
        }

        /// <summary>
        /// Every live cockroach in the scene, in no set order.
        /// </summary>
        static Cockroach[] Alive => Object.FindObjectsByType<Cockroach>(FindObjectsSortMode.None);

        [Fact]
        public void J55_CockroachesSpreadEvenlyAlongTheRouteAndRespawnWhenTheyFallAway()
        {
            // The route goes +x and then +z, so x + z equals the distance walked along it. The
            // route is 8 long, and five roaches sit at 0, 2, 4, 6 and 8.
            var manager = Roaches(5, new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f), new Vector3(4f, 0f, 4f));
            manager.SpawnCockroaches();
            Driver.Step();
            Assert.Equal(new[] { 0f, 2f, 4f, 6f, 8f }, Alive.Select(c => c.transform.position.x + c.transform.position.z).OrderBy(d => d).ToArray());
            Assert.All(Alive, c => Assert.Same(manager.transform, c.transform.parent));

            // No ground here: they fall, and below y -30 each is put back where it spawned.
            Cockroach roach = Alive[0];
            float lowest = 0f;
            bool back = false;
            Cockroach[] all = Alive;
            int[] last = all.Select(c => (int)TestWorld.Get(c, "state")).ToArray();
            bool skipped = false;
            for (int i = 0; i < 60 * 6; i++)
            {
                Driver.Step();
                // back turns true once the roach, after falling below -20, shows up more than 10
                // units above its lowest point, which can only be a jump back up.
                back |= lowest < -20f && roach.transform.position.y > lowest + 10f;
                lowest = Mathf.Min(lowest, roach.transform.position.y);
                for (int j = 0; j < all.Length; j++)
                {
                    int now = (int)TestWorld.Get(all[j], "state");
                    // A change counts as a skip when the new state is two ahead modulo 3, for
                    // example 0 to 2, 1 to 0 or 2 to 1. An unchanged state never matches.
                    skipped |= now == (last[j] + 2) % 3;
                    last[j] = now;
                }
            }
            Assert.True(back);
            // A state change steps 1 or 2 of the three states, so some change skips one.
            Assert.True(skipped);
            // The lowest point stays between -40 and -20, so the fall was cut short.
            Assert.InRange(lowest, -40f, -20f);

            manager.DespawnCockroaches();
            Driver.Step();
            Assert.Empty(Alive);
        }

        [Fact]
        public void ACockroachRouteNeedsTwoPoints()
        {
            // With a single route point, nothing spawns at all.
            Roaches(5, Vector3.zero).SpawnCockroaches();
            Driver.Step();
            Assert.Empty(Alive);
        }

        [Fact]
        public void RatRunsItsPointsAndSignalsTheEnd()
        {
            GameObject prefab = Driver.Prefab("Rat");
            prefab.AddComponent<AudioSource>();
            EnemyScene.Pool(prefab.transform);
            bool finished = false;
            var runner = EnemyScene.Make<Rat>("RatRun", r =>
            {
                // The field is cleared here. After Activate it holds the rat the test follows.
                TestWorld.Set(r, "ratTransform", null);
                // At speed 5, each 5-unit leg takes 1 s: the rat is at (0, 0, 5) after 1 s and
                // done by 2.1 s.
                TestWorld.Set(r, "ratSpeed", 5f);
                foreach (Vector3 p in new[] { Vector3.zero, new Vector3(0f, 0f, 5f), new Vector3(5f, 0f, 5f) })
                {
                    TestWorld.Child(((Transform)TestWorld.Get(r, "pointsParent")).gameObject, "Point").transform.position = p;
                }
                r.OnRatFinished = new UnityEngine.Events.UnityEvent();
                r.OnRatFinished.AddListener(() => finished = true);
            });
            runner.Activate();
            Transform rat = (Transform)TestWorld.Get(runner, "ratTransform");
            Driver.RunFor(1f);
            Assert.Equal(new Vector3(0f, 0f, 5f), rat.position);
            Driver.RunFor(1.1f);
            Assert.True(finished);
            // Both the rat and the runner are destroyed once the run ends.
            Assert.True(rat == null && runner == null);
        }

        [Fact]
        public void HintCatMeowsUntilLookedAtThenDissolvesAway()
        {
            HostedGame game = TestWorld.Host();
            game.Local.data.noclip = true;
            Transform view = game.Local.Cam.transform;
            // The camera at the origin faces -z, away from the cat at z 10.
            view.SetPositionAndRotation(Vector3.zero, Quaternion.Euler(0f, 180f, 0f));
            var cat = EnemyScene.Spawn<HintCat>("Cat", c =>
            {
                c.transform.position = new Vector3(0f, 0f, 10f);
                TestWorld.Set(c, "meowClips", new AudioClipMultiple { clips = new[] { new AudioClip() } });
                TestWorld.Set(c, "catRenderer", c.gameObject.AddComponent<MeshRenderer>());
            });
            var voice = (AudioSource)TestWorld.Get(cat, "source");
            // After 16 s unseen, the cat has had a meow clip set and still exists.
            Driver.RunFor(16f);
            Assert.NotNull(voice.clip);
            Assert.True(cat != null);

            // The identity rotation faces +z, straight at the cat, which is gone within 18.1 s.
            view.rotation = Quaternion.identity;
            Driver.RunFor(15f);
            Driver.RunFor(3.1f);
            Assert.True(cat == null);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFloorMonsterGoesWhenItsFloorIsLeftUnlessKept(bool kept)
        {
            TestWorld.Host();
            var floors = EnemyScene.Spawn<FloorManager>("Floors");
            var monster = EnemyScene.Spawn<LochNessMonster>("Monster", m => TestWorld.Set(m, "cantBeDestroyedByFloorChange", kept));
            Driver.Step();
            // After the floor change, the monster survives only when cantBeDestroyedByFloorChange
            // was set.
            floors.ChangeFloor(1);
            Driver.Step();
            Assert.Equal(kept, monster != null);
        }

        [Fact]
        public void TheLakeMonsterKeepsTrackOfTheBoatsOfTargettablePlayers()
        {
            HostedGame game = TestWorld.Host();
            PlayerController watcher = game.Join(76561198000000002, "Watcher");
            // The watcher in a cutscene is not targettable, so only the local player's boat is
            // tracked.
            watcher.InCutscene = true;
            PlayerBoat boat = EnemyScene.PlayerBoat(Vector3.zero), other = EnemyScene.PlayerBoat(new Vector3(20f, 0f, 0f));
            // (aboard: what riding a deck sets; the boats are asset-like, so their decks are not found from a ground)
            game.Local.Set("<MyBoat>k__BackingField", boat);
            watcher.Set("<MyBoat>k__BackingField", other);
            EnemyScene.Spawn<FloorManager>("Floors");
            var monster = EnemyScene.Spawn<LochNessMonster>("Monster");
            Driver.Step();
            var tracked = (System.Collections.Generic.HashSet<Boat>)TestWorld.Get(monster, "playerBoats");
            Assert.Equal(new Boat[] { boat }, tracked);

            // A boat once seen stays tracked after its player leaves it.
            game.Local.Set("<MyBoat>k__BackingField", null);
            Driver.RunFor(3.1f);
            // The set still holds the first boat 3.1 s after the player left it.
            Assert.Equal(new Boat[] { boat }, tracked);
        }
    }
}
