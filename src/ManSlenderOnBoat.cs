/*
 * A figure that drifts straight ahead at three units per second and, once the local player has
 * kept it in sight long enough, lowers their sanity and shows a UI reaction before removing
 * itself. It despawns after thirty seconds unless seen. The first sighting cancels that timer and
 * plays a sound at the player, and an eight-second window from then bounds the wait.
 */
using System.Collections;
using UnityEngine;

public class ManSlenderOnBoat : MonoBehaviour, IManSlender
{
    [SerializeField] private Transform eyeTransform;

    private bool isDestroyed;
    private IEnumerator deathRoutine;

    /// <summary>
    /// Null after destruction so holders of the interface see it as gone.
    /// </summary>
    public GameObject GameObject => isDestroyed ? null : gameObject;
    private void OnDestroy()
    {
        isDestroyed = true;
    }

    public void Initialize()
    {
        deathRoutine = DeathRoutine();
        StartCoroutine(deathRoutine);
        StartCoroutine(Lifetime());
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
        var ply = PlayerController.PlayerClient.Value;
        // If the local player stops being targetable, the loop ends and the object is destroyed
        // with no penalty.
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

    private void Update()
    {
        // Moves along the facing it had when spawned, since nothing here turns it toward the
        // player.
        transform.position += 3f * Time.deltaTime * transform.forward;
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
        // The eight-second limit counts only from the first sighting, not from spawn.
        if (spotTimer != 0f)
            realTimer += deltaTime;
        
        if (ply.HasLineOfSightToPosition(eyeTransform.position, 5f, 60, 5f))
        {
            if (spotTimer == 0f)
            {
                StopCoroutine(deathRoutine);
                ply.Syncer.AddParanoiaPleaseCmd(6f);
                var msg = new Audio3DMessage(ply.Position, (byte) AudioNetworkedClips.ManSlenderFirstContact);
                SoundManager.PlayClientside3DAudio(msg);
            }
            
            spotTimer += deltaTime;

            // The needed stare is 2 seconds scaled by the chaos value, accumulated across polls,
            // so glancing away does not reset it.
            if (spotTimer >= spotTime)
            {
                isSpotted = true;
            }
        }

        return realTimer >= realDuration || isSpotted;
    }
}
