/*
 * Noise alarm run on the server. While armed, it listens to world sounds in range and raises a
 * tolerance meter to the loudest amplitude heard; a coroutine drains the meter over time. When the
 * meter reaches the threshold, the alarm fires OnActivate and stops listening. It then emits
 * environment sounds for a set time and mirrors the meter, lights, siren and pulse to clients
 * through RPCs. After a cooldown it can re-arm itself through ActivateOnServer.
 */
using System;
using System.Collections;
using Mirror;
using UnityEngine;

public class AlarmRobot : NetworkBehaviour, IActivator
{
    /// <summary>
    /// For sounds of the single frequency checked in OnSoundHeard, amplitudes above this value are
    /// boosted.
    /// </summary>
    [SerializeField] private float sensitivity = 1f;
    /// <summary>
    /// Meter level at which the alarm fires; the displayed fullness is currentTolerance divided by
    /// this.
    /// </summary>
    [SerializeField] private float tolerance = 2f;
    [Space]
    [SerializeField] private float activeFor = 45f;
    [SerializeField] private float restartCooldown = 2.5f;
    /// <summary>
    /// Interval between emitted sounds while ringing; with activeFor 45 and this at 1, the loop
    /// emits 45 sounds.
    /// </summary>
    [SerializeField] private float makeSoundInEvery = 1f;
    [SerializeField] private bool startAtStart;
    [SerializeField] private bool canBeReseted;

    [Space]
    [SerializeField] private float toleranceDecrease = 1f;
    /// <summary>
    /// Seconds between drain steps; each step removes toleranceDecrease from the meter.
    /// </summary>
    [SerializeField] private float toleranceDecreasePerTime = 1f;

    [Space] [SerializeField] private Animator lightTurnAnim;
    [SerializeField] private GameObject lightObject;

    [SerializeField] private AudioSource source;
    [SerializeField] private MeshRenderer visualize;

    [SerializeField] private AudioClip uiPanicClip;
    [SerializeField] private AudioClip activateClip;

    private MaterialPropertyBlock block;
    public static readonly int HASH_FULLNESS = Shader.PropertyToID("_Fullness");
    private static readonly int HASH_OPACITYREVERSED = Shader.PropertyToID("_OpacityReversed");
    private float currentTolerance = 0;
    /// <summary>
    /// Held so TriggerAlarm can stop the drain coroutine that ActivateOnServer started.
    /// </summary>
    private IEnumerator currentDecreaseRoutine;

    private const float RANGE = 16;

    public event Action OnActivate;

    private bool isTriggered;
    public bool IsActivated => isTriggered;

    /// <summary>
    /// True only from a start-at-start spawn until the first ActivateOnServer, so the arming clip
    /// is skipped on spawn.
    /// </summary>
    private bool skipFirstOpening;

    public override void OnStartServer()
    {
        base.OnStartServer();

        skipFirstOpening = startAtStart;
        if (startAtStart)
            ActivateOnServer();
    }
    public override void OnStopServer()
    {
        base.OnStopServer();
        // WorldServer.OnSoundHeard is static, so a stopped server instance must unsubscribe or it
        // keeps receiving sounds.
        WorldServer.OnSoundHeard -= OnSoundHeard;
    }

    public void ActivateOnServer()
    {
        // The flag is read before it is cleared, so only the first activation after a
        // start-at-start is silent.
        ActivateOnClientsRpc(!skipFirstOpening);
        skipFirstOpening = false;
        // Pairs with the unsubscribe in TriggerAlarm, so listening resumes on each re-arm.
        WorldServer.OnSoundHeard += OnSoundHeard;
        isTriggered = false;
        currentDecreaseRoutine = UpdateVisualizationRoutine();
        StartCoroutine(currentDecreaseRoutine);
    }
    private void OnSoundHeard(EnemyHearableSoundData data)
    {
        if (!WorldServer.CanHearThat(NoiseListener.ALARMROBOT, transform.position, data, RANGE))
        {
            return;
        }

        float amplitude = data.amplitude;

        // Example: amplitude 1.5 with sensitivity 1 becomes 1.5 * 1.2 + 0.2 = 2.0, which reaches
        // the default tolerance of 2.
        if(data.frequency == 0.08f)
        {
            if(amplitude > sensitivity)
            {
                amplitude = amplitude * 1.2f + 0.2f;
            }
        }

        // The meter rises only for sounds louder than its current level, so repeated quiet sounds
        // do not add up.
        if (currentTolerance >= amplitude) return;

        // Net effect sets the meter to the amplitude; with tolerance 2 and amplitude 1.5, the
        // meter becomes 1.5 and clients show 0.75.
        currentTolerance += amplitude - currentTolerance;
        VisualizeRpc(currentTolerance / tolerance);
        if (currentTolerance >= tolerance)
        {
            TriggerAlarm();
        }
    }
    public void TriggerAlarm()
    {
        // Repeated calls do nothing until ActivateOnServer clears the flag.
        if (isTriggered) return;
        isTriggered = true;
        OnActivate?.Invoke();
        StopCoroutine(currentDecreaseRoutine);
        // Pins the meter at full so the display stays at 1 while ringing.
        currentTolerance = tolerance;
        VisualizeRpc(1);
        // Stops listening, so sounds heard while ringing, including the alarm's own, no longer
        // feed the meter.
        WorldServer.OnSoundHeard -= OnSoundHeard;
        ActivateAlarmRpc();
        StartCoroutine(ActiveRoutine());
    }

