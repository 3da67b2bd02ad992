/*
 * Base class for objects used by holding the interact button. On the client, LookUpdate reacts to
 * changes in the held state: it sends start or stop commands, swaps the interaction sprite and
 * registers the object as a slower on the local player. The server keeps the set of interacting
 * players, and StatusCheckServer turns size changes into a count RPC. It fires start and stop
 * hooks only on transitions between zero and non-zero. Players who leave or die are removed
 * through the same path.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public abstract class HoldInteraction : NetworkBehaviour, IInteractable, IPlayerSlower
{
    private bool wasInteracting;
    public abstract Vector3? ShowAt { get; }
    public virtual bool OneInteractorAtTheSameTime => false;
    public virtual float SpeedMultiplier => 0.1f;
    public bool PreventJumping => true;
    protected readonly HashSet<PlayerController> playersInteracting = new HashSet<PlayerController>();

    /// <summary>
    /// Explicit interface member that forwards to the public LookUpdate.
    /// </summary>
    bool IInteractable.LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return LookUpdate(in input, in interact, in interactDown, in hit);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Subscribed only while the server runs and unsubscribed in OnStopServer, so the static
        // events stop reaching this object afterwards.
        PlayerController.OnPlayerLeft += RemovePlayer;
        PlayerController.OnPlayerDied += RemovePlayer;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        PlayerController.OnPlayerLeft -= RemovePlayer;
        PlayerController.OnPlayerDied -= RemovePlayer;
    }

    private void RemovePlayer(PlayerController ply)
    {
        // Counts are compared before and after, so removing a player who was not in the set
        // changes nothing and fires no hooks.
        int oldCount = playersInteracting.Count;
        playersInteracting.Remove(ply);
        StatusCheckServer(oldCount);
        if (oldCount != playersInteracting.Count)
            OnInteractorRemovedOnServer(ply);
    }

    public virtual bool CanInteract(PlayerController player) => true;

    public void Interact(PlayerController player)
    {
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        // Acts only when the held state flips; the method always returns false.
        if (wasInteracting != interact)
        {
            if (interact)
            {
                IAmInteractingCmd();
                OnIStartedInteracting();
                PlayerController.PlayerClient.Value.Slowers.Add(this);
            }
            else
            {
                IStoppedInteractingCmd();
                OnIStoppedInteracting();
                PlayerController.PlayerClient.Value.Slowers.Remove(this);
            }
        }

        wasInteracting = interact;
        return false;
    }

    protected virtual void OnIStartedInteracting()
    {
        InGameUI.Instance.UpdateInteractionSprite(InteractionSprite.Hold);
    }
    
    protected virtual void OnIStoppedInteracting()
    {
        InGameUI.Instance.UpdateInteractionSprite(InteractionSprite.Normal);
    }
    
    public virtual void OnStartedLooking(PlayerController player)
    {
        InGameUI.Instance.ShowInteraction(null);
    }

    public virtual void OnStoppedLooking()
    {
        // Sent even if the player was not holding; the server then finds no change in the set and
        // fires nothing.
        IStoppedInteractingCmd();
        PlayerController.PlayerClient.Value.Slowers.Remove(this);
        wasInteracting = false;
        InGameUI.Instance.StopShowingInteraction();
    }

    [Command(requiresAuthority = false)]
    private void IAmInteractingCmd(NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController ply, makeSureTargettable:true)) return;
        // With OneInteractorAtTheSameTime, a start is dropped while anyone already holds, so a
        // second player has no effect until the first releases.
        int oldCount = playersInteracting.Count;if(OneInteractorAtTheSameTime && oldCount>=1)return;
        playersInteracting.Add(ply);
        StatusCheckServer(oldCount);
        OnInteractorAddedOnServer(ply);
    }

    protected virtual void OnInteractorAddedOnServer( PlayerController ply)
    {
    }

    protected virtual void OnInteractorRemovedOnServer( PlayerController ply)
    {
    }

    [Command(requiresAuthority = false)]
    private void IStoppedInteractingCmd(NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController ply, makeSureTargettable:false)) return;
        RemovePlayer(ply);
    }

    private void StatusCheckServer(int oldCount)
    {
        if(oldCount == playersInteracting.Count)return;
        OnInteractionPlayerAmountChangeRpc(playersInteracting.Count);
        // Start fires on 0 to n (e.g. 0→1) and stop on n to 0; a change such as 1→2 or 2→1 only
        // sends the new count.
        if (oldCount == 0 && playersInteracting.Count > 0)
        {
            OnInteractionStartedOnServer();
            OnInteractionStartRpc();
            return;
        }

        if (oldCount > 0 && playersInteracting.Count == 0)
        {
            OnInteractionStoppedOnServer();
            OnInteractionStoppedRpc();
        }
    }

    /// <summary>
    /// These hooks are plain virtual methods here; Gramophone marks its overrides with ClientRpc.
    /// </summary>
    protected virtual void OnInteractionStartRpc()
    {
        
    }

    protected virtual void OnInteractionPlayerAmountChangeRpc(int amount)
    {
        
    }

    protected virtual void OnInteractionStoppedRpc()
    {

    }
    
    protected virtual void OnInteractionStartedOnServer()
    {
    }

    protected virtual void OnInteractionStoppedOnServer()
    {
    }
}
