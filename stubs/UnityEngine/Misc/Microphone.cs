// Stand-in for UnityEngine.Microphone: the recording devices; this machine has none.
namespace UnityEngine
{
    public static class Microphone
    {
        public static string[] devices => new string[0];
    }
}