    [ClientRpc]
    private void VisualizeRpc(float percentage)
    {
        // Created on first use; AnimRoutine later writes to this same block.
        if (block == null)
        {
            block = new MaterialPropertyBlock();
        }
        block.SetFloat(HASH_FULLNESS, percentage);
        visualize.SetPropertyBlock(block);
    }

    [ClientRpc]
    private void ActivateOnClientsRpc(bool playStartClip)
    {
        if (playStartClip)
        {
            source.PlayOneShot(activateClip);
        }
    }

    [ClientRpc]
    private void ActivateAlarmRpc()
    {
        lightTurnAnim.enabled = true;
        lightObject.SetActive(true);
        source.Play();
        // On a host, TriggerAlarm has already set the flag and raised the event, so only pure
        // clients do it here to avoid firing twice.
        if(!NetworkServer.active)
        {
            isTriggered = true;
            OnActivate?.Invoke();
        }

        // The panic clip plays only for a targettable local player within 7 units of the robot.
        if (EntityUtils.IsTargettablePlayer(PlayerController.PlayerClient.Value))
        {
            if (((ITelvivanCharacter)PlayerController.PlayerClient.Value).InReachOf(transform.position, 7))
            {
                InitUI.PlayUISFX(uiPanicClip, 0.5f);
            }
        }

        StartCoroutine(AnimRoutine());
    }

    private IEnumerator UpdateVisualizationRoutine()
    {
        WaitForSeconds waiter = new WaitForSeconds(toleranceDecreasePerTime);
        while(true)
        {
            yield return waiter;
            // With tolerance 2 and a decrease of 1 per second, a meter at 1.5 shows 0.75, then
            // 0.25, then 0.
            currentTolerance = Mathf.Max(currentTolerance - toleranceDecrease, 0);
            VisualizeRpc(currentTolerance / tolerance);
        }

    }
    private IEnumerator ActiveRoutine()
    {
        WaitForSeconds waiter = new WaitForSeconds(makeSoundInEvery);
        float timePassed = 0;
        // Time is counted in emission steps rather than real time, so the loop stops after
        // activeFor / makeSoundInEvery sounds.
        while (timePassed < activeFor)
        {
            yield return waiter;
            EnemyHearableSoundData data = new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, transform.position, transform.forward, 1.1f, 2f);
            WorldServer.IMadeSoundOnServer(data);
            timePassed += makeSoundInEvery;
        }

        yield return new WaitForSeconds(restartCooldown);
        // The meter restarts one drain step below full; with the defaults it is 2 - 1 = 1, so the
        // re-armed robot starts half full.
        currentTolerance = Mathf.Clamp(tolerance - toleranceDecrease, 0, tolerance);
        if(canBeReseted)
        {
            ActivateOnServer();

        }
    }

    IEnumerator AnimRoutine()
    {
        float timePassed = 0;
        while (timePassed < activeFor)
        {
            timePassed += Time.deltaTime;
            // Maps the sine into 0..1, giving a pulse of about 0.63 seconds (2π / 10).
            block.SetFloat(HASH_OPACITYREVERSED, (Mathf.Sin(timePassed * 10) + 1) * 0.5f);
            visualize.SetPropertyBlock(block);
            yield return null;
        }

        lightTurnAnim.enabled = false;

        lightObject.SetActive(false);
        source.Stop();
        if(!NetworkServer.active)
        {
            // Pure clients clear their copy of the flag here; the server clears its own in
            // ActivateOnServer.
            isTriggered = false;
        }
    }
}
