/*
 * One-shot interaction: the server accepts the first request, runs InteractPredicted and
 * broadcasts it so other clients run it too. doImmediately fires at once, and IsActivated and
 * OnActivate follow after finishDelay. An optional deactivateAfter timer then resets the object.
 */
using Mirror;
using System;
using UnityEngine;

public class InteractOnce : NetworkBehaviour, IActivator, IInteractable
{
	[SerializeField]
	private float finishDelay = 15f;

	[SerializeField]
	private Optional<float> deactivateAfter;

	private bool startedEvent;

	public bool IsActivated { get; private set; }
	public bool IsActivatable { get; set; } = true;

	public UnityEngine.Events.UnityEvent doImmediately;
	public Vector3? ShowAt => base.transform.position;
	public event Action OnActivate;

	public bool CanInteract(PlayerController player)
	{
		if (!IsActivated && !startedEvent)
		{
			return IsActivatable;
		}
		return false;
	}

	public void Interact(PlayerController player)
	{
		TryInteract();
	}

	[Command(requiresAuthority = false)]
	private void TryInteract()
	{
		if (!startedEvent && !IsActivated)
		{
			InteractPredicted();
			InteractResultRpc();
		}
	}

	[ClientRpc]
	private void InteractResultRpc()
	{
		if (!base.isServer)
		{
			InteractPredicted();
		}
	}

	private void InteractPredicted()
	{
		startedEvent = true;
		doImmediately.Invoke();
		// Both timers start together. With finishDelay 15 and deactivateAfter 20, the object
		// activates at 15 seconds and resets at 20. startedEvent blocks requests until 15 seconds,
		// and IsActivated blocks them after that.
		this.InvokeIn(finishDelay, delegate
		{
			IsActivated = true;
			this.OnActivate?.Invoke();
			startedEvent = false;
		});
		if (deactivateAfter.Enabled)
		{
			this.InvokeIn(deactivateAfter.Value, delegate
			{
				IsActivated = false;
				startedEvent = false;
			});
		}
	}

	public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
	{
		return false;
	}

	public void OnStartedLooking(PlayerController player)
	{
		StaticInstance<InGameUI>.Instance.ShowInteraction();
	}

	public void OnStoppedLooking()
	{
		StaticInstance<InGameUI>.Instance.StopShowingInteraction();
	}
}
