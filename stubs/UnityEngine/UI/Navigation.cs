// Stand-in for UnityEngine.UI.Navigation: which selectable the up and down moves lead to.
namespace UnityEngine.UI
{
    public struct Navigation
    {
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
    }
}
