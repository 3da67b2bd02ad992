// Stand-in for Dissonance.VoicePlayerState and IDissonancePlayer: a voice player's state and the object that tracks it (plain values).
namespace Dissonance
{
    public class VoicePlayerState
    {
        public float Amplitude { get; set; }

        public IDissonancePlayer Tracker { get; set; }
    }

    public interface IDissonancePlayer
    {
    }
}
