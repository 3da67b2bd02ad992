// Stand-in for UnityEngine.ControllerColliderHit: what OnControllerColliderHit receives; a test or try fills it.
namespace UnityEngine
{
    public class ControllerColliderHit
    {
        public Collider collider { get; set; }
        public Vector3 moveDirection { get; set; }
    }
}
