/*
 * Runs this map's director and its scripted floor events. A periodic think step spawns a Dexter at
 * the vent furthest from a player chosen by EntityUtils, and that Dexter's result or the TV shop
 * exploding resets the cooldown. Floor changes are handled on every peer: they spawn Osmis groups,
 * toggle triggers and music, and on floor 2 start a timed garage sequence. Its server coroutine
 * paces door barges through client RPCs and ends in a win or lose cinematic. A static handler now
 * and then stages one of three skinwalker pranks on a player left alone.
 */
using System;
using System.Collections;
using DG;
using DG.Tweening;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

public class ZortageneThink : MapThinkBase
{
    /// <summary>
    /// Gives null when the shared map instance is not a ZortageneThink.
    /// </summary>
    public static ZortageneThink ZT => StaticInstanceNetworked<MapThinkBase>.Instance as ZortageneThink;

    public override int MaxCollectibles => 10;

    public override float ThinkRate => 5f;

    private Dexter activeDexter;


    /// <summary>
    /// Patrol path whose first child is the spawn point used the first time players return to floor
    /// 0.
    /// </summary>
    [SerializeField] private Transform osmisSecondaryPathParent;

    [SerializeField] private AudioSource elevatorSecondaryMusic;
    [SerializeField] private GameObject elevatorSecondaryMusicTrigger;
    [SerializeField] private MassActivation secondaryFenceActivation;
    [Space][SerializeField] private GameObject factoryToFirstFloorTrigger;
    [SerializeField] private GameObject firstToFactoryFloorTrigger;
    [SerializeField] private GameObject elevatorHintOff;
    [SerializeField] private GameObject elevatorHintOn;

    [Space][SerializeField] private Transform factoryFloorOsmisSpawnpoint;

    /// <summary>
    /// Server-only countdown in seconds, lowered by MapThink; a Dexter may spawn only at or below
    /// zero.
    /// </summary>
    private float dexterSpawnCooldown;
    /// <summary>
    /// Static so the static lone-player handler can reach it; it is created in StartServer and
    /// cleared in OnDestroy, so it stays null on clients.
    /// </summary>
    private static Cooldown randomSkinwalkerEventCooldown;

    private void Start()
    {
        elevatorSecondaryMusicTrigger.SetActive(false);
        // Subscribed on every peer, because floor-change effects such as music and triggers must
        // also run on clients.
        FloorManager.OnFloorChanged += OnFloorChanged;

        // Clears a static list so entries from an earlier map load do not carry over.
        Osmis.musicPlayingOsmises.Clear();
    }

    private void OnDestroy()
    {
        // Unsubscribing from these static events stops them from calling into a destroyed map.
        FloorManager.OnFloorChanged -= OnFloorChanged;
        PlayerSync.OnAnyPlayerBecomeAlone -= PlayerSync_OnAnyPlayerBecomeAlone;

        randomSkinwalkerEventCooldown = null;
    }

    protected override void StartServer()
    {
        // Large enough that no Dexter spawns until OnTVShopExploded or a Dexter result sets a real
        // cooldown.
        dexterSpawnCooldown = 99999f;
        randomSkinwalkerEventCooldown = new Cooldown();
        PlayerSync.OnAnyPlayerBecomeAlone += PlayerSync_OnAnyPlayerBecomeAlone;
    }


    protected override IEnumerator MapThink(float deltaTime)
    {
        dexterSpawnCooldown -= deltaTime;

        // The Unity null check also counts a destroyed Dexter as absent, so only one Dexter exists
        // at a time.
        if (!activeDexter && dexterSpawnCooldown <= 0f)
        {
            var targetedPly = EntityUtils.CalculateTargetWeightedTowardsLoneliest();

            if (targetedPly && StaticInstance<VentManager>.Instance.GetVentFurthestFromPosition(targetedPly.Position, true, out var vent))
            {
                activeDexter = SpawnManager.SpawnDexter(targetedPly, vent.pos, vent.rot);
                // A handler is attached to each new Dexter so its outcome sets the next spawn
                // delay.
                activeDexter.ExistanceResult += ActiveDexter_ExistanceResult;
            }
        }

        yield break;
    }

