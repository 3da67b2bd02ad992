// Stand-in for UnityEngine.Rendering.VolumeComponent: one effect's settings in a volume profile.
namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }
}
