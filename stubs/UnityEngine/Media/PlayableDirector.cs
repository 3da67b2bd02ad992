// Stand-in for UnityEngine.Playables.PlayableDirector: runs a timeline of a given duration over engine time and reports when it stops.
using System;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private bool playing;

        /// <summary>Raised when the timeline stops at its end.</summary>
        public event Action<PlayableDirector> stopped;

        /// <summary>Duration of the timeline in seconds (set by whoever builds the scene).</summary>
        public double duration { get; set; }
        public double time { get; set; }

        public void Play()
        {
            playing = true;
        }

        private void Update()
        {
            if (!playing)
            {
                return;
            }
            time += Time.deltaTime;
            if (time >= duration)
            {
                playing = false;
                time = 0;
                stopped?.Invoke(this);
            }
        }
    }
}
