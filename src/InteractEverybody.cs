/*
 * Gathers, on the server, the players who interact with this object and fires OnActivate once
 * every player counted by EntityUtils.TargettablePlayers has joined. Interact sends
 * IInteractedCmd, which toggles the sender in interactedPlayers. A player who joins gets a target
 * RPC that shows the waiting UI and holds their constraint, and a player who leaves gets one that
 * undoes it. Leave, death and backrooms events also remove players and can complete the set. With
 * interactOnce the object locks after its first activation; otherwise it can gather again.
 */
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InteractEverybody : NetworkBehaviour, IActivator, IInteractable
{
	[SerializeField]
	private bool interactOnce;

	/// <summary>
	/// Server-only: created in OnStartServer, so it stays null on a client that is not the server.
	/// </summary>
	private HashSet<PlayerController> interactedPlayers;
	public bool IsActivated { get; private set; }

	public Vector3? ShowAt => null;
	public event Action OnActivate;

	public override void OnStartServer()
	{
		base.OnStartServer();
		interactedPlayers = new HashSet<PlayerController>();
		PlayerController.OnPlayerLeft += RemovePlayer;
		PlayerController.OnPlayerDied += RemovePlayer;
		PlayerController.OnPlayerFallenToBackrooms += RemovePlayer;
	}

	public override void OnStopServer()
	{
		base.OnStopServer();
		PlayerController.OnPlayerLeft -= RemovePlayer;
		PlayerController.OnPlayerDied -= RemovePlayer;
		PlayerController.OnPlayerFallenToBackrooms -= RemovePlayer;
	}

	private void RemovePlayer(PlayerController ply)
	{
		// Once a single-use object has fired, nothing changes the set any more.
		if (interactOnce && IsActivated)
		{
			return;
		}
		int count = interactedPlayers.Count;
		interactedPlayers.Remove(ply);
		int num = EntityUtils.TargettablePlayers().Count();
		// Losing any player can also complete the set, e.g. 2 of 3 joined and the third
		// dies: 2 joined now equals 2 targettable.
		if (!IsActivated && interactedPlayers.Count == num && num > 0)
		{
			OnActivated();
			return;
		}
		// Only release the player if they were actually in the set.
		if (count != interactedPlayers.Count)
		{
			if (IsActivated && interactedPlayers.Count != num)
			{
				IsActivated = false;
			}
			// A player marked as destroyed gets no target RPC, since this path also runs when a
			// player leaves.
			if (!ply.MarkedAsDestroyed)
			{
				ResponseFromRequestToPlayRpc(ply.connectionToClient, startLook: false);
			}
		}
	}

	private void AddPlayer(PlayerController ply)
	{
		if (interactOnce && IsActivated)
		{
			return;
		}
		// Add returning false means the player was already waiting, so a duplicate request does
		// nothing.
		if (!interactedPlayers.Add(ply))
		{
			return;
		}
		// Example: 3 targettable players with 2 waiting, and the third joins. 3 equals 3, so the
		// set activates, and this player is released with the others in OnActivated instead of
		// being told to wait.
		if (!IsActivated && interactedPlayers.Count == EntityUtils.TargettablePlayers().Count())
		{
			OnActivated();
		}
		else
		{
			ResponseFromRequestToPlayRpc(ply.connectionToClient, startLook: true);
		}
	}

	private void OnActivated()
	{
		// IsActivated is true only while OnActivate listeners run, then drops back to
		// interactOnce. A false value lets a new round gather; a true value keeps AddPlayer,
		// RemovePlayer and CanInteract locked.
		IsActivated = true;
		this.OnActivate?.Invoke();
		IsActivated = interactOnce;
		ActivatedOnceRpc(IsActivated);
		foreach (PlayerController interactedPlayer in interactedPlayers)
		{
			if (!interactedPlayer.MarkedAsDestroyed)
			{
				ResponseFromRpc(interactedPlayer.connectionToClient);
			}
		}
		interactedPlayers.Clear();
	}

	public bool CanInteract(PlayerController player)
	{
		if (StaticInstance<InGameUI>.Instance != null)
		{
			// Requires the in-game UI, no running general interaction cooldown, no single-use
			// lock, and a player who is not small.
			if (!StaticInstance<InGameUI>.Instance.generalInteractionCooldownFix.InCooldown() && (!interactOnce || !IsActivated))
			{
				return !player.data.isSmall;
			}
			return false;
		}
		return false;
	}

	public void Interact(PlayerController player)
	{
		IInteractedCmd();
	}

	[Command(requiresAuthority = false)]
	private void IInteractedCmd(NetworkConnectionToClient conn = null)
	{
		if (PlayerController.GetPlayerFromConnection(conn, out var player))
		{
			// A second interaction from a waiting player takes them back out.
			if (interactedPlayers.Contains(player))
			{
				RemovePlayer(player);
			}
			else
			{
				AddPlayer(player);
			}
		}
	}

	[Command(requiresAuthority = false)]
	private void RequestToStopPlayingCmd(NetworkConnectionToClient conn = null)
	{
		if (PlayerController.GetPlayerFromConnection(conn, out var player))
		{
			RemovePlayer(player);
		}
	}

	[ClientRpc]
	private void ActivatedOnceRpc(bool activated)
	{
		IsActivated = activated;
	}

	[TargetRpc]
	private void ResponseFromRpc(NetworkConnectionToClient conn)
	{
		PlayerController.PlayerClient.Value.Interaction.ForceInteractable = null;
		StaticInstance<InGameUI>.Instance.WaitingForOtherPlayersState(activated: false);
		// The handler is removed before the constraint is cleared, so if clearing raises the
		// null-constraint event, it does not send a stop request.
		PlayerController.OnPlayerClientSetConstraintNull -= PlayerController_OnPlayerSetConstraintNull;
		PlayerController.PlayerClient.Value.SetConstraint(null, 0f, 0f);
	}

	[TargetRpc]
	public void ResponseFromRequestToPlayRpc(NetworkConnectionToClient conn, bool startLook)
	{
		if (startLook)
		{
			StaticInstance<InGameUI>.Instance.WaitingForOtherPlayersState(activated: true);
			PlayerController.PlayerClient.Value.IsArcadeConstraint = false;
			PlayerController.PlayerClient.Value.SetConstraintCurrent();
			PlayerController.PlayerClient.Value.Interaction.ForceInteractable = this;
			PlayerController.OnPlayerClientSetConstraintNull += PlayerController_OnPlayerSetConstraintNull;
		}
		else
		{
			PlayerController.PlayerClient.Value.Interaction.ForceInteractable = null;
			StaticInstance<InGameUI>.Instance.WaitingForOtherPlayersState(activated: false);
			PlayerController.OnPlayerClientSetConstraintNull -= PlayerController_OnPlayerSetConstraintNull;
			PlayerController.PlayerClient.Value.SetConstraint(null, 0f, 0f);
		}
	}

	/// <summary>
	/// Runs on the waiting client when its constraint becomes null and asks the server to drop this
	/// player. It unsubscribes itself, so it reacts once per wait.
	/// </summary>
	private void PlayerController_OnPlayerSetConstraintNull(PlayerController ply)
	{
		if (ply.IsMine)
		{
			RequestToStopPlayingCmd();
			StaticInstance<InGameUI>.Instance.WaitingForOtherPlayersState(activated: false);
			PlayerController.PlayerClient.Value.Interaction.ForceInteractable = null;
			PlayerController.OnPlayerClientSetConstraintNull -= PlayerController_OnPlayerSetConstraintNull;
		}
	}

	public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
	{
		return false;
	}

	public void OnStartedLooking(PlayerController player)
	{
		if (!player.ConstraintClient.Enabled)
		{
			StaticInstance<InGameUI>.Instance.ShowInteraction();
		}
	}

	public void OnStoppedLooking()
	{
		StaticInstance<InGameUI>.Instance.StopShowingInteraction();
	}
}
