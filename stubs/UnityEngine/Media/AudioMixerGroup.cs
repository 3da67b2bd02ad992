// Stand-in for UnityEngine.Audio.AudioMixerGroup: a mixer output a source can route to.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
