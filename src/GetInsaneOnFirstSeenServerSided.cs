/*
 * Server-side first-sight sanity loss. It keeps the set of players who have not yet seen track,
 * and for each one who gains line of sight it lowers their sanity once, either directly or after
 * sanityDelay. The client-start callback activates it only when a server is also running;
 * otherwise the component removes itself. Join, leave and death events keep the set current until
 * the server stops or the component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class GetInsaneOnFirstSeenServerSided : MonoBehaviour
{
    /// <summary>
    /// notSeenPlayers holds the players still owed the effect. seenPlayers is a per-step buffer of
    /// players to drop, because a set cannot be changed while it is being enumerated.
    /// </summary>
    HashSet<PlayerController> notSeenPlayers, seenPlayers;

    [SerializeField]
    private Transform track;

    [SerializeField]
    private float sanityToRemoveOnceSeen = 15f;

    [SerializeField]
    private float sanityDelay = 0.5f;

    private void OnClientStart()
    {
        if(!Mirror.NetworkServer.active)
        {
            Destroy(this);

            return;
        }

        PlayerController.OnPlayerJoined += PlayerController_OnPlayerJoined;

        PlayerController.OnPlayerLeft += PlayerController_OnPlayerLeft;

        PlayerController.OnPlayerDied += PlayerController_OnPlayerDied;

        // Starts from everyone present at client start; later joiners arrive through
        // OnPlayerJoined.
        notSeenPlayers = new(PlayerController.AllPlayers);

        seenPlayers = new();

        enabled = true;
    }

    private void OnServerStop()
    {
        // Also unsubscribes itself, so the extra call made from OnDestroy only removes handlers
        // again.
        MultiplayerNetworkManager.OnClientStart.UnsubscribeToEvent(OnClientStart);
        MultiplayerNetworkManager.OnServerStop -= OnServerStop;

        PlayerController.OnPlayerJoined -= PlayerController_OnPlayerJoined;

        PlayerController.OnPlayerLeft -= PlayerController_OnPlayerLeft;

        PlayerController.OnPlayerDied -= PlayerController_OnPlayerDied;
    }

    private void Awake()
    {
        // Disabled before subscribing: a client that has already started enables it at once.
        enabled = false;

        MultiplayerNetworkManager.OnClientStart.SubscribeToEvent(OnClientStart);
        MultiplayerNetworkManager.OnServerStop += OnServerStop;
    }

    private void OnDestroy()
    {
        OnServerStop();
    }

    private void PlayerController_OnPlayerDied(PlayerController obj)
    {
        notSeenPlayers.Remove(obj);
    }

    private void PlayerController_OnPlayerLeft(PlayerController obj)
    {
        notSeenPlayers.Remove(obj);
    }

    private void PlayerController_OnPlayerJoined(PlayerController obj)
    {
        notSeenPlayers.Add(obj);
    }

    private void FixedUpdate()
    {
        seenPlayers.Clear();

        foreach (var ply in notSeenPlayers)
        {
            // Untargettable players are dropped for good, as if they had seen track; only a later
            // join event adds a player back.
            if(!EntityUtils.IsTargettablePlayer(ply))
            {
                seenPlayers.Add(ply);

                continue;
            }

            if (!ply.HasLineOfSightToPosition(track.position, 45f, 60, -1f))
            {
                continue;
            }

            if(sanityDelay == 0f)
            {
                // On the server the sanity value is written directly rather than requested through
                // a command.
                ply.Syncer.Sanity -= sanityToRemoveOnceSeen;
            }
            else
            {
                TryUtils.InvokeIn(ply, sanityDelay, () =>
                {
                    TryUtils.Try(() =>
                    {
                        ply.Syncer.Sanity -= sanityToRemoveOnceSeen;
                    });
                });
            }


            seenPlayers.Add( ply );
        }

        // Removal happens after the loop. Once every player is dropped the set stays empty and
        // each step does nothing.
        notSeenPlayers.ExceptWith(seenPlayers);
    }
}
