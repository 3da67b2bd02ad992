/*
 * Implements a press-and-hold interaction that activates after holdFor seconds of holding, with
 * one interactor at a time. When an interactor is added, the server runs a coroutine that fires
 * configured interruptions at their seconds. It then raises its activation events and sends an RPC
 * so clients set IsActivated too. The local holder runs a separate coroutine that drives the UI
 * fill bar. Letting go stops both, and the local client waits out a penalty cooldown before
 * CanInteract allows a retry.
 */
using Mirror;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One timed step inside a hold: DoOnServer runs on the server when the hold reaches
/// interruptAtSecond. The active field records whether it has fired, and with triggerOnce it stays
/// set across holds, so later holds skip it.
/// </summary>
[Serializable]
public class InteractInterruption
{
	public bool active;

	public bool triggerOnce;

	public float interruptAtSecond;

	public UnityEvent DoOnServer;
}
public class InteractHoldOnce : HoldInteraction, IActivator
{
	[SerializeField]
	private float holdFor = 2f;

	[SerializeField]
	private Optional<float> deactivateAfter;

	[SerializeField]
	private float notCompletePenalty;

	[SerializeField]
	private InteractInterruption[] interruptions;

	private IEnumerator fillRoutineServer;

	private IEnumerator fillRoutineClient;

	[SerializeField]
	private UnityEvent OnInteractionStartServer;

	[SerializeField]
	private UnityEvent OnInteractionStopServer;

	public UnityEvent<PlayerController> OnActivatedOnServer;

	private readonly Cooldown penaltyCooldown = new Cooldown();

	private IOverrideShowInteraction overrideInteraction;

	public override Vector3? ShowAt => base.transform.position;

	public override bool OneInteractorAtTheSameTime => true;

	public float HoldFor
	{
		get
		{
			return holdFor;
		}
		set
		{
			holdFor = value;
		}
	}

	public bool IsActivated { get; private set; }
	public event Action OnActivate;
	private void Awake()
	{
		TryGetComponent<IOverrideShowInteraction>(out overrideInteraction);
	}

	public override bool CanInteract(PlayerController player)
	{
		if (base.enabled && !IsActivated)
		{
			return !penaltyCooldown.InCooldown();
		}
		return false;
	}

	protected override void OnInteractorAddedOnServer(PlayerController ply)
	{
		base.OnInteractorAddedOnServer(ply);
		fillRoutineServer = FillServer();
		StartCoroutine(fillRoutineServer);
		IEnumerator FillServer()
		{
			OnInteractionStartServer.Invoke();
			for (int i = 0; i < interruptions.Length; i++)
			{
				// Re-arms each interruption at the start of a hold, unless triggerOnce applies and
				// it has already fired.
				interruptions[i].active = interruptions[i].triggerOnce && interruptions[i].active;
			}
			float timePassed = 0f;
			while (timePassed < holdFor)
			{
				for (int i = 0; i < interruptions.Length; i++)
				{
					// Checks the time after this frame's step, so an interruption fires on the
					// frame that reaches its second. With interruptAtSecond 1 and deltaTime 0.25,
					// it fires when timePassed is 0.75.
					if (!interruptions[i].active && timePassed + Time.deltaTime >= interruptions[i].interruptAtSecond)
					{
						interruptions[i].active = true;
						interruptions[i].DoOnServer.Invoke();
					}
				}
				timePassed += Time.deltaTime;
				yield return null;
			}
			OnInteractionStopServer.Invoke();
			OnActivatedOnServer.Invoke(ply);
			ItGotActivatedRpc();
			// Cleared so that a removal after completion does not raise OnInteractionStopServer
			// again.
			fillRoutineServer = null;
			IsActivated = true;
			if (deactivateAfter.Enabled)
			{
				this.InvokeIn(deactivateAfter.Value, ForceDeactivate);
			}
			this.OnActivate?.Invoke();
		}
	}

	protected override void OnInteractorRemovedOnServer(PlayerController ply)
	{
		base.OnInteractorRemovedOnServer(ply);
		// Only an unfinished fill raises the stop event here.
		if (fillRoutineServer != null)
		{
			StopCoroutine(fillRoutineServer);
			OnInteractionStopServer.Invoke();
		}
		fillRoutineServer = null;
	}

	public void ForceDeactivate()
	{
		IsActivated = false;
	}

	[ClientRpc]
	private void ItGotActivatedRpc()
	{
		// The host already set the flag and raised OnActivate in the server coroutine.
		if (!base.isServer)
		{
			IsActivated = true;
			this.OnActivate?.Invoke();
		}
		// The server schedules its own deactivation at the end of the fill.
		if (!base.isServer && deactivateAfter.Enabled)
		{
			this.InvokeIn(deactivateAfter.Value, ForceDeactivate);
		}
	}

	protected override void OnIStartedInteracting()
	{
		base.OnIStartedInteracting();
		fillRoutineClient = FillClient();
		StartCoroutine(fillRoutineClient);
		IEnumerator FillClient()
		{
			float timePassed = 0f;
			while (timePassed < 1f)
			{
				// Progress is a 0-to-1 fraction. With holdFor 2 and deltaTime 0.5, it grows by
				// 0.25 per frame and is full after 4 frames.
				timePassed += Time.deltaTime / holdFor;
				StaticInstance<InGameUI>.Instance.UpdateFillInteraction(timePassed);
				yield return null;
			}
			fillRoutineClient = null;
		}
	}

	protected override void OnIStoppedInteracting()
	{
		base.OnIStoppedInteracting();
		if (fillRoutineClient != null)
		{
			StopCoroutine(fillRoutineClient);
		}
		StaticInstance<InGameUI>.Instance.UpdateFillInteraction(0f);
		fillRoutineClient = null;
		// Starts the penalty that CanInteract checks, so this client cannot retry for
		// notCompletePenalty seconds.
		penaltyCooldown.SetCooldown(notCompletePenalty);
	}

	public override void OnStartedLooking(PlayerController player)
	{
		base.OnStartedLooking(player);
		StaticInstance<InGameUI>.Instance.FillInteractionState(state: true);
		if (overrideInteraction != null)
		{
			overrideInteraction.OnStartedLooking(player);
		}
	}

	public override void OnStoppedLooking()
	{
		base.OnStoppedLooking();
		if (overrideInteraction != null)
		{
			overrideInteraction.OnStoppedLooking();
		}
		// Any exception from stopping the coroutine is swallowed, so the fill state below is still
		// reset.
		try
		{
			if (fillRoutineClient != null)
			{
				StopCoroutine(fillRoutineClient);
			}
		}
		catch
		{
		}
		fillRoutineClient = null;
		StaticInstance<InGameUI>.Instance.FillInteractionState(state: false);
	}
}
