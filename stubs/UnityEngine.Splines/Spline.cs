// Stand-in for UnityEngine.Splines.Spline: an open curve through its knots (evaluated in SplineUtility).
using System.Collections.Generic;

namespace UnityEngine.Splines
{
    public class Spline
    {
        internal readonly List<BezierKnot> knots = new List<BezierKnot>();

        public Spline()
        {
        }

        public Spline(IEnumerable<BezierKnot> knots)
        {
            this.knots.AddRange(knots);
        }
    }
}
