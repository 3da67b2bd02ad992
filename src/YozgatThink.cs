/*
 * Drives the Yozgat map's scripted flow on top of MapThinkBase. A periodic server think counts
 * down a chaos-scaled spawn timer and places a spawn at a vent near targetable players, then lets
 * the mudur manager think. Public event methods drive two spline chases, the cabin airlock and
 * door stages, the concert phases, subtitles and the ending. Between them, these methods switch
 * enemy managers on and off, change the giant's patrol route and adjust spawn cooldowns. Several
 * of them share the mi and skinwalker cooldown fields. The cabin pair must run in order:
 * OnAirlockLocked saves the cooldowns and OnDoorsOpenedChanged restores them.
 */
using Mirror;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Splines;

public class YozgatThink : MapThinkBase
{
    /// <summary>
    /// True only when the active networked MapThinkBase singleton is this map type; check it before
    /// using the static accessors below.
    /// </summary>
    public static bool HasYT()
    {
        return StaticInstanceNetworked<MapThinkBase>.Instance is YozgatThink;
    }
    /// <summary>
    /// Returns null when another map is active, so every accessor after this one would throw a
    /// NullReferenceException in that case.
    /// </summary>
    public static YozgatThink YT { get { return StaticInstanceNetworked<MapThinkBase>.Instance as YozgatThink; } }
    public static NaberMudurManager MudurManager { get { return YT.mudurManager; } }
    public static YozgatZoomieManager ZoomieManager { get { return YT.zoomieManager; } }
    public static YozgatConcert ConcertManager { get { return YT.concertManager; } }
    public static YozgatRadioTowerManager RadioTowerManager { get { return YT.radioTowerManager; } }
    public static YozgatTelerick Telerick { get { return YT.telerick; } }
    public static YozgatGiant Giant { get { return YT.giant; } }
    public static YozgatSellerManager SellerManager { get { return YT.sellerManager; } }
    private bool hasMudurChaseArea = false;

    [SerializeField] NaberMudurManager mudurManager;
    [SerializeField] YozgatZoomieManager zoomieManager;
    [SerializeField] YozgatConcert concertManager;
    [SerializeField] YozgatRadioTowerManager radioTowerManager;
    [SerializeField] YozgatTelerick telerick;
    [SerializeField] YozgatSellerManager sellerManager;


    [SerializeField] SubtitleDispenser.Speaker vanettaSpeaker;


    [Space]
    [SerializeField] SplineContainer mudurChaseSpline;
    [SerializeField] Chase mudurChaseChase;
    [SerializeField] PlayableDirector mudurChaseStoneTimeline;
    [SerializeField] NaberMudurChaser mudurChaseMudur;
    [SerializeField] JumpscareKiller mudurJumpscare;
    [SerializeField] Volume chaseVolume;
    [SerializeField] Volume normalVolume;
    [SerializeField] GameObject directionalLight;

    [Space]
    [SerializeField] Transform skinwalkerSpawns;

    [Space]
    [SerializeField] SplineContainer ratChaseSpline;
    [SerializeField] Transform ratTransform;
    [SerializeField] Chase ratChaseChase;
    [SerializeField] JumpscareKiller ratJumpscare;

    [Space]
    [SerializeField] YozgatGiant giant;
    [SerializeField] Transform giantPatrolRouteNormal;
    [SerializeField] Transform giantPatrolRouteConcert;
    [SerializeField] Transform giantPatrolRouteGoAway;

    [SerializeField] PlayableDirector elevatorBeforeCinematicTimeline;
    [SerializeField] float endElevatorShakeStart;
    [SerializeField] float endElevatorShakeDuration;
    [Space]
    [SerializeField] float endElevatorTimelineDelay = 5;
    [SerializeField] CinematicHandler endCinematic;
    [SerializeField] float endCinematicDelay = 5;
    [SerializeField] PuzzleDoor slidingDoorAtEnd;

    /// <summary>
    /// Kept so EndMudurChasePause and OnChaseMapDeleted can stop the exact coroutine instance that
    /// BeginMudurChase started.
    /// </summary>
    IEnumerator mudurChaseRoutine;
    /// <summary>
    /// Seconds the server waits after the mudur chase ends before jumpscaring every player.
    /// </summary>
    private const float TOTAL_MUDURCHASEPAUSE_DURATION = 20f;

