/*
 * A figure that keeps turning to face the local player and, once looked at long enough, lowers
 * their sanity and shows a UI reaction before removing itself. It despawns after thirty seconds
 * unless seen. The first sighting cancels that timer and plays a sound, and from then on the
 * sighting loop alone decides when it goes.
 */
using System.Collections;
using UnityEngine;

public class ManSlender : MonoBehaviour, IManSlender
{
    [SerializeField] private Transform eyeTransform;
    
    private IEnumerator deathRoutine;
    private bool isDestroyed;
    /// <summary>
    /// Returns null after destruction so holders of the interface can tell the object is gone.
    /// </summary>
    public GameObject GameObject => isDestroyed ? null : gameObject;

    public void Initialize()
    {
        deathRoutine = DeathRoutine();
        StartCoroutine(deathRoutine);
        StartCoroutine(Lifetime());
    }
    
    private void OnDestroy()
    {
        isDestroyed = true;
    }

    private IEnumerator DeathRoutine()
    {
        yield return new WaitForSeconds(30f);
        Destroy(gameObject);
    }
    
    private IEnumerator Lifetime()
    {
        const float duration = 8f;
        const float stareDuration = 2f;
        const float deltaTime = 0.2f;
        
        WaitForSeconds waiter = new WaitForSeconds(deltaTime);
        bool isSpotted = false;
        float spotTimer = 0f;
        float realTime = 0f;
        // Only the local client's player is watched; if that player stops being targetable, the
        // loop ends and the object is destroyed with no penalty.
        var ply = PlayerController.PlayerClient.Value;
        while (EntityUtils.IsTargettablePlayer(ply))
        {
            if (CheckSpotted(ply, ref isSpotted, ref realTime, ref spotTimer, duration, stareDuration * WorldServer.ChaosValue_1_025, deltaTime))
                break;
            
            yield return waiter;
        }

        if (isSpotted)
        {
            ply.Syncer.DecreaseSanityPleaseCmd(30f);
            StaticInstance<InGameUI>.Instance.BroILookedAtManSlender();
        }

        Destroy(gameObject);
    }

    private bool CheckSpotted(
        PlayerController ply,
        ref bool isSpotted,
        ref float realTimer,
        ref float spotTimer,
        float realDuration,
        float spotTime,
        float deltaTime)
    {
        transform.forward = (ply.Position - transform.position).WithoutYAxis().normalized;
        
        // The give-up timer runs only after the first sighting; from then, eight seconds of polls
        // end the loop even if the stare was broken.
        if (spotTimer != 0f)
            realTimer += deltaTime;
        
        if (ply.HasLineOfSightToPosition(eyeTransform.position, 20f, 60))
        {
            if (spotTimer == 0f)
            {
                StopCoroutine(deathRoutine);
                ply.Syncer.AddParanoiaPleaseCmd(6f);
                var msg = new Audio3DMessage((ply.Position + transform.position) * 0.5f, (byte) AudioNetworkedClips.ManSlenderFirstContact);
                SoundManager.PlayClientside3DAudio(msg);
            }
            
            spotTimer += deltaTime;

            // The required stare is 2 seconds scaled by WorldServer.ChaosValue_1_025. At a factor
            // of 1 that is about ten 0.2-second polls in sight, counted in total rather than in a
            // row.
            if (spotTimer >= spotTime)
            {
                isSpotted = true;
            }
        }

        return realTimer >= realDuration || isSpotted;
    }
}
