/*
 * Runs a multi-point emote ritual. The server tracks which characters are performing the required
 * emote inside each ritual point's bounds, and it learns of changes from GameData emote and
 * removal events and from player deaths. It mirrors those characters into SyncHashSets for clients
 * and sends per-point enter and leave RPCs. Once every point is occupied, the server picks one
 * real player at random and sends the point index and a random seed, so each client runs the
 * subclass's RitualLifetime coroutine with identical randomness. If a point empties mid-ritual,
 * every client cancels. When a real player joins a point, brainless skinwalkers are spawned or
 * ended so that points players cannot fill are taken by fillers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public abstract class EmoteRitual : NetworkBehaviour, IActivator
{
    [SerializeField]
    protected YozgatRitualPoint[] ritualPoints;

    [SerializeField]
    private int requiredEmoteIndex;

    [SerializeField]
    protected Transform ritualCenter;

    [SerializeField]
    private Transform skinwalkerSpawn;

    [Space]
    [SerializeField]
    private AudioClip ritualCancelledClip;
    [SerializeField]
    private AudioClip ritualEnterClip;
    [SerializeField]
    private AudioClip ritualExitClip;

    /// <summary>
    /// Server-only, with one set per ritual point in the same order as ritualPoints; the sets are
    /// created in OnStartServer.
    /// </summary>
    private HashSet<ITelvivanCharacter>[] charactersInPositionOnServer;
    /// <summary>
    /// Cached once at server start as the colliders' world-space boxes, so a collider that moves
    /// later is not followed.
    /// </summary>
    private Bounds[] ritualBounds;

    protected bool ritualInProgress;

    /// <summary>
    /// Maps each filler skinwalker to the index of the point it was sent to; rebalancing keeps
    /// these indices distinct.
    /// </summary>
    private Dictionary<SkinwalkerBrainless, int> spawnedSkinwalkers;

    /// <summary>
    /// Written only on the server; clients read the occupants through SyncedCharacters.
    /// </summary>
    protected readonly SyncHashSet<PlayerController> syncedPlayers = new SyncHashSet<PlayerController>();
    protected readonly SyncHashSet<SkinwalkerBase> syncedSkinwalkers = new SyncHashSet<SkinwalkerBase>();

    /// <summary>
    /// Yields every synced player first, then every synced skinwalker.
    /// </summary>
    public IEnumerable<ITelvivanCharacter> SyncedCharacters()
    {
        foreach (var c in syncedPlayers)
            yield return c;

        foreach (var i in syncedSkinwalkers)
            yield return i;
    }

    /// <summary>
    /// Server-only: the player picked in StartRitualOnServer. A cancel happens only while this is
    /// non-null.
    /// </summary>
    private PlayerController chosenOne;
    protected IEnumerator ritualRoutine;

    public bool IsActivated { get; private set; }
    public event System.Action OnActivate;

    public override void OnStartServer()
    {
        base.OnStartServer();

        var ritualPointCount = ritualPoints.Length;
        charactersInPositionOnServer = new HashSet<ITelvivanCharacter>[ritualPointCount];
        ritualBounds = new Bounds[ritualPointCount];
        for (var i = 0; i < ritualPointCount; i++)
        {
            charactersInPositionOnServer[i] = new HashSet<ITelvivanCharacter>();
            ritualBounds[i] = ritualPoints[i].Collider.bounds;
        }
        spawnedSkinwalkers = new Dictionary<SkinwalkerBrainless, int>();

        // Removal, death and stopping an emote all reach the same handler, so leaving a point in
        // any of these ways drops the character.
        GameData.OnCharacterRemoved += RemoveCharacterOnServer;
        PlayerController.OnPlayerDied += RemoveCharacterOnServer;
        GameData.OnStartedEmoting += OnStartedEmotingOnServer;
        GameData.OnStoppedEmoting += RemoveCharacterOnServer;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        GameData.OnCharacterRemoved -= RemoveCharacterOnServer;
        PlayerController.OnPlayerDied -= RemoveCharacterOnServer;
        GameData.OnStartedEmoting -= OnStartedEmotingOnServer;
        GameData.OnStoppedEmoting -= RemoveCharacterOnServer;
    }

    /// <summary>
    /// Removes the character from every point set that holds it and from the matching synced set,
    /// and tells clients when a point becomes empty. If a point is then empty during a ritual, it
    /// cancels on clients through CancelRitualRpc and resets the server flags.
    /// </summary>
    private void RemoveCharacterOnServer(ITelvivanCharacter character)
    {
        for (int i = 0, n = ritualBounds.Length; i < n; i++)
        {
            if (charactersInPositionOnServer[i].Remove(character))
            {
                if (character.IsRealPlayer)
                {
                    syncedPlayers.Remove(character as PlayerController);
                }
                else
                {
                    syncedSkinwalkers.Remove(character as SkinwalkerBase);
                }

                if (charactersInPositionOnServer[i].Count == 0)
                {
                    OnNoCharacterLeftRpc(i, ritualInProgress);
                }
            }
        }

        if (ritualInProgress && !CanRitualCommence() && chosenOne != null)
        {
            CancelRitualRpc(chosenOne);
            chosenOne = null;
            ritualInProgress = false;
        }
    }

    private void OnStartedEmotingOnServer(ITelvivanCharacter character, int emoteIndex)
    {
        // Starting any emote other than the required one counts as leaving the point.
        if (emoteIndex != requiredEmoteIndex)
        {
            RemoveCharacterOnServer(character);
            return;
        }

        for (int i = 0, n = ritualBounds.Length; i < n; i++)
        {
            if (ritualBounds[i].Contains(character.Position))
            {
                // Add returns false when the character is already on this point, so a repeated
                // emote neither resyncs nor replays the enter sound.
                if (!charactersInPositionOnServer[i].Add(character))
                    break;

                if (character.IsRealPlayer)
                {
                    syncedPlayers.Add(character as PlayerController);
                    // Only a real player joining triggers rebalancing of the filler skinwalkers.
                    UpdateSkinwalkersOnServer();
                }
                else
                {
                    syncedSkinwalkers.Add(character as SkinwalkerBase);
                }

                // A count of 1 means the point has just gone from empty to occupied.
                if (charactersInPositionOnServer[i].Count == 1)
                {
                    OnCharacterGotOnRpc(i, ritualInProgress);
                }
                break;
            }
        }


        if (ritualInProgress || !CanRitualCommence())
            return;

        StartRitualOnServer();
    }

    /// <summary>
    /// Collects the real players on all points and picks one at random. It returns false without
    /// starting when skinwalkers hold every occupied point.
    /// </summary>
    private bool StartRitualOnServer()
    {
        List<PlayerController> playerList = new List<PlayerController>();
        for (int i = 0, n = charactersInPositionOnServer.Length; i < n; i++)
        {
            foreach (var c in charactersInPositionOnServer[i])
            {
                if (c.IsRealPlayer)
                {
                    playerList.Add(c as PlayerController);
                }
            }
        }

        if (playerList.Count == 0)
        {
            return false;
        }

        ritualInProgress = true;
        chosenOne = playerList[Random.Range(0, playerList.Count)];

        // Finds the index of the first point set that contains the chosen player; clients use that
        // index.
        var chosenIndex = 0;
        foreach (var c in charactersInPositionOnServer)
        {
            if (c.Contains(chosenOne))
                break;

            chosenIndex++;
        }
        // All clients get the same seed, so each System.Random in RitualLifetime produces the same
        // sequence. The integer Random.Range excludes 1000, so the seed is between 0 and 999.
        StartRitualRpc(chosenIndex, chosenOne, Random.Range(0, 1000));

        return true;
    }

    /// <summary>
    /// Runs on each client that receives StartRitualRpc, with rng seeded identically on all of
    /// them.
    /// </summary>
    protected abstract IEnumerator RitualLifetime(int chosenIndex, PlayerController chosenOne, System.Random rng);

    [ClientRpc]
    private void StartRitualRpc(int chosenIndex, PlayerController chosenOne, int seed)
    {
        ritualRoutine = RitualLifetime(chosenIndex, chosenOne, new System.Random(seed));
        StartCoroutine(ritualRoutine);
    }

    [ClientRpc]
    private void CancelRitualRpc(PlayerController chosenOne)
    {
        // ritualRoutine is still null on a client that never received StartRitualRpc.
        if (ritualRoutine != null)
        {
            StopCoroutine(ritualRoutine);
        }
        AudioPooling.UseVfx().PlaySound(ritualCenter.position, ritualCancelledClip, 1f, 1f, 24f, true);

        OnRitualCancelled(chosenOne);
        RitualEndShared();
    }

    protected abstract void OnRitualCancelled(PlayerController chosenOne);

    /// <summary>
    /// The server part runs only where NetworkServer is active. It empties the point sets, ends
    /// every filler at the spawn point and clears both synced sets.
    /// </summary>
    protected virtual void RitualEndShared()
    {
        if (NetworkServer.active)
        {
            for (int i = 0, n = charactersInPositionOnServer.Length; i < n; i++)
            {
                charactersInPositionOnServer[i].Clear();
            }

            foreach (var s in spawnedSkinwalkers)
            {
                s.Key.SetCustomBehaviour(null);
                s.Key.EndLifetime(skinwalkerSpawn.position);
            }
            spawnedSkinwalkers.Clear();
            syncedSkinwalkers.Clear();
            syncedPlayers.Clear();
        }
    }

    /// <summary>
    /// Runs the shared cleanup, then marks the ritual as activated and notifies OnActivate
    /// listeners.
    /// </summary>
    protected void RitualComplete()
    {
        RitualEndShared();

        ritualInProgress = false;
        IsActivated = true;
        OnActivate?.Invoke();
    }    

    [ClientRpc]
    private void OnCharacterGotOnRpc(int pointIndex, bool ritualInProgress)
    {
        // The enter sound plays only when the point's OnCharacterGotOn returns true and no ritual
        // is running.
        if (ritualPoints[pointIndex].OnCharacterGotOn())
        {
            if (!ritualInProgress)
            {
                AudioPooling.UseVfx().PlaySound(ritualPoints[pointIndex].transform.position, ritualEnterClip, 1f,
                    Random.Range(0.9f, 1.1f), 24f, true);
            }
        }
    }

    [ClientRpc]
    private void OnNoCharacterLeftRpc(int pointIndex, bool ritualInProgress)
    {
        // The same rule applies to the exit sound, using OnNoCharacterLeft.
        if (ritualPoints[pointIndex].OnNoCharacterLeft())
        {
            if (!ritualInProgress)
            {
                AudioPooling.UseVfx().PlaySound(ritualPoints[pointIndex].transform.position, ritualExitClip, 1f,
                    Random.Range(0.9f, 1.1f), 24f, true);
            }
        }
    }

    /// <summary>
    /// Returns true only when every point holds at least one character. With zero points it also
    /// returns true.
    /// </summary>
    private bool CanRitualCommence()
    {
        for (int i = 0, n = charactersInPositionOnServer.Length; i < n; i++)
        {
            if (charactersInPositionOnServer[i].Count == 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Updates the number  of skinwalkers depending on the number of players,
    /// skinwalkers spawn for the points where there are no players.
    /// </summary>
    private void UpdateSkinwalkersOnServer()
    {
        // Fillers equal points minus targettable players. Example: 4 points and 2 players give 2
        // fillers; if 3 are spawned, one is ended. A negative result ends every filler, because
        // Take caps at the current count.
        int playerCount = EntityUtils.TargettablePlayers().Count();
        var totalRitualPoints = ritualPoints.Length;
        var skinwalkerCount = totalRitualPoints - playerCount;
        var currentCount = spawnedSkinwalkers.Count;

        if (currentCount > skinwalkerCount)
        {
            var depawnCount = currentCount - skinwalkerCount;

            foreach (var kv in spawnedSkinwalkers.Take(depawnCount).ToList())
            {
                var k = kv.Key;
                k.SetCustomBehaviour(null);
                k.EndLifetime(skinwalkerSpawn.position);
                spawnedSkinwalkers.Remove(k);
            }
        }

        if (skinwalkerCount <= 0)
            return;

        // Points already assigned to a filler are skipped, so two fillers never target the same
        // point.
        var occupiedIndexes = new HashSet<int>(spawnedSkinwalkers.Values);

        for (int i = currentCount; i < skinwalkerCount; i++)
        {
            int selectedRitualIndex = -1;
            for (var j = 0; j < totalRitualPoints; j++)
            {
                if (occupiedIndexes.Contains(j))
                    continue;

                // Only points with no occupant get a filler; if none is free, that iteration
                // spawns nothing.
                if (charactersInPositionOnServer[j].Count == 0)
                {
                    selectedRitualIndex = j;
                    occupiedIndexes.Add(j);
                    break;
                }
            }

            if (selectedRitualIndex != -1)
            {
                var ritualPoint = ritualPoints[selectedRitualIndex];

                var skw = SpawnManager.SpawnSkinwalkerBrainless(skinwalkerSpawn.position, skinwalkerSpawn.eulerAngles.y);
                // Given a large lifetime; fillers are ended explicitly, either here during
                // rebalancing or in RitualEndShared.
                skw.SetLifetime(9999);
                skw.ChangeState(SkinwalkerBase.SkinwalkerState.Normal);
                skw.SetTargetPosition(ritualPoint.transform.position, false);
                skw.NoTargetting = true;
                skw.UsesCustomBehaviour = true;
                skw.ForceLockYaw = true;
                skw.SetCustomBehaviour(new SkinwalkerCustomBehaviourGoAndEmote(
                    ritualPoint.transform.position,
                    ritualPoint.transform.eulerAngles.y,
                    requiredEmoteIndex));
                spawnedSkinwalkers.Add(skw, selectedRitualIndex);
            }
        }
    }

    /// <summary>
    /// Drives a filler skinwalker: the base walks it to the point and faces the point's yaw, then
    /// Do holds the required emote on each update. Passing default for the ground makes the yaw
    /// absolute.
    /// </summary>
    public class SkinwalkerCustomBehaviourGoAndEmote : GoAndDoSomethingBehaviour
    {
        readonly int emoteIndex;
        public SkinwalkerCustomBehaviourGoAndEmote(Vector3 pos, float yaw, int emoteIndex) : base(default, pos, yaw)
        {
            this.emoteIndex = emoteIndex;
        }

        public override void Do(float timePassed, ref PlayerInput input, PlayerMoveData data)
        {
            input.emote = true;
            input.toolSwitchIndex = emoteIndex;
        }
    }
}
