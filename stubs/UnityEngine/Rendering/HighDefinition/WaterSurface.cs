// Stand-in for UnityEngine.Rendering.HighDefinition.WaterSurface: a flat water plane at its transform's height (no waves).
using System;
using Unity.Mathematics;

namespace UnityEngine.Rendering.HighDefinition
{
    public class WaterSurface : MonoBehaviour
    {
        public DateTime simulationStart { get; set; }

        /// <summary>Projects the target point straight down or up onto the flat surface.</summary>
        public bool ProjectPointOnWaterSurface(WaterSearchParameters wsp, out WaterSearchResult result)
        {
            float3 point = new float3(wsp.targetPositionWS.x, transform.position.y, wsp.targetPositionWS.z);
            result = new WaterSearchResult { projectedPositionWS = point, candidateLocationWS = point };
            return true;
        }
    }
}
