/*
 * Places landmines on the server and mirrors them to clients. When the chaos level reaches a
 * threshold, the server picks distinct active spawn points, instantiates a mine at each and sends
 * the positions both by RPC and in the initial serialization. A server coroutine tracks
 * explodables that come within one unit of a mine and sets the mine off once they move away;
 * projectile hits and nearby explosions set mines off directly. Each mine is identified by its
 * index in allMines, which also matches its child order under spawnedMinesParent. Clients run a
 * second coroutine that moves a marker to the mine nearest the camera.
 */
using UnityEngine;
using Mirror;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;

public class MineField : NetworkBehaviour
{
    #region Fields
    /// <summary>
    /// Squared distance, so a radius of one world unit, used both for stepping on a mine and for
    /// matching resting items to mines.
    /// </summary>
    private const float RANGE_MINE_SQR = 1f;

    [SerializeField][Range(0f, 1f)] private float chaosRequired;
    [SerializeField] private int minesAmount = 30;
    [SerializeField] private Transform minesSpawnParent;
    [SerializeField] private AudioClip stepOnMineClip;
    [SerializeField] private AudioClip mineGoOffClip;
    [Space]
    [SerializeField] private Transform spawnedMinesParent;    
    [SerializeField] private GameObject minePrefab;
    [SerializeField] private Vector3 closestMineOffset = new Vector3(0f, 0.261f, 0f);
    [Space]
    [SerializeField] private Transform closestMineTransform;

    /// <summary>
    /// Maps each explodable currently standing on a mine to that mine's index. It is created only
    /// in OnStartServer after the chaos check, so it is null on pure clients.
    /// </summary>
    private Dictionary<IExplodable, int> explodables;
    private readonly List<Vector3> allMines = new List<Vector3>();
    /// <summary>
    /// A list rather than a set, so one index can appear more than once; OnItemPicked removes a
    /// single entry.
    /// </summary>
    private readonly List<int> deactivatedMines = new List<int>();
    private readonly HashSet<int> explodedMines = new HashSet<int>();
    /// <summary>
    /// Holds the mines set off since the last Routine tick as (explodable or null, mine index,
    /// exploded flag). Routine applies and broadcasts them, then clears the set.
    /// </summary>
    private HashSet<(IExplodable, int, bool)> cleanupList;
    private IEnumerator closestMineRoutine;
    #endregion

    /// <summary>
    /// A mine counts as unavailable while an item rests on it or after it has exploded; every
    /// detection and marker search skips such indices.
    /// </summary>
    private bool IsMineUnavailable(int index) => deactivatedMines.Contains(index) || explodedMines.Contains(index);

    #region Callbacks
    private void Awake()
    {
        // These subscriptions are made on every instance, server or client, so the item handlers
        // must tolerate a null explodables map.
        MapThinkBase.OnMapWin += MapThinkBase_OnMapWin;
        SpawnManager.OnItemSpawned_C += OnItemSpawned;
        SpawnManager.OnItemPicked_C += OnItemPicked;
    }

    private void OnDestroy()
    {
        MapThinkBase.OnMapWin -= MapThinkBase_OnMapWin;
        SpawnManager.OnItemSpawned_C -= OnItemSpawned;
        SpawnManager.OnItemPicked_C -= OnItemPicked;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Below the threshold no mines exist, no world events are hooked and Routine never starts.
        if(WorldServer.ChaosValueNormalized < chaosRequired)
        {
            return;
        }

        var spawnPoints = minesSpawnParent.ChildrenActive().ToArray();
        // For example, 30 mines with a chaos factor of 2 and 40 active spawn points gives min(60,
        // 40) = 40.
        minesAmount = Mathf.Min(minesAmount * WorldServer.ChaosValue_1u_3u, spawnPoints.Length);

        if(minesAmount > spawnPoints.Length)
        {
            Debug.LogError("Not enough spawn points to select unique mine positions.");
            return;
        }

        WorldServer.OnExplosionHappened += OnAnyExplosionHappened;
        WorldServer.OnProjectileHit += WorldServer_OnProjectileHit;

        // get all unique places for mines
        HashSet<int> mines = new HashSet<int>();
        System.Random random = new System.Random();

        // Draws random indices until enough distinct ones collect. The loop ends because
        // minesAmount never exceeds the number of spawn points, and it does not run at all when
        // there are none.
        while(mines.Count < minesAmount)
        {
            int value = random.Next(spawnPoints.Length);
            mines.Add(value);
        }

        allMines.AddRange(mines.Select(x => spawnPoints[x].position));
        // The server fills allMines before sending it, so clients receive the same index order
        // that the server uses.
        SetActiveMinesRpc(allMines);

        for (int i = 0, c = allMines.Count; i < c; i++)
        {
            OnAdd(i);
        }

        // Both collections must exist before Routine's first tick reads them.
        explodables = new Dictionary<IExplodable, int>();
        cleanupList = new HashSet<(IExplodable, int, bool)>();
        StartCoroutine(Routine());
    }

