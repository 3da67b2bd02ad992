// Stand-in for UnityEngine.AudioHighPassFilter: high-pass cutoff held for an audio source.
namespace UnityEngine
{
    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}
