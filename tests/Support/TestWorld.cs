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

        /// A fresh world: a running host stopped as the game leaves (its players go while the UI is still there),
        /// Driver.Reset(), the game's statics as a fresh process has them, Application data/persistent paths pointed
        /// at a fresh temp folder.
        public static void Fresh()
        {
            if (NetworkManager.singleton != null)
            {
                NetworkManager.singleton.StopHost();
                Driver.Step();
            }
            Driver.Reset();
            if (initial == null)
            {
                initial = Snapshot();
            }
            initial.ForEach(restore => restore());
            GeneratedNetworkCode.InitReadWriters();
            string root = Path.Combine(Path.GetTempPath(), "tw-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = Directory.CreateDirectory(Path.Combine(root, "Data")).FullName;
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "Persistent")).FullName;
        }

        /// What puts the game's statics back as a fresh process has them, taken at the first Fresh (before any game
        /// code ran): each static field's value, the contents of static arrays, static collections emptied (they all
        /// start empty), and the fields of the game objects statics share (events' handlers, the save data).
        static List<Action> initial;

        static List<Action> Snapshot()
        {
            var restores = new List<Action>();
            foreach (Type type in typeof(App).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue; // (StaticInstance<T>: emptied as its object is destroyed)
                }
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.IsLiteral ? null : f.GetValue(null);
                    if (!f.IsLiteral && !f.IsInitOnly)
                    {
                        restores.Add(() => f.SetValue(null, value));
                    }
                    if (value is Array array)
                    {
                        var copy = (Array)array.Clone();
                        restores.Add(() => Array.Copy(copy, array, copy.Length));
                    }
                    else if (value is System.Collections.IEnumerable && value.GetType().GetMethod("Clear", Type.EmptyTypes) is MethodInfo clear)
                    {
                        restores.Add(() => clear.Invoke(value, null));
                    }
                    else if (value != null && value.GetType().Assembly == type.Assembly && value.GetType().IsClass && !(value is Delegate))
                    {
                        foreach (FieldInfo own in value.GetType().GetFields(Fields))
                        {
                            object was = own.GetValue(value);
                            restores.Add(() => own.SetValue(value, was));
                        }
                    }
                }
            }
            return restores;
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
            Scene<InGameUI>("InGameUI", Hud);

            var go = new GameObject("NetworkManager");
            go.SetActive(false);
            var manager = go.AddComponent<MultiplayerNetworkManager>();
            manager.authenticator = go.AddComponent<MultiplayerAuthenticator>();
            manager.playerPrefab = PlayerPrefab();
            go.SetActive(true);
            return manager;
        }

        /// What the in-game UI's parts (its references filled) read of their own objects, as the Init scene has them.
        public static void Hud(InGameUI hud)
        {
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
            Set(hud, "hints", Array.ConvertAll(Enum.GetValues<UIHints>(), hint => new UIHint { str = hint.ToString() }));
        }

        /// The player prefab: what PlayerController and its siblings read.
        public static GameObject PlayerPrefab()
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
            CharacterAnimator(pc.viewTransform.gameObject);
            return player;
        }

        /// A character's animator (the player's, a skinwalker's) on a child of parent: its references filled, one hand
        /// item per AllItems value in each hand, the four layers of its rig.
        public static PlayerAnimator CharacterAnimator(GameObject parent)
        {
            var anims = Fill(Child(parent, "Animator").AddComponent<PlayerAnimator>(), 1);
            Set(anims, "itemsParent", HandItems(anims.gameObject));
            Set(anims, "itemsLeftHandParent", HandItems(anims.gameObject));
            var rig = (UnityEngine.Animations.Rigging.RigBuilder)Get(anims, "rigBuilder");
            for (int i = 0; i < 4; i++)
            {
                rig.layers.Add(new UnityEngine.Animations.Rigging.RigLayer(rig.gameObject.AddComponent<UnityEngine.Animations.Rigging.Rig>()));
            }
            return anims;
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

        /// A scene object carrying T, its serialized references filled, with setup done before it wakes.
        public static T Scene<T>(string name, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<RectTransform>();
            T c = Fill(go.AddComponent<T>(), 2);
            setup?.Invoke(c);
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
        /// scene or prefab would, and fills those the same way depth levels down; the other empty serialized fields
        /// get what Unity's loading gives them (Defaults).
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
            return Defaults(c);
        }

        /// What Unity's loading gives serialized fields left empty: arrays (as long as their LabeledArray enum, else
        /// empty), and new lists, UnityEvents and [Serializable] class instances.
        public static T Defaults<T>(T c)
        {
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    Type type = f.FieldType;
                    object value = f.GetValue(c);
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || typeof(UnityEngine.Object).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    if (type.IsArray && !(((Array)value)?.Length > 0))
                    {
                        Type labels = f.GetCustomAttribute<LabeledArrayAttribute>()?.enumType;
                        var array = Array.CreateInstance(type.GetElementType(), labels == null ? 0 : Enum.GetNames(labels).Length);
                        for (int i = 0; i < array.Length && Loaded(type.GetElementType()); i++)
                        {
                            array.SetValue(Activator.CreateInstance(type.GetElementType()), i);
                        }
                        f.SetValue(c, array);
                    }
                    else if (value == null && Loaded(type))
                    {
                        f.SetValue(c, Activator.CreateInstance(type));
                    }
                }
            }
            return c;
        }

        /// A class Unity's loading makes an instance of: a list, a UnityEvent or a [Serializable] class.
        static bool Loaded(Type type) => type.IsClass && !type.IsAbstract && (type.IsSerializable || typeof(System.Collections.IList).IsAssignableFrom(type))
            && type.GetConstructor(Type.EmptyTypes) != null;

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

        /// A child object of parent carrying T.
        public static T Child<T>(this GameObject parent, string name) where T : Component => (T)Add(Child(parent, name), typeof(T));

        /// A child object of parent.
        public static GameObject Child(this GameObject parent, string name)
        {
            var go = new GameObject(name);
            if (parent.transform is RectTransform)
            {
                go.AddComponent<RectTransform>();
            }
            go.transform.SetParent(parent.transform);
            return go;
        }

        /// A field's value, private serialized fields included.
        public static object Get(this object target, string field)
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

        /// Sets a serialized field as the scene or prefab would; gives the target back for the next.
        public static T Set<T>(this T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// Calls a method the network layer, an animation event or a sibling would call (its exception unwrapped).
        public static object Call(this object target, string method, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, Fields | BindingFlags.DeclaredOnly);
                if (m != null)
                {
                    return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                }
            }
            throw new MissingMethodException(target.GetType().Name, method);
        }

        /// What the engine logged as errors while act ran.
        public static string Errors(Action act)
        {
            TextWriter old = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                act();
            }
            finally
            {
                Console.SetError(old);
            }
            return log.ToString();
        }

        /// A silent sound of the given length.
        public static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);

        /// Moves the hosted game from the lobby to a map scene as the host changes maps, past the respawn's no-damage time.
        public static void OnMap()
        {
            Driver.RegisterScene("Map", () => { });
            MultiplayerNetworkManager.ChangeMap("Map");
            Driver.RunUntil(() => SceneManager.GetActiveScene().name == "Map", 200);
            Driver.RunFor(4f);
        }

        /// The map's VentManager with a vent at each position.
        public static VentManager Vents(params Vector3[] positions)
        {
            var parent = new GameObject("Vents");
            foreach (Vector3 p in positions)
            {
                Child(parent, "Vent").transform.position = p;
            }
            return Scene<VentManager>("VentManager", v => Set(v, "ventsParent", parent.transform));
        }

        /// Writes the language file &lt;dataPath&gt;/../lang/&lt;name&gt;.json as the game's language files are laid out.
        public static void Lang(string name, Dictionary<string, string> texts)
        {
            string dir = Path.Combine(Application.dataPath, "..", "lang");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".json"), Newtonsoft.Json.JsonConvert.SerializeObject(new { lang = texts }));
        }

        /// A language whose texts are their keys, made current, so the texts shown can be read back.
        public static void Language(params string[] keys)
        {
            var texts = new Dictionary<string, string>();
            foreach (string key in keys)
            {
                texts[key] = key;
            }
            Lang("keys", texts);
            LocalizationSystem.SetLanguage("keys");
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