    public override void OnStopServer()
    {
        WorldServer.OnProjectileHit -= WorldServer_OnProjectileHit;
        WorldServer.OnExplosionHappened -= OnAnyExplosionHappened;

        base.OnStopServer();
    }
    #endregion

    #region Server Callbacks
    private void OnItemSpawned(ItemOnGround itemOnGround, int uniqueIndex)
    {
        for (int i = 0, c = allMines.Count; i < c; i++)
        {
            Vector3 mine = allMines[i];

            // Only the first mine within one unit of the item is matched, because the method
            // returns after it.
            if ((itemOnGround.transform.position - mine).sqrMagnitude < RANGE_MINE_SQR)
            {
                // Snaps the item onto the mine, raised by the marker offset, and marks that mine
                // as covered.
                itemOnGround.FakeParent.TeleportFollowPosOnly(mine + closestMineOffset);
                deactivatedMines.Add(i);

                // Guards the explodables map, which exists only on the server.
                if (NetworkServer.active)
                {
                    // Iterates a copy so entries can be removed from the original without
                    // invalidating the enumerator; any explodable standing on the now-covered mine
                    // stops being tracked and so will not set it off.
                    var pair = explodables.ToDictionary(x => x.Key, y => y.Value);

                    foreach(var explodable in pair)
                    {
                        if (IsMineUnavailable(explodable.Value)) explodables.Remove(explodable.Key);
                    }
                }

                return;
            }
        }
    }

    private void OnItemPicked(PlayerController controller, ItemOnGround itemOnGround)
    {
        // Searches only covered mines. Removing entry i and returning right away keeps the loop
        // from stepping past a shifted element.
        for (int i = 0, c = deactivatedMines.Count; i < c; i++)
        {
            Vector3 mine = allMines[deactivatedMines[i]];

            if ((itemOnGround.transform.position - mine).sqrMagnitude < RANGE_MINE_SQR)
            {
                if (NetworkServer.active)
                {
                    var pair = explodables.ToDictionary(x => x.Key, y => y.Value);

                    foreach (var explodable in pair)
                    {
                        // Drops tracking for explodables whose mine lies within one unit of the
                        // freed mine, so they must step on it again to be detected.
                        if ((allMines[explodable.Value] - mine).sqrMagnitude < 1f)
                            explodables.Remove(explodable.Key);
                    }
                }

                deactivatedMines.RemoveAt(i);
                return;
            }
        }
    }
    #endregion

    /// <summary>
    /// ClosestMineRoutine keeps moving the marker, but it stays hidden once deactivated.
    /// </summary>
    private void MapThinkBase_OnMapWin() => closestMineTransform.gameObject.SetActive(false);

    private void SetOffMineOnServer(IExplodable explodable, int index, bool didExplode)
    {
        // Marking the mine exploded at once stops projectile, explosion and Routine checks from
        // triggering it twice before cleanup runs.
        explodedMines.Add(index);
        Vector3 minePos = allMines[index];
        PlaySoundAtRpc(minePos, true);

        cleanupList.Add((explodable, index, didExplode));
        // The explosion message follows the go-off sound by half a second.
        TryUtils.InvokeIn(this, 0.5f, () =>
        {
            NetworkServer.SendToReady(new ExplosionMessage(minePos, ExplosionType.Mine));
        });
    }

