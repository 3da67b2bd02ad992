/*
 * Tests for networked spawning and explosions on a hosted game with zero gravity. The constructor
 * builds a spawn pool by reflection, giving every public Component-typed field of
 * SpawnPoolScriptable a fresh prefab. It wires the pool and three particle prefabs into inactive
 * manager objects, then activates and spawns them before the first step. Each test then sends
 * server commands or an ExplosionMessage and reads the result back from NetworkServer.spawned
 * through Spawned<T>, so SpawnManagerNetworked.Instance must exist before any test body runs.
 */
using System;
using System.Linq;
using System.Reflection;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J07_SpawningAndExplosionsTests
    {
        readonly HostedGame game;

        public J07_SpawningAndExplosionsTests()
        {
            TestWorld.Fresh();
            // Gravity is zeroed so the only motion the explosion test sees on its crates comes
            // from the blast.
            Physics.gravity = Vector3.zero;
            game = TestWorld.Host();

            // The spawn pool asset: a prefab per networked kind, one projectile per ProjectileType.
            var pool = new SpawnPoolScriptable();
            // Picks up each public field whose type derives from Component, so any such field on
            // the pool gets a prefab without changing this constructor.
            foreach (FieldInfo f in typeof(SpawnPoolScriptable).GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
            {
                f.SetValue(pool, Prefab(f.FieldType));
            }
            // One ProjectileInAir prefab per ProjectileType value, built in enum order, so every
            // projectile type has an entry.
            pool.thrownProjectiles = Enum.GetValues<ProjectileType>().Select(_ => (ProjectileInAir)Prefab(typeof(ProjectileInAir))).ToArray();
            pool.droppedItemPrefab.gameObject.AddComponent<FakeParent>();
            var manager = new GameObject("SpawnManager");
            // The object stays inactive while its pool is set, because Unity defers Awake and
            // OnEnable of components added to an inactive GameObject until it is activated; the
            // manager therefore first runs with the pool already in place.
            manager.SetActive(false);
            TestWorld.Set(manager.AddComponent<SpawnManager>(), "pool", pool);
            manager.SetActive(true);

            var networked = new GameObject("SpawnManagerNetworked");
            networked.SetActive(false);
            networked.AddComponent<NetworkIdentity>();
            var spawner = networked.AddComponent<SpawnManagerNetworked>();
            // The same inactive-then-activate order holds here: each named particle field gets a
            // prefab with a ParticleSystem and a child Light before SpawnManagerNetworked wakes
            // up.
            foreach (string particle in new[] { "explosionPrefab", "bottleCracksPrefab", "snowballHitPrefab" })
            {
                GameObject prefab = Driver.Prefab(particle);
                TestWorld.Child(prefab, "Light").AddComponent<Light>();
                TestWorld.Set(spawner, particle, prefab.AddComponent<ParticleSystem>());
            }
            networked.SetActive(true);
            // Spawned on the server, then one Driver step lets it settle before any test sends a
            // command.
            NetworkServer.Spawn(networked);
            Driver.Step();
        }

        /// <summary>
        /// Builds a prefab named after the type with a NetworkIdentity, adding a Rigidbody first
        /// for ProjectileInAir, then calls the generic AddComponent&lt;T&gt;() through reflection
        /// because the type is only known at run time.
        /// </summary>
        static Component Prefab(Type type)
        {
            GameObject prefab = Driver.Prefab(type.Name);
            prefab.AddComponent<NetworkIdentity>();
            if (type == typeof(ProjectileInAir))
            {
                prefab.AddComponent<Rigidbody>();
            }
            return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(prefab, null);
        }

        /// <summary>
        /// Components of type T on every object the server has spawned, skipping objects that lack
        /// one.
        /// </summary>
        static T[] Spawned<T>() where T : Component =>
            NetworkServer.spawned.Values.Select(x => x.GetComponent<T>()).Where(x => x != null).ToArray();

        [Fact]
        public void J07_DroppingFromASlotSpawnsTheItemAndClearsTheSlot()
        {
            // -2 is a sentinel distinct from the -1 the client callback is expected to report.
            int spawnedOnClient = -2;
            SpawnManager.OnItemSpawned_C = (item, index) => spawnedOnClient = index;
            ItemData card = game.Local.Inventory.GetSlot(4).AsItemData().Value;

            SpawnManagerNetworked.Instance.RequestSpawnDroppedItemCmd(new Vector3(1, 0, 2), Quaternion.identity, 4);
            // A second request for the same slot must not produce a second item: Assert.Single
            // below expects exactly one DroppedItem once the first drop has emptied slot 4.
            SpawnManagerNetworked.Instance.RequestSpawnDroppedItemCmd(new Vector3(1, 0, 2), Quaternion.identity, 4);

            DroppedItem dropped = Assert.Single(Spawned<DroppedItem>());
            Assert.Equal(card, dropped.Data.itemData);
            Assert.Equal(new Vector3(1, 0, 2), dropped.transform.position);
            // The client-side spawn callback receives index -1 rather than the slot number 4.
            Assert.Equal(-1, spawnedOnClient);
            Assert.False(game.Local.Inventory.GetSlot(4).HasItem());
            Assert.Contains(dropped.gameObject, NetworkClient.spawned.Values.Select(x => x.gameObject));
            SpawnManager.OnItemSpawned_C = null;
        }

        [Fact]
        public void ThrowsNeedAnItemInTheSlotExceptFlaresAndAPlayer()
        {
            var stranger = new RemoteClient(7);
            // A request carrying another client's connection is expected to spawn nothing and
            // leave the host's slot 4 full.
            SpawnManagerNetworked.Instance.RequestSpawnDroppedItemCmd(Vector3.zero, Quaternion.identity, 4, stranger.connection);
            // This bottle throw is expected to be refused, so no projectile exists before the
            // flare.
            SpawnManagerNetworked.Instance.RequestSpawnProjectileCmd(ProjectileType.BOTTLE, Vector3.zero, Vector3.forward, 5, 0);
            Assert.Empty(Spawned<DroppedItem>());
            Assert.Empty(Spawned<ProjectileInAir>());
            Assert.True(game.Local.Inventory.GetSlot(4).HasItem());

            SpawnManagerNetworked.Instance.RequestSpawnProjectileCmd(ProjectileType.FLARE, Vector3.zero, Vector3.forward, 5, 4);
            ProjectileInAir flare = Assert.Single(Spawned<ProjectileInAir>());
            // The velocity is the direction scaled by the fourth argument: Vector3.forward × 5 =
            // (0, 0, 5); slot 4 still holds its item afterwards.
            Assert.Equal(new Vector3(0, 0, 5), flare.GetComponent<Rigidbody>().velocity);
            Assert.True(game.Local.Inventory.GetSlot(4).HasItem());
        }

        [Fact]
        public void AnExplosionPushesNearbyBodiesAfterAMoment()
        {
            // Makes a gravity-free Rigidbody crate carrying ExplodabaleRigidbody at the given
            // point.
            Rigidbody Body(Vector3 at)
            {
                var go = new GameObject("Crate");
                go.transform.position = at;
                var body = go.AddComponent<Rigidbody>();
                body.useGravity = false;
                go.AddComponent<ExplodabaleRigidbody>();
                return body;
            }
            // Measured from the blast at x = 100, the near crate is 2 units away and the far one
            // 9.
            Rigidbody near = Body(new Vector3(102, 0, 0)), far = Body(new Vector3(109, 0, 0));
            ExplosionMessage heard = default;
            Action<ExplosionMessage> listen = x => heard = x;
            WorldServer.OnExplosionHappened += listen;

            NetworkServer.SendToReady(new ExplosionMessage(new Vector3(100, 0, 0), ExplosionType.Mine));
            Driver.Step();
            WorldServer.OnExplosionHappened -= listen;
            Assert.Equal(ExplosionType.Mine, heard.explosionType);
            // Right after the step the message has been heard and the effect placed, but the crate
            // has not moved yet; the push arrives only after the short wait below.
            Assert.Equal(Vector3.zero, near.velocity);
            ParticleSystem effect = SpawnManagerNetworked.Instance.GetComponentsInChildren<ParticleSystem>().Single();
            Assert.Equal(new Vector3(100, 0, 0), effect.transform.position);
            Driver.RunFor(0.1f);

            // The push is the force along the direction away from the blast, whatever the distance.
            Assert.Equal(new Vector3(100, 0, 0), near.velocity);
            // The crate 9 units away stays still, so the push reaches 2 units but not 9.
            Assert.Equal(Vector3.zero, far.velocity);
            // The effect's child Light is expected to read between 40 and 47 a tenth of a second
            // after the blast.
            Assert.InRange(effect.GetComponentInChildren<Light>().intensity, 40f, 47f);
        }

        [Theory]
        [InlineData(ExplosionType.Generic)]
        [InlineData(ExplosionType.Cannonball)]
        public void WithEveryPlayerInRangeTheFarthestIsPushedNotHurt(ExplosionType type)
        {
            PlayerController guest = game.Join(2, "Guest");
            // An empty scene named Map is registered and loaded additively, then made active after
            // 2.1 seconds so the explosion runs with Map as the active scene.
            Driver.RegisterScene("Map", () => { });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Map", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            Driver.RunFor(2.1f);
            UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Map"));
            game.Local.Teleport(new Vector3(-2, 0, 0));
            guest.LostBackroomsChance = true;

            // Blast at x = -0.5 with the host at x = -2, 1.5 units away on the -x side.
            NetworkServer.SendToReady(new ExplosionMessage(new Vector3(-0.5f, 0, 0), type));
            Driver.RunFor(0.2f);

            Assert.Equal(100, game.Local.Health);
            // The host loses no health and is pushed away from the blast along -x, to a horizontal
            // velocity of (-14, 0, 0).
            Assert.Equal(new Vector3(-14, 0, 0), game.Local.data.velocityXZ);
            if (type == ExplosionType.Cannonball)
            {
                // With a Cannonball the guest survives at 76 health with a push of 4.5 along +x;
                // with Generic the same blast is lethal.
                Assert.Equal(76, guest.Health);
                Assert.Equal(new Vector3(4.5f, 0, 0), guest.data.velocityXZ);
            }
            else
            {
                Assert.True(guest.IsDead);
            }
        }
    }
}
