// Stand-in for UnityEngine.CapsuleCollider: a capsule collider (src only looks it up).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
    }
}
