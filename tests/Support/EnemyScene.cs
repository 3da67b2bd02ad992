using System;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// Scene and prefab parts the enemy jobs J48–J56 share.
    static class EnemyScene
    {
        /// A scene object carrying T (inactive while its fields are set, so Awake sees them), its references filled.
        public static T Make<T>(string name, Action<T> setup = null, bool fill = true) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            if (typeof(NetworkBehaviour).IsAssignableFrom(typeof(T)))
            {
                go.AddComponent<NetworkIdentity>();
            }
            T c = fill ? TestWorld.Fill(go.AddComponent<T>(), 1) : go.AddComponent<T>();
            setup?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        /// A network object of T, spawned on the host.
        public static T Spawn<T>(string name, Action<T> setup = null) where T : Component
        {
            T c = Make(name, setup);
            NetworkServer.Spawn(c.gameObject);
            return c;
        }

        /// The SpawnManager whose pool holds the given prefabs in their slots.
        public static SpawnPoolScriptable Pool(params Component[] prefabs)
        {
            var pool = new SpawnPoolScriptable { thrownProjectiles = new ProjectileInAir[0] };
            foreach (FieldInfo f in typeof(SpawnPoolScriptable).GetFields())
            {
                if (typeof(Component).IsAssignableFrom(f.FieldType))
                {
                    Component given = Array.Find(prefabs, p => p.GetType() == f.FieldType);
                    GameObject go = Driver.Prefab(f.Name);
                    go.AddComponent<NetworkIdentity>();
                    f.SetValue(pool, given ?? (f.FieldType == typeof(Transform) ? go.transform : (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(f.FieldType).Invoke(go, null)));
                }
            }
            Make<SpawnManager>("SpawnManager", s => TestWorld.Set(s, "pool", pool));
            return pool;
        }

        /// The dropped item prefab: the parts its spawn and pickup read.
        public static DroppedItem DroppedItemPrefab()
        {
            GameObject go = Driver.Prefab("DroppedItem");
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<FakeParent>();
            return go.AddComponent<DroppedItem>();
        }

        /// The Seagate map's controller, spawned on the host: flat water at height 0, no save file, its shark
        /// manager holding the given sharks, and a raid boat already under way (so its think leaves raids alone).
        public static SeagateThink Seagate(params Shark[] sharks)
        {
            return Spawn<SeagateThink>("SeagateThink", s =>
            {
                TestWorld.Set(s, "dontReadSaveFile", true);
                TestWorld.Set(TestWorld.Get(s, "sharkManager"), "sharks", sharks);
                TestWorld.Set(s, "activeBadboat", Driver.Prefab("Raid").AddComponent<Badboat>());
            });
        }

        /// A map scene loaded and made active, as after the lobby (the lobby scene "InGame" keeps players unhurt).
        public static void OnMap()
        {
            Driver.RegisterScene("Map", () => { });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Map", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            Driver.Step();
            UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Map"));
        }

        /// The Seagate player boat (an asset-like object: no messages), its centre at its origin.
        public static PlayerBoat PlayerBoat(Vector3 position)
        {
            var boat = Driver.Prefab("PlayerBoat").AddComponent<PlayerBoat>();
            boat.transform.position = position;
            TestWorld.Set(boat, "boatCenterTransform", boat.transform);
            TestWorld.Set(boat, "surface", boat.gameObject.AddComponent<Unity.AI.Navigation.NavMeshSurface>());
            global::SeagateThink.SetPlayerBoat(boat);
            return boat;
        }
    }
}
