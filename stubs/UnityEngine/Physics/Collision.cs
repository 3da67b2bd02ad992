// Stand-in for UnityEngine.Collision: what OnCollisionEnter receives; a test or try fills it where the physics would.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 impulse { get; set; }
        public Transform transform => collider != null ? collider.transform : null;

        public ContactPoint GetContact(int index)
        {
            return contacts[index];
        }
    }
}
