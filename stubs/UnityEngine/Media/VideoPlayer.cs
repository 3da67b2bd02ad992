// Stand-in for UnityEngine.Video.VideoPlayer: plays a video of a given length over engine time (no picture) and reports its end.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private bool stopped;

        /// <summary>Raised when playback reaches the end of the video.</summary>
        public event EventHandler loopPointReached;

        /// <summary>Length of the video in seconds (set by whoever builds the scene).</summary>
        public double length { get; set; }
        public double time { get; set; }

        public void Stop()
        {
            stopped = true;
            time = 0;
        }

        private void Update()
        {
            if (stopped)
            {
                return;
            }
            time += Time.deltaTime;
            if (time >= length)
            {
                stopped = true;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
