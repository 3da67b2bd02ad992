/*
 * On Start, reports its own GameObject to the first ObjectSpawnObserver found on itself or its
 * parents, if any.
 */
using UnityEngine;

public class ObjectSpawnInvoker : MonoBehaviour
{
	private void Start()
	{
		ObjectSpawnObserver obs = GetComponentInParent<ObjectSpawnObserver>();
		if (obs != null)
		{
			obs.OnObjectSpawned(gameObject);
		}
	}
}
