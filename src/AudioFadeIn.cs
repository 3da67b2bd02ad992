/*
 * When fadeInAtStart is set, plays the AudioSource's own clip from silence and raises its volume
 * linearly to 1 over fadeTime seconds.
 */
using System.Collections;
using UnityEngine;

public class AudioFadeIn : MonoBehaviour
{
    [SerializeField] bool fadeInAtStart;
    [SerializeField] float fadeTime;

    AudioClip clip;
    AudioSource source;

    private void Start()
    {
        source = GetComponent<AudioSource>();
        clip = source.clip;

        if (fadeInAtStart)
        {
            StartCoroutine(FadeIn());
        }
    }

    IEnumerator FadeIn()
    {
        source.volume = 0;
        source.clip = clip;

        if (source.clip != null)
        {
            source.Play();

            var timePassed = 0f;
            while (timePassed < 1)
            {
                // Example: fadeTime 2 at 50 frames a second adds 0.01 per frame, reaching full
                // volume after about 100 frames.
                timePassed += Time.deltaTime / fadeTime;
                source.volume = timePassed;

                yield return null;
            }

            source.volume = 1;
        }
    }
}
