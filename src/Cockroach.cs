/*
 * Moves a cockroach over ground-layer surfaces in fixed ticks of 1/7 s. Start's loop drops it
 * under gravity when no ground is below; otherwise it snaps it to the ground, turns it and steps
 * it forward, climbing onto surfaces it walks into. Two coroutines randomly change sinSpeed and
 * state, and the loop reads both each tick. Update eases the transform from the last tick's pose
 * toward the current one.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class Cockroach : MonoBehaviour
{
	private float sinSpeed = 1f;

	private const float deltaTime = 1f / 7f;
	private const float moveSpeed = 2f;

	private const float sinMultiplier = 60f;
	private const float sinAdditionOverTimeMultiplier = 0.5f;

	private const float sinAddMinInterval = 1f;
	private const float sinAddMaxInterval = 2f;
	private const float sinRandomAddMin = 0.5f;
	private const float sinRandomAddMax = 3f;

	private const float groundHover = 0.1f;

	private const float radius = 0.17799f;

	[SerializeField]
	private CockroachState state;

	public enum CockroachState
	{
		Idle,
		WalkingSteering,
		WalkingStraight,
	}

	private const float minStateChangeTime = 0.5f;
	private const float maxStateChangeTime = 4f;

	private Vector3 spawnPosition;

	private Vector3 currentPosition;
	private Quaternion currentRotation;
	/// <summary>
	/// Setting up rebuilds the whole rotation from world up, so the heading is lost; setting
	/// Vector3.up yields the identity rotation.
	/// </summary>
	public Vector3 currentUp
	{
		get => currentRotation * Vector3.up;
		set => currentRotation = Quaternion.FromToRotation(Vector3.up, value);
	}
	public Vector3 currentRight => currentRotation * Vector3.right;
	public Vector3 currentForward => currentRotation * Vector3.forward;
	private Vector3 lastPosition;
	private Quaternion lastRotation;

	private float lerpTimer;

	IEnumerator Start()
	{
		float sin = 0f;
		float sinOffset = Random.Range(0f, Mathf.PI);

		spawnPosition = transform.position;

		StartCoroutine(RandomSinAdder());
		StartCoroutine(RandomState());

		var waiter = new WaitForSeconds(deltaTime);

		// With moveSpeed 2 and radius 0.17799 this gives 12 sub-steps, each moving at most about
		// 0.024 units, which is shorter than the forward probe.
		int iterations = Mathf.Max(Mathf.CeilToInt(moveSpeed / radius), 1);

		float steppedDeltaTime = deltaTime / iterations;

		float rotation = 0f;

		lastPosition = transform.position;
		lastRotation = transform.rotation;
		currentPosition = transform.position;
		currentRotation = transform.rotation;

		float yVelocity = 0f;
		// Used to check if we JUST hit the ground, which means the big boi fell down somewhere
		float airTime = 0f;

		while (true)
		{
			yield return waiter;

			lastPosition = currentPosition;
			lastRotation = currentRotation;
			lerpTimer = 0f;

			// After falling far below the level, it is put back at its spawn point, upright and at
			// rest.
			if (currentPosition.y < -30f)
			{
				currentPosition = spawnPosition;
				currentUp = Vector3.up;

				yVelocity = 0f;
			}

			float speedMultiplier;
			switch (state)
			{
				case CockroachState.WalkingSteering:
					// Turn rate in degrees per second, at most 60, so one tick turns it at most
					// about 8.6 degrees.
					rotation = Mathf.Sin(sin * sinSpeed + sinOffset) * sinMultiplier;

					sin += deltaTime * sinAdditionOverTimeMultiplier;

					speedMultiplier = sinAdditionOverTimeMultiplier;
					break;

				case CockroachState.WalkingStraight:
					speedMultiplier = 1;
					break;

				default:
					speedMultiplier = 0f;
					break;
			}

			// While yVelocity is zero or negative, the probe length is 1.
			if (!(Physics.Raycast(currentPosition + currentUp * groundHover, -currentUp, out var belowHit, Mathf.Max(yVelocity * deltaTime, 1f), LayerManager.GroundLayer, QueryTriggerInteraction.Ignore)))
			{
				currentUp = Vector3.up;

				airTime += deltaTime;

				yVelocity += Physics.gravity.y * deltaTime;
				currentPosition += deltaTime * yVelocity * Vector3.up;
			}
			else
			{
				// Two airborne ticks (about 0.29 s) exceed 0.2, but one tick (about 0.14 s) does
				// not; after a longer fall the turn reverses its heading.
				if (airTime > 0.2f)
				{
					currentRotation = Quaternion.AngleAxis(180f, currentUp) * currentRotation;
				}
				airTime = 0f;

				yVelocity = 0f;

				currentRotation = Quaternion.AngleAxis(rotation * deltaTime, currentUp) * currentRotation;

				currentPosition = belowHit.point + belowHit.normal * groundHover;

				for (int i = 0; i < iterations; i++)
				{
					// A surface within radius ahead becomes the new floor: up takes its normal,
					// and forward becomes the cross product of the new right axis and that normal,
					// which lies in the surface.
					if (Physics.Raycast(currentPosition, currentForward, out var forwardHit, radius, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
					{
						currentUp = forwardHit.normal;
						var cross = Vector3.Cross(currentRight, forwardHit.normal);
						currentRotation = Quaternion.LookRotation(cross, forwardHit.normal);
					}

					currentPosition += moveSpeed * speedMultiplier * steppedDeltaTime * currentForward;
				}
				yield return null;
			}
		}
	}

	private void Update()
	{
		// Reaches 1 one tick after the pose update; Lerp and Slerp clamp beyond that, so the
		// transform holds at the current pose.
		lerpTimer += Time.deltaTime / deltaTime;
		transform.SetPositionAndRotation(Vector3.Lerp(lastPosition, currentPosition, lerpTimer), Quaternion.Slerp(lastRotation, currentRotation, lerpTimer));
	}

	IEnumerator RandomSinAdder()
	{
		while (true)
		{
			yield return new WaitForSeconds(Random.Range(sinAddMinInterval, sinAddMaxInterval));

			sinSpeed = Random.Range(sinRandomAddMin, sinRandomAddMax);
		}
	}

	IEnumerator RandomState()
	{
		int len = System.Enum.GetValues(typeof(CockroachState)).Length;

		while (true)
		{
			yield return new WaitForSeconds(Random.Range(minStateChangeTime, maxStateChangeTime));

			// Adding 1 to len-1 modulo len always picks a state different from the current one.
			state = (CockroachState)(((int)state + Random.Range(1, len)) % len);
		}
	}
}
