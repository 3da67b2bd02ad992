// Stand-in for UnityEngine.AudioReverbPreset: the reverb presets src names (Unity's values).
namespace UnityEngine
{
    public enum AudioReverbPreset
    {
        Hallway = 13,
        Psychotic = 26,
        User = 27,
    }
}
