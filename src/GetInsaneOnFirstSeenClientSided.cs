/*
 * Applies a one-time scare to the local player. On the first fixed step where the local,
 * targetable player has line of sight to track, it can play a heartbeat at track and asks the
 * server to lower that player's sanity, either at once or after sanityDelay, then removes itself.
 * Initialize lets code that adds the component at runtime override the serialized settings.
 */
using UnityEngine;

public class GetInsaneOnFirstSeenClientSided : MonoBehaviour
{
    [SerializeField]
    private Transform track;

    [SerializeField]
    private float sanityToRemoveOnceSeen = 15f;

    [SerializeField]
    private float sanityDelay = 0.5f;

    [SerializeField]
    private bool playHeartbeatSound;

    public void Initialize(Transform track, float sanityDelay, float sanityToRemoveOnceSeen, bool playHeartbeatSound)
    {
        this.track = track;
        this.sanityToRemoveOnceSeen = sanityToRemoveOnceSeen;
        this.sanityDelay = sanityDelay;
        this.playHeartbeatSound = playHeartbeatSound;
    }

    void FixedUpdate()
    {
        if(!PlayerController.PlayerClient.Enabled)
        {
            return;
        }

        PlayerController ply = PlayerController.PlayerClient.Value;

        if(!EntityUtils.IsTargettablePlayer(ply))
        {
            return;
        }

        if (!ply.HasLineOfSightToPosition(track.position, 60f, 10, 2f))
        {
            return;
        }

        if(playHeartbeatSound)
        {
            // One argument is randomized between 0.8 and 1.2 (0.8 plus a random value from 0 to 1
            // times 0.4), so repeated sounds differ.
            SoundManager.PlayClientside3DAudio(new(track.position, 2, 1f, 0.8f + Random.value * 0.4f, 24f));
        }

        // A zero amount skips the sanity request, while the sound and the self-removal still
        // happen.
        if (sanityToRemoveOnceSeen != 0)
        {
            if (sanityDelay == 0f)
            {
                ply.Syncer.DecreaseSanityPleaseCmd(sanityToRemoveOnceSeen);
            }
            else
            {
                // The delayed request is scheduled through the player object, not this component,
                // which is destroyed just below.
                TryUtils.InvokeIn(ply, sanityDelay, () =>
                {
                    TryUtils.Try(() =>
                    {
                        ply.Syncer.DecreaseSanityPleaseCmd(sanityToRemoveOnceSeen);
                    });
                });
            }
        }

        // Removes only this component and not the GameObject, so each instance fires once.
        Destroy(this);
    }
}
