// Stand-in for UnityEngine.Material: a shader with property values held by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Values start empty instead of taking the shader's defaults, so in this stub an unset color
    /// reads as default(Color), unlike Unity, which gives the shader's default.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<int, object> values;

        public Material(Shader shader)
        {
            this.shader = shader;
            values = new Dictionary<int, object>();
        }

        /// <summary>A copy of another material, with its shader and values.</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<int, object>(source.values);
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get => values.TryGetValue(Shader.PropertyToID("_MainTex"), out object value) ? (Texture)value : null;
            set => values[Shader.PropertyToID("_MainTex")] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            values[nameID] = value;
        }

        public Color GetColor(int nameID)
        {
            return values.TryGetValue(nameID, out object value) ? (Color)value : default;
        }

        public void SetFloat(int nameID, float value)
        {
            values[nameID] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            values[Shader.PropertyToID(name)] = value;
        }
    }
}
