// Stand-in for Dissonance.Audio.Playback.VoicePlayback: the component that plays a remote voice through its AudioSource (values held, no audio).
using UnityEngine;

namespace Dissonance.Audio.Playback
{
    public class VoicePlayback : MonoBehaviour
    {
        public AudioSource AudioSource => GetComponent<AudioSource>();

        public bool IsMuted { get; set; }

        public bool IsSpeaking { get; set; }

        public float PlaybackVolume { get; set; } = 1f;
    }
}
