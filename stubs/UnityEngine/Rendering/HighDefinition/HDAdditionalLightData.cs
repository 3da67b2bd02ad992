// Stand-in for UnityEngine.Rendering.HighDefinition.HDAdditionalLightData: HDRP's extra light settings, kept beside a Light.
namespace UnityEngine.Rendering.HighDefinition
{
    public class HDAdditionalLightData : MonoBehaviour
    {
    }
}
