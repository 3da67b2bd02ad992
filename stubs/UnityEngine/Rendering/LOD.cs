// Stand-in for UnityEngine.LOD: one detail level of a LOD group.
namespace UnityEngine
{
    public struct LOD
    {
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }

        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
    }
}
