// Stand-in for UnityEngine.CharacterController: Move applies the motion to the transform (nothing blocks it).
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public float slopeLimit = 45f;
        public bool detectCollisions = true;

        public CollisionFlags Move(Vector3 motion)
        {
            if (enabled)
            {
                transform.position += motion;
            }
            return CollisionFlags.None;
        }
    }
}
