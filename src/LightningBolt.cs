/*
 * Runs a server-only loop that waits a random interval, then tells all clients to play a lightning
 * strike with a random number of flashes. Each client plays a thunder clip after soundDelay and
 * toggles the lightningOn and lightningOff events once per flash, each after its own random hold
 * time, so the visuals come from whatever those events are wired to.
 */
using System.Collections;
using UnityEngine;
using Mirror;
using UnityEngine.Events;

public class LightningBolt : NetworkBehaviour
{
    [SerializeField]
    private float minTimeBetweenLightnings = 4f;
    [SerializeField]
    private float maxTimeBetweenLightnings = 12f;

    [Space, SerializeField]
    private int minLightningStrikes = 1;
    [SerializeField]
    private int maxLightningStrikes = 3;

    [Space, SerializeField]
    private float minLightningStickTime = 0.1f;
    [SerializeField]
    private float maxLightningStickTime = 0.3f;

    [Space, SerializeField]
    private float soundDelay;
    [SerializeField]
    private AudioClipMultiple boltClips;
    [SerializeField]
    private AudioSource source;

    [SerializeField]
    private UnityEvent lightningOn;
    [SerializeField]
    private UnityEvent lightningOff;

    /// <summary>
    /// Kept so the same coroutine instance can be stopped when the server stops.
    /// </summary>
    private IEnumerator lightningRoutine;

    public override void OnStartServer()
    {
        base.OnStartServer();
        lightningRoutine = LightningRoutine();
        StartCoroutine(lightningRoutine);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        StopCoroutine(lightningRoutine);
        // A fresh enumerator is created because a stopped iterator cannot be restarted from the
        // beginning.
        lightningRoutine = LightningRoutine();
    }

    private IEnumerator LightningRoutine()
    {
        while(true)
        {
            yield return new WaitForSeconds(Random.Range(minTimeBetweenLightnings, maxTimeBetweenLightnings));

            // The integer overload of Random.Range excludes the maximum, so the defaults give 1 or
            // 2 strikes.
            StruckLightningRpc(Random.Range(minLightningStrikes, maxLightningStrikes));
        }
    }

    [ClientRpc]
    private void StruckLightningRpc(int strikeAmount)
    {
        // The thunder sound is delayed independently of the flashes, which start at once.
        TryUtils.InvokeIn(this, soundDelay, () =>
        {
            source.PlayOneShot(boltClips.GetClip());
        });

        StartCoroutine(LightningFlash());

        IEnumerator LightningFlash()
        {
            // Each strike waits a random time, turns the light on, waits again and turns it off,
            // so strikes never overlap.
            for (int i = 0; i < strikeAmount; i++)
            {
                yield return new WaitForSeconds(Random.Range(minLightningStickTime, maxLightningStickTime));

                lightningOn.Invoke();

                yield return new WaitForSeconds(Random.Range(minLightningStickTime, maxLightningStickTime));

                lightningOff.Invoke();
            }
        }
    }
}
