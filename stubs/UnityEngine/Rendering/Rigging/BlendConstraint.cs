// Stand-in for UnityEngine.Animations.Rigging.BlendConstraint: a blend constraint whose weights are held (nothing is solved).
namespace UnityEngine.Animations.Rigging
{
    public class BlendConstraint : MonoBehaviour
    {
        private BlendConstraintData constraintData = new BlendConstraintData { positionWeight = 0.5f };

        public ref BlendConstraintData data => ref constraintData;
    }

    public struct BlendConstraintData
    {
        public float positionWeight { get; set; }
    }
}