    /// <summary>
    /// Runs on every client: completes all objectives, stops the zoomies and the giant's
    /// coroutines, then schedules the elevator timeline, camera shake and end cinematic by their
    /// serialized delays.
    /// </summary>
    [Mirror.ClientRpc]
    public void WinRpc()
    {
        StaticInstance<ObjectiveManager>.Instance.CompleteAllObjectives();
        zoomieManager.DisableZoomies = true;
        giant.StopAllCoroutines();
        MapWinGame();
        directionalLight.SetActive(false);
        slidingDoorAtEnd.Activate();
        TryUtils.InvokeIn(this, endElevatorTimelineDelay, elevatorBeforeCinematicTimeline.Play);
        TryUtils.InvokeIn(this, endElevatorShakeStart, () => { CameraBasics.ShakeFor(.2f, .4f, endElevatorShakeDuration); });
        TryUtils.InvokeIn(this, endCinematicDelay, endCinematic.Activate);
    }

    public override int MaxCollectibles { get { return 10; } }

    public override float ThinkRate { get { return 5; } }

    /// <summary>
    /// Counts down in MapThink; values like 500000 or 50000 act as a pause because they take too
    /// long to reach zero.
    /// </summary>
    public float miSpawnCooldown = 0;

    protected override IEnumerator MapThink(float deltaTime)
    {
        // The decrement scales with chaos, for example a deltaTime of 5 at chaos 4 removes 20, so
        // a reset value of 72 is reached after four thinks.
        miSpawnCooldown -= deltaTime * WorldServer.ChaosValue_1_10;
        if (miSpawnCooldown <= 0)
        {
            // Spawns only when the vent lookup succeeds; the cooldown resets to 72 either way, so
            // a failed lookup still waits a full cycle.
            if (StaticInstance<VentManager>.Instance.GetVentPositionAccordingToPlayers(30, EntityUtils.TargettablePlayers(TargettablePlayerRuleYozgat), out Vector3 ventPos))
                SpawnManager.SpawnMi(ventPos);
            miSpawnCooldown = 72;
        }

        if (mudurManager != null && !mudurManager.DisableMudur)
        {
            mudurManager.ThinkServer();
        }

        yield break;
    }

    /// <summary>
    /// A player is targetable when not safe, or when safe but carrying none of the house,
    /// concert-zone or cabin flags; a player who is safe only through some other flag stays
    /// targetable.
    /// </summary>
    public static bool TargettablePlayerRuleYozgat(ITelvivanCharacter player)
    {
        // Player is outside, press on!
        if (!player.IsSafe || !player.HasSafeFlagAny(SafeFlags.InHouse | SafeFlags.InConcertZone | SafeFlags.InCabin))
            return true;
        return false;
    }

    /// <summary>
    /// Both spawn timers start far out of reach, so nothing spawns here until a later event such as
    /// OnChaseMapDeleted lowers them.
    /// </summary>
    protected override void StartServer()
    {
        miSpawnCooldown = 500000;
        skinwalkerSpawnCooldown = 500000;
    }

    protected override void Awake()
    {
        base.Awake();
        // Heart emissive starts at zero and is raised to 1 only in OnConcertEnded.
        Shader.SetGlobalFloat("_HeartEmissiveMultiplier", 0);
    }

    private void OnDestroy()
    {
        if (mudurChaseChase != null)
            mudurChaseChase.EndChase();
        if (ratChaseChase != null)
            ratChaseChase.EndChase();
    }

    /// <summary>
    /// Turns on the chaser and chase lighting, resets the local player's yaw, and starts the chase
    /// along the spline for all players with the chaser's car as the pursuer.
    /// </summary>
    public void BeginMudurChase()
    {
        mudurChaseMudur.enabled = true;
        hasMudurChaseArea = true;
        directionalLight.SetActive(false);
        chaseVolume.weight = 1;
        normalVolume.weight = 0;
        PlayerController.PlayerClient.Value.data.yaw = 0;

        StaticInstance<ObjectiveManager>.Instance.ActivateObjective("yozgat_mudur_run");

        // Players who fall behind the pursuer are handled by the mudur jumpscare's speed-adjuster
        // callback.
        mudurChaseChase.OnChaseeLeftBehind.AddListener(mudurJumpscare.JumpscareAsSpeedAdjuster);
        mudurChaseChase.StartChase(mudurChaseSpline.transform, mudurChaseSpline.Spline, PlayerController.AllPlayers, mudurChaseMudur.Car);

        mudurChaseRoutine = MudurChaseRoutine();
        StartCoroutine(mudurChaseRoutine);
    }
    public void OnStonePicked()
    {
        CameraBasics.ShakeFor(.2f, .4f, 4);
        mudurChaseStoneTimeline.Play();
    }

