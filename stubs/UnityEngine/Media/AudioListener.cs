// Stand-in for UnityEngine.AudioListener: the ears of the scene; only its enabled state matters here.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
    }
}
