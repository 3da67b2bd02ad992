// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes by name, built by what the start or a test registered (Driver.RegisterScene).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// A scene's content is the objects its registered builder creates; they get Awake/OnEnable once the builder is
    /// done, as a loaded scene's objects do. An unregistered name loads an empty scene. As in Unity, a scene asked
    /// for is valid at once but loaded later: LoadScene at the start of the next frame, which then finishes every
    /// pending operation too; LoadSceneAsync reaches progress 0.9 on the next frame and completes on the one after; an
    /// unload completes on the next frame; async operations run one after another. A scene's path is its name.
    /// </summary>
    public static class SceneManager
    {
        sealed class Operation
        {
            internal AsyncOperation op;
            internal SceneData scene;
            internal LoadSceneMode mode;
            internal bool load;
            internal int order = ++asked;
        }

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        /// <summary>The scenes loaded or being loaded, in load order (not the DontDestroyOnLoad scene).</summary>
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly Queue<Operation> operations = new Queue<Operation>();
        static readonly Queue<Operation> loads = new Queue<Operation>();
        /// <summary>How many scene operations were asked for (their order).</summary>
        static int asked;
        static SceneData active;
        static SceneData building;
        internal static SceneData DontDestroyScene;
        /// <summary>Where assets (Driver.Prefab) live: never valid, never loaded, untouched by scene loads.</summary>
        internal static SceneData AssetScene;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            Reset();
        }

        public static int loadedSceneCount => scenes.FindAll(s => s.loaded).Count;

        public static Scene GetSceneAt(int index) => new Scene(scenes[index]);

        public static Scene GetActiveScene() => new Scene(active);

        public static Scene GetSceneByName(string name) => new Scene(scenes.Find(s => s.name == name));

        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
            {
                throw new ArgumentException("SceneManager.SetActiveScene failed; invalid scene");
            }
            if (!scene.data.loaded)
            {
                return false;
            }
            SceneData previous = active;
            active = scene.data;
            if (previous != active)
            {
                activeSceneChanged?.Invoke(new Scene(previous), scene);
            }
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var scene = new SceneData(sceneName);
            scenes.Add(scene);
            loads.Enqueue(new Operation { scene = scene, mode = mode, load = true });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var scene = new SceneData(sceneName);
            scenes.Add(scene);
            return Queue(scene, mode, true);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(sceneName, UnloadSceneOptions.None);

        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options)
        {
            SceneData scene = scenes.Find(s => s.name == sceneName) ?? throw new ArgumentException("Scene to unload is invalid");
            if (scenes.Count == 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + sceneName + " is not supported");
                return null;
            }
            return Queue(scene, LoadSceneMode.Additive, false);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent is not null)
            {
                Debug.LogError("Gameobject is not a root in a scene");
                return;
            }
            MoveToScene(go, scene.data);
        }

        static AsyncOperation Queue(SceneData scene, LoadSceneMode mode, bool load)
        {
            var op = new AsyncOperation();
            operations.Enqueue(new Operation { op = op, scene = scene, mode = mode, load = load });
            return op;
        }

        /// <summary>Builds the scene (messages held), then wakes its objects and raises the events.</summary>
        static void Complete(SceneData scene, LoadSceneMode mode)
        {
            SceneData previous = active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in scenes.ToArray())
                {
                    if (other != scene && other.loaded)
                    {
                        DestroyScene(other);
                    }
                }
                active = scene;
            }
            building = scene;
            Engine.holdMessages = true;
            try
            {
                if (builders.TryGetValue(scene.name, out Action build))
                {
                    build();
                }
            }
            finally
            {
                building = null;
                Engine.holdMessages = false;
            }
            scene.loaded = true;
            foreach (GameObject root in scene.roots.ToArray())
            {
                if (root.activeSelf && !root.destroyed)
                {
                    Engine.Activate(root);
                }
            }
            if (active != previous)
            {
                activeSceneChanged?.Invoke(new Scene(previous), new Scene(active));
            }
            sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        static void DestroyScene(SceneData scene)
        {
            scene.valid = false;
            scenes.Remove(scene);
            foreach (GameObject root in scene.roots.ToArray())
            {
                Object.DestroyImmediate(root);
            }
        }

        /// <summary>Called by Engine at the start of each frame: moves the first pending operation on.</summary>
        internal static void AdvanceOperations()
        {
            // As in Unity, a frame with a LoadScene to do finishes every scene operation asked for so far, in the order asked.
            int last = asked;
            bool forced = loads.Count > 0;
            while (loads.Count > 0 || forced && operations.Count > 0 && operations.Peek().order <= last)
            {
                if (loads.Count > 0 && (operations.Count == 0 || loads.Peek().order < operations.Peek().order))
                {
                    CompleteLoad(loads.Dequeue());
                }
                else
                {
                    Finish(operations.Dequeue());
                }
            }
            if (operations.Count == 0)
            {
                return;
            }
            Operation next = operations.Peek();
            if (next.load && next.op.progress < 0.9f)
            {
                next.op.progress = 0.9f;
                return;
            }
            Finish(operations.Dequeue());
        }

        static void Finish(Operation next)
        {
            if (next.load)
            {
                CompleteLoad(next);
            }
            else if (next.scene.valid)
            {
                DestroyScene(next.scene);
                if (next.scene == active)
                {
                    active = scenes[0];
                    activeSceneChanged?.Invoke(new Scene(next.scene), new Scene(active));
                }
            }
            next.op.progress = 1f;
            next.op.isDone = true;
        }

        static void CompleteLoad(Operation load)
        {
            if (load.scene.valid)
            {
                Complete(load.scene, load.mode);
            }
        }

        /// <summary>Completes the first LoadScene asked for (the first scene of Driver.RunAfterSceneLoad).</summary>
        internal static void CompleteFirstLoad()
        {
            if (loads.Count > 0)
            {
                CompleteLoad(loads.Dequeue());
            }
        }

        /// <summary>The scene new objects go to: the one being built, else the active one.</summary>
        internal static SceneData CreationScene => building ?? active;

        internal static void MoveToScene(GameObject root, SceneData target)
        {
            root.Scene.roots.Remove(root);
            root.sceneData = target;
            target.roots.Add(root);
        }

        internal static List<SceneData> AllScenes()
        {
            var all = new List<SceneData>(scenes);
            all.Add(DontDestroyScene);
            all.Add(AssetScene);
            return all;
        }

        internal static void RegisterScene(string name, Action build) => builders[name] = build;

        /// <summary>A fresh state: no registered builders, only an empty active scene named "Test".</summary>
        internal static void Reset()
        {
            builders.Clear();
            scenes.Clear();
            operations.Clear();
            loads.Clear();
            activeSceneChanged = null;
            sceneLoaded = null;
            building = null;
            DontDestroyScene = new SceneData("DontDestroyOnLoad") { loaded = true };
            AssetScene = new SceneData("Assets") { valid = false };
            active = new SceneData("Test") { loaded = true };
            scenes.Add(active);
        }
    }
}
