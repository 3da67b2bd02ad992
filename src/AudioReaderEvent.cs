/*
 * Forwards each loudness value from AudioReader to the OnSample UnityEvent set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class AudioReaderEvent : AudioReader
{
    [SerializeField] UnityEvent<float> OnSample;

    protected override void OnSampled(float value) => OnSample.Invoke(value);
}
