/*
 * Server-driven plushie ritual that revives a dead or backrooms player. After 5.5 seconds the
 * server coroutine cancels in any of these cases: the end game is past its point of no return, a
 * 25% roll fails once a plushie revival has already happened and the map allows skinwalkers, no
 * candidate exists, or an exception is thrown. Otherwise it respawns the player who died earliest,
 * places them in the interior given by SetInterior, teleports them here on clients, calls off the
 * end game and despawns the plushie 5 seconds later. Cancelling may spawn a friendly skinwalker
 * and also despawns the plushie after 5 seconds. Reaching the point of no return while served
 * cancels too.
 */
using System;
using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlushieTelvivan : NetworkBehaviour
{
    [SerializeField] private GameObject plushieNormal;
    [SerializeField] private GameObject plushieChristmas;

    private IEnumerator lifetimeClient;
    private IEnumerator lifetimeServer;
    
    /// <summary>
    /// Static count shared by all plushies in this process, raised on each revival and not reset
    /// here. Once it is above zero, later plushies can roll a failure and cancellations can spawn
    /// skinwalkers.
    /// </summary>
    public static int peopleSpawnedWithPlushie = 0;

    private Interior interior;

    public void SetInterior(Interior interior)
    {
        this.interior = interior;
    }
    
    /// <summary>
    /// Keeps only one of the two models, the Christmas one during the Christmas period, and
    /// destroys the other.
    /// </summary>
    private void Awake()
    {
        if (ChristmasManager.IsChristmasTime)
        {
            Destroy(plushieNormal);
            plushieChristmas.SetActive(true);
        }
        else
        {
            plushieNormal.SetActive(true);
            Destroy(plushieChristmas);
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        MultiplayerNetworkManager.EndGamePointOfNoReturn += OnReachedPointOfNoReturn;
        
        lifetimeServer = LifetimeServer();
        StartCoroutine(lifetimeServer);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        MultiplayerNetworkManager.EndGamePointOfNoReturn -= OnReachedPointOfNoReturn;
    }
    
    private void OnReachedPointOfNoReturn()
    {
        CancelRitual(false);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        
        lifetimeClient = LifetimeClient();
        StartCoroutine(lifetimeClient);
    }

    private IEnumerator LifetimeServer()
    {
        yield return new WaitForSeconds(5.5f);

        if (MultiplayerNetworkManager.ReachedEndGamePointOfNoReturn)
        {
            CancelRitual(false);
            yield break;
        }

        try
        {
            if (peopleSpawnedWithPlushie > 0 && StaticInstanceNetworked<MapThinkBase>.Instance.CanSpawnSkinwalkerByPlushie())
            {
                if (Random.value < 0.25f)
                {
                    CancelRitual(true);
                    yield break;
                }
            }

            // sorts dead or backrooms players by time since their death and gets the one who died first
            var playerToRespawn = PlayerController.AllPlayers
                .Where(x => !x.MarkedAsDestroyed && (x.IsDead || x.InBackrooms))
                .OrderByDescending(x => Time.time - x.TimeOfDeath)
                .FirstOrDefault();

            // may be null if there are no dead players
            if (playerToRespawn == null)
            {
                CancelRitual(true);
                yield break;
            }

            // Incremented before the respawn calls, so the count includes this revival even if a
            // later step throws.
            peopleSpawnedWithPlushie++;

            playerToRespawn.RespawnOnServer();
            playerToRespawn.SetInteriorOnServer(interior);

            RitualCompleteRpc(playerToRespawn, transform.position);
            
            MultiplayerNetworkManager.CancelEndGame();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            CancelRitual(true);
            yield break;
        }
        
        // This wait sits outside the try because a yield return cannot appear in a try block that
        // has a catch.
        yield return new WaitForSeconds(5f);
        
        NetworkServer.Destroy(gameObject);
    }

    /// <summary>
    /// Runs on each client for 3 seconds and only logs; CancelRitualRpc can stop it early.
    /// </summary>
    private IEnumerator LifetimeClient()
    {
        Debug.Log("BURAYA HAVALI EFEKTLER EKLEYIN!!!");
        
        yield return new WaitForSeconds(3f);

        Debug.Log("GUM!!!");
    }

    [ClientRpc]
    private void RitualCompleteRpc(PlayerController effectedPlayer, Vector3 teleportPosition)
    {
        Debug.Log("PlushieTelvivan: Ritual Complete!");
        // Each client moves the revived player to the plushie position that the server sent.
        effectedPlayer.Teleport(teleportPosition);
    }

    private void CancelRitual(bool spawnSkinwalker)
    {
        // Cancelling is server-only; clients stop their own coroutine in CancelRitualRpc.
        if (!NetworkServer.active) return;
        
        if (lifetimeServer != null)
            StopCoroutine(lifetimeServer);
        if (lifetimeClient != null)
            StopCoroutine(lifetimeClient);

        // A skinwalker spawns only if spawning is allowed, the map permits it, and either someone
        // was already revived by a plushie or only one player exists. For example, a first plushie
        // in a three-player game spawns none.
        if (spawnSkinwalker && StaticInstanceNetworked<MapThinkBase>.Instance != null && StaticInstanceNetworked<MapThinkBase>.Instance.CanSpawnSkinwalkerByPlushie())
        {
            if (peopleSpawnedWithPlushie > 0 || PlayerController.AllPlayers.Count == 1) // Plushie will always spawn in a skinwalker if only one player is playing
            {
                SpawnManager.SpawnSkinwalkerFriendly(transform.position, Random.Range(0, 360)).SetLifetime(130f);
            }
        }
        
        CancelRitualRpc();
        
        // Despawn is delayed 5 seconds, as on the success path.
        TryUtils.InvokeIn(this, 5f, (() => NetworkServer.Destroy(gameObject)));
    }

    [ClientRpc]
    private void CancelRitualRpc()
    {
        Debug.Log("PlushieTelvivan: Cancelling Ritual!");
        
        // On a host, CancelRitual already stopped the client coroutine, so only pure clients stop
        // it here.
        if (isServer)
            return;

        if (lifetimeClient != null)
            StopCoroutine(lifetimeClient);
    }
}
