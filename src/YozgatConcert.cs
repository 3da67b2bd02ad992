/*
 * Runs a networked, timed concert. The server's BeginConcert sends a client RPC, and that RPC
 * starts ConcertRoutine on each client. The routine plays music part 1, then a looping middle part
 * that can hold the concert paused until ContinueConcert is called, then part 3, then the ending.
 * Alongside the music it swaps the TV screen animations, aims the bongo lookers and, on the
 * server, publishes synced-music entries. Two static properties, TargetConcertMusic and the start
 * times, expose the current concert music to other code. OnConcertEnded clears that shared state,
 * both on a normal finish and when the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class YozgatConcert : NetworkBehaviour, IActivatable
{
    /// <summary>
    /// One shared wait object reused for every TV frame step, so frames advance every 0.56 seconds.
    /// </summary>
    private static readonly WaitForSeconds tvWaiter = new(0.56f);
    /// <summary>
    /// Property ID for the main texture slot, which the TV screens' MaterialPropertyBlock writes
    /// into.
    /// </summary>
    private static readonly int HASH_MAINTEX = Shader.PropertyToID("_MainTex");

    public GameObject startTrigger;
    [SerializeField]
    private float concertStartDelay = 3f;
    [SerializeField]
    private float concertStartMusicDelay = 3f;
    [SerializeField]
    private float sinMultiplier = 5f;
    [SerializeField]
    private float sinTimeMultiplier = 5f;
    [SerializeField]
    private BoxCollider concertZone;
    [SerializeField]
    private Transform heartSpawnTransform;
    [SerializeField]
    private float yusufFactor;
    [SerializeField] 
    private float climbUpAmount = 10.6f;
    [SerializeField]
    private AnimationCurve climbEndCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField] 
    private float climbEndTime = 3.83f;

    [SerializeField]
    private UnityEvent onConcertBegun;
    [SerializeField] 
    private UnityEvent onConcertEnded;

    // Music
    [SerializeField]
    private AudioSource musicSource;
    [SerializeField]
    private AudioClip part1Clip;
    [SerializeField]
    private AudioClip part2Clip;
    [SerializeField]
    private AudioClip part3Clip;
    
    [Space]
    [SerializeField]
    private Transform accordionPosition;
    [SerializeField]
    private Transform guitarPosition;
    [SerializeField]
    private Transform recorderPosition;
    [SerializeField]
    private Transform violinPosition;

    // TV Animation
    [Space]
    [SerializeField]
    private MeshRenderer[] concertScreens;
    [SerializeField]
    private Texture2D outsideConcertScreen;
    [SerializeField]
    private Texture2D[] inConcertAnimation;
    [SerializeField]
    private Texture2D[] midConcertAnimation;
    
    [SerializeField]
    private Light[] screenChangeIndicatorLights;
    /// <summary>
    /// Intensities the indicator lights were authored with, captured in Awake before the lights are
    /// zeroed, and later used as LightSef fade targets.
    /// </summary>
    private float[] screenChangeIndicatorLightIntensities;
    [SerializeField]
    private ParticleSystem[] screenChangeParticles;
    [SerializeField]
    private AudioClip screenChangeAlarmClip;

    // Bongo Looking
    [SerializeField]
    private Transform[] bongoLookers;
    [SerializeField]
    private FakeParent bongosForceLookAt;
    [SerializeField]
    private Transform bongoLookSin;

    [Space]
    [SerializeField] 
    private ParticleSystem[] concertEndParticles;

    [Space]
    [SerializeField]
    private float concertPart1Duration = 95.5f;
    [SerializeField]
    private float concertPart2LoopDuration = 23.983f;
    [SerializeField]
    private float concertPart3Duration = 81.05f;
    
    [Space]
    [SerializeField]
    private float concertEnemyTime = 15f;

    [Space]
    [Header("Climbing")]
    [SerializeField]
    private Transform concertBottom;

    /// <summary>
    /// Set in OnConcertBeginRpc and never cleared in this class, so InConcert turns true when the
    /// concert starts.
    /// </summary>
    private IEnumerator concertRoutine;
    private IEnumerator bongosLookRoutine;
    private IEnumerator bongoLookToClosestZoomieRoutine;

    
    private int tvAnimationIndex;
    private MaterialPropertyBlock tvAnimationBlock;

    private SafeTrigger concertSafeTrigger;
    [SerializeField]
    private bool concertIsPaused, concertCantBePaused;

    /// <summary>
    /// True once the begin RPC has created the concert coroutine.
    /// </summary>
    public bool InConcert => concertRoutine is not null;
    /// <summary>
    /// Static, so it is shared across instances: ConcertPart1 during part 1, ConcertPart2 during
    /// part 3, null otherwise.
    /// </summary>
    public static InstrumentItem.InstrumentMusic? TargetConcertMusic { get; private set; }
    /// <summary>
    /// Both start times are realtimeSinceStartupAsDouble values taken at the moment the matching
    /// clip starts playing.
    /// </summary>
    public static double ConcertMusic1StartTime { get; private set; }
    public static double ConcertMusic2StartTime { get; private set; }
    
    private IEnumerator activeTvScreenRoutine;

    /// <summary>
    /// Puts the screens on the idle texture, clears the zone's InConcertZone flag, and hides the
    /// indicator lights at zero intensity after caching their real intensities.
    /// </summary>
    private void Awake()
    {
        tvAnimationBlock = new MaterialPropertyBlock();
        ResetTvScreen();
        
        concertSafeTrigger = concertZone.GetComponent<SafeTrigger>();
        concertSafeTrigger.SafeFlags &= (~SafeFlags.InConcertZone);

        int lightCount = screenChangeIndicatorLights.Length;
        screenChangeIndicatorLightIntensities = new float[lightCount];
        for (int i = 0; i < lightCount; i++)
        {
            screenChangeIndicatorLightIntensities[i] = screenChangeIndicatorLights[i].intensity;
            screenChangeIndicatorLights[i].intensity = 0f;
            screenChangeIndicatorLights[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Treats destruction as a failed end, which stops the coroutine and clears the static music
    /// state but leaves the zone flag as it is.
    /// </summary>
    private void OnDestroy()
    {
        OnConcertEnded(true);
    }

    public void Activate()
    {
        BeginConcert();
    }

    /// <summary>
    /// Every caller moves the dropped instruments onto their stage transforms, so the recorder,
    /// guitar, violin and accordion each go to their own slot and other items are left alone.
    /// </summary>
    public void BeginConcert()
    {
        DroppedItem[] items = FindObjectsByType<DroppedItem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (var item in items)
        {
            switch ((AllItems)item.Data.itemData.itemIndex)
            {
                case AllItems.Recorder:
                    item.FakeParent.TeleportFollow(recorderPosition.position, recorderPosition.rotation);
                    break;
                case AllItems.Guitar:
                    item.FakeParent.TeleportFollow(guitarPosition.position, guitarPosition.rotation);
                    break;
                case AllItems.Violin:
                    item.FakeParent.TeleportFollow(violinPosition.position, violinPosition.rotation);
                    break;
                case AllItems.Accordion:
                    item.FakeParent.TeleportFollow(accordionPosition.position, accordionPosition.rotation);
                    break;
            }
        }

        // Only the server starts the concert, through the client RPC.
        if (!NetworkServer.active)
            return;
        
        OnConcertBeginRpc();
    }

    /// <summary>
    /// Has effect only while the middle loop is paused. Setting concertCantBePaused means the loop
    /// condition is not re-armed, and the loop exits at its next check, up to
    /// concertPart2LoopDuration later.
    /// </summary>
    public void ContinueConcert()
    {
        if (!concertIsPaused)
            return;
        
        YozgatThink.YT.OnConcertContinued();
        
        concertIsPaused = false;
        concertCantBePaused = true;
    }

    /// <summary>
    /// Runs on every client. It starts the routine, removes the start trigger so it cannot fire
    /// again, marks the zone with InConcertZone, and schedules the enemy phase concertEnemyTime
    /// seconds out (15 by default).
    /// </summary>
    [ClientRpc]
    private void OnConcertBeginRpc()
    {
        concertRoutine = ConcertRoutine();
        StartCoroutine(concertRoutine);
        onConcertBegun.Invoke();
        Destroy(startTrigger);
        concertSafeTrigger.SafeFlags |= SafeFlags.InConcertZone;
        YozgatThink.YT.OnConcertStarted();
        TryUtils.InvokeIn(this, concertEnemyTime, YozgatThink.YT.OnConcertEnemyStarted);
    }

    /// <summary>
    /// On failure the coroutine is stopped at once. On success the zone flag is cleared after 8
    /// seconds. In both cases the static music target is cleared and the server drops both
    /// synced-music entries.
    /// </summary>
    private void OnConcertEnded(bool failure)
    {
        if (failure && concertRoutine is not null)
            StopCoroutine(concertRoutine);
        
        if (!failure)
        {
            TryUtils.InvokeIn(this, 8f, () =>
            {
                concertSafeTrigger.SafeFlags &= (~SafeFlags.InConcertZone);
            });
        }
        
        TargetConcertMusic = null;
        if (NetworkServer.active)
        {
            InstrumentItem.syncedMusics.Remove(InstrumentItem.InstrumentMusic.ConcertPart1);
            InstrumentItem.syncedMusics.Remove(InstrumentItem.InstrumentMusic.ConcertPart2);
        }
    }

    /// <summary>
    /// With the defaults, the first dialog plays 3 s after the RPC, part 1 music starts at 6 s,
    /// zoomies are cleared at 96.5 s, and the middle part starts at 101.5 s.
    /// </summary>
    private IEnumerator ConcertRoutine()
    {
        yield return new WaitForSeconds(concertStartDelay);
        YozgatThink.Telerick.PlayScriptedDialog("concertstart");
        
        bongosForceLookAt.SetParent(YozgatThink.Telerick.Cart, true);
        bongosLookRoutine = UpdateBongoLookAts();
        StartCoroutine(bongosLookRoutine);
        
        yield return new WaitForSeconds(concertStartMusicDelay);
        
        bongoLookToClosestZoomieRoutine = SelectClosestZoomieAsTarget();
        StartCoroutine(bongoLookToClosestZoomieRoutine);
        
        activeTvScreenRoutine = PlayTvScreenAnimation(inConcertAnimation);
        StartCoroutine(activeTvScreenRoutine);
        
        // Recorded just before Play, so other code can work out the playback offset within part 1.
        ConcertMusic1StartTime = Time.realtimeSinceStartupAsDouble;
        musicSource.clip = part1Clip;
        musicSource.Play();
        
        var playerController = PlayerController.PlayerClient;
        playerController.Value.ForceStopInstrumental();
        TargetConcertMusic = InstrumentItem.InstrumentMusic.ConcertPart1;
        // Only the server registers the synced-music entry. It starts with an empty parts list and
        // is flagged cantBeDestroyed.
        if (NetworkServer.active)
        {
            InstrumentItem.syncedMusics[InstrumentItem.InstrumentMusic.ConcertPart1] = new InstrumentItem.SyncedMusic
            {
                parts = new List<InstrumentItem.SyncedMusicPart>(),
                cantBeDestroyed = true
            };
        }
        
        // Fires 5 seconds before part 1 ends, so with 95.5 this waits 90.5 s, and the final 5 s of
        // part 1 run with zoomies gone and disabled.
        yield return new WaitForSeconds(concertPart1Duration - 5f);
        
        YozgatThink.ZoomieManager.SuicideAll();
        YozgatThink.ZoomieManager.DisableZoomies = true;
        
        yield return new WaitForSeconds(5f);
        
        StopCoroutine(activeTvScreenRoutine);
        activeTvScreenRoutine = PlayTvScreenAnimation(midConcertAnimation);
        StartCoroutine(activeTvScreenRoutine);
        
        // Returns the bongo target to the cart. SelectClosestZoomieAsTarget keeps running, so this
        // holds only until that loop finds a zoomie.
        bongosForceLookAt.SetParent(YozgatThink.Telerick.Cart, true);
        
        playerController = PlayerController.PlayerClient;
        playerController.Value.ForceStopInstrumental();
        TargetConcertMusic = null;
        if (NetworkServer.active)
        {
            InstrumentItem.syncedMusics.Remove(InstrumentItem.InstrumentMusic.ConcertPart1);
            InstrumentItem.syncedMusics.Remove(InstrumentItem.InstrumentMusic.ConcertPart2);
        }
        
        musicSource.clip = part2Clip;
        musicSource.loop = true;
        musicSource.Play();
        
        YozgatThink.Telerick.PlayScriptedDialog("concertmidway");
        
        // A pause armed here can be skipped by setting concertCantBePaused ahead of time, for
        // example in the inspector.
        concertIsPaused = !concertCantBePaused;
        // Spawns a round of balloons each loop of the middle clip. With 23.983 s per loop, a
        // ContinueConcert call 5 s into a loop takes effect about 19 s later.
        while (concertIsPaused)
        {
            YozgatThink.ZoomieManager.SpawnBalloons();
            yield return new WaitForSeconds(concertPart2LoopDuration);
        }
        
        YozgatThink.ZoomieManager.DisableZoomies = false;
        
        StopCoroutine(activeTvScreenRoutine);
        activeTvScreenRoutine = PlayTvScreenAnimation(inConcertAnimation);
        StartCoroutine(activeTvScreenRoutine);
        
        // Marks when part 3 starts, for the same offset use as the part 1 time.
        ConcertMusic2StartTime = Time.realtimeSinceStartupAsDouble;
        musicSource.clip = part3Clip;
        musicSource.loop = false;
        musicSource.Play();
        
        playerController = PlayerController.PlayerClient;
        playerController.Value.ForceStopInstrumental();
        TargetConcertMusic = InstrumentItem.InstrumentMusic.ConcertPart2;
        // On the server, balloons from the pause loop are removed before the part 2 synced entry
        // is registered.
        if (NetworkServer.active)
        {
            YozgatThink.ZoomieManager.DestroyAllBalloons();
            InstrumentItem.syncedMusics[InstrumentItem.InstrumentMusic.ConcertPart2] = new InstrumentItem.SyncedMusic
            {
                parts = new List<InstrumentItem.SyncedMusicPart>(),
                cantBeDestroyed = true
            };
        }
        
        // Part 3 runs its full length, 81.05 s by default, before the ending starts.
        yield return new WaitForSeconds(concertPart3Duration);
        
        playerController = PlayerController.PlayerClient;
        playerController.Value.ForceStopInstrumental();
        TargetConcertMusic = null;
        if (NetworkServer.active)
        {
            InstrumentItem.syncedMusics.Remove(InstrumentItem.InstrumentMusic.ConcertPart1);
            InstrumentItem.syncedMusics.Remove(InstrumentItem.InstrumentMusic.ConcertPart2);
        }
        
        StopCoroutine(activeTvScreenRoutine);
        activeTvScreenRoutine = null;

        ResetTvScreen();

        foreach (var concertEndParticle in concertEndParticles)
        {
            AudioPooling.UseVfx().PlaySound(concertEndParticle.transform.position, YozgatThink.ZoomieManager.fireworksClips.GetClip(), 1f, UnityEngine.Random.Range(0.9f, 1.1f), 12f, true);
            concertEndParticle.Play();
            Destroy(concertEndParticle.gameObject, 4f);
        }

        YozgatThink.YT.OnConcertEnded();
        
        StopCoroutine(bongoLookToClosestZoomieRoutine);
        StopCoroutine(bongosLookRoutine);
        
        bongoLookSin.localPosition = Vector3.zero;
        foreach (var looker in bongoLookers)
            looker.localRotation = Quaternion.identity;

        // Waits in 0.5 s steps while zoomies remain alive, but stops once the 1.5 s cooldown no
        // longer reports InCooldown.
        Cooldown exitConcertCooldown = new Cooldown();
        exitConcertCooldown.SetCooldown(1.5f);
        while (YozgatThink.ZoomieManager.AllZoomiesAlive > 0 && exitConcertCooldown.InCooldown())
        {
            yield return new WaitForSeconds(0.5f);
        }
        
        onConcertEnded.Invoke();
        YozgatThink.ZoomieManager.ConcertHasBegun = false;
        YozgatThink.ZoomieManager.SuicideAll();
        YozgatThink.Telerick.OnConcertEnded();
        StaticInstance<ObjectiveManager>.Instance.CompleteObjective("yozgat_concert");
        
        // Takes the success path, so the zone's InConcertZone flag stays set for 8 more seconds.
        OnConcertEnded(false);
    }

    /// <summary>
    /// Places the zoomie at the given start point on every client, then climbs it toward
    /// concertBottom. The climb height is reduced by yusufFactor and the end offset is raised by
    /// the same amount, so with yusufFactor 0 it climbs 10.6 units.
    /// </summary>
    [ClientRpc]
    public void ClimbZoomieRpc(Zoomie zoomie, Vector3 from)
    {
        zoomie.transform.position = from;
        zoomie.Climb(concertBottom.position, climbUpAmount - yusufFactor, new Vector3(0f, yusufFactor, 0.5f), climbEndCurve, climbEndTime);
    }

    /// <summary>
    /// Server only. It drops a MudurHeart item at the heart spawn transform.
    /// </summary>
    public void SpawnHeart()
    {
        if (!NetworkServer.active) return;
        
        var pos = heartSpawnTransform.position;
        var rot = heartSpawnTransform.rotation;
        SpawnManager.SpawnDroppedItem(in pos, in rot, new ItemData((byte)AllItems.MudurHeart, ItemDataMeta.DefaultProperties), int.MaxValue);
    }
    
    /// <summary>
    /// Every 3 seconds, re-parents the bongo target to the zoomie closest to the cart. When no
    /// zoomie is found, the previous target is kept.
    /// </summary>
    private IEnumerator SelectClosestZoomieAsTarget()
    {
        var waiter = new WaitForSeconds(3f);
        while (true)
        {
            var zoomie = YozgatThink.ZoomieManager.GetClosestZoomie(YozgatThink.Telerick.Cart.position);
            if (zoomie != null)
                bongosForceLookAt.SetParent(zoomie.transform, true);

            yield return waiter;
        }
    }
    

    /// <summary>
    /// Time advances by a fixed 0.15 per step rather than by real elapsed time. The sine point
    /// moves up and down by sinMultiplier, and each looker is turned toward it.
    /// </summary>
    private IEnumerator UpdateBongoLookAts()
    {
        var timePassed = 0f;
        var waiter = new WaitForSeconds(0.15f);
        while (true)
        {
            // With sinTimeMultiplier 5, one full swing takes 2π/5 ≈ 1.26 units of this counter,
            // which is about 8 or 9 steps.
            timePassed += 0.15f;
            bongoLookSin.localPosition = new Vector3(0f, Mathf.Sin(timePassed * sinTimeMultiplier) * sinMultiplier, 0f);
            var bongoLookSinPosition = bongoLookSin.position;
            foreach (var looker in bongoLookers)
                looker.rotation = Quaternion.LookRotation(bongoLookSinPosition - looker.position);

            yield return waiter;
        }
    }
    
    /// <summary>
    /// Each call flashes the indicator lights, plays the screen particles and the alarm, then loops
    /// forever, so callers stop the previous routine before starting another.
    /// </summary>
    private IEnumerator PlayTvScreenAnimation(Texture2D[] animation)
    {
        int lightCount = screenChangeIndicatorLightIntensities.Length;
        for (int i = 0; i < lightCount; i++)
        {
            StartCoroutine(LightSef(screenChangeIndicatorLights[i], screenChangeIndicatorLightIntensities[i]));
        }

        int particleCount = screenChangeParticles.Length;
        for (int i = 0; i < particleCount; ++i)
        {
            screenChangeParticles[i].Play();
        }
        
        InitUI.PlayUISFX(screenChangeAlarmClip, 1f);

        while (true)
        {
            yield return tvWaiter;
            // The index field is shared across animations, so it is wrapped before use. An index
            // of 7 carried into a 4-frame array becomes 3.
            tvAnimationIndex %= animation.Length;
            tvAnimationBlock.SetTexture(HASH_MAINTEX, animation[tvAnimationIndex]);
            tvAnimationIndex = (tvAnimationIndex + 1) % animation.Length;
            foreach (var screen in concertScreens)
                screen.SetPropertyBlock(tvAnimationBlock);
        }
    }

    /// <summary>
    /// Fades the light in over about 1.75 s and out over about 1.25 s. Intensity follows the square
    /// root of progress, so at a quarter of the way in it is already half the target.
    /// </summary>
    private IEnumerator LightSef(Light light, float targetIntensity)
    {
        light.intensity = 0f;
        light.gameObject.SetActive(true);
        var timePassed = 0f;
        while (timePassed < 1f)
        {
            timePassed += Time.deltaTime / 1.75f;
            light.intensity = Mathf.Pow(timePassed, 0.5f) * targetIntensity;
            yield return null;
        }
        light.intensity = targetIntensity;
        // Counts the same progress back down, so the fade-out retraces the fade-in curve in
        // reverse.
        while (timePassed > 0f)
        {
            timePassed -= Time.deltaTime / 1.25f;
            light.intensity = Mathf.Pow(timePassed, 0.5f) * targetIntensity;
            yield return null;
        }
        light.intensity = 0f;
        light.gameObject.SetActive(false);
    }

    /// <summary>
    /// Puts the idle texture into the shared block and applies it to every screen. Both Awake and
    /// the concert ending use this.
    /// </summary>
    private void ResetTvScreen()
    {
        tvAnimationBlock.SetTexture(HASH_MAINTEX, outsideConcertScreen);
        foreach (var screen in concertScreens)
            screen.SetPropertyBlock(tvAnimationBlock);
    }
}