    #region Various Sources
    private void WorldServer_OnProjectileHit(ProjectileHitData data)
    {
        for (int i = 0, c = allMines.Count; i < c; i++)
        {
            // A projectile landing within 1.5 units, since 2.25 is 1.5 squared, sets off the first
            // available mine by index.
            if(!IsMineUnavailable(i) && (allMines[i] - data.position).sqrMagnitude < 2.25f)
            {
                SetOffMineOnServer(null, i, true);
                break;
            }
        }
    }

    [ClientRpc(includeOwner = true)] private void PlaySoundAtRpc(Vector3 pos, bool mineGoOff)
    {
        AudioClip clip = mineGoOff ? mineGoOffClip : stepOnMineClip;
        AudioPooling.UseVfx().PlaySound(pos, clip);
    }
    #endregion

    #region MirrorStuff
    public override void OnStartClient()
    {
        base.OnStartClient();

        // The prefab itself stays inactive; OnAdd activates each instance separately.
        minePrefab.SetActive(false);
        closestMineRoutine = ClosestMineRoutine();
        StartCoroutine(closestMineRoutine);
    }

    private void OnAnyExplosionHappened(ExplosionMessage message)
    {
        // Runs after a 0.1 second delay and checks a radius of 8 units, since 64 is 8 squared. It
        // sets off at most one mine per explosion, the highest-indexed unexploded one. That mine's
        // own explosion message can then reach further mines.
        TryUtils.InvokeIn(this, 0.1f, () =>
        {
            // Only the exploded set is checked here, so a mine covered by an item can still be set
            // off by a nearby blast.
            for(int i = allMines.Count - 1; i >= 0; i--)
            {
                if(!explodedMines.Contains(i) && (message.position - allMines[i]).sqrMagnitude <= 64f)
                {
                    SetOffMineOnServer(null, i, true);
                    break;
                }
            }
        });
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        
        if(closestMineRoutine != null)
        {
            StopCoroutine(closestMineRoutine);
        }
    }

    private void OnAdd(int index)
    {
        var mine = Instantiate(minePrefab, spawnedMinesParent);
        // Instances are created in index order, which keeps child i of spawnedMinesParent tied to
        // allMines[i] for OnMineUnavailableRpc.
        mine.transform.position = allMines[index];
        mine.SetActive(true);

        Debug.Log($"{index} indexine {allMines[index]} mayin yerlestirdim!!!");
    }

    [ClientRpc]
    private void SetActiveMinesRpc(List<Vector3> allMines)
    {
        // The host has already built its mines in OnStartServer.
        if (NetworkServer.active)
        {
            return;
        }

        // Either this RPC or the initial deserialization may arrive first; whichever comes second
        // is ignored so mines are not instantiated twice and indices stay aligned.
        if (this.allMines.Count != 0)
        {
            return;
        }

        this.allMines.Clear();
        this.allMines.AddRange(allMines);

        for (int i = 0, c = allMines.Count; i < c; i++)
        {
            OnAdd(i);
        }
    }

    private IEnumerator ClosestMineRoutine()
    {
        var waiter = new WaitForSeconds(1f);

        while(true)
        {
            yield return waiter;
            
            // When there is no camera the marker is left where it was.
            if(CameraBasics.Current == null)
            {
                continue;
            }

            var camPos = CameraBasics.Current.transform.position;
            // When every mine is unavailable, the marker is parked at this fixed far point plus
            // the offset.
            var defaultPos = new Vector3(-500f, -500f, -500f);
            var closestPos = defaultPos;
            var closestSqr = Mathf.Infinity;

            for (int i = 0, c = allMines.Count; i < c; i++)
            {
                if(IsMineUnavailable(i))
                {
                    continue;
                }

                var pos = allMines[i];
                var distSqr = (pos - camPos).sqrMagnitude;

                if(distSqr < closestSqr)
                {
                    closestPos = pos;
                    closestSqr = distSqr;
                }
            }

            closestMineTransform.position = closestPos + closestMineOffset;
        }
    }

