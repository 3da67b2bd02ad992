// Stand-in for UnityEngine.AudioType: the audio file formats src loads.
namespace UnityEngine
{
    public enum AudioType
    {
        WAV = 20,
    }
}
