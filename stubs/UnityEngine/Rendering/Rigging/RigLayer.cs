// Stand-in for UnityEngine.Animations.Rigging.RigLayer: one rig in a rig builder.
namespace UnityEngine.Animations.Rigging
{
    public class RigLayer
    {
        public RigLayer(Rig rig)
        {
            this.rig = rig;
        }

        public Rig rig { get; }
    }
}
