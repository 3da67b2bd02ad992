// Stand-in engine's driver (no Unity counterpart): what the start (host/) and the tests call to run the engine's world.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs the one static world of the engine stand-in. A frame is: network/Steam/voice hooks, scene operations,
    /// pending Starts, FixedUpdate steps (Time.fixedDeltaTime each, as many as fit), Update, coroutines, Invokes,
    /// awaited continuations, LateUpdate, tweens, end-of-frame destroys, WaitForEndOfFrame, then one-frame input is
    /// cleared. Objects made outside a frame get Awake/OnEnable at once and Start at the next Step.
    /// </summary>
    public static class Driver
    {
        /// <summary>The simulated length of a frame in seconds (Time.deltaTime).</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Set by Application.Quit; the start stops its loop on it.</summary>
        public static bool QuitRequested;

        /// <summary>A fresh world: every object destroyed, no scenes registered, the empty scene "Test" active,
        /// time, input and quit state cleared, and the Mirror, Steamworks, DOTween and Dissonance stand-ins reset.</summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            FrameTime = 1f / 60f;
            Random.InitState(0);
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Mirror.StandIn.Reset();
            Steamworks.StandIn.Reset();
            DG.Tweening.StandIn.Reset();
            Dissonance.StandIn.Reset();
        }

        /// <summary>A new asset (a prefab): in no scene, never active in the hierarchy, so no messages run on it or its children; Instantiate gives live copies.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            SceneManager.MoveToScene(go, SceneManager.AssetScene);
            return go;
        }

        /// <summary>What the named scene holds: build creates its objects when the scene is loaded.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.RegisterScene(name, build);

        /// <summary>
        /// Runs the static [RuntimeInitializeOnLoadMethod] methods of the assemblies up to the first scene load:
        /// SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen, BeforeSceneLoad. Start-up is:
        /// SceneManager.LoadScene(first scene) (valid from then on, not yet built, as in Unity at these phases),
        /// RunInitializeOnLoadMethods, RunAfterSceneLoad, then Step.
        /// </summary>
        public static void RunInitializeOnLoadMethods(params Assembly[] assemblies)
        {
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration,
                RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen,
                RuntimeInitializeLoadType.BeforeSceneLoad
            };
            foreach (RuntimeInitializeLoadType phase in order)
            {
                RunInitializeMethods(assemblies, phase);
            }
        }

        /// <summary>Loads the first scene asked for with SceneManager.LoadScene, then runs the AfterSceneLoad methods.</summary>
        public static void RunAfterSceneLoad(params Assembly[] assemblies)
        {
            SceneManager.CompleteFirstLoad();
            RunInitializeMethods(assemblies, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializeMethods(Assembly[] assemblies, RuntimeInitializeLoadType phase)
        {
            SynchronizationContext.SetSynchronizationContext(Engine.context);
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } attribute && attribute.loadType == phase)
                        {
                            try
                            {
                                method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Runs whole frames.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame();
            }
        }

        /// <summary>Runs frames until at least the given seconds of game time have passed.</summary>
        public static void RunFor(float seconds) => Step((int)Math.Ceiling(seconds / FrameTime - 1e-4));

        /// <summary>Runs frames until done() is true (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                {
                    return true;
                }
                Engine.Frame();
            }
            return done();
        }

        /// <summary>The named button (Input.GetButton*) or key (a KeyCode name, Input.GetKey*) is down for the next frame only.</summary>
        public static void Press(string buttonOrKey) => Input.pressed.Add(buttonOrKey);

        /// <summary>Holds the named button or key down from the next frame on, or releases it.</summary>
        public static void Hold(string buttonOrKey, bool down)
        {
            if (down)
            {
                Input.held.Add(buttonOrKey);
            }
            else
            {
                Input.held.Remove(buttonOrKey);
            }
        }

        /// <summary>Sets the value Input.GetAxis/GetAxisRaw give for the axis until it is set again.</summary>
        public static void SetAxis(string axis, float value) => Input.axes[axis] = value;

        /// <summary>
        /// Sends an engine message the stand-in never raises itself (OnTriggerEnter, OnCollisionEnter, ...) to every
        /// component of the object that declares it with that many parameters, as the physics would.
        /// </summary>
        public static void Send(GameObject target, string message, params object[] args)
        {
            foreach (Component c in new List<Component>(target.components))
            {
                MethodInfo method = Messages.Find(c.GetType(), message, args.Length);
                if (method != null && !c.destroyed)
                {
                    Engine.Call(c, method, args);
                }
            }
        }
    }
}
