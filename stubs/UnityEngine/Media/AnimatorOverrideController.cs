// Stand-in for UnityEngine.AnimatorOverrideController: a controller that swaps clips of another one.
namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
    }
}
