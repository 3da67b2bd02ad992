// Stand-in for Dissonance.VoiceBroadcastTrigger: sends the local voice; here it holds its mode and fader values (no audio).
using UnityEngine;

namespace Dissonance
{
    public class VoiceBroadcastTrigger : MonoBehaviour
    {
        /// <summary>The local player's trigger (named by src, not part of Dissonance).</summary>
        public static VoiceBroadcastTrigger ClientBroadcast { get; set; }

        public CommActivationMode Mode { get; set; } = CommActivationMode.VoiceActivation;

        public VolumeFaderSettings ActivationFader { get; } = new VolumeFaderSettings();

        /// <summary>With no microphone nothing activates the trigger unless a test sets it.</summary>
        public bool IsVoiceActivated { get; set; }

        public float CurrentFaderVolume { get; set; }
    }
}
