// Stand-in engine internals: the one static world (live components, coroutines, delayed calls, destroys) and the frame that Driver runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Holds the single static world. Attach registers every component in components, and
    /// ComponentAdded, ActiveChanged and EnabledChanged turn hierarchy changes into Awake, OnEnable
    /// and OnDisable unless holdMessages is set. Frame runs one frame in a fixed order and loops
    /// over array copies of its lists, so a component added during a message is reached only on a
    /// later pass. Destroy requests wait in pendingDestroys until RunDestroys after LateUpdate,
    /// while DestroyNow tears an object down at once, and Reset drops all of it.
    /// </summary>
    internal static class Engine
    {
        /// <summary>Every live component, in creation order (the order of the loop's messages).</summary>
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        internal static readonly MainThreadContext context = new MainThreadContext();

        /// <summary>True while a scene builder runs: Awake/OnEnable wait until the scene is complete.</summary>
        internal static bool holdMessages;

        internal sealed class InvokeCall
        {
            internal readonly MonoBehaviour target;
            internal readonly string method;
            internal double due;
            internal readonly float repeat;

            internal InvokeCall(MonoBehaviour target, string method, double due, float repeat)
            {
                this.target = target;
                this.method = method;
                this.due = due;
                this.repeat = repeat;
            }
        }

        /// <summary>Calls a method found by Messages on c; an exception is logged, as Unity does.</summary>
        internal static object Call(Component c, MethodInfo method, object[] args = null)
        {
            try
            {
                return method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static object Send(Component c, string message)
        {
            MethodInfo method = Messages.Find(c.GetType(), message, 0);
            return method == null ? null : Call(c, method);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!holdMessages && c.gameObject.activeInHierarchy)
            {
                Wake(c);
            }
        }

        /// <summary>Awake (once), then OnEnable when the component is enabled and still active.</summary>
        static void Wake(Component c)
        {
            if (!c.awakeCalled)
            {
                c.awakeCalled = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Disable(Component c)
        {
            if (c is Behaviour b && b.enableCalled)
            {
                b.enableCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (holdMessages || active == wasActive)
            {
                return;
            }
            if (active)
            {
                Activate(go);
            }
            else
            {
                Deactivate(go);
            }
        }

        /// <summary>Wakes the components of go and of its active children, parents first.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (!c.destroyed)
                {
                    Wake(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf && go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        /// <summary>OnDisable for go and its children; their coroutines stop, as in Unity.</summary>
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (holdMessages || !b.awakeCalled || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Wake(b);
            }
            else
            {
                Disable(b);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == owner)
                {
                    c.Stop();
                }
            }
        }

        internal static void QueueDestroy(Object obj, float t) => pendingDestroys.Add((obj, Time.Current + t));

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is Behaviour b && b.enableCalled && !holdMessages)
                    {
                        Disable(b);
                    }
                    Dispose(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy && !holdMessages)
            {
                Deactivate(go);
            }
            Transform parent = go.transform.parent;
            if (parent is null)
            {
                go.Scene.roots.Remove(go);
            }
            else
            {
                parent.children.Remove(go.transform);
            }
            Dispose(go);
        }

        /// <summary>OnDestroy for everything in the hierarchy that was awake, then marks it destroyed. As in Unity, an
        /// object's components all get OnDestroy before any of them is gone, so they can still reach their siblings.</summary>
        static void Dispose(GameObject go)
        {
            Component[] all = go.components.ToArray();
            foreach (Component c in all)
            {
                if (!c.destroyed && c.awakeCalled)
                {
                    Send(c, "OnDestroy");
                }
            }
            foreach (Component c in all)
            {
                Dispose(c, false);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Dispose(child.gameObject);
            }
            go.destroyed = true;
        }

        static void Dispose(Component c, bool message = true)
        {
            if (c.destroyed)
            {
                return;
            }
            if (message && c.awakeCalled)
            {
                Send(c, "OnDestroy");
            }
            c.destroyed = true;
            components.Remove(c);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                invokes.RemoveAll(i => i.target == mb);
            }
        }

        /// <summary>Forgets the whole world: destroys every object (with its OnDisable/OnDestroy) and drops pending work.</summary>
        internal static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.Clear();
            holdMessages = false;
            foreach (SceneData scene in SceneManager.AllScenes())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    if (!root.destroyed)
                    {
                        DestroyGameObject(root);
                    }
                }
            }
            foreach (Component c in components)
            {
                c.destroyed = true;
                c.gameObject.destroyed = true;
            }
            components.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            context.Clear();
        }

        /// <summary>One whole frame of the player loop.</summary>
        internal static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.BeginFrame();
            Input.BeginFrame();
            Mirror.StandIn.Frame();
            Steamworks.StandIn.Frame();
            Dissonance.StandIn.Frame();
            SceneManager.AdvanceOperations();
            while (Time.BeginFixedStep())
            {
                RunStarts();
                SendAll("FixedUpdate");
                RunCoroutines(WaitPhase.FixedUpdate);
                Time.EndFixedStep();
            }
            RunStarts();
            SendAll("Update");
            RunCoroutines(WaitPhase.Update);
            RunInvokes();
            context.Run();
            SendAll("LateUpdate");
            DG.Tweening.StandIn.Frame();
            RunDestroys();
            RunCoroutines(WaitPhase.EndOfFrame);
            Input.EndFrame();
        }

        static void RunStarts()
        {
            foreach (Component c in components.ToArray())
            {
                if (!c.startCalled && c.awakeCalled && !c.destroyed && c.IsLive)
                {
                    c.startCalled = true;
                    if (Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mb)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        static void SendAll(string message)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.startCalled && !c.destroyed && c.IsLive)
                {
                    Send(c, message);
                }
            }
        }

        /// <summary>Sends a message to every live component (Application.Quit's OnApplicationQuit).</summary>
        internal static void Broadcast(string message)
        {
            foreach (Component c in components.ToArray())
            {
                if (!c.destroyed && c.awakeCalled)
                {
                    Send(c, message);
                }
            }
        }

        static void RunCoroutines(WaitPhase phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.IsReady(phase))
                {
                    c.Advance();
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (!Time.Reached(call.due) || !invokes.Contains(call))
                {
                    continue;
                }
                if (call.repeat > 0f)
                {
                    call.due += call.repeat;
                }
                else
                {
                    invokes.Remove(call);
                }
                MethodInfo method = Messages.Find(call.target.GetType(), call.method, 0);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + call.target.GetType().Name + "." + call.method + " couldn't be called.");
                }
                else
                {
                    Call(call.target, method);
                }
            }
        }

        static void RunDestroys()
        {
            while (pendingDestroys.Exists(p => Time.Reached(p.due)))
            {
                var due = pendingDestroys.FindAll(p => Time.Reached(p.due));
                pendingDestroys.RemoveAll(p => Time.Reached(p.due));
                foreach ((Object obj, double _) in due)
                {
                    if (Object.Alive(obj))
                    {
                        DestroyNow(obj);
                    }
                }
            }
        }
    }
}
