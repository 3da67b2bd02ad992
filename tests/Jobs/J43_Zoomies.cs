/*
 * Exercises the Yozgat zoomies in a hosted world. Ground zoomies crawl out of a vent, catch and
 * eat the player, can be blown away and time out without targets; balloons float and pop; an
 * airhorn kills a zoomie; flying zoomies lunge, move between spots and die. The constructor pools
 * the zoomie and balloon prefabs and fills the zoomie manager while its object is inactive. It
 * then activates the map brain that holds the manager, followed by the manager itself, puts a vent
 * 15 m from the player and spawns the manager on the server. Most tests set DisableZoomies after
 * the first spawn, so later checks see a fixed set of zoomies.
 */
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
    public class J43_ZoomiesTests
    {
        readonly PlayerController me;
        readonly YozgatZoomieManager zoomies;

        public J43_ZoomiesTests()
        {
            TestWorld.Fresh();
            me = Foes.Host().Local;
            me.LostBackroomsChance = true;
            GameObject prefab = Driver.Prefab("Zoomie");
            prefab.AddComponent<NetworkIdentity>();
            var zoomie = TestWorld.Fill(prefab.AddComponent<Zoomie>(), 0);
            TestWorld.Set(zoomie, "agent", prefab.AddComponent<NavMeshAgent>());
            TestWorld.Set(zoomie, "overrides", new[] { new AnimatorOverrideController() });
            GameObject balloon = Driver.Prefab("Balloon");
            balloon.AddComponent<NetworkIdentity>();
            Foes.Pool(zoomie, TestWorld.Fill(balloon.AddComponent<ZoomieBalloon>(), 0));
            // The Yozgat map brain with its zoomie manager (its climb points, balloon routes, air-wave vfx and sources).
            var go = new GameObject("Zoomies");
            // Created inactive so the manager's Awake and OnEnable run only at SetActive(true)
            // below, after its fields and children are in place.
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            zoomies = TestWorld.Fill(go.AddComponent<YozgatZoomieManager>(), 1);
            TestWorld.Child(((ParticleSystem)TestWorld.Get(zoomies, "airWavePrefab")).gameObject, "Notes");
            TestWorld.Child(((Transform)TestWorld.Get(zoomies, "concertClimbParent")).gameObject, "Climb");
            var routes = (Transform)TestWorld.Get(zoomies, "balloonZoomiesSpawnpoints");
            for (int i = 0; i < 10; i++)
            {
                // Ten balloon route points spaced 3 apart in x at height 10, with z alternating 0
                // and 6; for example i = 3 gives (9, 10, 6).
                TestWorld.Child(routes.gameObject, "Point").transform.position = new Vector3(i * 3f, 10f, i % 2 * 6f);
            }
            var map = new GameObject("Map");
            map.SetActive(false);
            map.AddComponent<NetworkIdentity>();
            TestWorld.Set(map.AddComponent<YozgatThink>(), "zoomieManager", zoomies);
            // The map brain holding zoomieManager is activated before the manager's own object.
            map.SetActive(true);
            go.SetActive(true);
            // A vent 15 m away, facing the player.
            TestWorld.Vents(new Vector3(0f, 0f, -15f));
            NetworkServer.Spawn(go);
        }

        /// <summary>
        /// Recomputed on each access, so every read reflects the zoomies living at that moment.
        /// </summary>
        static Zoomie[] Alive => System.Array.FindAll(Object.FindObjectsByType<Zoomie>(FindObjectsSortMode.None), z => !z.IsDead);

        [Fact]
        public void J43_ZoomiesCrawlFromVentsCatchAndEatUntilShovedOff()
        {
            // A zoomie out of a vent facing away from the player turns toward it as it walks, and still grabs.
            ((Transform)TestWorld.Get(StaticInstance<VentManager>.Instance, "ventsParent")).GetChild(0).rotation = Quaternion.LookRotation(Vector3.back);
            // 0.6 s is long enough for exactly one zoomie to come out of the vent.
            Driver.RunFor(0.6f);
            Assert.Single(Alive);
            zoomies.DisableZoomies = true;
            var zoomie = Alive[0];
            // It appears exactly at the vent and still faces -z, away from the player, before
            // turning.
            Assert.Equal(new Vector3(0f, 0f, -15f), zoomie.transform.position);
            Assert.True(zoomie.transform.forward.z < 0f);
            Assert.True(Driver.RunUntil(() => me.ZoomieEating == zoomie, 1800));
            // 76 and then 52 shows a 24-point loss between the two checks, 1.25 s apart.
            Driver.RunFor(1.3f);
            Assert.Equal(76, me.Health);
            Driver.RunFor(1.25f);
            Assert.Equal(52, me.Health);
            // Interacting shoves it off. Health stays at 52 for the next 2 s, and the zoomie
            // survives.
            zoomie.Interact(me);
            Assert.Null(me.ZoomieEating);
            Driver.RunFor(2f);
            Assert.Equal(52, me.Health);
            Assert.Single(Alive);
        }

        [Fact]
        public void J43_AZoomieBlownFromAFewUnitsAwayFliesOffFromWhereItStood()
        {
            Driver.RunFor(0.6f);
            zoomies.DisableZoomies = true;
            var zoomie = Alive[0];
            Vector3 stood = zoomie.transform.position;
            // The blast comes from 3 units on the +x side. The call returns true and kills the
            // zoomie.
            Assert.True(((IExplodable)zoomie).ExplotanoOnServer(stood + new Vector3(3f, 0f, 0f), 10f));
            Assert.True(zoomie.IsDead);
            // Right after the blast it has moved at most 0.5 units toward -x, and z is unchanged
            // to 3 decimals.
            Assert.InRange(zoomie.transform.position.x, stood.x - 0.5f, stood.x);
            Assert.Equal(stood.z, zoomie.transform.position.z, 3);
            // The asserted range 7 to 8 brackets 0.5 s × 15 = 7.5 units toward -x.
            Driver.RunFor(0.5f);
            Assert.InRange(zoomie.transform.position.x, stood.x - 8f, stood.x - 7f); // half a second at 15 u/s, away from the blast
        }

        [Fact]
        public void J43_NoTargetsFor15sKillsThemAll()
        {
            Driver.RunFor(3.6f);
            // Four zoomies are alive after 3.6 s. They are the set that the timeout below must
            // clear.
            Assert.Equal(4, Alive.Length);
            var house = new GameObject("House").AddComponent<SafeTrigger>();
            house.SafeFlags = SafeFlags.InHouse;
            // Sends OnTriggerEnter with the player's CharacterController to an InHouse trigger,
            // which leaves the zoomies with no target.
            Driver.Send(house.gameObject, "OnTriggerEnter", me.GetComponent<CharacterController>());
            Driver.RunFor(15f);
            // At exactly 15 s all four are still alive; one more second removes every one of them,
            // so the timeout falls between 15 and 16 s.
            Assert.Equal(4, Alive.Length);
            Driver.RunFor(1f);
            Assert.Empty(Alive);
        }

        [Fact]
        public void J43_BalloonsFloatAndPopWhenHit()
        {
            zoomies.DisableZoomies = true;
            zoomies.SpawnBalloons();
            var balloons = Object.FindObjectsByType<ZoomieBalloon>(FindObjectsSortMode.None);
            // One SpawnBalloons call makes 5 balloons.
            Assert.Equal(5, balloons.Length);
            Vector3 start = balloons[0].transform.position;
            Driver.RunFor(1f);
            // A balloon travels 3 units in 1 s, checked to one decimal place.
            Assert.Equal(3f, (balloons[0].transform.position - start).magnitude, 1);
            Assert.True(((IDamagable)balloons[0]).TakeDamageOnServer(new DamageContext { damage = 1 }));
            // The first hit pops it and returns true; a hit on the popped balloon returns false.
            Assert.False(((IDamagable)balloons[0]).TakeDamageOnServer(new DamageContext { damage = 1 }));
            Assert.True(balloons[0].IsDead);
            zoomies.SpawnBalloons();
            // The total of 6 still counts the popped balloon, which has not been destroyed yet.
            Assert.Equal(6, Object.FindObjectsByType<ZoomieBalloon>(FindObjectsSortMode.None).Length);
            Driver.RunFor(11.1f);
            // Unity's overloaded == reports the popped balloon as destroyed within 11.1 s.
            Assert.True(balloons[0] == null);
        }

        [Fact]
        public void J43_AnAirhornBlastNextToAZoomieHurtsItAndShowsAnAirWave()
        {
            ItemWorld.RegisterItems();
            ItemWorld.Sounds();
            ItemWorld.Hand<AirhornItem>(me, AllItems.Airhorn);
            me.Inventory.AddItem(0, (byte)AllItems.Airhorn);
            Driver.RunFor(0.6f);
            zoomies.DisableZoomies = true;
            var zoomie = Alive[0];
            // The test waits until the zoomie's head is within 4 units of the player's item
            // source, the range the blast is tested at.
            Assert.True(Driver.RunUntil(() => Vector3.Distance(zoomie.HeadTransform.position, me.itemSource.transform.position) < 4f, 1800));
            // Fire1 is held for 0.3 s and then released to sound the airhorn.
            Driver.Hold("Fire1", true);
            Driver.RunFor(0.3f);
            Driver.Hold("Fire1", false);
            Assert.True(zoomie.IsDead);
            // A nonzero lastAirWaveIndex shows that an air wave was played.
            Assert.NotEqual(0, (int)zoomies.Get("lastAirWaveIndex"));
        }

        /// <summary>
        /// Builds a flying-zoomie prefab: xz and y motion follow linear 0 to 1 curves, and the
        /// attack and hitbox curves rise from 0 to 1 at the midpoint and fall back. The prefab is
        /// put into SpawnManager's pool, and one is spawned at from, headed for spots[0]. spots
        /// also becomes the static attackPositions list, so it needs at least one entry.
        /// </summary>
        FlyingZoomie Flyer(Vector3 from, params Vector3[] spots)
        {
            zoomies.DisableZoomies = true;
            YozgatZoomieManager.attackPositions = spots; // (the map's attack points)
            GameObject prefab = Driver.Prefab("Flying");
            prefab.AddComponent<NetworkIdentity>();
            var peak = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            var flyer = TestWorld.Fill(prefab.AddComponent<FlyingZoomie>(), 0).Set("xzMove", AnimationCurve.Linear(0f, 0f, 1f, 1f))
                .Set("yMove", AnimationCurve.Linear(0f, 0f, 1f, 1f)).Set("attackCurve", peak).Set("hitboxCurve", peak)
                .Set("appearClips", new AudioClipMultiple { clips = new[] { TestWorld.Clip("Appear") } });
            ((GameObject)flyer.Get("hitbox")).SetActive(false);
            // Reads SpawnManager's non-public static Pool property by reflection, so the flying
            // prefab can be replaced for this test.
            var pool = (SpawnPoolScriptable)typeof(SpawnManager).GetProperty("Pool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            pool.zoomieFlyingPrefab = flyer;
            return SpawnManager.SpawnZoomieFlying(me, from, spots[0]);
        }

        [Fact]
        public void J43_FlyingZoomie_FliesToItsSpot_LungesAtItsTargetOrMovesToAnotherSpot_Every3s_LeavesWithoutTargets()
        {
            Vector3 a = new Vector3(0f, 5f, 10f), b = new Vector3(10f, 5f, 10f);
            FlyingZoomie flyer = Flyer(new Vector3(0f, 0f, 10f), a, b);
            var alive = (System.Collections.Generic.HashSet<FlyingZoomie>)zoomies.Get("flyingZoomiesAlive");
            Assert.Contains(flyer, alive);
            Driver.RunFor(0.6f);
            // Within 0.6 s it has flown from (0, 0, 10) to spot a.
            Assert.Equal(a, flyer.transform.position);

            var hitbox = (GameObject)flyer.Get("hitbox");
            Assert.True(Driver.RunUntil(() => hitbox.activeSelf, 720));
            float closest = float.MaxValue;
            // The < 0f test can never be true, so the wait really ends when the hitbox
            // deactivates. Along the way it records the closest approach to the player's head.
            Assert.True(Driver.RunUntil(() => (closest = Mathf.Min(closest, Vector3.Distance(flyer.transform.position, me.HeadHeight(0.5f)))) < 0f || !hitbox.activeSelf, 200));
            // The lunge came within 0.2 units of the head.
            Assert.True(closest < 0.2f);
            Driver.Step(2);
            // Two steps after the lunge it is back at a, and it later moves on to the other spot
            // b.
            Assert.Equal(a, flyer.transform.position);
            Assert.True(Driver.RunUntil(() => flyer.transform.position == b, 720));

            // A player in a cutscene is no longer a target. Within 3.1 s the flyer leaves, is
            // destroyed and is removed from the alive set.
            me.InCutscene = true;
            Driver.RunFor(3.1f);
            Assert.True(flyer == null);
            Assert.Empty(alive);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J43_FlyingZoomie_DiesOnTheFifthHit_PaysOnlyForACreditedKill(bool credited)
        {
            FlyingZoomie flyer = Flyer(new Vector3(0f, 0f, 10f), new Vector3(0f, 5f, 10f));
            var world = StaticInstanceNetworked<WorldServer>.Instance;
            var alive = (System.Collections.Generic.HashSet<FlyingZoomie>)zoomies.Get("flyingZoomiesAlive");
            int money = world.Money;
            var hit = new DamageContext { damage = 1, normal = Vector3.forward, playerIndex = credited ? me.playerIndex : null };
            // A zero-damage hit returns false.
            Assert.False(((IDamagable)flyer).TakeDamageOnServer(new DamageContext { damage = 0 }));
            // Four hits of 1 are accepted without killing it; the fifth kills it, and any further
            // hit returns false.
            for (int i = 0; i < 4; i++)
            {
                Assert.True(((IDamagable)flyer).TakeDamageOnServer(hit));
            }
            Assert.False(flyer.IsDead);
            Assert.True(((IDamagable)flyer).TakeDamageOnServer(hit));
            Assert.True(flyer.IsDead);
            Assert.False(((IDamagable)flyer).TakeDamageOnServer(hit));
            Driver.RunFor(1.85f);
            // By 1.85 s the body lies 3 to 4 units from the spawn point, thrown along the hit
            // normal.
            Assert.InRange(Vector3.Distance(flyer.transform.position, new Vector3(0f, 0f, 10f)), 3f, 4f); // thrown along the hit
            // The dead flyer stays in the alive set until it is destroyed between 1.85 s and 1.95
            // s.
            Assert.Contains(flyer, alive);
            Driver.RunFor(0.1f);
            Assert.True(flyer == null);
            Assert.Empty(alive);
            // (a fresh world's seeded sequence makes the 50 % pay out: 2–7)
            Assert.InRange(world.Money - money, credited ? 2 : 0, credited ? 7 : 0);
        }
    }
}
