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
            go.SetActive(false);
            go.AddComponent<NetworkIdentity>();
            zoomies = TestWorld.Fill(go.AddComponent<YozgatZoomieManager>(), 1);
            TestWorld.Child(((ParticleSystem)TestWorld.Get(zoomies, "airWavePrefab")).gameObject, "Notes");
            TestWorld.Child(((Transform)TestWorld.Get(zoomies, "concertClimbParent")).gameObject, "Climb");
            var routes = (Transform)TestWorld.Get(zoomies, "balloonZoomiesSpawnpoints");
            for (int i = 0; i < 10; i++)
            {
                TestWorld.Child(routes.gameObject, "Point").transform.position = new Vector3(i * 3f, 10f, i % 2 * 6f);
            }
            var map = new GameObject("Map");
            map.SetActive(false);
            map.AddComponent<NetworkIdentity>();
            TestWorld.Set(map.AddComponent<YozgatThink>(), "zoomieManager", zoomies);
            map.SetActive(true);
            go.SetActive(true);
            // A vent 15 m away, facing the player.
            TestWorld.Vents(new Vector3(0f, 0f, -15f));
            NetworkServer.Spawn(go);
        }

        static Zoomie[] Alive => System.Array.FindAll(Object.FindObjectsByType<Zoomie>(FindObjectsSortMode.None), z => !z.IsDead);

        [Fact]
        public void J43_ZoomiesCrawlFromVentsCatchAndEatUntilShovedOff()
        {
            Driver.RunFor(0.6f);
            Assert.Single(Alive);
            zoomies.DisableZoomies = true;
            var zoomie = Alive[0];
            Assert.Equal(new Vector3(0f, 0f, -15f), zoomie.transform.position);
            Assert.True(Driver.RunUntil(() => me.ZoomieEating == zoomie, 1800));
            Driver.RunFor(1.3f);
            Assert.Equal(76, me.Health);
            Driver.RunFor(1.25f);
            Assert.Equal(52, me.Health);
            zoomie.Interact(me);
            Assert.Null(me.ZoomieEating);
            Driver.RunFor(2f);
            Assert.Equal(52, me.Health);
            Assert.Single(Alive);
        }

        [Fact]
        public void J43_NoTargetsFor15sKillsThemAll()
        {
            Driver.RunFor(3.6f);
            Assert.Equal(4, Alive.Length);
            var house = new GameObject("House").AddComponent<SafeTrigger>();
            house.SafeFlags = SafeFlags.InHouse;
            Driver.Send(house.gameObject, "OnTriggerEnter", me.GetComponent<CharacterController>());
            Driver.RunFor(15f);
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
            Assert.Equal(5, balloons.Length);
            Vector3 start = balloons[0].transform.position;
            Driver.RunFor(1f);
            Assert.Equal(3f, (balloons[0].transform.position - start).magnitude, 1);
            Assert.True(((IDamagable)balloons[0]).TakeDamageOnServer(new DamageContext { damage = 1 }));
            Assert.False(((IDamagable)balloons[0]).TakeDamageOnServer(new DamageContext { damage = 1 }));
            Assert.True(balloons[0].IsDead);
            zoomies.SpawnBalloons();
            Assert.Equal(6, Object.FindObjectsByType<ZoomieBalloon>(FindObjectsSortMode.None).Length);
            Driver.RunFor(11.1f);
            Assert.True(balloons[0] == null);
        }
    }
}
