/*
 * Locks one character's view to constraintTransform, with pitch and yaw limits and an optional
 * field of view and crouch, and keeps at most one occupier at a time. A local Interact sends
 * CanIConstraintPleaseCmd to the server. SetOccuppier records the occupier and either sends a
 * TargetRpc that applies the constraint on that player's client or links a SkinwalkerBase on the
 * server. When the player's constraint is later cleared, the client handler sends
 * RequestToStopPlayingCmd, and StopBehaviour releases the seat. Server state lives in
 * occupierServer, and OccupationStateChangedRpc copies the occupied flag to every client.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class ForceLook : NetworkBehaviour, IInteractable
{
    [SerializeField]
    private Transform constraintTransform;

    [SerializeField]
    private float yawLimit;

    [SerializeField]
    private float pitchLimit;

    [SerializeField]
    private Optional<float> targetFov;

    [SerializeField]
    private bool forceCrouch;

    [SerializeField]
    private bool dontSetForceInteractable;

    [SerializeField]
    private bool dontCareAboutDotProduct;

    [SerializeField]
    private UnityEvent<bool> OnOccupiedStateChange;

    public Transform ConstraintTransform => constraintTransform;


    public ITelvivanCharacter OccupierServer => occupierServer;

    public event Action<PlayerController> OnClientSetConstraint;

    public UnityEvent OnStartedOccupied;

    public UnityEvent OnStoppedOccupied;

    public UnityEvent<ITelvivanCharacter> OnStartedOccupiedServer;

    public UnityEvent OnStoppedOccupiedServer;

    /// <summary>
    /// Exists only on the server and names the character currently locked in; null means the seat
    /// is free. SetOccuppier refuses a second occupier while it is set, and StopBehaviour clears
    /// it.
    /// </summary>
    private ITelvivanCharacter occupierServer;

    /// <summary>
    /// Client-side copy of the occupied state, written only by OccupationStateChangedRpc.
    /// CanInteract and Interact read this flag because occupierServer is never set on a pure
    /// client.
    /// </summary>
    private bool hasOccupier;

    public Vector3? ShowAt => null;

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Each of these events passes the affected character, and ForceStopOccupying ignores any
        // character that is not the current occupier. OnStopServer removes the same four handlers.
        GameData.OnCharacterRemoved += ForceStopOccupying;

        PlayerController.OnPlayerDied += ForceStopOccupying;

        PlayerController.OnPlayerLeft += ForceStopOccupying;

        PlayerController.OnPlayerFallenToBackrooms += ForceStopOccupying;
    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        GameData.OnCharacterRemoved -= ForceStopOccupying;

        PlayerController.OnPlayerDied -= ForceStopOccupying;

        PlayerController.OnPlayerLeft -= ForceStopOccupying;

        PlayerController.OnPlayerFallenToBackrooms -= ForceStopOccupying;
    }

    public bool CanInteract(PlayerController player)
    {
        if (InGameUI.Instance == null || hasOccupier || InGameUI.Instance.generalInteractionCooldownFix.InCooldown())
        {
            return false;
        }

        if (!dontCareAboutDotProduct)
        {
            // The player must stand in front: the dot of the unit direction to the player with
            // forward must exceed 0.3, which is within about 72.5 degrees of forward. A player
            // directly behind gives -1 and is refused.
            return Vector3.Dot((player.Position - transform.position).normalized, transform.forward) > 0.3f;
        }

        return true;
    }

    public void Interact(PlayerController player)
    {
        // Interacting while occupied only drops the local constraint. The server seat is released
        // through PlayerController_OnPlayerSetConstraintNull once the constraint-null event fires.
        if (hasOccupier)
        {
            PlayerController.PlayerClient.Value.SetConstraint(null, 0f, 0f, default, false);
            return;
        }

        // A constraint held from another object is dropped first so that the new one replaces it.
        if (PlayerController.PlayerClient.Value.ConstraintClient.Enabled)
        {
            PlayerController.PlayerClient.Value.SetConstraint(null, 0f, 0f, default, false);
        }

        CanIConstraintPleaseCmd();
    }

    /// <summary>
    /// requiresAuthority = false lets any client call this. conn identifies the caller, and the
    /// server resolves it to its own PlayerController instead of taking a player argument from the
    /// client.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CanIConstraintPleaseCmd(NetworkConnectionToClient conn = null)
    {
        if(!PlayerController.GetPlayerFromConnection(conn, out PlayerController realPlayer))
        {
            return;
        }

        SetOccuppier(realPlayer);
    }

    /// <summary>
    /// Returns false on null or when already occupied, so of two near-simultaneous requests the
    /// first one keeps the seat.
    /// </summary>
    public bool SetOccuppier(ITelvivanCharacter character)
    {
        if (character == null || occupierServer != null)
        {
            return false;
        }

        occupierServer = character;

        OnStartedOccupiedServer.Invoke(character);

        // Real players get the constraint applied on their own client through the TargetRpc. A
        // SkinwalkerBase is constrained on the server instead, by linking it here and flagging its
        // data.
        if(character.IsRealPlayer && character is PlayerController player)
        {
            ResponseFromRequestToPlayRpc(player.connectionToClient, true);
        }
        else if(character is SkinwalkerBase skinwalker)
        {
            skinwalker.Constrainer = this;
            character.Data.isConstrainted = true;
        }

        OccupationStateChangedRpc(true);

        return true;
    }

    [Command(requiresAuthority = false)]
    private void RequestToStopPlayingCmd(NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController realPlayer))
        {
            return;
        }

        // Only the current occupier can release the seat. ReferenceEquals compares object
        // identity, so a stop request from any other player is ignored.
        if (occupierServer == null || !ReferenceEquals(occupierServer, realPlayer))
        {
            return;
        }

        StopBehaviour();
    }

    public void ForceStopOccupying(ITelvivanCharacter character)
    {
        // Also called by the subscribed server events for any character, so unrelated characters
        // and null return here.
        if(character != occupierServer || character == null)
        {
            return;
        }

        // The TargetRpc is sent only while the player still has a live connection. A departed or
        // destroyed player only has its server state cleared below.
        if(character.IsRealPlayer && character is PlayerController player && !player.MarkedAsDestroyed && player.connectionToClient != null)
        {
            ResponseFromRequestToPlayRpc(player.connectionToClient, false);
        }
        else if(character is SkinwalkerBase skinwalker)
        {
            skinwalker.Constrainer = null;
            character.Data.isConstrainted = false;
        }

        StopBehaviour();
    }

    private void StopBehaviour()
    {
        // This guard stops the stop events from firing twice, for example when a
        // ForceStopOccupying and a stop request arrive for the same occupier.
        if (occupierServer == null)
        {
            return;
        }

        // Server listeners run while occupierServer still names the character, before it is
        // cleared and the clients are told.
        OnStoppedOccupiedServer.Invoke();

        occupierServer = null;

        OccupationStateChangedRpc(false);
    }

    /// <summary>
    /// Runs only on the client that owns conn, so PlayerClient.Value here is the occupying player.
    /// </summary>
    [TargetRpc]
    public void ResponseFromRequestToPlayRpc(NetworkConnectionToClient conn, bool startLook)
    {
        if(startLook)
        {
            InGameUI.Instance.StopShowingInteraction();

            PlayerController.PlayerClient.Value.IsArcadeConstraint = false;

            // The interactable goes into one of two slots. The constraint-null handler picks the
            // same slot by the same flag when it clears it.
            if (!dontSetForceInteractable)
            {
                PlayerController.PlayerClient.Value.Interaction.ForceInteractable = this;
            }
            else
            {
                PlayerController.PlayerClient.Value.Interaction.LastResortInteractable = this;
            }

            PlayerController.PlayerClient.Value.SetConstraint(constraintTransform, pitchLimit, yawLimit, targetFov, forceCrouch);

            OnClientSetConstraint?.Invoke(PlayerController.PlayerClient.Value);

            // Subscribed once per occupation and removed by the handler itself, so each start
            // produces one stop request.
            PlayerController.OnPlayerClientSetConstraintNull += PlayerController_OnPlayerSetConstraintNull;
        }
        else
        {
            // A server-forced stop only needs the local constraint dropped.
            PlayerController.PlayerClient.Value.SetConstraint(null, 0f, 0f, default, false);
        }
    }

    [ClientRpc]
    private void OccupationStateChangedRpc(bool hasOccupier)
    {
        // Runs on every client, the host included, so that others cannot interact while the seat
        // is occupied.
        this.hasOccupier = hasOccupier;

        OnOccupiedStateChange.Invoke(hasOccupier);

        if(hasOccupier)
        {
            OnStartedOccupied.Invoke();
        }
        else
        {
            OnStoppedOccupied.Invoke();
        }
    }

    void PlayerController_OnPlayerSetConstraintNull(PlayerController ply)
    {
        // The event is static, so constraints cleared on other players are skipped.
        if(!ply.IsMine)
        {
            return;
        }

        if (!dontSetForceInteractable)
        {
            PlayerController.PlayerClient.Value.Interaction.ForceInteractable = null;
        }
        else
        {
            PlayerController.PlayerClient.Value.Interaction.LastResortInteractable = null;
        }

        // The stop Command is sent only while a client connection is active.
        if(NetworkClient.active)
        {
            RequestToStopPlayingCmd();
        }

        PlayerController.OnPlayerClientSetConstraintNull -= PlayerController_OnPlayerSetConstraintNull;
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit) => false;

    public void OnStartedLooking(PlayerController player)
    {
        // The interaction prompt is shown only when the looking player has no active constraint.
        if (!player.ConstraintClient.Enabled)
        {
            InGameUI.Instance.ShowInteraction(null);
        }
    }

    public void OnStoppedLooking()
    {
        InGameUI.Instance.StopShowingInteraction();
    }

    bool IInteractable.LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return LookUpdate(
   in input,
   in interact,
   in interactDown,
   in hit
);
    }
}