    /// <summary>
    /// Stopping the routine here cancels its pending steps, including the server's delayed
    /// jumpscare of every player.
    /// </summary>
    public void EndMudurChasePause()
    {
        if (mudurChaseRoutine != null) StopCoroutine(mudurChaseRoutine);
    }
    /// <summary>
    /// Runs on each peer: it waits out the chaser's computed duration, then ends the chase and
    /// moves the objective from the run to the fence.
    /// </summary>
    IEnumerator MudurChaseRoutine()
    {
        yield return new WaitForSeconds(mudurChaseMudur.CalculateDuration());
        mudurChaseChase.EndChase();
        StaticInstance<ObjectiveManager>.Instance.CompleteObjective("yozgat_mudur_run");
        StaticInstance<ObjectiveManager>.Instance.ActivateObjective("yozgat_fence");

        // Only the server follows up, and unless the routine is stopped within 20 seconds it
        // jumpscares every player.
        if (NetworkServer.active)
        {
            yield return new WaitForSeconds(TOTAL_MUDURCHASEPAUSE_DURATION);
            foreach (PlayerController group in PlayerController.AllPlayers)
            {
                group.GetJumpscared(mudurJumpscare);
            }
        }
    }
    /// <summary>
    /// Tears down the mudur chase area and restores normal lighting, then rearms spawning at 72 and
    /// 120 seconds of cooldown.
    /// </summary>
    public void OnChaseMapDeleted()
    {
        if (mudurChaseRoutine != null)
            StopCoroutine(mudurChaseRoutine);

        hasMudurChaseArea = false;
        miSpawnCooldown = 72;
        skinwalkerSpawnCooldown = 120;

        directionalLight.SetActive(true);
        chaseVolume.weight = 0;
        normalVolume.weight = 1;

        // Enables enemies by chaos, for example at a normalized chaos of 0.6 the zoomies stay
        // disabled since 0.6 is below 0.75, while the mudur is enabled since 0.6 is not below 0.5.
        ZoomieManager.DisableZoomies = WorldServer.ChaosValueNormalized < 0.75f;
        MudurManager.DisableMudur = WorldServer.ChaosValueNormalized < 0.5f;

        mudurChaseChase.EndChase();
        Destroy(mudurChaseMudur.gameObject);

        StaticInstance<ObjectiveManager>.Instance.CompleteObjective("yozgat_mudur_run");
        StaticInstance<ObjectiveManager>.Instance.CompleteObjective("yozgat_fence");
        StaticInstance<ObjectiveManager>.Instance.CompleteObjective("yozgat_suspiciousstone");

        // The big-house objective is activated 30 seconds later, after the three chase objectives
        // are marked complete.
        TryUtils.InvokeIn(this, 30, () =>
        {
            StaticInstance<ObjectiveManager>.Instance.ActivateObjective("yozgat_bighouse");
        });
    }

    /// <summary>
    /// On the server, each active skinwalker is told the game is ending before the rat chase starts
    /// for all players.
    /// </summary>
    public void BeginRatChase()
    {
        if (isServer)
        {
            foreach (var skw in activeSkinwalkers)
            {
                skw.OnGameIsGonnaEnd();
            }
        }

        ratChaseChase.OnChaseeLeftBehind.AddListener(ratJumpscare.JumpscareAsSpeedAdjuster);
        ratChaseChase.StartChase(ratChaseSpline.transform, ratChaseSpline.Spline, PlayerController.AllPlayers, ratTransform);
    }
    /// <summary>
    /// Does nothing unless the rat chase is in progress; otherwise it jumpscares every player.
    /// </summary>
    public void FailRatChase()
    {
        if (!ratChaseChase.InChase)
            return;
        foreach (PlayerController group in PlayerController.AllPlayers)
        {
            group.GetJumpscared(ratJumpscare);
        }
    }
    public void OnRatChaseMapDeleted()
    {
        ratChaseChase.EndChase();
        StaticInstance<AmbienceManager>.Instance.DeactivateLayer("amb_ratmines", true);
        StaticInstance<ObjectiveManager>.Instance.CompleteObjective("yozgat_rat_run");
    }

    bool playersInCabin = false;

    /// <summary>
    /// Saves both cooldowns before pushing them out of reach, so OnDoorsOpenedChanged can restore
    /// them; if that restore runs without this call first, both become 0.
    /// </summary>
    public void OnAirlockLocked()
    {
        playersInCabin = true;
        tempSkinwalkerSpawnCooldownTime = skinwalkerSpawnCooldown;
        tempMiSpawnCooldownTime = miSpawnCooldown;
        skinwalkerSpawnCooldown = 500000;
        miSpawnCooldown = 500000;
    }

