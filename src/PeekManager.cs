/*
 * Holds a set of peek points built from the active children of the peek parent's first two
 * children. Those under child 0 are left-sided and those under child 1 right-sided. The set is
 * rebuilt when the client starts or a new parent is set. Queries keep points within a horizontal
 * distance band of a target, with a clear ground-layer line from the target to the point's corner,
 * inside the target's facing cone, and turned suitably toward the target. CalculatePeekPoint picks
 * one survivor at random, and IsPeekPointStillValid reruns the same tests on a single point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PeekManager : StaticInstance<PeekManager>
{
	[SerializeField]
    private Transform peekParents;

    private HashSet<PeekPoint> allPeekPoints;

    public void SetPeekParent(Transform parent)
    {
        peekParents = parent;
        UpdatePeekPoints();
    }

    private void Start()
    {
        MultiplayerNetworkManager.OnClientStart.SubscribeToEvent(OnStartClient);
    }

    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnClientStart.UnsubscribeToEvent(OnStartClient);
    }

    private void OnStartClient()
    {
        UpdatePeekPoints();
    }

    public void UpdatePeekPoints()
    {
        var old = allPeekPoints?.Count ?? 0;
        // Needs at least two children under peekParents, and only their active children become
        // points.
        allPeekPoints = peekParents.GetChild(0).ChildrenActive().Select(x => new PeekPoint(x, true)).Concat(
            peekParents.GetChild(1).ChildrenActive().Select(x => new PeekPoint(x, false))).Randomize().ToHashSet();
        Debug.Log($"eski peek sayisi: {old}, yenisi ise {allPeekPoints.Count}");
    }

    /// <summary>
    /// The result is lazy, so the filter and its linecasts run again on every enumeration;
    /// CalculatePeekPoint materializes it once with ToArray.
    /// </summary>
    public IEnumerable<PeekPoint> CalculateAllPeekPoints(Vector3 target, float targetYaw, float minDistance, float maxDistance, float outerAngle = 45, IEnumerable<PeekPoint> except = null)
    {
        var playerForward = MathUtils.Direction(targetYaw);
        // With the default 45 degrees the cosine is about 0.707, so the horizontal direction from
        // a point to the target must lie within 45 degrees of the target's yaw direction; an
        // outerAngle of 0 or less turns this cone test off.
        var outerAngleCos = Mathf.Cos(outerAngle * Mathf.Deg2Rad);

        return allPeekPoints.Where(x =>
        {
            if (!x.IsValid())
            {
                return false;
            }

            if (except != null)
            {
                foreach (var exceptX in except)
                {
                    if (exceptX.Equals(x))
                    {
                        return false;
                    }
                }
            }

            var difference = (target - x.Point).WithoutYAxis();
            var differenceMagnitude = difference.magnitude;

            if (differenceMagnitude < minDistance || differenceMagnitude > maxDistance)
            {
                return false;
            }

            // Any ground-layer hit between the target and the corner, one unit in front of the
            // point and 1.8 up, rejects it.
            if (Physics.Linecast(target, x.Corner, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            difference /= differenceMagnitude;
            // bu hem angle check hemde positioning check oyuzden ikisindende pozitif false donmeli
            if ((outerAngle > 0 && Vector3.Dot(playerForward, difference) < outerAngleCos) ||
                Vector3.Dot(difference, x.Forward) <= -0.3f || Vector3.Dot(difference, x.Direction) <= 0.45f)
            {
                return false;
            }

            return true;
        });
    }

    public bool CalculatePeekPoint(Vector3 target, float targetYaw, float minDistance, float maxDistance, out PeekPoint? point, float outerAngle = 45, IEnumerable<PeekPoint> except = null)
    {
        var points = CalculateAllPeekPoints(target, targetYaw, minDistance, maxDistance, outerAngle, except).ToArray();
        if (points.Length == 0)
        {
            point = null;
            return false;
        }

        // The integer Random.Range excludes its maximum, so any index from 0 to Length - 1 can be
        // chosen.
        point = points[Random.Range(0, points.Length)];
        return true;
    }

    /// <summary>
    /// Equality compares only the transform reference, so the side flag does not affect it.
    /// </summary>
    public readonly struct PeekPoint : System.IEquatable<PeekPoint>
    {
        private readonly Transform point;

        public readonly bool leftSided;

        /// <summary>
        /// Height offset of 1.8 added to both Corner and Final.
        /// </summary>
        public readonly static Vector3 up = new Vector3(0, 1.8f, 0);

        public PeekPoint(Transform point, bool leftSided)
        {
            this.point = point;
            this.leftSided = leftSided;
        }

        public Vector3 Point => point.position;

        public Quaternion Rotation => point.rotation;

        public Vector3 Forward => point.forward;

        public Vector3 Direction => leftSided ? -point.right : point.right;

        /// <summary>
        /// Corner is one unit along the point's forward and 1.8 up; Final also adds one unit toward
        /// the point's side.
        /// </summary>
        public Vector3 Corner => Point + Forward + up;

        public Vector3 Final => Point + Forward + Direction + up;

        public bool Equals(PeekPoint other)
        {
            return other.point == point;
        }

        public bool IsValid()
        {
            // A destroyed transform compares equal to null in Unity, so points whose object is
            // gone fail every query.
            return point != null;
        }
    }

    /// <summary>
    /// Rechecks one already chosen point with the same distance, line-of-sight, cone and facing
    /// tests, without an except list.
    /// </summary>
    public bool IsPeekPointStillValid(Vector3 target, float targetYaw, float minDistance, float maxDistance, PeekPoint point, float outerAngle = 45)
    {
        var playerForward = MathUtils.Direction(targetYaw);
        var outerAngleCos = Mathf.Cos(outerAngle * Mathf.Deg2Rad);

        if (!point.IsValid())
        {
            return false;
        }

        var difference = (target - point.Point).WithoutYAxis();
        var differenceMagnitude = difference.magnitude;

        if (differenceMagnitude < minDistance || differenceMagnitude > maxDistance)
        {
            return false;
        }

        if (Physics.Linecast(target, point.Corner, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        difference /= differenceMagnitude;
        // bu hem angle check hemde positioning check oyuzden ikisindende pozitif false donmeli
        if ((outerAngle > 0 && Vector3.Dot(playerForward, difference) < outerAngleCos) ||
        Vector3.Dot(difference, point.Forward) <= -0.3f || Vector3.Dot(difference, point.Direction) <= 0.45f)
        {
            return false;
        }

        return true;
    }
}
