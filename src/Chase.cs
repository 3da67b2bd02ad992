/*
 * Runs a chase along a spline. A coroutine ticks every 0.7 seconds and ranks the targetable
 * chasees by how far along the spline they are. It keeps the leader at the default speed, speeds
 * up trailing chasees that are far from the leader, and raises OnChaseeLeftBehind for any chasee
 * the chaser has passed. StartChase fills the set and starts the loop, EndChase restores speeds
 * and stops it, and player death, fall and leave events drop single chasees.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using Mirror;
using UnityEngine.Splines;

public class Chase : NetworkBehaviour {
	private const float WAITER_DELTA_TIME = 0.7f;

	/// <summary>
	/// Shared by every instance, so one cached WaitForSeconds serves all ticks instead of
	/// allocating a new one each time.
	/// </summary>
	private static readonly WaitForSeconds waiter = new WaitForSeconds(WAITER_DELTA_TIME);

	[SerializeField] private float minSpeedMultiplier = 1f;
	[SerializeField] private float maxSpeedMultiplier = 1.65f;

	[SerializeField] private float defaultSpeedMultiplier = 1f;

	[SerializeField] private float speedUpThePlayerRadius = 3.5f;

	[SerializeField] private Optional<FakeParent> mostForwardPlayerTransform;
	[SerializeField] private Optional<FakeParent> mostBackPlayerTransform;

	public UnityEvent<IMoveSpeedAdjustable> OnChaseeLeftBehind;

	private readonly HashSet<IMoveSpeedAdjustable> chasees = new HashSet<IMoveSpeedAdjustable>();

	public bool InChase => lifetimeRoutine != null;

	private Spline spline;

	private IEnumerator lifetimeRoutine;

	private Transform parent;

	private Transform chaser;

	float inChaseFor = 0f;

	// Events
	public override void OnStartClient() {
		base.OnStartClient();
		PlayerController.OnPlayerDied += RemoveChasee;
		PlayerController.OnPlayerFallenToBackrooms += RemoveChasee;
		PlayerController.OnPlayerLeft += RemoveChasee;
	}

	private void OnDestroy() {
		PlayerController.OnPlayerDied -= RemoveChasee;
		PlayerController.OnPlayerFallenToBackrooms -= RemoveChasee;
		PlayerController.OnPlayerLeft -= RemoveChasee;
	}

	public void SetSpline(Transform parent, Spline spline) {
		this.parent = parent;
		this.spline = spline;
	}

	public void AddChasee(IMoveSpeedAdjustable chasee) {
		chasees.Add(chasee);
	}

	public void RemoveChasee(IMoveSpeedAdjustable chasee) {
		if (chasee == null) {
			return;
		}

		// The multiplier goes back to 1 before removal so a departing chasee does not keep a
		// boosted speed; this happens even if the chasee was not in the set.
		chasee.MoveSpeedMultiplier = 1f;
		chasees.Remove(chasee);
	}

	public void StartChase(Transform parent, Spline spline, IEnumerable<IMoveSpeedAdjustable> chasee, Transform chaser) {
		if (MultiplayerNetworkManager.IsGameFinishing) {
			return;
		}

		this.chaser = chaser;

		SetSpline(parent, spline);

		// UnionWith merges into the existing set, so chasees registered earlier through AddChasee
		// stay in the chase and duplicates are ignored.
		chasees.UnionWith(chasee);

		foreach (IMoveSpeedAdjustable moveSpeedAdjustable in chasees) {
			if (moveSpeedAdjustable is PlayerController ply) {
				ply.InChase = true;
			}
		}

		lifetimeRoutine = Lifetime();
		StartCoroutine(lifetimeRoutine);
	}

	public void EndChase() {
		foreach (IMoveSpeedAdjustable moveSpeedAdjustable in chasees) {
			if (moveSpeedAdjustable is PlayerController ply) {
				ply.InChase = false;
			}

			moveSpeedAdjustable.MoveSpeedMultiplier = 1f;
		}

		chasees.Clear();

		if (lifetimeRoutine != null) {
			StopCoroutine(lifetimeRoutine);
		}

		lifetimeRoutine = null;
	}

	private IEnumerator Lifetime() {
		while (true) {
			yield return waiter;

			// inChaseFor grows by 0.7 per tick, so the left-behind checks below (which need more
			// than 1.5) first run on the third tick, about 2.1 seconds in.
			inChaseFor += WAITER_DELTA_TIME;
			Think();
		}
	}

	private void Think() {
		IMoveSpeedAdjustable[] choosableChasees = chasees.Where(x => !x.IsNotTargettable).ToArray();

		// With zero or one targetable chasee there is nothing to rank: a single chasee gets both
		// markers and the default speed, and an empty array just returns.
		if (choosableChasees.Length <= 1) {
			foreach (var chasee in choosableChasees) {
				if (chaser != null && inChaseFor > 1.5f) {
					var nPos = parent.InverseTransformPoint(chasee.Position);
					SplineUtility.GetNearestPoint(spline, nPos, out _, out var curPosF);

					var ppos = parent.InverseTransformPoint(chaser.position);
					SplineUtility.GetNearestPoint(spline, ppos, out _, out var chaserPosF);

					// Both values are normalized positions along the spline from GetNearestPoint,
					// taken in the parent's local space, so a larger chaser value means the chaser
					// is further along; the event fires again on every tick while this holds.
					if (chaserPosF > curPosF) {
						OnChaseeLeftBehind.Invoke(chasee);
					}
				}

				if (mostForwardPlayerTransform.Enabled && chasee is PlayerController firstPer) {
					mostForwardPlayerTransform.Value.SetParent(firstPer.transform);
				}

				if (mostBackPlayerTransform.Enabled && chasee is PlayerController lastPer) {
					mostBackPlayerTransform.Value.SetParent(lastPer.transform);
				}

				chasee.MoveSpeedMultiplier = defaultSpeedMultiplier;
			}

			return;
		}

		(IMoveSpeedAdjustable Chasee, float SplinePosition)[] denseArray = choosableChasees.Select(chasee => {
			var nPos = parent.InverseTransformPoint(chasee.Position);
			SplineUtility.GetNearestPoint(spline, nPos, out _, out var curPosF);

			return (Chasee: chasee, SplinePosition: curPosF);
		}).OrderByDescending(item => item.SplinePosition).ToArray();

		if (chaser != null && inChaseFor > 1.5f) {
			var ppos = parent.InverseTransformPoint(chaser.position);
			SplineUtility.GetNearestPoint(spline, ppos, out _, out var chaserPosF);

			foreach ((IMoveSpeedAdjustable Chasee, float SplinePosition) valueTuple in denseArray) {
				if (chaserPosF > valueTuple.SplinePosition) {
					OnChaseeLeftBehind.Invoke(valueTuple.Chasee);
				}
			}
		}

		if (mostForwardPlayerTransform.Enabled && denseArray[0].Chasee is PlayerController firstPlayer) {
			mostForwardPlayerTransform.Value.SetParent(firstPlayer.transform);
		}

		if (mostBackPlayerTransform.Enabled && denseArray[^1].Chasee is PlayerController lastPlayer) {
			mostBackPlayerTransform.Value.SetParent(lastPlayer.transform);
		}

		denseArray[0].Chasee.MoveSpeedMultiplier = defaultSpeedMultiplier;

		for (int i = 1, len2 = denseArray.Length; i < len2; i++) {
			// Squared distances avoid a square root; with the default radius 3.5 the threshold is
			// 12.25.
			if ((denseArray[i].Chasee.Position - denseArray[0].Chasee.Position).sqrMagnitude > speedUpThePlayerRadius * speedUpThePlayerRadius) {
				// Speed scales with rank. With three chasees and the default range 1 to 1.65,
				// index 1 gets t 0.5 and a multiplier of 1.325, and index 2 gets t 1 and 1.65.
				float t = i / (float) (len2 - 1);

				var multiplierForPlayer = Mathf.Lerp(minSpeedMultiplier, maxSpeedMultiplier, t);
				denseArray[i].Chasee.MoveSpeedMultiplier = multiplierForPlayer;
			} else {
				denseArray[i].Chasee.MoveSpeedMultiplier = defaultSpeedMultiplier;
			}
		}
	}
}
