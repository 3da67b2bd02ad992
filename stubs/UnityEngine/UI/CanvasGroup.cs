// Stand-in for UnityEngine.CanvasGroup: the group alpha of a UI subtree.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
