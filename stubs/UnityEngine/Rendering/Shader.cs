// Stand-in for UnityEngine.Shader: property ids (stable per name) and global shader values held by id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        /// <summary>The id of a property name: the same id for the same name for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            globals[nameID] = value;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            globals[PropertyToID(name)] = value;
        }

        public static void SetGlobalVector(int nameID, Vector4 value)
        {
            globals[nameID] = value;
        }

        public static float GetGlobalFloat(int nameID)
        {
            return globals.TryGetValue(nameID, out object value) ? (float)value : 0f;
        }
    }
}
