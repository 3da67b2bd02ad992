// Stand-in for UnityEngine.Joint: a physics joint (src only looks it up).
namespace UnityEngine
{
    public class Joint : Component
    {
    }
}
