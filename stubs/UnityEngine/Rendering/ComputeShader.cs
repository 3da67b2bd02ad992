// Stand-in for UnityEngine.ComputeShader: a GPU program; kernels are found by name, inputs held, dispatch does nothing (no GPU).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Gives any kernel name the next free index, unlike Unity, which throws for an unknown kernel;
    /// Dispatch runs nothing.
    /// </summary>
    public class ComputeShader : Object
    {
        private readonly List<string> kernels = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public int FindKernel(string name)
        {
            if (!kernels.Contains(name))
            {
                kernels.Add(name);
            }
            return kernels.IndexOf(name);
        }

        public void SetFloat(string name, float val)
        {
            values[name] = val;
        }

        public void SetTexture(int kernelIndex, string name, Texture texture)
        {
            values[kernels[kernelIndex] + "/" + name] = texture;
        }

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }
}
