/*
 * Plays a sound at this object's position on the local machine only, when it is activated. An
 * assigned clip goes through the pooled audio player; otherwise the networked clip id goes through
 * the sound manager. Either way the pitch is randomized around minPitch.
 */
using UnityEngine;

public class PlaySoundClientSided : MonoBehaviour, IActivatable
{
    [SerializeField] private AudioNetworkedClips networkedClip;

    [SerializeField] private Optional<AudioClip> useThisClipInstead;
    [SerializeField] private float minPitch = 1f;
    [SerializeField] private float pitchDeviation = 0f;
    [SerializeField] private Optional<float> customDistance;

    private float distance => customDistance.Enabled ? customDistance.Value : 24f;

    public void Activate()
    {
        if (useThisClipInstead.Enabled)
        {
            // (Random.value - Random.value) lies between -1 and 1 and clusters near 0, so with
            // minPitch 1 and pitchDeviation 0.1 the pitch falls between 0.9 and 1.1.
            AudioPooling.UseVfx()
                .PlaySound(transform.position, useThisClipInstead.Value, 1f, minPitch + (Random.value - Random.value) * pitchDeviation, distance, true);
        }
        else
        {
            SoundManager.PlayClientside3DAudio(new Audio3DMessage(transform.position, (int)networkedClip, 1f,
                minPitch + (Random.value - Random.value) * pitchDeviation, distance));
        }
    }
}
