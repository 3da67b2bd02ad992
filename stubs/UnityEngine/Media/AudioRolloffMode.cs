// Stand-in for UnityEngine.AudioRolloffMode: how a source fades with distance.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Linear = 1,
    }
}