    private void ActiveDexter_ExistanceResult(Dexter.DexterExistanceResult result)
    {
        // Any other result leaves the cooldown as it was. With ChaosValue_1_025 at 1, a failure
        // waits 110 s and a murder 170 s.
        switch (result)
        {
            case Dexter.DexterExistanceResult.Failed: // kaçtı
                dexterSpawnCooldown = 110f * WorldServer.ChaosValue_1_025;
                break;
            case Dexter.DexterExistanceResult.Murdererd: // öldürdü
                dexterSpawnCooldown = 170f * WorldServer.ChaosValue_1_025;
                break;
        }
    }


    public void OnTVShopExploded()
    {
        if (!NetworkServer.active) { return; }

        dexterSpawnCooldown = 113f * WorldServer.ChaosValue_1_025;
        // Also delays skinwalker spawning, so both threats pause after the explosion.
        skinwalkerSpawnCooldown = 190f * WorldServer.ChaosValue_1_025;
    }

    public void SpawnOsmis(Transform patrolPathParent)
    {
        if (!NetworkServer.active) { return; }
        // The path parent's first child doubles as the spawn point.
        SpawnOsmis(patrolPathParent.GetChild(0), patrolPathParent);
    }

    public void SpawnOsmisFactoryFloor(Transform pathParent)
    {
        // Needs no server check of its own, because the overload it calls returns early on
        // clients.
        SpawnOsmis(factoryFloorOsmisSpawnpoint, pathParent);
    }

    public void SpawnOsmis(Transform osmisSpawnPoint, Transform osmisPathParent)
    {
        if (!NetworkServer.active) { return; }

        // A single spawn happens at once. Larger counts are staggered: with a value of 3, spawns
        // fall at 0, 2 and 4 s.
        if (WorldServer.ChaosValue_1u_3u == 1)
        {
            var pos = osmisSpawnPoint.position;
            var rot = osmisSpawnPoint.rotation;
            SpawnManager.SpawnOsmis(pos, rot, osmisPathParent);
            return;
        }

        StartCoroutine(Seq());

        IEnumerator Seq()
        {
            for (int i = 0, k = WorldServer.ChaosValue_1u_3u; i < k; i++)
            {
                // The spawn point is read again on each pass, so a moving transform changes where
                // later Osmises appear.
                var pos = osmisSpawnPoint.position;
                var rot = osmisSpawnPoint.rotation;
                SpawnManager.SpawnOsmis(pos, rot, osmisPathParent);
                yield return new WaitForSeconds(2f);
            }
        }
    }

    public void ChangeActiveOsmisPatrolPath(Transform newPatrolPath)
    {
        if (!NetworkServer.active) { return; }

        // Inactive Osmis objects are excluded and keep their old path.
        foreach (var osmis in FindObjectsByType<Osmis>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            osmis.SetPatrolPath(newPatrolPath);
        }
    }


    public void OnFloorChanged(int oldFloor, int newFloor)
    {
        switch (newFloor)
        {
            case 0:
                // Floor 0 is handled once; returnedBackToFirstFloor blocks a repeat on later
                // visits.
                if (returnedBackToFirstFloor) { return; }
                TryUtils.InvokeIn(this, 10f, () => { StaticInstance<ObjectiveManager>.Instance.ActivateObjective("zortagene_usezorty"); });
                // Returns early on clients, while the music, trigger and fence changes below still
                // run locally.
                SpawnOsmis(osmisSecondaryPathParent);
                elevatorSecondaryMusicTrigger.SetActive(true);
                elevatorSecondaryMusic.Play();
                secondaryFenceActivation.Activate();
                returnedBackToFirstFloor = true;
                break;
            case 1:
                factoryToFirstFloorTrigger.SetActive(false);
                break;
            case 2:
                // Called on every peer. Clients only schedule the audio and objective parts, and
                // the server also starts the coroutine.
                StartGarageSequence();
                break;
        }
    }

