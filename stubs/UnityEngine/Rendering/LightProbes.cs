// Stand-in for UnityEngine.LightProbes: baked light probes; there are none, so rebuilding does nothing.
using System;

namespace UnityEngine
{
    public static class LightProbes
    {
        /// <summary>Raised in Unity when loaded scenes change the probes; no probes are loaded here.</summary>
        public static event Action needsRetetrahedralization;

        public static void Tetrahedralize()
        {
        }
    }
}
