using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    public static class TestWorld
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// A fresh world: Driver.Reset(), Application data/persistent paths pointed at a fresh temp
        /// folder, the game's static state that outlives a scene reset (as far as the game needs it).
        public static void Fresh()
        {
            Driver.Reset();
            GeneratedNetworkCode.InitReadWriters();
            string root = Path.Combine(Path.GetTempPath(), "tw-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = Directory.CreateDirectory(Path.Combine(root, "Data")).FullName;
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "Persistent")).FullName;
            // The game lifecycle's statics (spawn point, end-of-game and loading state, its events) as at start-up.
            foreach (FieldInfo f in typeof(MultiplayerNetworkManager).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!f.IsInitOnly && !f.IsLiteral)
                {
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                }
            }
            WorldItem.LastUniqueIndex = 0;
            typeof(App).GetProperty("INIT_FROM_MAIN_MENU").SetValue(null, false);
        }

        /// Hosts a game the way the program does it (MultiplayerNetworkManager with the
        /// MultiplayerAuthenticator, StartHost, the authenticator handshake, OnServerAddPlayer) with a
        /// player prefab that holds the parts PlayerController and its siblings read, and runs frames until
        /// the local player exists.
        public static HostedGame Host()
        {
            MultiplayerNetworkManager manager = null;
            Driver.RegisterScene("Init", () => manager = InitScene());
            Driver.RegisterScene("InGame", () => { });
            Driver.RegisterScene("Players", () =>
            {
                Scene<TPSCamera>("TPSCamera");
                ((Gib)Get(Scene<BloodManager>("BloodManager"), "gibPrefab")).gameObject.AddComponent<MeshFilter>();
                new GameObject("WorldServer").AddComponent<NetworkIdentity>().gameObject.AddComponent<WorldServer>();
            });
            SceneManager.LoadScene("Init", LoadSceneMode.Additive);
            Driver.Step();
            GameData.Initialize();
            // As MainMenuManager.StartGame: InGame (active) and Players, then the host.
            typeof(App).GetProperty("INIT_FROM_MAIN_MENU").SetValue(null, true);
            SceneManager.LoadScene("InGame", LoadSceneMode.Additive);
            SceneManager.LoadScene("Players", LoadSceneMode.Additive);
            Driver.Step();
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("InGame"));
            manager.StartHost();
            Driver.RunUntil(() => PlayerController.PlayerClient.Enabled, 20);
            Driver.Step();
            return new HostedGame { Manager = manager, Local = PlayerController.PlayerClient.Value };
        }

        /// What the Init scene holds: the persistent UI (InitUI, InGameUI) and the network manager.
        static MultiplayerNetworkManager InitScene()
        {
            var init = Scene<InitUI>("InitUI");
            init.items = Array.ConvertAll(Enum.GetValues<AllItems>(), item => new ItemScriptable { item = item, name = item.ToString() });
            Set(init, "popups", Array.ConvertAll(Enum.GetValues<AllPopups>(), popup => new PopupScriptable { popup = popup, name = popup.ToString() }));
            Scene<TelvivanSoundManager>("SoundManager");
            new GameObject("AudioPooling").AddComponent<TelvivanAudioPooling>();
            var hud = Scene<InGameUI>("InGameUI");
            ((Animator)Get(hud, "crosshairAnimator")).gameObject.AddComponent<CanvasGroup>();
            ((GameObject)Get(hud, "waitingForOtherPlayersInGameObject")).AddComponent<Animator>();
            foreach (string line in new[] { "chatMessageObject", "moneyAdditionPrefab", "subtitlePrefab", "objectivePrefab" })
            {
                ((GameObject)Get(hud, line)).AddComponent<TMPro.TMP_Text>();
            }
            ((GameObject)Get(hud, "objectivePrefab")).AddComponent<Animator>();
            var hotbar = (InventoryUI)Get(hud, "inventory");
            Set(hotbar, "slotIcons", Parts<UnityEngine.UI.Image>(hotbar.gameObject, 5));
            Set(hotbar, "slotSelections", Array.ConvertAll(Parts<Transform>(hotbar.gameObject, 5), t => t.gameObject));

            var go = new GameObject("NetworkManager");
            go.SetActive(false);
            var manager = go.AddComponent<MultiplayerNetworkManager>();
            manager.authenticator = go.AddComponent<MultiplayerAuthenticator>();
            manager.playerPrefab = PlayerPrefab();
            go.SetActive(true);
            return manager;
        }

        static GameObject PlayerPrefab()
        {
            GameObject player = Driver.Prefab("Player");
            player.AddComponent<NetworkIdentity>();
            player.AddComponent<CharacterController>();
            player.AddComponent<Dissonance.VoiceBroadcastTrigger>();
            Fill(player.AddComponent<PlayerSync>(), 1);
            var pc = Fill(player.AddComponent<PlayerController>(), 1);
            pc.playback = null; // (a remote voice, joined at run time)
            Set(pc, "interactionData", new InteractionData { itemsParent = HandItems(pc.viewTransform.gameObject) });
            pc.viewTransform.gameObject.AddComponent<ItemSway>();
            pc.viewTransform.gameObject.AddComponent<PlayerLean>();
            var anims = Fill(Child(pc.viewTransform.gameObject, "Animator").AddComponent<PlayerAnimator>(), 1);
            Set(anims, "itemsParent", HandItems(anims.gameObject));
            Set(anims, "itemsLeftHandParent", HandItems(anims.gameObject));
            var rig = (UnityEngine.Animations.Rigging.RigBuilder)Get(anims, "rigBuilder");
            for (int i = 0; i < 4; i++)
            {
                rig.layers.Add(new UnityEngine.Animations.Rigging.RigLayer(rig.gameObject.AddComponent<UnityEngine.Animations.Rigging.Rig>()));
            }
            return player;
        }

        /// One hand item per AllItems value, in order, as the player's item holders have.
        static Transform HandItems(GameObject parent)
        {
            GameObject items = Child(parent, "Items");
            foreach (string name in Enum.GetNames(typeof(AllItems)))
            {
                Child(items, name).AddComponent<JustHoldItem>();
            }
            return items.transform;
        }

        /// A scene object carrying T, its serialized references filled.
        public static T Scene<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            T c = Fill(go.AddComponent<T>(), 2);
            go.SetActive(true);
            return c;
        }

        /// The sibling a part reads from its own object in Awake or OnEnable.
        static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>
        {
            [typeof(VolumeMultiplier)] = new[] { typeof(AudioSource), typeof(VolumeMultiple) },
            [typeof(VolumeMultiple)] = new[] { typeof(AudioSource) },
            [typeof(LocalizedTextUI)] = new[] { typeof(TMPro.TMP_Text) },
            [typeof(Camera)] = new[] { typeof(AudioListener) },
        };

        /// Gives each empty serialized reference of c (GameObject or component) a child object carrying it, as the
        /// scene or prefab would, and fills those the same way depth levels down.
        public static T Fill<T>(T c, int depth)
        {
            var owner = c as Component;
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.IsStatic || f.GetValue(c) as UnityEngine.Object != null)
                    {
                        continue;
                    }
                    Type type = f.FieldType;
                    // (a serialized curve the stand-in made without keys counts as unset)
                    if (type == typeof(AnimationCurve) && (f.GetValue(c) == null || Get(f.GetValue(c), "keys") == null))
                    {
                        f.SetValue(c, new AnimationCurve(new Keyframe(0f, 1f)));
                    }
                    else if (owner == null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                    {
                        continue;
                    }
                    else if (type == typeof(GameObject))
                    {
                        f.SetValue(c, f.Name.EndsWith("Prefab") ? Driver.Prefab(f.Name) : Child(owner.gameObject, f.Name));
                    }
                    else if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Fields, Type.EmptyTypes) != null)
                    {
                        f.SetValue(c, depth > 0 ? Fill(Activator.CreateInstance(type, true), depth - 1) : Activator.CreateInstance(type, true));
                    }
                    else if (type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()) && !(((Array)f.GetValue(c))?.Length > 0))
                    {
                        Type labels = f.GetCustomAttribute<LabeledArrayAttribute>()?.enumType;
                        f.SetValue(c, Array.CreateInstance(type.GetElementType(), labels == null ? 0 : Enum.GetNames(labels).Length));
                    }
                    else if (!type.IsAbstract && typeof(Component).IsAssignableFrom(type))
                    {
                        var child = f.Name.EndsWith("Prefab") ? Driver.Prefab(f.Name) : Child(owner.gameObject, f.Name);
                        foreach (Type companion in Companions.GetValueOrDefault(type, Type.EmptyTypes))
                        {
                            Add(child, companion);
                        }
                        Component part = type == typeof(Transform) ? child.transform : Add(child, type);
                        if (depth > 0 && part is MonoBehaviour)
                        {
                            Fill(part, depth - 1);
                        }
                        f.SetValue(c, part);
                    }
                }
            }
            return c;
        }

        /// count child objects carrying T.
        public static T[] Parts<T>(GameObject parent, int count) where T : Component
        {
            var parts = new T[count];
            for (int i = 0; i < count; i++)
            {
                parts[i] = (T)Add(Child(parent, typeof(T).Name + i), typeof(T));
            }
            return parts;
        }

        static Component Add(GameObject go, Type type) => type == typeof(Transform) ? go.transform :
            (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);

        /// A child object of parent.
        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            if (parent.transform is RectTransform)
            {
                go.AddComponent<RectTransform>();
            }
            go.transform.SetParent(parent.transform);
            return go;
        }

        public static object Get(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// Sets a serialized field as the scene or prefab would.
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }

    public class HostedGame
    {
        public MultiplayerNetworkManager Manager;
        public PlayerController Local;

        /// The remote clients that joined, in order (connection ids 1, 2, ...).
        public readonly List<RemoteClient> Remotes = new List<RemoteClient>();

        /// A second player joining as a second server-side connection (Mirror.RemoteClient).
        public PlayerController Join(ulong steamId, string name)
        {
            var client = new RemoteClient(Remotes.Count + 1);
            Remotes.Add(client);
            client.Send(new MultiplayerAuthenticator.AuthRequestMessage { steamId = steamId, username = name, version = Application.version });
            client.Send(new ReadyMessage());
            client.Send(new AddPlayerMessage());
            Driver.RunUntil(() => client.connection.identity != null, 10);
            Driver.Step();
            return client.connection.identity.GetComponent<PlayerController>();
        }
    }
}