    public void WeAreDoneWithFactoryFloor()
    {
        // Lets players take the elevator up again and shows the elevator hint in its "on" state.
        factoryToFirstFloorTrigger.SetActive(true);
        firstToFactoryFloorTrigger.SetActive(false);
        elevatorHintOff.SetActive(false);
        elevatorHintOn.SetActive(true);

        StaticInstance<ObjectiveManager>.Instance.ActivateObjective("zortagene_return");
    }

    protected override (float, float) GetSkinwalkerSpawnRanges()
    {
        // garageRoutine is assigned only on the server. While it is set the range scales with
        // chaos: a value of 3 gives (3, 6).
        if (garageRoutine != null) { return (WorldServer.ChaosValue_1u_3u, 2 * WorldServer.ChaosValue_1u_3u); }
        
        return base.GetSkinwalkerSpawnRanges();
    }

    // garage sequence
    private const float TOTAL_GARAGESEQUENCE_DURATION = 108f;
    private bool returnedBackToFirstFloor;

    [Space][Header("Garage Sequence")]
    [SerializeField] private GameObject garageDoor;
    [SerializeField] private GameObject garageDoorKepenk;

    [SerializeField] private Animator garageDoorAnimator;

    /// <summary>
    /// Hashed once so each barge cross-fade avoids a string lookup.
    /// </summary>
    private static readonly int HASH_ACTION = Animator.StringToHash("Action");

    /// <summary>
    /// Sampled with the sequence's normalized progress; higher values shorten the gap between
    /// barges.
    /// </summary>
    [SerializeField] private AnimationCurve garageDoorFrequencyCurve;
    [SerializeField] private AudioClipMultiple garageDoorClips;

    [Space]
    [SerializeField] private AudioSource garageSource1;
    [SerializeField] private AudioSource garageSource2;

    [SerializeField] private AudioClip garageRiserClip;
    
    [SerializeField] private CinematicHandler garageCinematic;
    [SerializeField] private CinematicHandler garageLoseCinematic;

    [SerializeField] private GameObject vanVisuals;

    private IEnumerator FadeOutGarageSource1()
    {
        var timePassed = 0f;
        // Linear fade over about 3.2 s; the volume is pinned to 0 afterwards because the last step
        // can overshoot.
        while (timePassed < 1f)
        {
            timePassed += Time.deltaTime / 3.2f;
            garageSource1.volume = 1f - timePassed;
            yield return null;
        }

        garageSource1.volume = 0f;
        garageSource1.Stop();
    }

    private IEnumerator FadeInGarageSource2()
    {
        var timePassed = 0f;
        while (timePassed < 1f)
        {
            timePassed += Time.deltaTime / 3.2f;
            garageSource2.volume = timePassed;
            yield return null;
        }

        garageSource2.volume = 1f;
    }
    
    private IEnumerator WonGarageSequenceRoutine()
    {
        // The steps run at 12, 13, 14 and 15 s: music fade, screen to black, van hidden, screen
        // back.
        yield return new WaitForSeconds(12f);
        garageSource2.DOFade(0f, 0.2f);

        yield return new WaitForSeconds(1f);
        StaticInstance<InitUI>.Instance.Fade(1f);
        yield return new WaitForSeconds(1f);
        vanVisuals.SetActive(false);

        yield return new WaitForSeconds(1f);
        StaticInstance<InitUI>.Instance.Fade(0f);
        
        // Only the server destroys networked skinwalkers; the SkinwalkerBackrooms type is spared.
        if (NetworkServer.active)
        {
            foreach (var item in activeSkinwalkers)
            {
                if (item is not SkinwalkerBackrooms)
                    NetworkServer.Destroy(item.gameObject);
            }
        }

        garageCinematic.Activate();
    }

    private float GetGarageDoorFrequency(float normalized) => garageDoorFrequencyCurve.Evaluate(normalized);

