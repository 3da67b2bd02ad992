// Stand-in for UnityEngine.AudioLowPassFilter: low-pass cutoff held for an audio source.
namespace UnityEngine
{
    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}
