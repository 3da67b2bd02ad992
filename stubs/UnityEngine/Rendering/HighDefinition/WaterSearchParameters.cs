// Stand-in for UnityEngine.Rendering.HighDefinition.WaterSearchParameters: what a water height search is given.
using Unity.Mathematics;

namespace UnityEngine.Rendering.HighDefinition
{
    public struct WaterSearchParameters
    {
        public float3 targetPositionWS;
        public float3 startPositionWS;
        public float error;
        public int maxIterations;
        public bool includeDeformation;
    }
}
