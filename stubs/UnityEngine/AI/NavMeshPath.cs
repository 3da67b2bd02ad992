// Stand-in for UnityEngine.AI.NavMeshPath: the corners of a calculated path.
using System;

namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        internal Vector3[] corners = new Vector3[0];

        /// <summary>Copies as many corners as fit into results and returns that count.</summary>
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int count = Math.Min(corners.Length, results.Length);
            Array.Copy(corners, results, count);
            return count;
        }
    }
}
