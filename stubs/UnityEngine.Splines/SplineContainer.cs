// Stand-in for UnityEngine.Splines.SplineContainer: holds splines in its transform's space and evaluates the first in world space.
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public class SplineContainer : MonoBehaviour
    {
        [SerializeField]
        private Spline[] m_Splines = { new Spline() };

        public Spline Spline
        {
            get => m_Splines.Length > 0 ? m_Splines[0] : null;
            set
            {
                if (m_Splines.Length == 0)
                {
                    m_Splines = new Spline[1];
                }
                m_Splines[0] = value;
            }
        }

        public IReadOnlyList<Spline> Splines
        {
            get => m_Splines;
            set => m_Splines = value.ToArray();
        }

        /// <summary>Evaluates the first spline at t; results are in world space.</summary>
        public bool Evaluate(float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            bool ok = Spline.Evaluate(t, out float3 localPosition, out float3 localTangent, out float3 localUp);
            position = transform.TransformPoint(localPosition);
            tangent = transform.rotation * (Vector3)localTangent;
            upVector = transform.rotation * (Vector3)localUp;
            return ok;
        }
    }
}
