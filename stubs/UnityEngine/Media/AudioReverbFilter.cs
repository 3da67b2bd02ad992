// Stand-in for UnityEngine.AudioReverbFilter: reverb settings held for an audio source.
namespace UnityEngine
{
    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
        public float dryLevel { get; set; }
        public float room { get; set; }
        public float decayTime { get; set; } = 1f;
    }
}
