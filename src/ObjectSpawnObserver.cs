using System;
using UnityEngine;

/// <summary>
/// ObjectSpawnInvoker invoke ederse onObjectSpawned invoke ediliyor
/// </summary>
public class ObjectSpawnObserver : MonoBehaviour
{
	/// <summary>
	/// Public delegate fields, so any subscriber can overwrite the others with plain assignment.
	/// </summary>
	public Action<GameObject> OnObjectSpawned = null;
	public Action<GameObject[]> OnObjectSpawnedBatch = null;
}
