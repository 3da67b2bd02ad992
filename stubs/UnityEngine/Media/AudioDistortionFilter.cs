// Stand-in for UnityEngine.AudioDistortionFilter: distortion level held for an audio source.
namespace UnityEngine
{
    public class AudioDistortionFilter : Behaviour
    {
        public float distortionLevel { get; set; } = 0.5f;
    }
}
