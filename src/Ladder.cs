/*
 * Lets the local player climb a ladder between the start and end transforms. Interact turns the
 * player's position into a 0..1 point along the ladder and starts a coroutine. Each frame the
 * coroutine clears velocity, moves that point by forward input, pulls the player toward it and
 * keeps yaw within angleRestriction of the ladder's yaw. Passing either end plays a 0.4 second
 * move to the matching final transform, and then the climb ends. The climb also ends when a
 * constraint-null event arrives for the owned player or the player stops being targetable, and
 * usingLadder keeps a second climb from starting meanwhile.
 */
using System.Collections;
using UnityEngine;

public class Ladder : MonoBehaviour, IInteractable {

	[SerializeField] private Transform start;
	[SerializeField] private Transform startFinal;
	[SerializeField] private Transform end;
	[SerializeField] private Transform endFinal;
	[Space]
	[SerializeField] private float moveSpeed = 4f;
	/// <summary>
	/// Degrees either side of the interpolated ladder yaw that the player's yaw may stay within.
	/// </summary>
	[SerializeField] private float angleRestriction = 30f;

	private float normalizedPosition = 0f;
	private bool usingLadder = false;
	private bool forceLeaveLadder = false;
	
	public Vector3? ShowAt => null;

	public bool CanInteract(PlayerController player) => true;
	public void Interact(PlayerController player)
	{
		// Projects the player onto the ladder axis so climbing resumes from where they grabbed it,
		// clamped to 0..1. A climb already running is left alone.
		if (usingLadder) return;
		normalizedPosition = GetNormalizedPosition(start.position, end.position, player.Position);
		StartCoroutine(LadderRoutine());
	}
	public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit) => false;
	public void OnStartedLooking(PlayerController player) { }
	public void OnStoppedLooking() { }

	private IEnumerator LadderRoutine()
	{
		// Subscribed per climb; unsubscribed when the climb ends or the ladder is destroyed. The
		// flag is cleared here, so only a forced leave during this climb ends it.
		PlayerController.OnPlayerClientSetConstraintNull += PlayerController_OnPlayerClientSetConstraintNull;
		usingLadder = true;
		forceLeaveLadder = false;

		// Drives the local client player, read once when the climb begins.
		PlayerController client = PlayerController.PlayerClient.Value;
		while (!forceLeaveLadder && EntityUtils.IsTargettablePlayer(client))
		{
			ResetVelocity(client);
			
			float forwardInput = client.CurrentInput.z;
			// Pitch above 70 reverses the direction in which forward input moves along the ladder.
			float forwardMultiplier = client.data.pitch > 70f ? -1f : 1f;

			float startYaw = start.eulerAngles.y;
			float endYaw   = end.eulerAngles.y;

			Vector3 dimension = end.position - start.position;

			// Dividing by the ladder length turns metres per second into 0..1 units. For example,
			// speed 4, full input and an 8 m ladder give 0.5 per second, so a full climb takes 2
			// seconds.
			normalizedPosition += moveSpeed * forwardMultiplier * forwardInput * Time.deltaTime / dimension.magnitude;

			Transform fromTarget;
			Transform finalTarget;

			// Only leaving the 0..1 range chooses an end, and that end's final transform is where
			// the player dismounts.
			if (normalizedPosition < 0f) {
				fromTarget  = start;
				finalTarget = startFinal;
			} else if (normalizedPosition > 1f) {
				fromTarget  = end;
				finalTarget = endFinal;
			} else
				(fromTarget, finalTarget) = (null, null);

			if (finalTarget != null)
			{
				float fromYaw = fromTarget.eulerAngles.y;
				float finalYaw = finalTarget.eulerAngles.y;

				float timePassed = 0f;

				while (timePassed < 1f)
				{
					ResetVelocity(client);
					// t reaches 1 after 0.4 seconds. Vector3.Lerp and Mathf.LerpAngle clamp t, so
					// any overshoot on the last frame stays at the final transform.
					timePassed += Time.deltaTime / 0.4f;
					float t = timePassed;
					
					Vector3 newPos = Vector3.Lerp(fromTarget.position, finalTarget.position, t);
					// ForceMove takes a displacement, so the gap to the lerped point is passed.
					client.ForceMove(newPos - client.Position);
					
					float lerpedYaw = Mathf.LerpAngle(fromYaw, finalYaw, t);
					client.data.yaw = MathUtils.ClampAngle(client.data.yaw, lerpedYaw - angleRestriction, lerpedYaw + angleRestriction);
					yield return null;
				}
				// Leaves the loop, so the handler is detached below as after a forced leave.
				break;
			}

			// Moves 15 × deltaTime of the remaining gap each frame, for example 25% at 60 fps, so
			// the player eases onto the ladder instead of snapping to it.
			client.ForceMove((start.position + dimension * normalizedPosition - client.Position) * (Time.deltaTime * 15f));

			float yaw = Mathf.LerpAngle(startYaw, endYaw, normalizedPosition);
			client.data.yaw = MathUtils.ClampAngle(client.data.yaw, yaw - angleRestriction, yaw + angleRestriction);
			yield return null;
		}

		PlayerController.OnPlayerClientSetConstraintNull -= PlayerController_OnPlayerClientSetConstraintNull;
		usingLadder = false;
	}
	/// <summary>
	/// Clears stored vertical and horizontal velocity each frame, so none carries over while
	/// movement is forced.
	/// </summary>
	private static void ResetVelocity(PlayerController client) {
		client.data.velocityY = 0f;
		client.data.velocityXZ = Vector3.zero;
	}

	/// <summary>
	/// Removing a handler that was never added does nothing, so this is harmless when no climb is
	/// running.
	/// </summary>
	private void OnDestroy()
	{
		PlayerController.OnPlayerClientSetConstraintNull -= PlayerController_OnPlayerClientSetConstraintNull;
	}

	private void PlayerController_OnPlayerClientSetConstraintNull(PlayerController ply)
	{
		// Only events about the locally owned player end the climb.
		if (!ply.IsMine)
			return;

		forceLeaveLadder = true;
	}

	public static float GetNormalizedPosition(Vector3 start, Vector3 end, Vector3 playerPosition)
	{
		Vector3 dimension = end - start;
		// Projects onto the axis, clamps to the ladder's length and divides by it. For example,
		// with start (0,0,0), end (0,4,0) and the player at y=1, the result is 1/4 = 0.25. Points
		// below start give 0 and points past end give 1.
		return Mathf.Clamp(Vector3.Dot(playerPosition - start, dimension.normalized), 0f, dimension.magnitude) / dimension.magnitude;
	}
	
	private static float EaseOutCubic(float x) => 1f - Mathf.Pow(1f - x, 3f);
}
