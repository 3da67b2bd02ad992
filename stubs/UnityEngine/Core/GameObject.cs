// Stand-in for UnityEngine.GameObject: an object in a scene, holding a Transform and components.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components in a list, with the Transform attached first by the
    /// constructor, and mirrors each one into Engine.components through Attach; a new object
    /// becomes a root of SceneManager.CreationScene. Activation changes and added components are
    /// reported to Engine, which sends the messages. Component lookups skip destroyed components;
    /// the children lookups search depth-first, parents before children.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>The scene of a root object (children belong to their root's scene).</summary>
        internal SceneData sceneData;
        bool activeSelfFlag = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            sceneData = SceneManager.CreationScene;
            sceneData.roots.Add(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        /// <summary>Any tag is accepted (there is no tag manager).</summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => activeSelfFlag;

        /// <summary>False for an asset (Driver.Prefab) and everything under it.</summary>
        public bool activeInHierarchy => activeSelfFlag && (transform.parent is null ? sceneData != SceneManager.AssetScene : transform.parent.gameObject.activeInHierarchy);

        internal SceneData Scene => transform.root.gameObject.sceneData;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            Engine.ActiveChanged(this, wasActive);
        }

        internal void SetActiveRaw(bool value) => activeSelfFlag = value;

        /// <summary>Adds a component; when the object is active it gets Awake and OnEnable at once.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return ReplaceTransform(type);
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponentOfType(require.requiredType) is null)
                {
                    AddComponent(require.requiredType);
                }
            }
            Component c = AddComponentRaw(type);
            Engine.ComponentAdded(c);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.ownerObject = this;
            components.Add(c);
            Engine.components.Add(c);
            if (c is Transform t)
            {
                transform = t;
            }
        }

        /// <summary>Puts a Transform subclass (RectTransform) in place of the current one, keeping pose and hierarchy.</summary>
        internal Transform ReplaceTransform(Type type)
        {
            Transform old = transform;
            if (old.GetType() == type)
            {
                return old;
            }
            var t = (Transform)Activator.CreateInstance(type, true);
            t.ownerObject = this;
            t.CopyFrom(old);
            components[components.IndexOf(old)] = t;
            Engine.components[Engine.components.IndexOf(old)] = t;
            old.destroyed = true;
            transform = t;
            return t;
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found, false);
            return found.ToArray();
        }

        /// <summary>Depth-first over the hierarchy below t (t included).</summary>
        static bool Collect<T>(Transform t, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in t.gameObject.components)
            {
                if (c is T item && !c.destroyed)
                {
                    found.Add(item);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in t.children)
            {
                if (Collect(child, includeInactive, found, firstOnly) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }

        internal T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }
    }
}
