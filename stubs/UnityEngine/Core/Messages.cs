// Stand-in engine internals: finds the engine messages (Awake, Update, OnTriggerEnter, ...) a component's class declares.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>
        /// The most derived instance method of that name and parameter count, of any access, declared by the
        /// type or its bases above the engine's own classes; null when there is none.
        /// </summary>
        internal static MethodInfo Find(Type type, string name, int parameterCount)
        {
            if (cache.TryGetValue((type, name, parameterCount), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            cache[(type, name, parameterCount)] = found;
            return found;
        }
    }
}
