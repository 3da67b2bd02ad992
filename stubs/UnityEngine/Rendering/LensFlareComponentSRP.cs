// Stand-in for UnityEngine.Rendering.LensFlareComponentSRP: a lens flare on a light; only its enabled state matters here.
namespace UnityEngine.Rendering
{
    public class LensFlareComponentSRP : MonoBehaviour
    {
    }
}