    public void StartGarageSequence()
    {
        // These timers run on every peer before the server check, so objectives and music start
        // everywhere.
        TryUtils.InvokeIn(this, 7f, () => { StaticInstance<ObjectiveManager>.Instance.CompleteObjective("zortagene_escape"); });
        TryUtils.InvokeIn(this, 10f, () =>
        {
            garageSource1.Play();
            garageSource2.Play();

            // Source 1 fades in from silence over 5 s. Source 2 plays at its current volume until
            // the win fades it in.
            garageSource1.volume = 0f;
            garageSource1.DOFade(1f, 5f);

            StaticInstance<ObjectiveManager>.Instance.ActivateObjective("zortagene_van");
        });
        if (!NetworkServer.active) { return; }

        // Effectively stops Dexter spawns for the rest of the sequence.
        dexterSpawnCooldown = 5000f;

        MaxSkinwalkers = 6 * WorldServer.ChaosValue_1u_3u;
        // Zero cooldown together with a raised cap lets skinwalkers start arriving at once.
        skinwalkerSpawnCooldown = 0f;

        // A restart stops the previous coroutine so two sequences never tick together.
        if (garageRoutine != null)
            StopCoroutine(garageRoutine);

        garageRoutine = GarageSequence();
        StartCoroutine(garageRoutine);
    }

    private IEnumerator garageRoutine;
    [ClientRpc] private void GarageDoorBargeRpc()
    {
        AudioPooling.UseVfx().PlaySound(garageDoor.transform.position, garageDoorClips.GetClip());
        // Cross-fades layer 0 to the "Action" state over 0.2 s.
        garageDoorAnimator.CrossFadeInFixedTime(HASH_ACTION, 0.2f, 0);
    }
    [ClientRpc] private void WonGarageSequenceRpc()
    {
        MapWinGame();

        StartCoroutine(FadeOutGarageSource1());
        StartCoroutine(FadeInGarageSource2());
        StartCoroutine(WonGarageSequenceRoutine());
        InitUI.PlayUISFX(garageRiserClip);
    }

    [ClientRpc] private void GarageSequenceEndedRpc()
    {
        garageSource2.DOFade(0f, 0.2f).OnComplete(garageSource2.Stop);
        garageSource1.DOFade(0f, 0.2f).OnComplete(garageSource1.Stop);
        garageDoor.SetActive(false);
        garageDoorKepenk.SetActive(false);
    }

    private IEnumerator GarageSequence(float timePassedAtStart = 0f)
    {
        // A non-zero start time marks the win path; WinGarageSequence passes 95.
        bool weWon = timePassedAtStart != 0f;

        var waiter = new WaitForSeconds(0.35f);

        var timePassed = timePassedAtStart;

        if (weWon)
        {
            WonGarageSequenceRpc();
        }

        var lastTimeBarged = 0f;
        var nextTimeToBarge = UnityEngine.Random.Range(2f, 5f);

        // Tracks the last value so the 12 s rewind below fires only on the false-to-true change. A
        // van already repaired at the start gets no rewind.
        var lastVanRepaired = vanIsRepaired;

        while (timePassed < TOTAL_GARAGESEQUENCE_DURATION)
        {
            yield return waiter;

            if (!lastVanRepaired && vanIsRepaired)
            {
                timePassed -= 12f;
                // The barge marker is shifted by the same amount so the current barge gap is kept.
                lastTimeBarged -= 12f;
                Debug.Log($"van tamir edildi!, yeni timePassed: {timePassed}");
            }

            lastVanRepaired = vanIsRepaired;

            // After a win, time advances in real time: from 95 it reaches 108 in about 38 ticks of
            // 0.35 s. Otherwise ChaosValue_1_2 scales it: at 1.5 each tick adds 0.525, ending in
            // about 72 s.
            timePassed += 0.35f * (weWon ? 1f : WorldServer.ChaosValue_1_2);

            if (timePassed - lastTimeBarged >= nextTimeToBarge)
            {
                lastTimeBarged = timePassed;
                var normalized = timePassed / TOTAL_GARAGESEQUENCE_DURATION;
                // The random spread shrinks as progress rises, and the curve then divides the gap.
                // At progress 0.5 with a random value of 0.6, the lerp gives 2.9; a curve value of
                // 2 makes the next barge 1.45 s later.
                nextTimeToBarge = UnityEngine.Mathf.Lerp(2f, 5f, UnityEngine.Random.value * (1f - normalized)) / GetGarageDoorFrequency(normalized);
                GarageDoorBargeRpc();
            }
        }

        GarageSequenceEndedRpc();

        // Runs on the server after every client got the end RPC.
        if (!weWon) { garageLoseCinematic.Activate(); }
    }