    float tempSkinwalkerSpawnCooldownTime = 0;
    float tempMiSpawnCooldownTime = 0;

    /// <summary>
    /// Restores the saved cooldowns, then applies the difficulty stage for the door count: 1 sets
    /// the normal giant route and enables the mudur, 2 enables the zoomies, 3 disables the mudur
    /// and delays both spawns by 120 more seconds. Any other count only restores.
    /// </summary>
    public void OnDoorsOpenedChanged(int doorsOpened)
    {
        playersInCabin = false;
        skinwalkerSpawnCooldown = tempSkinwalkerSpawnCooldownTime;
        miSpawnCooldown = tempMiSpawnCooldownTime;

        switch (doorsOpened)
        {
            case 0: //Unlocked
                break;
            case 1: //Easy
                giant.SetPatrolPath(giantPatrolRouteNormal);
                mudurManager.DisableMudur = false;
                break;
            case 2: //Medium
                zoomieManager.DisableZoomies = false;
                break;
            case 3: //Finale
                mudurManager.DisableMudur = true;
                skinwalkerSpawnCooldown += 120;
                miSpawnCooldown += 120;
                break;
        }
    }

    /// <summary>
    /// Adds two map-specific blocks to the base rule: no plushie skinwalker while players are in
    /// the cabin or a concert is running.
    /// </summary>
    public override bool CanSpawnSkinwalkerByPlushie()
    {
        return base.CanSpawnSkinwalkerByPlushie() && !playersInCabin && !ConcertManager.InConcert;
    }

    /// <summary>
    /// Backrooms travel stays blocked from BeginMudurChase until OnChaseMapDeleted clears the flag.
    /// </summary>
    public override bool CanGoToBackrooms()
    {
        return base.CanGoToBackrooms() && !hasMudurChaseArea;
    }

    /// <summary>
    /// Ends every active skinwalker and pushes both spawn timers to 50000, which stops spawning for
    /// the rest of play.
    /// </summary>
    public void NoEnemiesPastThisPoint()
    {
        Debug.Log("bu noktadan sonra yaratik yok...");

        foreach (var skw in activeSkinwalkers)
        {
            skw.OnGameIsGonnaEnd();
        }

        skinwalkerSpawnCooldown = 50000;
        miSpawnCooldown = 50000;
    }

    /// <summary>
    /// Only the server disables zoomies here; OnConcertEnemyStarted turns them back on for all
    /// peers.
    /// </summary>
    public void OnConcertStarted()
    {
        if (NetworkServer.active)
        {
            zoomieManager.DisableZoomies = true;
        }
    }

    /// <summary>
    /// Switches to the concert phase: zoomies back on and flagged as concert, mudur off, giant on
    /// the concert route, and the server holds flying zoomie spawns for 30 seconds.
    /// </summary>
    public void OnConcertEnemyStarted()
    {
        zoomieManager.DisableZoomies = false;
        zoomieManager.ConcertHasBegun = true;
        mudurManager.DisableMudur = true;
        giant.SetPatrolPath(giantPatrolRouteConcert);

        if (NetworkServer.active)
        {
            zoomieManager.FlyingZoomieSpawnCooldown.SetCooldown(30);
        }
    }

    public void OnConcertContinued()
    {
        // Zoomies return 6 seconds after the concert resumes.
        TryUtils.InvokeIn(this, 6, () => { zoomieManager.DisableZoomies = false; });
    }

    /// <summary>
    /// Ends the concert: heart emissive on, zoomies and mudur off, and the giant walks its go-away
    /// route once without looping.
    /// </summary>
    public void OnConcertEnded()
    {
        Shader.SetGlobalFloat("_HeartEmissiveMultiplier", 1);
        zoomieManager.DisableZoomies = true;
        mudurManager.DisableMudur = true;
        giant.SetPatrolPath(giantPatrolRouteGoAway);
        giant.DontLoop = true;
    }

    public void VanettaSpeakFirst0()
    {
        StaticInstance<InGameUI>.Instance.ShowSubtitle(vanettaSpeaker, "sub_vanetta_first_0");
    }
    public void VanettaSpeakFirst1()
    {
        StaticInstance<InGameUI>.Instance.ShowSubtitle(vanettaSpeaker, "sub_vanetta_first_1");
    }
    public void VanettaSpeakLast0()
    {
        StaticInstance<InGameUI>.Instance.ShowSubtitle(vanettaSpeaker, "sub_vanetta_last_0");
    }

    public void OnTreasureDug()
    {
        SteamAchievementUtils.TreasureHunting();
    }
}
