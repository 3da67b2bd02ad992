/*
 * Keeps a snowfall emitter 3 units above the local player, but out of a box-shaped region. Once
 * the local player is set, a coroutine polls every 0.49 seconds and places the emitter. The
 * coroutine runs until the component is disabled or the player is gone.
 */
using System.Collections;
using UnityEngine;

public class SnowFallLimiter : MonoBehaviour
{
	[SerializeField] private Transform snowFallTransform;
	[SerializeField] private float stopDistanceX = 20f;
	[SerializeField] private float stopDistanceZ = 13f;

	private PlayerController client;
	private IEnumerator clientRoutine;
	private Bounds bounds;
	
	private void OnEnable()
	{
		bounds = GetComponent<BoxCollider>().bounds;
		PlayerController.OnPlayerClientSet.SubscribeToEvent(OnClientSet);
	}

	private void OnDisable()
	{
		PlayerController.OnPlayerClientSet.UnsubscribeToEvent(OnClientSet);
		if (clientRoutine != null)
		{
			StopCoroutine(clientRoutine);
		}
		clientRoutine = null;
	}

	private void OnClientSet(PlayerController controller)
	{
		client = controller;
		clientRoutine = Lifetime();
		StartCoroutine(clientRoutine);
	}

	private IEnumerator Lifetime()
	{
		var waiter = new WaitForSeconds(0.49f);
		while (true)
		{
			yield return waiter;

			if (client == null) yield break;
			
			Vector3 point;
			
			// Applies when the player is inside the box or within stopDistanceZ past its max-z
			// face. The emitter is then put stopDistanceZ beyond that face, at the player's x.
			if (bounds.Contains(client.Position) || bounds.Contains(client.Position + new Vector3(0f, 0f, -stopDistanceZ)))
			{
				point = bounds.max.AsOfX(client.Position.x);
				point.z += stopDistanceZ;
			}
			else
			{
				point = client.Position;
			}
			
			snowFallTransform.position = point.AsOfY(client.Position.y + 3f);
		}
	}
}
