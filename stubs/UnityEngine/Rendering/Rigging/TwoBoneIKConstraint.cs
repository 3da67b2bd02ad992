// Stand-in for UnityEngine.Animations.Rigging.TwoBoneIKConstraint: an IK constraint whose weights are held (no IK is solved).
namespace UnityEngine.Animations.Rigging
{
    public class TwoBoneIKConstraint : MonoBehaviour
    {
        private TwoBoneIKConstraintData constraintData = new TwoBoneIKConstraintData { targetRotationWeight = 1f };

        public float weight { get; set; } = 1f;

        public ref TwoBoneIKConstraintData data => ref constraintData;
    }

    public struct TwoBoneIKConstraintData
    {
        public float targetRotationWeight { get; set; }
    }
}