    private bool vanIsRepaired;

    public void WinGarageSequence()
    {
        // Objectives complete on whichever peer calls this, before the server check.
        StaticInstance<ObjectiveManager>.Instance.CompleteAllObjectives();

        if (!NetworkServer.active) { return; }

        if (garageRoutine != null)
            StopCoroutine(garageRoutine);

        // Restarting at 95 leaves about 13 s, enough to cover the 15 s win routine's early steps
        // while barges continue.
        garageRoutine = GarageSequence(95f);
        StartCoroutine(garageRoutine);
    }

    public void OnVanCompleted()
    {
        vanIsRepaired = true;
    }

    // skinwalker events
    private static readonly Action<PlayerController>[] SKINWALKER_ACTIONS = new Action<PlayerController>[]{
        SpawnAndConfuseTheHeckOutOfPlayer,
        SpawnAndTurnAroundThePlayerAndThenDisappear,
        TwerkLine
    };

    private static void PlayerSync_OnAnyPlayerBecomeAlone(PlayerController ply)
    {
        if (UnityEngine.Random.value < 0.99f) { return; }

        // Roughly a 1% chance per event. The 15 s delay is followed by rechecks that the player is
        // still targetable and not safe, and that the shared cooldown has expired.
        TryUtils.InvokeIn(ZT, 15f, () =>
        {
            if (!EntityUtils.IsTargettablePlayer(ply) || ((ITelvivanCharacter)ply).IsSafe || randomSkinwalkerEventCooldown.InCooldown()) { return; }
            // The cooldown is set before the action runs, blocking a second prank for 50 s at a
            // chaos value of 1.
            randomSkinwalkerEventCooldown.SetCooldown(50f * WorldServer.ChaosValue_1_025);
            // Each action is equally likely.
            SKINWALKER_ACTIONS[UnityEngine.Random.Range(0, SKINWALKER_ACTIONS.Length)](ply);
        });
    }

    public static void SpawnAndConfuseTheHeckOutOfPlayer(PlayerController ply)
    {
        for (int i = 0; i < 15; i++)
        {
            // Each of the 15 skinwalkers asks for its own random vent, so they can emerge from
            // different places.
            StaticInstance<VentManager>.Instance.GetVentRandom(out var vent);
            var skinwalker = SpawnManager.SpawnSkinwalkerFriendly(vent.pos, vent.rot.eulerAngles.y);
            skinwalker.NoTargetting = true;
            skinwalker.TargetPlayer = ply;
            skinwalker.SetLifetime(30f * WorldServer.ChaosValue_1_2);
        }
    }

    public class RotateAroundPlayerForNoReason : SkinwalkerBase.RandomInputBehaviour
    {
        public RotateAroundPlayerForNoReason(PlayerController player, SkinwalkerBase skinwalker, float offset){
            this.player = player;
            this.skinwalker = skinwalker;
            this.offset = offset;
        }

        readonly PlayerController player;
        readonly SkinwalkerBase skinwalker;
        readonly float offset;

        public override bool Update(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            // The orbit angle grows 80 degrees per second from this skinwalker's offset.
            float targetYaw = offset + timePassed * 80f;

            if (MathUtils.NormalizeAngle(targetYaw) < 30f)
            {
                input.jump = true;
            }

            // Adding the player's horizontal velocity leads the target ahead of a moving player.
            // The point sits 3 units out along the orbit angle.
            skinwalker.SetTargetPosition(player.Position + player.data.velocityXZ + MathUtils.Direction(targetYaw) * 3f);
            // Faces the reverse of the orbit direction, back toward the player.
            skinwalker.data.yaw = MathUtils.NormalizeAngle(targetYaw + 180f);

            return false;
        }
    }

