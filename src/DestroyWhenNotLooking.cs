/*
 * Drains the local player's sanity when this object is first seen, and again if it is seen after
 * vanishing. FixedUpdate tracks line of sight from the local targettable player. The first
 * sighting costs sanity, and losing sight then hides the object and schedules its removal in three
 * seconds. A renewed sighting within that window, once total seen time passes one second, costs
 * sanity again, plays a sound where the object stood and removes it.
 */
using UnityEngine;

public class DestroyWhenNotLooking : MonoBehaviour
{
	[SerializeField]
	private Transform track;

	[SerializeField]
	private float delaySanityLossWhenFirstSeen;

	[SerializeField]
	private float sanityLossWhenFirstSeen;

	[Space]
	[SerializeField]
	private float delaySanityLossWhenItsNotThereAnymore;

	[SerializeField]
	private float sanityLossWhenItsNotThereAnymore;

	private bool seenOnce;
	private bool markedForDestroy;
	private float seenFor;
	private Vector3 lastPos;
	private void Awake()
	{
		Object.Destroy(gameObject, 30f); // i kinda hate this but it can be used to destroy open mouths of the murderer cockroach due to them always being active
	}


	private void FixedUpdate()
	{
		if (!PlayerController.PlayerClient.Enabled)
		{
			return;
		}

		var ply = PlayerController.PlayerClient.Value;

		if (!EntityUtils.IsTargettablePlayer(ply))
		{
			return;
		}

		bool hasLineOfSight = ply.HasLineOfSightToPosition(track.position, 60);

		if (hasLineOfSight)
		{
			seenFor += Time.deltaTime;
		}

		if (hasLineOfSight && !seenOnce)
		{
			seenOnce = true;
			// A loss of zero skips the cost; a delay of zero applies it at once instead of through
			// TryUtils.InvokeIn.
			if (sanityLossWhenFirstSeen != 0f)
			{
				if (delaySanityLossWhenFirstSeen == 0f)
				{
					ply.Syncer.DecreaseSanityPleaseCmd(sanityLossWhenFirstSeen);
				}
				else
				{
					TryUtils.InvokeIn(ply, delaySanityLossWhenFirstSeen, () => TryUtils.Try(() => ply.Syncer.DecreaseSanityPleaseCmd(sanityLossWhenFirstSeen)));
				}
			}
		}
		else if (markedForDestroy & hasLineOfSight && seenFor > 1f)
		{
			if (sanityLossWhenItsNotThereAnymore != 0f)
			{
				if (delaySanityLossWhenItsNotThereAnymore == 0f)
				{
					ply.Syncer.DecreaseSanityPleaseCmd(sanityLossWhenItsNotThereAnymore);
				}
				else
				{
					TryUtils.InvokeIn(ply, delaySanityLossWhenItsNotThereAnymore, () => TryUtils.Try(() => ply.Syncer.DecreaseSanityPleaseCmd(sanityLossWhenItsNotThereAnymore)));
				}
			}

			SoundManager.PlayClientside3DAudio(new Audio3DMessage(lastPos, 2, 1f, 0.8f + UnityEngine.Random.value * 0.4f, 24f));
			Destroy(gameObject);
		}
		else if (seenOnce && !hasLineOfSight)
		{
			Destroy(gameObject, 3f);
			markedForDestroy = true;
			// Kept so the closing sound plays where the object was when it was hidden.
			lastPos = track.position;

			foreach (var item in GetComponentsInChildren<Renderer>())
			{
				item.enabled = false;
			}

			foreach (var item in GetComponentsInChildren<Collider>())
			{
				item.enabled = false;
			}

			// Rigidbodies handle collision so even if we "destroy" it won't matter (breaks spotlight)
			foreach (var item in GetComponentsInChildren<Rigidbody>())
			{
				item.isKinematic = true;
			}
		}
	}
}
