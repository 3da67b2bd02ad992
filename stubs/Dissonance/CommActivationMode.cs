// Stand-in for Dissonance.CommActivationMode: how a broadcast trigger decides to send voice.
namespace Dissonance
{
    public enum CommActivationMode
    {
        None,
        VoiceActivation,
        PushToTalk,
        Open,
    }
}
