// Stand-in for UnityEngine.Networking.UnityWebRequestMultimedia: makes requests for media files.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri);
        }
    }
}
