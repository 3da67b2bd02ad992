/*
 * Removes this object on the local client only, after a delay, when activated.
 */
using UnityEngine;

public class DestroyOnActivationClientside : MonoBehaviour, IActivatable
{
    [SerializeField]
	private float delay;

	public void Activate()
	{
		Destroy(gameObject, delay);
	}
}
