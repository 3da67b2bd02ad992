/*
 * Spawns client-side effects around the local player: ragdolls, silhouettes, noises, eyes on
 * surfaces, UI flashes, ManSlender instances and hidden teammates, each paced by a curve over that
 * player's sanity. Once a player controller is reported, Lifetime ticks every half second, checks
 * whether effects are allowed, sets a global shader value and runs one handler per effect. Each
 * handler turns its curve into a frequency; at zero or less it clears its effect. Otherwise it
 * adds scaled time to its timer and spawns once the timer passes a random threshold divided by
 * that frequency. Scene changes, disabling and game end tear everything down.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Mirror;
using Random = UnityEngine.Random;

public class SanityInteractions : MonoBehaviour, IGameEnd
{
    [SerializeField] private float ragdollMinInterval = 5;
    [SerializeField] private float ragdollMaxInterval = 15;
    [HeaderAttribute("Fake Dead Ragdolls")]
    [SerializeField] private AnimationCurve ragdollFrequencyOverSanity;
    [SerializeField] private GameObject ragdoll;

    [Space]
    [HeaderAttribute("Silhouettes")]
    [SerializeField] private float silhouetteMinInterval = 5;
    [SerializeField] private float silhouetteMaxInterval = 15;
    [SerializeField] private Silhouette silhouettePrefab;
    [SerializeField] private AnimationCurve silhouetteFrequencyOverSanity;
    [SerializeField] private int maxAmountOfSilhouettes;
    /// <summary>
    /// Static, so the set is shared by every instance and outlives scene loads; its count is
    /// checked against maxAmountOfSilhouettes before each spawn.
    /// </summary>
    public static readonly HashSet<Silhouette> activeSilhouettes = new HashSet<Silhouette>();

    [Space]
    [HeaderAttribute("Random Noises")]
    [SerializeField] private float randomNoiseMinInterval = 5;
    [SerializeField] private float randomNoiseMaxInterval = 15;
    [SerializeField] private AudioClipMultiple randomNoises;
    [SerializeField] private AnimationCurve randomNoiseFrequencyOverSanity;
    [SerializeField] private float randomNoiseXZMultMin = 5;
    [SerializeField] private float randomNoiseXZMultMax = 15;
    [SerializeField] private float randomNoiseYMult = 0.5f;

    [Space]
    [HeaderAttribute("Random Eyes")]
    [SerializeField] private float randomEyeMinInterval = 5;
    [SerializeField] private float randomEyeMaxInterval = 15;
    [SerializeField] private Eye randomEyePrefab;
    [SerializeField] private AnimationCurve randomEyeFrequencyOverSanity;
    [SerializeField] private int randomEyeMax = 15;
    /// <summary>
    /// Shared static set whose count caps eye spawns at randomEyeMax.
    /// </summary>
    public static readonly HashSet<Eye> activeEyes = new HashSet<Eye>();

    [Space]
    [HeaderAttribute("Random UI Elements")]
    [SerializeField] private float randomUIMinInterval = 5;
    [SerializeField] private float randomUIMaxInterval = 15;
    [SerializeField] private AnimationCurve randomUIFrequencyOverSanity;

    [Space]
    [HeaderAttribute("ManSlender")]
    [SerializeField] private float manSlenderMinInterval = 5;
    [SerializeField] private float manSlenderMaxInterval = 15;
    [SerializeField] private ManSlender manSlenderPrefab;
    [SerializeField] private ManSlenderOnBoat manSlenderOnBoat;
    [SerializeField] private AnimationCurve manSlenderFrequencyOverSanity;

    [Space]
    [HeaderAttribute("Disappearances")]
    [SerializeField] private AnimationCurve disappearanceChanceOverSanity;

    private static readonly int HASH_INSANITY = Shader.PropertyToID("_Insanity");

    private PlayerController client;

    /// <summary>
    /// Timers hold scaled time, not seconds: each tick adds 0.5 times the chaos value, so they can
    /// run faster or slower than the clock.
    /// </summary>
    [Space][SerializeField] private float ragdollTimer;
    [SerializeField] private float silhouetteTimer;
    [SerializeField] private float randomNoiseTimer;
    [SerializeField] private float randomEyeTimer;
    [SerializeField] private float randomUITimer;
    [SerializeField] private float manSlenderTimer;

    [Space]
    [SerializeField] private float nextRagdollTime;
    [SerializeField] private float nextSilhouetteTime;
    [SerializeField] private float nextRandomNoiseTime;
    [SerializeField] private float nextRandomEyeTime;
    [SerializeField] private float nextRandomUITime;
    [SerializeField] private float nextManSlenderTime;

    private GameObject currentRagdoll;

    private IManSlender activeManSlender;

    /// <summary>
    /// Kept as the enumerator so StopCoroutine can halt the same instance that StartCoroutine was
    /// given.
    /// </summary>
    private System.Collections.IEnumerator lifetimeRoutine;

    private void Awake()
    {
        // The first thresholds use the raw intervals; later ones are divided by the frequency.
        nextRagdollTime = UnityEngine.Random.Range(ragdollMinInterval, ragdollMaxInterval);
        nextSilhouetteTime = UnityEngine.Random.Range(silhouetteMinInterval, silhouetteMaxInterval);
        nextRandomNoiseTime = UnityEngine.Random.Range(randomNoiseMinInterval, randomNoiseMaxInterval);
        nextRandomEyeTime = UnityEngine.Random.Range(randomEyeMinInterval, randomEyeMaxInterval);
        nextRandomUITime = UnityEngine.Random.Range(randomUIMinInterval, randomUIMaxInterval);
        nextManSlenderTime = UnityEngine.Random.Range(manSlenderMinInterval, manSlenderMaxInterval);

        SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
        // Setting enabled to false in Awake keeps OnEnable from running, so no client subscription
        // is made while the InGame scene is active.
        enabled = SceneManager.GetActiveScene().name != "InGame";

        MapThinkBase.OnGameEnds.Add(this);
    }
    private void OnDestroy()
    {
        MapThinkBase.OnGameEnds.Remove(this);
        SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
    }
    private void SceneManager_activeSceneChanged(Scene a, Scene active)
    {
        // Effects from the old scene are cleared and their timers reset before the enable state is
        // recomputed for the new scene.
        DeleteAllSanityInteractions(true);
        if(lifetimeRoutine != null)
        {
            StopCoroutine(lifetimeRoutine);
        }

        enabled = active.name != "InGame";
    }
    private void OnEnable()
    {
        PlayerController.OnPlayerClientSet.SubscribeToEvent(OnClientSet);
    }
    private void OnDisable()
    {
        PlayerController.OnPlayerClientSet.UnsubscribeToEvent(OnClientSet);

        // Disabling also removes every spawned effect and zeroes all six timers.
        DeleteAllSanityInteractions(true);
    }
    private void OnClientSet(PlayerController controller)
    {
        client = controller;

        lifetimeRoutine = Lifetime();
        StartCoroutine(lifetimeRoutine);
    }

    private IEnumerator Lifetime()
    {
        while (true)
        {
            // Every half second the timers advance by half a second times the chaos value, so all
            // effects speed up together in real time.
            float deltaTime = 0.5f * WorldServer.ChaosValue_1_5;
            yield return new WaitForSeconds(0.5f);
            // Once the controller is gone, the run ends; a later OnClientSet starts a new one.
            if (client == null) { yield break; }

            // An untargettable player loses all effects with timers reset, and continue skips
            // spawning for this tick.
            if (!EntityUtils.IsTargettableRuleSanityInteractionsDefault(client))
            {
                DeleteAllSanityInteractions(true);
                continue;
            }

            // Safe-flagged or small players lose the effects but keep their timers, so progress
            // toward the next spawn survives.
            if (((ITelvivanCharacter)client).HasSafeFlagAny(SafeFlags.NoInsanityStuff) || client.data.isSmall)
            {
                DeleteAllSanityInteractions(false);
                continue;
            }

            // Sanity is scaled by 0.01, so a sanity of 40 gives 0.4, the input for every frequency
            // curve.
            float sanityNormalized = client.Syncer.Sanity * 0.01f;

            // The shader gets a fifth of that value: 0.4 becomes 0.08.
            Shader.SetGlobalFloat(HASH_INSANITY, sanityNormalized * 0.2f);

            HandleRagdolls(in sanityNormalized, in deltaTime);
            HandleSilhouettes(in sanityNormalized, in deltaTime);
            HandleRandomNoises(in sanityNormalized, in deltaTime);
            HandleRandomEyes(in sanityNormalized, in deltaTime);
            // UI flashes get a second chaos multiplier on top of the shared tick.
            float uiDeltaTime = deltaTime * WorldServer.ChaosValue_1_05;
            HandleRandomUIElements(in sanityNormalized, in uiDeltaTime);
            HandleManSlender(in sanityNormalized, in deltaTime);
            HandleDisappearences(in sanityNormalized, in deltaTime);
        }
    }
    #region Ragdolls
    private void HandleRagdolls(in float sanityNormalized, in float deltaTime)
    {
        float frequency = ragdollFrequencyOverSanity.Evaluate(sanityNormalized);
        if (frequency <= 0)
        {
            DeleteRandomRagdoll(false);
            return;
        }

        // Only one ragdoll exists at a time, and its timer is held while it does; once it is
        // destroyed, the Unity null check lets timing resume.
        if (currentRagdoll != null) { return; }

        ragdollTimer += deltaTime;

        if (ragdollTimer >= nextRagdollTime)
        {
            SpawnRagdoll(frequency);
        }
    }
    private void SpawnRagdoll(float frequency)
    {
        Vector3 pos = client.HeadHeight(0.5f);
        // Turns the facing 90 to 180 degrees left or right, so the ragdoll appears beside or
        // behind the player.
        Vector3 dir = Quaternion.Euler(0, (Random.value > 0.5f ? 1 : -1) * Random.Range(90f, 180f), 0) * client.Forward;

        Vector3 spawnPos;
        if (Physics.Raycast(pos, dir, out RaycastHit ragdollHit, 5, (int)LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
        {
            // Placed three quarters of the way to the wall at head height; e.g. a hit 4 units away
            // gives a spot 3 units away.
            spawnPos = Vector3.Lerp(pos, ragdollHit.point, 0.75f).AsOfY(pos.y);
        }
        else
        {
            // With no hit within 5 units it uses 3.75, the same three quarters of the ray length.
            spawnPos = pos + 3.75f * dir;
        }

        currentRagdoll = Instantiate(ragdoll, spawnPos, UnityEngine.Random.rotation);
        SoundManager.PlayClientside3DAudio(new Audio3DMessage(currentRagdoll.transform.position, AudioNetworkedClips.SanityRagdollSpawn, 1, 1, 24));

        ragdollTimer = 0;
        // E.g. an interval of 10 with a frequency of 2 gives a threshold of 5 scaled seconds.
        nextRagdollTime = UnityEngine.Random.Range(ragdollMinInterval, ragdollMaxInterval) / frequency;
    }
    #endregion
    #region Silhouettes
    private void HandleSilhouettes(in float sanityNormalized, in float deltaTime)
    {
        float frequency = silhouetteFrequencyOverSanity.Evaluate(sanityNormalized);
        if (frequency <= 0)
        {
            DeleteAllSilhouettes(false);
            return;
        }

        // With no PeekManager the timer does not advance, so no spawn is attempted.
        if (PeekManager.Instance == null) { return; }

        silhouetteTimer += deltaTime;

        if (silhouetteTimer >= nextSilhouetteTime)
        {
            SpawnSilhouette(frequency);
        }
    }
    private void SpawnSilhouette(float frequency)
    {
        // Spawning fails when the cap is reached or no peek point is found; the current
        // silhouettes' peek points are passed into the search.
        if (activeSilhouettes.Count >= maxAmountOfSilhouettes
            || !PeekManager.Instance.CalculatePeekPoint(
                client.Position,
                client.data.yaw,
                11,
                50,
                out PeekManager.PeekPoint? silPeekPoint,
                0,
                activeSilhouettes.Select(x => x.PeekPoint)
                ))
        {
            // Pulling the timer back by 3 delays the retry; at 0.5 per tick that is six ticks if
            // the threshold had just been crossed.
            silhouetteTimer -= 3;
            return;
        }

        Silhouette sil = Instantiate(silhouettePrefab);
        sil.Initialize(silPeekPoint.Value);

        activeSilhouettes.Add(sil);

        silhouetteTimer = 0;
        nextSilhouetteTime = UnityEngine.Random.Range(silhouetteMinInterval, silhouetteMaxInterval) / frequency;
    }
    #endregion
    #region RandomNoises
    private void HandleRandomNoises(in float sanityNormalized, in float deltaTime)
    {
        float frequency = randomNoiseFrequencyOverSanity.Evaluate(sanityNormalized);
        // Noises leave nothing behind, so a zero frequency only halts the timer and nothing is
        // deleted.
        if (frequency <= 0)
        {
            return;
        }

        randomNoiseTimer += deltaTime;

        if (randomNoiseTimer >= nextRandomNoiseTime)
        {
            SpawnRandomNoise(frequency);
        }
    }
    private void SpawnRandomNoise(float frequency)
    {
        // A random horizontal direction is scaled to 5 to 15 units with the default multipliers,
        // plus a small vertical offset, and the sound plays at the player's position plus that
        // offset.
        Vector3 dir = MathUtils.Direction(Random.Range(0, 360)) * Random.Range(randomNoiseXZMultMin, randomNoiseXZMultMax);
        dir.y = Random.Range(-randomNoiseYMult, randomNoiseYMult);

        AudioPooling.UseVfx().PlaySound(client.Position + dir, randomNoises.GetClip(), 1, Random.Range(0.5f, 1.5f), 24, true);

        randomNoiseTimer = 0;
        nextRandomNoiseTime = UnityEngine.Random.Range(randomNoiseMinInterval, randomNoiseMaxInterval) / frequency;
    }
    #endregion
    #region RandomEyes
    private void HandleRandomEyes(in float sanityNormalized, in float deltaTime)
    {
        float frequency = randomEyeFrequencyOverSanity.Evaluate(sanityNormalized);
        if (frequency <= 0)
        {
            DeleteAllEyes(false);
            return;
        }

        randomEyeTimer += deltaTime;

        if (randomEyeTimer >= nextRandomEyeTime)
        {
            SpawnRandomEye(frequency);
        }
    }
    private void SpawnRandomEye(float frequency)
    {
        // Blends a random rotation 30 to 60 percent toward the view direction, so eyes lean toward
        // where the player looks; halving y then flattens the direction.
        Vector3 dir = Quaternion.Slerp(Random.rotation, Quaternion.LookRotation(client.GetRay().direction), Random.Range(0.3f, 0.6f)) * Vector3.forward;
        dir.y *= 0.5f;

        // An eye needs a free slot under randomEyeMax and a surface hit between 5 and 15 units
        // away; otherwise the timer is pulled back by 3 for a later retry.
        if (activeEyes.Count >= randomEyeMax || !Physics.SphereCast(client.DefaultHeadHeight, 0.3f, dir, out RaycastHit hit, 15, (int)LayerManager.GroundLayer, QueryTriggerInteraction.Ignore) || hit.distance < 5)
        {
            randomEyeTimer -= 3;
            return;
        }

        // Set 0.05 units off the surface and turned along its normal; FakeParent ties it to the
        // hit object.
        Eye eye = Instantiate(randomEyePrefab, hit.point + hit.normal * 0.05f, Quaternion.LookRotation(hit.normal));
        eye.GetComponent<FakeParent>().SetParent(hit.transform, false);

        activeEyes.Add(eye);

        randomEyeTimer = 0;
        nextRandomEyeTime = UnityEngine.Random.Range(randomEyeMinInterval, randomEyeMaxInterval) / frequency;
    }
    #endregion
    #region RandomUIElements
    private void HandleRandomUIElements(in float sanityNormalized, in float deltaTime)
    {
        // UI flashes have no spawned object to track, so the timer and threshold are reset here
        // inline.
        float frequency = randomUIFrequencyOverSanity.Evaluate(sanityNormalized);
        if (frequency <= 0)
        {
            return;
        }

        randomUITimer += deltaTime;

        if (randomUITimer >= nextRandomUITime)
        {
            randomUITimer = 0f;
            InGameUI.Instance.ShowInsanityObject();
            nextRandomUITime = UnityEngine.Random.Range(randomUIMinInterval, randomUIMaxInterval) / frequency;
        }
    }
    #endregion
    #region ManSlender
    private void HandleManSlender(in float sanityNormalized, in float deltaTime)
    {
        float frequency = manSlenderFrequencyOverSanity.Evaluate(sanityNormalized);
        if (frequency <= 0)
        {
            DeleteManSlender(false);
            return;
        }

        // As with ragdolls, only one instance exists at a time, and its timer is held while it
        // does.
        if (activeManSlender != null) { return; }

        manSlenderTimer += deltaTime;

        if (manSlenderTimer >= nextManSlenderTime)
        {
            // The boat variant needs SeagateThink.ST, the OnBoat flag and a boat; otherwise the
            // ground variant is used.
            if (SeagateThink.ST != null && ((ITelvivanCharacter)client).HasSafeFlagAny(SafeFlags.OnBoat) && client.MyBoat != null)
            {
                Vector3 dir = MathUtils.Direction(Random.Range(0f, 360f));

                // Placed 35 units out from the boat centre in a random direction, facing outward
                // along that direction turned a further 35 degrees.
                activeManSlender = Instantiate(manSlenderOnBoat, client.MyBoat.BoatCenter + dir * 35, Quaternion.LookRotation(dir) * Quaternion.Euler(0, 35, 0));
            }
            else
            {
                Vector3 manSpawnCenter;
                // A room point from RoomManager is tried first; with no manager or no point, the
                // fallback casts up to 50 units beside or behind the player.
                if (RoomManager.Instance == null
                || !RoomManager.Instance.CalculateRoomPoint(client.Position, client.data.yaw, 5f, 50f, out manSpawnCenter, 45))
                {
                    Vector3 pos = client.HeadHeight(0.5f);
                    Vector3 dir = Quaternion.Euler(0, (Random.value > 0.5f ? 1 : -1) * Random.Range(90f, 180f), 0) * client.Forward;
                    if (Physics.Raycast(pos, dir, out RaycastHit hit, 50, (int)LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
                    {
                        manSpawnCenter = Vector3.Lerp(pos, hit.point, 0.75f).AsOfY(pos.y);
                    }
                    else
                    {
                        // 37.5 is three quarters of the 50-unit cast, matching the placement used
                        // when a wall is hit.
                        manSpawnCenter = pos + 37.5f * dir;
                    }
                }

                // Spots within 4 units horizontally (16 squared) or with no ground within 80 units
                // below are rejected; returning before the timer reset retries on the next tick.
                if (((manSpawnCenter - client.Position).WithoutYAxisSqrMgntd() < 4 * 4)
                    || !Physics.Raycast(manSpawnCenter, Vector3.down, out RaycastHit spawnHit, 80, (int)LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
                {
                    return;
                }

                // Snapped down to the height of the ground found below the chosen point.
                manSpawnCenter.y = spawnHit.point.y;

                activeManSlender = Instantiate(manSlenderPrefab, manSpawnCenter, Quaternion.identity);
            }

            manSlenderTimer = 0;

            activeManSlender.Initialize();
            nextManSlenderTime = Random.Range(manSlenderMinInterval, manSlenderMaxInterval) / frequency;
        }
    }
    #endregion
    #region Disappearances
    private float lastDisappearanceEval;
    private void HandleDisappearences(in float sanityNormalized, in float deltaTime)
    {
        Ray ray = client.GetRay();

        // The curve value is a per-tick probability: e.g. 0.1 lets roughly one tick in ten reach
        // the player loop.
        float eval = disappearanceChanceOverSanity.Evaluate(sanityNormalized);
        // When the chance falls to zero from a nonzero value, every player is shown again.
        if(eval == 0 && lastDisappearanceEval != 0)
        {
            foreach (var player in PlayerController.AllPlayers)
            {
                player.SetSanityDisappearance(false);
            }
        }
        lastDisappearanceEval = eval;

        if (Random.value > eval) { return; }

        foreach (var p in PlayerController.AllPlayers)
        {
            if (p == client) continue;
            if (p.IsNotTargettable) continue;
            if (p.DisappearedOnClient) continue;
            if (p.disappearCooldown.InCooldown()) continue;

            // Here visibility is refreshed only on ticks that pass the roll, so the earlier value
            // may be several ticks old.
            bool beforeVisible = p.CanBeSeenByClient;

            Vector3 playerPos = p.DefaultHeadHeight;
            p.CanBeSeenByClient = EntityUtils.HasLineOfSightToPosition(ray, playerPos, 45, 60, -1, false);

            Vector3 dif = (playerPos - ray.origin);
            // A disappearance happens only on the change from visible to hidden while the player
            // lies within 45 degrees of the view direction.
            if (beforeVisible
                && !p.CanBeSeenByClient
                && Vector3.Angle(ray.direction, dif.normalized) < 45//ensure cant play in areas we just dont know for example behind us or something kind of useless
                )
            {
                SoundManager.PlayClientside3DAudio(new Audio3DMessage(playerPos, AudioNetworkedClips.SanityDisappear, 1, 1, 24));
                p.SetSanityDisappearance(true);
                // A ragdoll with random yaw is spawned where the vanished player stands, and its
                // spawn sound plays there.
                SoundManager.PlayClientside3DAudio(new Audio3DMessage(Instantiate(ragdoll, p.Position, Quaternion.Euler(0,Random.Range(0f,360),0)).transform.position, AudioNetworkedClips.SanityRagdollSpawn, 1, 1, 24));
            }
        }
    }
    #endregion
    private void DeleteRandomRagdoll(bool resetTimer)
    {
        if (resetTimer) { ragdollTimer = 0; }
        Destroy(currentRagdoll);
    }
    private void DeleteAllSilhouettes(bool resetTimer)
    {
        if (resetTimer) { silhouetteTimer = 0; }
        foreach (var s in activeSilhouettes.ToArray())
        {
            Destroy(s.gameObject);
        }
    }
    private void DeleteAllEyes(bool resetTimer)
    {
        if (resetTimer) { randomEyeTimer = 0; }
        foreach (var e in activeEyes.ToArray())
        {
            Destroy(e.gameObject);
        }
    }
    private void DeleteManSlender(bool resetTimer)
    {
        if (resetTimer) { manSlenderTimer = 0; }
        // The GameObject check covers an instance that is already destroyed; clearing the
        // reference lets HandleManSlender spawn a new one.
        if (activeManSlender != null && activeManSlender.GameObject != null)
        {
            Destroy(activeManSlender.GameObject);
        }
        activeManSlender = null;
    }
    public void DeleteAllSanityInteractions(bool resetTimer)
    {
        DeleteRandomRagdoll(resetTimer);
        DeleteAllSilhouettes(resetTimer);
        DeleteAllEyes(resetTimer);
        DeleteManSlender(resetTimer);

        // Every player is unhidden, since this class keeps no list of which ones it hid.
        foreach (var p in PlayerController.AllPlayers)
        {
            p.SetSanityDisappearance(false);
        }

        // Noise and UI effects have nothing to delete, so only their timers are reset.
        if (resetTimer)
        {
            randomUITimer = 0;
            randomNoiseTimer = 0;
        }
    }

    public void OnGameIsGonnaEnd()
    {
        DeleteAllSanityInteractions(true);
        if(lifetimeRoutine != null)
        {
            StopCoroutine(lifetimeRoutine);
        }
        // Disabling also runs OnDisable, which unsubscribes from client changes and clears the
        // effects once more.
        enabled = false;
    }
}
