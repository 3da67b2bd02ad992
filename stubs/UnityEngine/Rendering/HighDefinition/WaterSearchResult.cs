// Stand-in for UnityEngine.Rendering.HighDefinition.WaterSearchResult: what a water height search finds.
using Unity.Mathematics;

namespace UnityEngine.Rendering.HighDefinition
{
    public struct WaterSearchResult
    {
        public float3 projectedPositionWS;
        public float3 candidateLocationWS;
    }
}
