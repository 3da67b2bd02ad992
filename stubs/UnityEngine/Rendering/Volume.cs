// Stand-in for UnityEngine.Rendering.Volume: a post-processing volume with its blend weight and profile.
namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight { get; set; } = 1f;
        public VolumeProfile profile { get; set; }
    }
}
