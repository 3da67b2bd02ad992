// Stand-in for UnityEngine.Object: the base of every engine object, with Unity's "fake null" for destroyed objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of engine objects. A destroyed object compares equal to null and is false as a bool.</summary>
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public Object()
        {
            Cloner.InitDefaults(this);
        }

        public string name
        {
            get { return NameOwner.objectName; }
            set { NameOwner.objectName = value; }
        }

        /// <summary>The object that holds the name (a component's name is its GameObject's).</summary>
        internal virtual Object NameOwner => this;

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = Alive(a), bAlive = Alive(b);
            if (!aAlive || !bAlive)
            {
                return aAlive == bAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => Alive(exists);

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        /// <summary>Destroys the object at the end of the frame, or after t seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (Alive(obj))
            {
                Engine.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        /// <summary>Keeps a root GameObject (or a root's component's) alive across single scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go.transform.parent is not null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SceneManagement.SceneManager.MoveToScene(go, SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Instantiate(original, null, false, default, default);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Cloner.Instantiate(original, parent, false, default, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Cloner.Instantiate(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Cloner.Instantiate(original, parent, true, position, rotation);
        }

        /// <summary>
        /// sortMode is ignored in this stub, and only live components are searched, in the engine's
        /// component order; a GameObject or ScriptableObject type therefore always gives an empty
        /// array here, unlike Unity, which also finds loaded GameObjects and sorts by instance ID
        /// when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (Component c in Engine.components)
            {
                if (c is T t && !c.destroyed && c.gameObject.Scene != SceneManagement.SceneManager.AssetScene
                    && (findObjectsInactive == FindObjectsInactive.Include || c.gameObject.activeInHierarchy))
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            T[] all = FindObjectsByType<T>(FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }
    }
}
