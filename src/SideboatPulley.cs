/*
 * Runs a hold-to-operate winch that lowers or raises a side boat on a rope. Starting the hold runs
 * CieLogic on every client. If the boat is docked, it undocks it, sets the rope to full length and
 * animates the rotator back. Otherwise, while held, it shortens the rope each frame and docks the
 * boat when the length hits zero. Releasing stops that coroutine.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class SideboatPulley : HoldInteraction
{
	[SerializeField] private SideBoat targetBoat;
	[SerializeField] private Cabinet rotator;
	[SerializeField] private PulleySystem pulley;
	[SerializeField] private float rotateSpeed = 1f;

	private IEnumerator activeRoutine;
	private IEnumerator undockRoutine;
	public override Vector3? ShowAt => transform.position;

	private bool IsDocked => targetBoat.IsDocked;

	private float PulleyNormalized
	{
		get => targetBoat.NormalizedRopeLength;
		// Writes the same value to the boat and the pulley so the two rope lengths never drift
		// apart.
		set
		{
			targetBoat.NormalizedRopeLength = value;
			pulley.NormalizedRopeLength = value;
		}
	}

	[ClientRpc]
	protected override void OnInteractionStartRpc()
	{
		activeRoutine = CieLogic();
		StartCoroutine(activeRoutine);
	}

	private IEnumerator CieLogic()
	{
		if (IsDocked)
		{
			targetBoat.Undock();
			PulleyNormalized = 1f;
			undockRoutine = UndockRoutine();
			StartCoroutine(undockRoutine);
			yield break;
		}

		while (!IsDocked)
		{
			// Skips shortening while the undock animation is running, so the rotator isn't driven
			// by two routines at once.
			if (undockRoutine != null)
			{
				yield return null;
				continue;
			}

			// With rotateSpeed 1, a full rope takes about one second of holding. Clamp01 makes an
			// exact 0 reachable for the check below.
			PulleyNormalized = Mathf.Clamp01(PulleyNormalized - Time.deltaTime * rotateSpeed);
			rotator.TeleportToStateSilent(PulleyNormalized);

			if (PulleyNormalized == 0f)
			{
				targetBoat.Dock(false);
			}

			yield return null;
		}
	}

	private IEnumerator UndockRoutine()
	{
		float timePassed = 0f;

		while (timePassed < 1f)
		{
			// Dividing by 0.7 makes the progress reach 1 after about 0.7 seconds.
			timePassed += Time.deltaTime / 0.7f;
			rotator.MoveToState(1f, 0f, timePassed);
			yield return null;
		}

		undockRoutine = null;
	}

	[ClientRpc]
	protected override void OnInteractionStoppedRpc()
	{
		if (activeRoutine != null)
		{
			StopCoroutine(activeRoutine);
		}

		activeRoutine = null;
	}

	public override bool Weaved()
	{
		return true;
	}
}
