using System;
using System.Collections.Generic;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace Tests
{
    /// The scene parts the item jobs (J15-J20) read: item assets, the spawn pool, the world server.
    public static class ItemWorld
    {
        /// A hosted game with the scene parts the item jobs read: the item assets, the spawn pool, the sounds.
        public static HostedGame Play()
        {
            HostedGame game = TestWorld.Host();
            RegisterItems();
            Spawner();
            Sounds();
            return game;
        }

        /// An item asset for every AllItems value, held by the Init scene's InitUI and read by GameData.
        public static void RegisterItems()
        {
            var init = InitUI.Current ?? new GameObject("InitUI").AddComponent<InitUI>();
            var items = new List<ItemScriptable>();
            foreach (AllItems item in Enum.GetValues<AllItems>())
            {
                var asset = new ItemScriptable();
                asset.item = item;
                asset.itemName = "item_" + item;
                asset.details = new Object3DDetailsScriptable();
                asset.details.mesh = new Mesh { name = item.ToString() };
                items.Add(asset);
            }
            init.items = items.ToArray();
            GameData.Initialize();
        }

        /// The InGame scene's SpawnManager; every pool prefab carries what its spawn reads.
        public static SpawnPoolScriptable Spawner()
        {
            var pool = new SpawnPoolScriptable();
            foreach (FieldInfo f in typeof(SpawnPoolScriptable).GetFields())
            {
                if (f.FieldType == typeof(Transform))
                {
                    f.SetValue(pool, Driver.Prefab(f.Name).transform);
                }
                else if (!f.FieldType.IsArray)
                {
                    f.SetValue(pool, Prefab(f.FieldType, f.Name));
                }
            }
            var projectiles = new ProjectileInAir[Enum.GetValues<ProjectileType>().Length];
            for (int i = 0; i < projectiles.Length; i++)
            {
                projectiles[i] = (ProjectileInAir)Prefab((ProjectileType)i == ProjectileType.FLARE ? typeof(FlareInAir) : typeof(ProjectileInAir), ((ProjectileType)i).ToString());
                projectiles[i].gameObject.AddComponent<Rigidbody>();
            }
            pool.thrownProjectiles = projectiles;

            DroppedItem item = pool.droppedItemPrefab;
            item.gameObject.AddComponent<FakeParent>();
            TestWorld.Set(item, "col", item.gameObject.AddComponent<MeshCollider>());
            GameObject preview = TestWorld.Child(item.gameObject, "Preview");
            var p = preview.AddComponent<Object3DPreview>();
            TestWorld.Set(p, "mFilter", preview.AddComponent<MeshFilter>());
            TestWorld.Set(p, "mRenderer", preview.AddComponent<MeshRenderer>());
            TestWorld.Set(item, "preview", p);

            DroppedMoney money = pool.droppedMoneyPrefab;
            TestWorld.Set(money, "fakeParent", money.gameObject.AddComponent<FakeParent>());
            money.gameObject.AddComponent<InteractHoldOnce>();
            TestWorld.Set(money, "moneyMeshes", new[] { new Mesh(), new Mesh(), new Mesh(), new Mesh() });
            TestWorld.Set(money, "materialsPreset0", new Material[0]);
            TestWorld.Set(money, "materialsPreset1", new Material[0]);
            TestWorld.Set(money, "moneyFilter", money.gameObject.AddComponent<MeshFilter>());
            TestWorld.Set(money, "mRenderer", money.gameObject.AddComponent<MeshRenderer>());

            var go = new GameObject("SpawnManager");
            go.SetActive(false);
            TestWorld.Set(go.AddComponent<SpawnManager>(), "pool", pool);
            go.SetActive(true);
            return pool;
        }

        /// The world server, spawned.
        public static WorldServer World() => Networked<WorldServer>("WorldServer");

        /// A scene object with a NetworkIdentity, its references filled, spawned on the running server.
        public static T Networked<T>(string name) where T : NetworkBehaviour
        {
            T component = TestWorld.Scene<T>(name);
            component.gameObject.AddComponent<NetworkIdentity>();
            NetworkServer.Spawn(component.gameObject);
            return component;
        }

        /// Puts a T where the player's hand holds the given item (one hand item per AllItems value), as the
        /// player prefab has it, initialised as PlayerInteraction does.
        public static T Hand<T>(PlayerController ply, AllItems item) where T : HandItem
        {
            var items = (HandItem[])TestWorld.Get(ply.Interaction, "items");
            GameObject old = items[(int)item].gameObject;
            var go = new GameObject(item.ToString());
            go.SetActive(false);
            go.transform.SetParent(old.transform.parent);
            T hand = TestWorld.Fill(go.AddComponent<T>(), 1);
            hand.InitializeBasic(ply.Anims);
            hand.Initialize(ply, ply.GetComponent<PlayerSync>());
            items[(int)item] = hand;
            UnityEngine.Object.Destroy(old);
            return hand;
        }

        /// The scene's sound manager and audio pool, as the InGame scene holds them.
        public static void Sounds()
        {
            var sm = new GameObject("SoundManager");
            sm.SetActive(false);
            TestWorld.Set(sm.AddComponent<TelvivanSoundManager>(), "soundData", new SoundDataScriptable
            {
                networkedClips = new AudioClip[Enum.GetValues<AudioNetworkedClips>().Length],
                defaultEquipSound = TestWorld.Clip("clip"),
                defaultPickupSound = TestWorld.Clip("clip"),
                defaultDropSound = TestWorld.Clip("clip"),
                airhornSound = TestWorld.Clip("clip")
            });
            sm.AddComponent<AudioPooling>();
            sm.SetActive(true);
        }


        /// The info text the in-game UI shows.
        public static string InfoText => ((TMPro.TMP_Text)TestWorld.Get(InGameUI.Instance, "infoText")).text;

        static Component Prefab(Type type, string name)
        {
            GameObject prefab = Driver.Prefab(name);
            if (typeof(NetworkBehaviour).IsAssignableFrom(type))
            {
                prefab.AddComponent<NetworkIdentity>();
            }
            return (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(prefab, null);
        }
    }
}
