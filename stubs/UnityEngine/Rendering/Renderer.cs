// Stand-in for UnityEngine.Renderer: what draws an object; materials and draw settings are held, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private Material instance;
        private readonly Dictionary<int, MaterialPropertyBlock> propertyBlocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public uint renderingLayerMask { get; set; } = 1;

        /// <summary>No mesh geometry is known, so the bounds are the point at the object's position.</summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0)
                {
                    materials = new Material[1];
                }
                materials[0] = value;
                instance = null;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set
            {
                materials = (Material[])value.Clone();
                instance = null;
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use as in Unity.</summary>
        public Material material
        {
            get
            {
                if (instance == null && sharedMaterial != null)
                {
                    instance = new Material(sharedMaterial);
                    materials[0] = instance;
                }
                return instance;
            }
        }

        public void SetSharedMaterials(List<Material> materials)
        {
            sharedMaterials = materials.ToArray();
        }

        /// <summary>Keeps the block for all materials (no index) or for one material.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex = -1)
        {
            propertyBlocks[materialIndex] = properties;
        }
    }
}
