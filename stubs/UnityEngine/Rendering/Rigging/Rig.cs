// Stand-in for UnityEngine.Animations.Rigging.Rig: a group of constraints with a common weight.
namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }
}
