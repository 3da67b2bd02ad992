// Stand-in for UnityEngine.Networking.UnityWebRequest: there is no network here, so every request ends at once with a connection error.
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
        }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; }
        public Result result { get; private set; } = Result.InProgress;

        public AsyncOperation SendWebRequest()
        {
            result = Result.ConnectionError;
            return new AsyncOperation { isDone = true, progress = 1f };
        }

        public void Dispose()
        {
        }
    }
}
