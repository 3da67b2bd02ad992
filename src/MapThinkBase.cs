/*
 * Runs a map's server-side logic on a fixed-rate coroutine. OnStartServer lets the subclass
 * prepare, then starts Think. Each tick, Think counts down the skinwalker cooldown, may spawn a
 * friendly skinwalker at a vent, and then runs the subclass's MapThink to completion. MapWinGame
 * stops this loop and notifies registered enders and subscribers.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Random = UnityEngine.Random;

public abstract class MapThinkBase : StaticInstanceNetworked<MapThinkBase>
{
    public static readonly HashSet<IGameEnd> OnGameEnds = new();
    public static event Action OnMapWin;

    public static HashSet<SkinwalkerBase> activeSkinwalkers;
    protected virtual int MaxSkinwalkers { get; set; } = 2;

    public float skinwalkerSpawnCooldown = 0;

    protected IEnumerator thinkRoutine;
    protected IEnumerator think2Routine;

    private WaitForSeconds waiter;

    public abstract int MaxCollectibles { get; }
    public abstract float ThinkRate { get; }

    protected abstract void StartServer();

    public override void OnStartServer()
    {
        base.OnStartServer();

        activeSkinwalkers = new();
        StartServer();
        // The waiter is built after StartServer, using the ThinkRate in effect at that point.
        waiter = new WaitForSeconds(ThinkRate);
        thinkRoutine = Think();
        StartCoroutine(thinkRoutine);
    }

    protected abstract IEnumerator MapThink(float deltaTime);

    public virtual bool CanSpawnSkinwalkerByPlushie()
    {
        return !MultiplayerNetworkManager.MapIsEnding;
    }

    private IEnumerator Think()
    {
        while (true)
        {
            yield return waiter;
            // The cooldown falls faster with chaos. For example, with ThinkRate 1 and a chaos
            // value of 5, a cooldown of 120 runs out after 24 ticks. It starts at 0, so a spawn is
            // allowed on the first tick.
            skinwalkerSpawnCooldown -= ThinkRate * WorldServer.ChaosValue_1_10;

            if (StaticInstance<VentManager>.Instance != null
                && activeSkinwalkers.Count < MaxSkinwalkers
                && PlayerSync.Groups.Count > 0 && skinwalkerSpawnCooldown <= 0)
            {
                FriendsGroup group = PlayerSync.Groups[UnityEngine.Random.Range(0, PlayerSync.Groups.Count)];
                // The skinwalker spawns at the vent furthest from the centre of one randomly
                // chosen group, lives for 90–180 s, and restarts the cooldown.
                if (StaticInstance<VentManager>.Instance.GetVentFurthestFromPosition(group.Center, true, out var ventPos))
                {
                    FriendlySkinwalker skinwalker = SpawnManager.SpawnSkinwalkerFriendly(in ventPos.pos, ventPos.rot.eulerAngles.y);
                    skinwalker.SetLifetime(Random.Range(90f, 180f));
                    activeSkinwalkers.Add(skinwalker);
                    SetSkinwalkerCooldown();
                }
            }

            think2Routine = MapThink(ThinkRate);
            // Think waits for MapThink to finish, so a tick takes ThinkRate plus however long
            // MapThink runs.
            yield return StartCoroutine(think2Routine);
        }
    }

    protected virtual (float min, float max) GetSkinwalkerSpawnRanges()
    {
        return (120f, 240f);
    }

    private void SetSkinwalkerCooldown()
    {
        var (min, max) = GetSkinwalkerSpawnRanges();
        skinwalkerSpawnCooldown = UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// Sets the global ending flag before notifying enders. The set is then cleared, so a
    /// registration gets only one notification.
    /// </summary>
    protected void MapWinGame()
    {
        MultiplayerNetworkManager.MapIsEnding = true;

        foreach (var ender in OnGameEnds)
        {
            ender.OnGameIsGonnaEnd();
        }

        if (thinkRoutine != null)
            StopCoroutine(thinkRoutine);
        if (think2Routine != null)
            StopCoroutine(think2Routine);
        OnGameEnds.Clear();
        OnMapWin?.Invoke();
    }

    public virtual bool CanGoToBackrooms()
    {
        return true;
    }

    /// <summary>
    /// Stops the interaction and any pending delayed event before the video, then hides the player;
    /// the subtitle dispenser is optional.
    /// </summary>
    public static void ShutOffRetroTelevision(VideoPlayer retroTvPlayer, SubtitleDispenser retroTvDispenser, InteractHoldOnce retroTvInteract, DelayUnityEvent retroTvDelay)
    {
        retroTvInteract.ForceDeactivate();
        retroTvDelay.StopAllCoroutines();
        if (retroTvDispenser != null)
        {
            retroTvDispenser.StopDispensing();
        }
        retroTvPlayer.Stop();
        retroTvPlayer.gameObject.SetActive(false);
    }
}
