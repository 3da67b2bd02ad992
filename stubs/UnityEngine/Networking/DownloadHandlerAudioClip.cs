// Stand-in for UnityEngine.Networking.DownloadHandlerAudioClip: the clip a finished request downloaded; requests never succeed here.
namespace UnityEngine.Networking
{
    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www)
        {
            return null;
        }
    }
}
