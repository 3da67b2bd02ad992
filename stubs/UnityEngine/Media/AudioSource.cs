// Stand-in for UnityEngine.AudioSource: a sound emitter; playing is only marked and timed, no audio is produced.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool paused;
        private bool clipPlaying;
        private float oneShotLeft;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>Play position in seconds; Play starts from here.</summary>
        public float time { get; set; }

        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set => time = clip != null ? (float)value / clip.frequency : 0f;
        }

        /// <summary>True while the clip or a one-shot is playing (and not paused).</summary>
        public bool isPlaying => !paused && (clipPlaying || oneShotLeft > 0f);

        /// <summary>No voice limit is simulated, so a source is never virtual.</summary>
        public bool isVirtual => false;

        public void Play()
        {
            clipPlaying = clip != null;
            paused = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                // volumeScale is ignored here, whereas Unity plays the one-shot at volume times
                // volumeScale.
                oneShotLeft = Mathf.Max(oneShotLeft, clip.length);
                paused = false;
            }
        }

        public void Stop()
        {
            clipPlaying = false;
            paused = false;
            oneShotLeft = 0f;
            time = 0f;
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        /// <summary>No sound is mixed, so the output is silence.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            System.Array.Clear(samples);
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            // Time.deltaTime follows Time.timeScale, so playback stops advancing when the game is
            // paused this way. Unity's audio runs on its own clock and is unaffected by timeScale.
            oneShotLeft = Mathf.Max(0f, oneShotLeft - Time.deltaTime * Mathf.Abs(pitch));
            clipPlaying = clipPlaying && clip != null;
            if (!clipPlaying)
            {
                return;
            }
            time += Time.deltaTime * pitch;
            if (time >= clip.length || time < 0f)
            {
                clipPlaying = loop && clip.length > 0f;
                time = clipPlaying ? (time % clip.length + clip.length) % clip.length : 0f;
            }
        }
    }
}
