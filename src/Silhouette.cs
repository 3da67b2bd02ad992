using System.Collections;
using UnityEngine;

/// <summary>
/// Head that peeks out from a corner, waits, then pulls back and destroys itself.
/// </summary>
public class Silhouette : MonoBehaviour
{
	[SerializeField] private Transform headTransform;
	[SerializeField] private Transform bodyTransform;
	[SerializeField] AudioClipMultiple appearClips;
	[SerializeField] private AudioClip escapeClip;
	
	public PeekManager.PeekPoint PeekPoint { get; private set; }

	public void Initialize(in PeekManager.PeekPoint peekPoint)
	{
		PeekPoint = peekPoint;
		
		transform.position = peekPoint.Point;
		transform.forward = peekPoint.Direction;

		StartCoroutine(Lifetime());
	}

	private IEnumerator Lifetime()
	{
		// X sign follows the side so the head leans out away from the corner; random height varies
		// each peek.
		Vector3 endPoint = new Vector3(PeekPoint.leftSided ? 1f : -1f, Random.Range(-0.3f, 1f), 0f);
		bodyTransform.localRotation = Quaternion.Euler(0f, 0f, PeekPoint.leftSided ? -45f : 45f);

		float timePassed = 0f;
		while (timePassed < 1f)
		{
			timePassed += Time.deltaTime;
			headTransform.localPosition = Vector3.Lerp(Vector3.zero, endPoint, timePassed);
			
			yield return null;
		}

		// play appear clip!!!
		AudioPooling.UseVfx().PlaySound(headTransform.position, appearClips.GetClip(), 1f, Random.Range(0.9f, 1.1f), 24f, true);

		// Polling every 0.2 seconds instead of every frame keeps the distance and line checks
		// cheap.
		WaitForSeconds waiter = new WaitForSeconds(0.2f);
		var ply = PlayerController.PlayerClient.Value;
		
		// wait while the player is far away and the corner is in clear sight of their head
		while (EntityUtils.IsTargettablePlayer(ply, null)
		       && (headTransform.position - ply.Position).sqrMagnitude >= 64f
		       && !Physics.Linecast(PeekPoint.Corner, ply.DefaultHeadHeight, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
		{
			yield return waiter;
		}
		
		// Reached once the player is untargettable, within 8 units (64 is 8 squared), or the line
		// from the corner to their head is blocked.
		AudioPooling.UseVfx().PlaySound(headTransform.position, escapeClip, 1f, Random.Range(0.5f, 1.5f), 24f, true);

		// start moving the head to break the sight
		timePassed = 0f;
		while (timePassed < 1f)
		{
			// Times three makes the retreat last about a third of a second; cubing the progress
			// starts slow and snaps back at the end.
			timePassed += Time.deltaTime * 3f;
			headTransform.localPosition = Vector3.Lerp(endPoint, Vector3.zero, timePassed * timePassed * timePassed);
			
			yield return null;
		}
		
		Destroy(gameObject);
	}

	/// <summary>
	/// Removes itself from the shared list however it gets destroyed.
	/// </summary>
	private void OnDestroy()
	{
		SanityInteractions.activeSilhouettes.Remove(this);
	}
}