    public static void SpawnAndTurnAroundThePlayerAndThenDisappear(PlayerController ply)
    {
        StaticInstance<VentManager>.Instance.GetVentClosestToPosition(ply.Position, false, out var vent);
        var offset = vent.rot.eulerAngles.y;

        for (int i = 0; i < 4; i++)
        {
            var skinwalker = SpawnManager.SpawnSkinwalkerBrainless(vent.pos, offset);
            skinwalker.NoTargetting = true;

            // Offsets of 0, 90, 180 and 270 space the four skinwalkers evenly around the circle.
            var behaviour = new RotateAroundPlayerForNoReason(ply, skinwalker, i * 90f);
            skinwalker.DontGoToPlayer = true;
            // Scales each stopping distance by a random factor from 1 to 2.
            skinwalker.stoppingDistance *= UnityEngine.Random.value + 1f;
            skinwalker.UsesCustomBehaviour = true;
            skinwalker.SetCustomBehaviour(behaviour);
            skinwalker.SetLifetime(24f * WorldServer.ChaosValue_1_2);
        }
    }

    public static void TwerkLine(PlayerController ply)
    {
        StaticInstance<VentManager>.Instance.GetVentClosestToPosition(ply.Position, false, out var vent);
        float offset = vent.rot.eulerAngles.y;

        Vector3 forwardOffsetPos;
        if (Physics.Raycast(ply.Position + new Vector3(0f, 0.5f, 0f), ply.Forward, out var hit, 3f, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {
            // The 0.5 lift used for the cast is removed again, so the offset is measured from the
            // player's own position.
            forwardOffsetPos = hit.point - ply.Position - new Vector3(0f, 0.5f, 0f);
        }
        else
        {
            forwardOffsetPos = ply.Forward * 3f;
        }

        var rightDir = MathUtils.Direction(ply.data.yaw - 90f);
        var center = ply.Position + forwardOffsetPos;

        Vector3 from, to;
        // Casts out to 4.5 units on each side of the center along the axis perpendicular to the
        // player's yaw. A wall hit ends the line early.
        if (Physics.Raycast(center + new Vector3(0f, 0.5f, 0f), -rightDir, out hit, 4.5f, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {
            from = hit.point - new Vector3(0f, 0.5f, 0f);
        }
        else
        {
            from = center - rightDir * 4.5f;
        }
        if (Physics.Raycast(center + new Vector3(0f, 0.5f, 0f), rightDir, out hit, 4.5f, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {
            to = hit.point - new Vector3(0f, 0.5f, 0f);
        }
        else
        {
            to = center + rightDir * 4.5f;
        }

        // One skinwalker per 1.1 units of line, rounded up: a 9-unit line gives 9.
        var empireSize = Mathf.CeilToInt(Vector3.Distance(from, to) / 1.1f);

        var yaw = ply.data.yaw; // to be used in the emoting

        for (int i = 0; i < empireSize; i++)
        {
            var posToGo = Vector3.Lerp(from, to, (float)i / (empireSize - 1));

            // Each slot is snapped to the navmesh within 15 units; an unmatched slot keeps its raw
            // point.
            if (NavMesh.SamplePosition(posToGo, out var hit2, 15f, NavMeshQueryFilterManager.HumanoidFilter))
            {
                posToGo = hit2.position;
            }

            // All of them spawn at the nearest vent and walk to their slots before emoting.
            var skinwalker = SpawnManager.SpawnSkinwalkerBrainless(vent.pos, offset);
            skinwalker.SetLifetime(60f * WorldServer.ChaosValue_1_2);
            skinwalker.SetTargetPosition(posToGo);
            skinwalker.NoTargetting = true;
            skinwalker.UsesCustomBehaviour = true;
            skinwalker.SetCustomBehaviour(new EmoteRitual.SkinwalkerCustomBehaviourGoAndEmote(posToGo, yaw, 1));
        }
    }

    public override bool CanGoToBackrooms()
    {
        if (StaticInstanceNetworked<FloorManager>.Instance != null)
        {
            // Floor 2 hosts the garage sequence, so backrooms access is refused there. The base
            // rule applies only when no FloorManager exists.
            return StaticInstanceNetworked<FloorManager>.Instance.CurrentFloor != 2;
        }

        return base.CanGoToBackrooms();
    }
}
