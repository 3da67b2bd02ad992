// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer property overrides held by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Values are only stored: this stub has no Get methods, unlike Unity's MaterialPropertyBlock.
    /// </summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value)
        {
            values[nameID] = value;
        }

        public void SetInteger(string name, int value)
        {
            values[Shader.PropertyToID(name)] = value;
        }

        public void SetVector(int nameID, Vector4 value)
        {
            values[nameID] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            values[Shader.PropertyToID(name)] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            values[nameID] = value;
        }

        public void SetTexture(int nameID, Texture value)
        {
            values[nameID] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            values[Shader.PropertyToID(name)] = value;
        }
    }
}
