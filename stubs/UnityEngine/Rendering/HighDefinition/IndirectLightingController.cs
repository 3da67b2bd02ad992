// Stand-in for UnityEngine.Rendering.HighDefinition.IndirectLightingController: HDRP's indirect lighting volume settings.
namespace UnityEngine.Rendering.HighDefinition
{
    public class IndirectLightingController : VolumeComponent
    {
    }
}
