/*
 * Tracks on the server which players are inside this trigger volume, and flips IsActivated once
 * the activation rule is met, mirroring the change to clients through IsActivatedChangeRpc.
 * Physics enter and exit callbacks feed the playersInside set, as do the player leave, death and
 * backrooms events. Single removals go through RemovePlayer, while RemoveAllPlayers empties the
 * set at once, and on the server both end in CheckSituation, which decides whether activation
 * still holds. Each affected player's own client is told whether it is inside through a target
 * RPC, which drives the waiting-for-others UI in everybody-alive mode.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Server-side trigger area, which detects when everyone is inside and sets IsActivated, on clients, to true, and calls an event.
/// </summary>
public class Trigger : NetworkBehaviour, IActivator
{
    [field: SerializeField, ShowOnly]
    public bool IsActivated { get; private set; }

    /// <summary>
    /// Players the server counts as inside. Because it is a set, re-entering while already inside
    /// adds no duplicate and does not raise OnEnteredServer again.
    /// </summary>
    private readonly HashSet<PlayerController> playersInside = new();
    /// <summary>
    /// When false, the first player to enter activates the trigger. When true, every targettable
    /// player must be inside.
    /// </summary>
    [SerializeField] private bool activateWhenEverybodyAliveIsInside;

    public UnityEvent<PlayerController> OnEnteredServer;
    public UnityEvent<PlayerController> OnExitedServer;

    public event System.Action OnActivate;
    
    private void Awake()
    {
        // These are static events, so they are unsubscribed in OnDestroy to stop the delegates
        // calling into a destroyed trigger.
        PlayerController.OnPlayerLeft += RemovePlayer;
        PlayerController.OnPlayerDied += RemovePlayer;
        PlayerController.OnPlayerFallenToBackrooms += RemovePlayer;

        // Removing the mesh components leaves only the collider at runtime, so the area is
        // invisible in play.
        Destroy(GetComponent<MeshFilter>());
        Destroy(GetComponent<MeshRenderer>());
    }

    private void OnDestroy()
    {
        PlayerController.OnPlayerLeft -= RemovePlayer;
        PlayerController.OnPlayerDied -= RemovePlayer;
        PlayerController.OnPlayerFallenToBackrooms -= RemovePlayer;
    }

    private void OnDisable()
    {
        // Disabling drops everyone, so a later re-enable starts from an empty set.
        RemoveAllPlayers();
    }

    private void RemovePlayer(PlayerController ply)
    {
        int list_start_length = playersInside.Count;
        bool removed = playersInside.Remove(ply);
        if (removed)
        {
            OnExitedServer.Invoke(ply);
        }

        // This matches removed. When the player was not in the set nothing changed, so the
        // activation check is skipped.
        bool doesNeedCheckSituation = list_start_length != playersInside.Count;
        if (!doesNeedCheckSituation)
        {
            //if the player was not previously recorded then don't bother
            return;
        }

        if (!ply.MarkedAsDestroyed)
        {
            //don't send this, since other clean-up functions handle this
            MySituationChangedTargetRpc(connectionToClient: ply.connectionToClient, situation: false);
        }
        CheckSituation();
    }

    public void RemoveAllPlayers()
    {
        // Clients only keep the set for bookkeeping, so they clear it without raising events,
        // sending RPCs or rechecking.
        if (!NetworkServer.active)
        {
            playersInside.Clear();
            return;
        }

        foreach (PlayerController ply in playersInside)
        {
            OnExitedServer.Invoke(ply);
            MySituationChangedTargetRpc(connectionToClient: ply.connectionToClient, situation: false);
        }

        playersInside.Clear();
        CheckSituation();
    }

    /// <summary>
    /// Re-evaluates after a removal. While activated, it reverts when no targettable player is left
    /// inside, or, in everybody-alive mode, when a targettable player is outside or none exist.
    /// While not activated, it activates once at least one targettable player exists and all of
    /// them are inside. For example, with 3 targettable players and 2 inside, Except yields 1, so
    /// it stays off.
    /// </summary>
    private void CheckSituation()
    {
        if (IsActivated)
        {
            bool atLeastOneActivatorAlive = playersInside.TargettablePlayers(rule: rule).Any();
            if (!atLeastOneActivatorAlive)
            {
                //revert back
                IsActivatedChangeRpc(false);
                IsActivated = false;
                return;
            }
            else
            {
                //disable if player(s) still outside
                if (activateWhenEverybodyAliveIsInside && (!EntityUtils.TargettablePlayers(rule: rule).Any() || EntityUtils.TargettablePlayers(rule: rule).Except(playersInside).Any()))
                {
                    IsActivatedChangeRpc(false);
                    IsActivated = false;
                    return;
                }
            }
            return;
        }

        //when previously unactivated, detect now if we have activated
        bool atLeastOneActivatorAlive_ = EntityUtils.TargettablePlayers(rule: rule).Any();
        if(!atLeastOneActivatorAlive_)
        {
            //failed, nobody there
            return;
        }

        bool somebodyMissing = EntityUtils.TargettablePlayers(rule: rule).Except(playersInside).Any();
        if (somebodyMissing)
        {
            //don't activate, if somebody was not inside
            return;
        }

        //we succeeded, everybody is inside the trigger now
        IsActivatedChangeRpc(true);
        IsActivated = true;
        OnActivate?.Invoke();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Membership is decided only on the server, and client physics events are ignored.
        if (!NetworkServer.active) { return; }

        if (!other.TryGetComponent<PlayerController>(out var ply)) { return; }

        if (playersInside.Add(ply))
        {
            OnEnteredServer.Invoke(ply);
        }
        // This is sent on every enter, even for a player already in the set, so that player's UI
        // state is refreshed.
        MySituationChangedTargetRpc(connectionToClient: ply.connectionToClient, situation: true);

        //detect if we have activated
        if (!IsActivated)
        {
            // Without everybody-alive mode, any entry activates straight away.
            if (activateWhenEverybodyAliveIsInside)
            {
                bool atLeastOneActivatorAlive = EntityUtils.TargettablePlayers(rule: rule).Any();
                if (!atLeastOneActivatorAlive)
                {
                    return;
                }

                bool somebodyMissing = EntityUtils.TargettablePlayers(rule: rule).Except(playersInside).Any();
                if (somebodyMissing)
                {
                    //don't activate, if somebody was not inside
                    return;
                }
            }

            IsActivatedChangeRpc(true);
            IsActivated = true;
            OnActivate?.Invoke();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!NetworkServer.active) { return; }

        if (!other.TryGetComponent<PlayerController>(out var ply))
        {
            return;
        }

        RemovePlayer(ply);
    }

    [ClientRpc]
    private void IsActivatedChangeRpc(bool state)
    {
        // Pure clients store the replicated value and raise OnActivate here. The server sets the
        // value and raises the event in the caller, which the NetworkServer check keeps from
        // happening twice.
        if (!NetworkServer.active)
        {
            IsActivated = state;
            if (IsActivated)
            {
                OnActivate?.Invoke();
            }
        }

        // Once the trigger activates in everybody-alive mode, the waiting message is hidden on
        // every client, including the host.
        if(activateWhenEverybodyAliveIsInside && state)
        {
            StaticInstance<InGameUI>.Instance.WaitingForOtherPlayersState(false);
        }
    }

    [TargetRpc]
    private void MySituationChangedTargetRpc(NetworkConnectionToClient connectionToClient, bool situation)
    {
        if (activateWhenEverybodyAliveIsInside)
        {
            // Only the targeted player's client runs this. True shows the waiting-for-others state
            // and false hides it.
            StaticInstance<InGameUI>.Instance.WaitingForOtherPlayersState(situation);
        }
    }

    /// <summary>
    /// Counts a player unless IsNotTargettableFlags returns true, with IsBeingDragged passed as the
    /// flag to ignore. Every TargettablePlayers query in this class uses it.
    /// </summary>
    private static bool rule(PlayerController a) => !a.IsNotTargettableFlags(ignoreFlags: PlayerController.IgnoreNotTargettable.IsBeingDragged);
}
