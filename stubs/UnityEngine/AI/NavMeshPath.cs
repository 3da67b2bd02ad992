// Stand-in for UnityEngine.AI.NavMeshPath: the corners and status of a calculated path.
using System;

namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        /// <summary>Copies as many corners as fit into results and returns that count.</summary>
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int count = Math.Min(corners.Length, results.Length);
            Array.Copy(corners, results, count);
            return count;
        }
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathInvalid = 2,
    }
}
