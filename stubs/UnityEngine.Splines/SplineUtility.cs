// Stand-in for UnityEngine.Splines.SplineUtility: evaluates a spline as a Catmull-Rom curve through its knots, with t in [0, 1] along its length.
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public static class SplineUtility
    {
        /// <summary>
        /// Each knot span becomes eight straight pieces, and position and tangent are read off that
        /// polyline, where Unity evaluates the curve itself.
        /// </summary>
        private const int SamplesPerSegment = 8;

        /// <summary>Position, unit tangent and up (world up; knots carry no rotation) at t.</summary>
        public static bool Evaluate(this Spline spline, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            List<Vector3> points = Sample(spline);
            upVector = Vector3.up;
            if (points.Count < 2)
            {
                position = points.Count == 1 ? points[0] : Vector3.zero;
                tangent = Vector3.zero;
                return points.Count == 1;
            }
            float remaining = Mathf.Clamp01(t) * Length(points);
            int i = 1;
            float segment = Vector3.Distance(points[0], points[1]);
            while (remaining > segment && i < points.Count - 1)
            {
                remaining -= segment;
                i++;
                segment = Vector3.Distance(points[i - 1], points[i]);
            }
            position = Vector3.Lerp(points[i - 1], points[i], segment > 0f ? remaining / segment : 0f);
            // This is the unit direction of the sampled piece; Unity returns the curve's
            // derivative, which is generally not of unit length.
            tangent = (points[i] - points[i - 1]).normalized;
            return true;
        }

        public static float3 EvaluatePosition(this Spline spline, float t)
        {
            Evaluate(spline, t, out float3 position, out _, out _);
            return position;
        }

        public static float3 EvaluateTangent(this Spline spline, float t)
        {
            Evaluate(spline, t, out _, out float3 tangent, out _);
            return tangent;
        }

        public static float GetLength(this Spline spline)
        {
            return Length(Sample(spline));
        }

        /// <summary>The nearest point on the spline and its t; returns the distance to it.</summary>
        public static float GetNearestPoint(Spline spline, float3 point, out float3 nearest, out float t)
        {
            // Unity's version takes resolution and iterations to refine the search; here the
            // search is one pass over the sampled pieces.
            List<Vector3> points = Sample(spline);
            Vector3 p = point;
            nearest = points.Count > 0 ? points[0] : p;
            t = 0f;
            float best = Vector3.Distance(p, nearest);
            float total = Length(points);
            float travelled = 0f;
            for (int i = 1; i < points.Count; i++)
            {
                Vector3 a = points[i - 1];
                Vector3 ab = points[i] - a;
                float segment = ab.magnitude;
                float along = segment > 0f ? Mathf.Clamp(Vector3.Dot(p - a, ab / segment), 0f, segment) : 0f;
                Vector3 candidate = segment > 0f ? a + ab / segment * along : a;
                float distance = Vector3.Distance(p, candidate);
                if (distance < best)
                {
                    best = distance;
                    nearest = candidate;
                    t = total > 0f ? (travelled + along) / total : 0f;
                }
                travelled += segment;
            }
            return best;
        }

        /// <summary>Points along the Catmull-Rom curve through the knots, ends included.</summary>
        private static List<Vector3> Sample(Spline spline)
        {
            List<BezierKnot> knots = spline.knots;
            var points = new List<Vector3>();
            for (int k = 0; k < knots.Count - 1; k++)
            {
                Vector3 p0 = knots[Mathf.Max(k - 1, 0)].Position;
                Vector3 p1 = knots[k].Position;
                Vector3 p2 = knots[k + 1].Position;
                Vector3 p3 = knots[Mathf.Min(k + 2, knots.Count - 1)].Position;
                for (int s = 0; s < SamplesPerSegment; s++)
                {
                    float u = (float)s / SamplesPerSegment;
                    float u2 = u * u;
                    float u3 = u2 * u;
                    points.Add(0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3));
                }
            }
            if (knots.Count > 0)
            {
                points.Add(knots[knots.Count - 1].Position);
            }
            return points;
        }

        private static float Length(List<Vector3> points)
        {
            float length = 0f;
            for (int i = 1; i < points.Count; i++)
            {
                length += Vector3.Distance(points[i - 1], points[i]);
            }
            return length;
        }
    }
}
