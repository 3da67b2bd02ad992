// Stand-in for UnityEngine.Collider: holds its settings; its bounds sit at the transform's position.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public LayerMask excludeLayers;
        public LayerMask includeLayers;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>World-space box around the collider.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>The point itself when inside the bounds, else the nearest point on them.</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }
    }
}
