/*
 * Measures the loudness of the attached AudioSource on a coroutine every sampleInterval seconds
 * and hands it to OnSampled, either directly or, when interpolating, smoothed each frame between
 * the last two samples. FixedUpdate turns interpolation on within 7 units of the current camera
 * and runs the sampling coroutine only within 15 units, comparing squared distances.
 */
using System.Collections;
using UnityEngine;

///<summary>
/// Main script that calculates the AudioSource's intensity. Must feed <seealso cref="AudioReaderEvent"/> or any class that inherits from this to do stuff with the value
///</summary>
public abstract class AudioReader : MonoBehaviour
{
    const int sampleSize = 16;

    [SerializeField] float intensityMultiplier = 5;
    [SerializeField] float sampleInterval = 0.1f;
    [SerializeField] bool autoSetInterpolation = true;
    [SerializeField] bool autoDisableIfFar = true;
    [SerializeField] bool interpolate = true;
    readonly float[] samples = new float[sampleSize];

    IEnumerator sampleRoutine;
    AudioSource audioSource;
    float targetValue;
    float lastValue;
    float interpTimer;
    bool wasClose;

    private void OnEnable()
    {
        audioSource = GetComponent<AudioSource>();

        sampleRoutine = SampleAudio();
        StartCoroutine(sampleRoutine);
    }

    private void OnDisable()
    {
        if (sampleRoutine != null)
        {
            StopCoroutine(sampleRoutine);
        }
    }

    private void FixedUpdate()
    {
        if (autoSetInterpolation && CameraBasics.Current != null)
        {
            interpolate = (CameraBasics.Current.transform.position - transform.position).sqrMagnitude < 49;
        }

        if (autoDisableIfFar && CameraBasics.Current != null)
        {
            var close = (CameraBasics.Current.transform.position - transform.position).sqrMagnitude < 225;
            // Sampling restarts only when closeness changes; moving away stops the coroutine
            // without starting a new one.
            if (close != wasClose)
            {
                if (sampleRoutine != null)
                {
                    StopCoroutine(sampleRoutine);
                }

                if (close)
                {
                    sampleRoutine = SampleAudio();
                    StartCoroutine(sampleRoutine);
                }
            }

            wasClose = close;
        }
    }

    private void Update()
    {
        if (!interpolate) return;

        // interpTimer goes from 0 to 1 over one sampleInterval; with interval 0.1 and 0.02-second
        // frames it reaches 1 after five frames, and Lerp clamps it so the value then holds at the
        // target.
        interpTimer += Time.deltaTime / sampleInterval;
        OnSampled(Mathf.Lerp(lastValue, targetValue, interpTimer));
    }

    IEnumerator SampleAudio()
    {
        while (true)
        {
            audioSource.GetOutputData(samples, 0);
            var clipLoudness = 0f;

            for (int i=0;i< sampleSize; i++)
            {
                clipLoudness += Mathf.Abs(samples[i]);
            }
            // Loudness is the mean absolute value of 16 output samples from channel 0, which is
            // then scaled by intensityMultiplier.
            clipLoudness /= sampleSize;

            var processed = clipLoudness * intensityMultiplier;
            if (!interpolate)
            {
                OnSampled(processed);
            }
            else
            {
                // Shifts the previous target into lastValue so Update blends from it to the new
                // sample.
                lastValue = targetValue;
                targetValue = processed;

                interpTimer = 0;
            }

            yield return new WaitForSeconds(sampleInterval);
        }
    }

    protected abstract void OnSampled(float value);
}
