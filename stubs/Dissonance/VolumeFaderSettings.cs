// Stand-in for Dissonance.VolumeFaderSettings: the volume of a broadcast trigger's fader.
namespace Dissonance
{
    public class VolumeFaderSettings
    {
        public float Volume { get; set; } = 1f;
    }
}
