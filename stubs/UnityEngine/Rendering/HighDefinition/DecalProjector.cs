// Stand-in for UnityEngine.Rendering.HighDefinition.DecalProjector: a projected decal whose fade is held.
namespace UnityEngine.Rendering.HighDefinition
{
    public class DecalProjector : MonoBehaviour
    {
        public float fadeFactor { get; set; } = 1f;
    }
}