    [ClientRpc]
    private void OnMineUnavailableRpc(int index, bool exploded)
    {
        Debug.Log($"{index} indexinde yani {allMines[index]} pozisyonunda mayin sildim!!!");

        if (exploded)
        {
            // Hiding waits half a second and relies on child order matching the mine index.
            TryUtils.InvokeIn(this, 0.5f, () => spawnedMinesParent.GetChild(index).gameObject.SetActive(false));

            if (!isServer) // Server adds this beforehand, shouldn't add here in case item gets deactivated and hosts mine goes off
            {
                explodedMines.Add(index);
            }

            return;
        }

        // For a non-exploded mine, only clients record the deactivation, because the server
        // already did so during cleanup.
        if(!isServer)
        {
            deactivatedMines.Add(index);
        }
    }
    #endregion
    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        base.OnSerialize(writer, initialState);

        if (initialState)
        {
            // Writes the count followed by each position; OnDeserialize must read them in the same
            // order.
            writer.Write(allMines.Count);

            for (int i = 0, c = allMines.Count; i < c; i++)
            {
                writer.Write(allMines[i]);
            }
        }
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

        if (initialState)
        {
            // The data is read in full even when it is discarded, so the reader stays aligned for
            // anything serialized after it.
            bool hasAnyMine = allMines.Count != 0;
            int length = reader.ReadInt();
            Vector3[] mines = new Vector3[length];

            for (int i = 0; i < length; i++)
            {
                mines[i] = reader.ReadVector3();
            }

            if (!hasAnyMine)
            {
                allMines.Clear();
                for (int i = 0; i < length; i++)
                {
                    allMines.Add(mines[i]);
                    OnAdd(i);
                }
            }
        }
    }

    // Main Mine Logic
    private IEnumerator Routine()
    {
        // Server loop that ticks every 0.15 seconds.
        var waiter = new WaitForSeconds(0.15f);

        while(true)
        {
            yield return waiter;

            // 1) Successfully stepped on (or collided with) a mine, don't let go in case explosion of item happens before next check
            var pair = explodables.ToDictionary(x => x.Key, y => y.Value);

            foreach (var explodable in pair)
            {
                if (IsMineUnavailable(explodable.Value))
                {
                    continue;
                }

                // The mine goes off when the tracked explodable has moved more than one unit from
                // it, that is, on stepping off rather than on stepping on.
                if ((explodable.Key.FeetPosition - allMines[explodable.Value]).sqrMagnitude > RANGE_MINE_SQR)
                {
                    SetOffMineOnServer(explodable.Key, explodable.Value, true);
                }
            }

            // 2) Clear old values
            foreach (var tuple in cleanupList)
            {
                if (tuple.Item1 != null)
                    explodables.Remove(tuple.Item1);

                // Applies the state on the server before telling clients, so the next step skips
                // these mines.
                if (tuple.Item3)
                {
                    explodedMines.Add(tuple.Item2);
                }
                else
                {
                    deactivatedMines.Add(tuple.Item2);
                }

                // Clients update their own exploded or deactivated state from this RPC.
                OnMineUnavailableRpc(tuple.Item2, tuple.Item3);
            }

            cleanupList.Clear();

            // 3) Detect new steps on mines
            for (int i = 0, c = allMines.Count; i < c; i++)
            {
                if (IsMineUnavailable(i)) continue;

                Vector3 mine = allMines[i];

                foreach (var explodable in GameData.AllExplotanables)
                {
                    // An explodable that is already tracked is skipped, so one standing within
                    // range of two mines binds to the lower index.
                    if (explodables.ContainsKey(explodable) || !explodable.ConsideredExplodable)
                    {
                        continue;
                    }

                    // Entering range only plays the step sound and starts tracking; the explosion
                    // comes in step 1 on a later tick.
                    if ((explodable.FeetPosition - mine).sqrMagnitude <= RANGE_MINE_SQR)
                    {
                        PlaySoundAtRpc(mine, false);
                        explodables[explodable] = i;
                    }
                }
            }
        }
    }
}
