// Stand-in for UnityEngine.Rigidbody: applies the motion it is given; a non-kinematic body moves by its velocity each FixedUpdate.
namespace UnityEngine
{
    /// <summary>
    /// This stub changes velocity at once when a force or torque is added, and its FixedUpdate
    /// applies gravity but ignores drag, collisions and the velocity caps, unlike Unity, whose
    /// physics step applies added forces, drag and contacts.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public float maxAngularVelocity = 7f;
        public float maxLinearVelocity = 1e16f;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyInterpolation interpolation;
        public LayerMask excludeLayers;
        public LayerMask includeLayers;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                velocity += VelocityChange(force, mode);
            }
        }

        /// <summary>Torque changes the angular velocity as a force changes the velocity (unit inertia per mass).</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                angularVelocity += VelocityChange(torque, mode);
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - this.position, force), mode);
        }

        private Vector3 VelocityChange(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    return amount * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration:
                    return amount * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return amount / mass;
                default:
                    return amount;
            }
        }

        private void FixedUpdate()
        {
            if (isKinematic)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            if (useGravity)
            {
                velocity += Physics.gravity * dt;
            }
            transform.position += velocity * dt;
            float degrees = angularVelocity.magnitude * Mathf.Rad2Deg * dt;
            if (degrees > 0f)
            {
                transform.rotation = Quaternion.AngleAxis(degrees, angularVelocity) * transform.rotation;
            }
        }
    }
}
