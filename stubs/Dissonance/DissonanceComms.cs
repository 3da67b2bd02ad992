// Stand-in for Dissonance.DissonanceComms: the voice comms object; there is no microphone and no remote voice, so no player is found.
using UnityEngine;

namespace Dissonance
{
    public class DissonanceComms : MonoBehaviour
    {
        public string LocalPlayerName { get; set; }

        /// <summary>No voice player exists here, so the answer is always null.</summary>
        public VoicePlayerState FindPlayer(string playerId)
        {
            return null;
        }

        /// <summary>There is no microphone to restart.</summary>
        public void ResetMicrophoneCapture()
        {
        }
    }
}
