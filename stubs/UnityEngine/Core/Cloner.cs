// Stand-in engine internals: Unity's serialization as far as Instantiate and new components need it (serialized fields, copies, defaults).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static T Instantiate<T>(T original, Transform parent, bool hasPose, Vector3 position, Quaternion rotation) where T : Object
        {
            if (!Object.Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object copy = original.ShallowCopy();
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            GameObject clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, pair.Value, map, 0);
                    if (c is Behaviour b)
                    {
                        ((Behaviour)pair.Value).SetEnabledRaw(b.enabled);
                    }
                }
            }
            Transform t = clone.transform;
            if (parent is not null)
            {
                t.Link(parent);
            }
            if (hasPose)
            {
                t.SetPositionAndRotation(position, rotation);
            }
            else if (parent is null)
            {
                t.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            }
            if (!Engine.holdMessages && clone.activeInHierarchy)
            {
                Engine.Activate(clone);
            }
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        /// <summary>New objects and components for the hierarchy, mapped from the originals; no messages yet.</summary>
        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            clone.SetActiveRaw(source.activeSelf);
            map[source] = clone;
            Transform t = clone.ReplaceTransform(source.transform.GetType());
            t.CopyPose(source.transform);
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is not Transform && !c.destroyed)
                {
                    map[c] = clone.AddComponentRaw(c.GetType());
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CloneHierarchy(child.gameObject, map).transform.Link(t);
            }
            return clone;
        }

        /// <summary>
        /// The fields Unity would serialize: for the game's classes the public or [SerializeField] ones that are not
        /// readonly or [NonSerialized]; for the stand-ins' own classes (engine state) every field not [NonSerialized].
        /// The engine's core classes (Object, Component, Transform, ...) keep their state themselves.
        /// </summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(GameObject) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(ScriptableObject))
                {
                    continue;
                }
                bool engine = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = engine || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)));
                    if (serialized && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsByRef)
            {
                return false;
            }
            if (t.IsArray)
            {
                // Arrays of arrays and lists of lists count as serializable and are copied here,
                // while Unity's serializer skips such nested collections.
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            if (t.Assembly == engineAssembly)
            {
                return !t.IsAbstract && !t.IsInterface;
            }
            return !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && t.Assembly != typeof(object).Assembly
                && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, Copy(f.GetValue(source), map, depth));
            }
        }

        /// <summary>A deep copy of a serialized value; references to objects inside the clone point at their clones.</summary>
        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object cloned) ? cloned : o;
                case string:
                    return value;
                case UnityEventBase e:
                    return e.CloneFor(map);
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Copy(array.GetValue(i), map, depth), i);
                    }
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(Copy(item, map, depth));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Assembly == engineAssembly) || depth >= MaxDepth)
            {
                return value;
            }
            // The copy takes the value's own runtime type, so a derived instance in a base-typed
            // field stays derived. Unity, without SerializeReference, serializes such a field as
            // its declared type.
            object copy = Create(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        static object Create(Type type)
        {
            return type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// What Unity's serializer gives a new object: the game's serialized strings, arrays, lists, UnityEvents and
        /// [Serializable] class fields are never null (Object references stay null). Field initializers run after it.
        /// </summary>
        internal static void InitDefaults(object obj, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                Type t = f.FieldType;
                if (f.DeclaringType.Assembly == engineAssembly || typeof(Object).IsAssignableFrom(t) || (!t.IsValueType && f.GetValue(obj) != null))
                {
                    continue;
                }
                if (t.IsValueType)
                {
                    // A game struct's own strings and arrays are filled in place.
                    if (t.Assembly != engineAssembly && !t.IsPrimitive && !t.IsEnum && depth < MaxDepth)
                    {
                        object value = f.GetValue(obj);
                        if (value != null)
                        {
                            InitDefaults(value, depth + 1);
                            f.SetValue(obj, value);
                        }
                    }
                }
                else if (t == typeof(string))
                {
                    f.SetValue(obj, "");
                }
                else if (t.IsArray)
                {
                    f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (depth < MaxDepth)
                {
                    object value = Create(t);
                    InitDefaults(value, depth + 1);
                    f.SetValue(obj, value);
                }
            }
        }
    }
}
