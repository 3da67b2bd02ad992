// Stand-in for UnityEngine.Splines.BezierKnot: a knot of a spline by its position (tangents are not kept).
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        public float3 Position;

        public BezierKnot(float3 position)
        {
            Position = position;
        }
    }
}
