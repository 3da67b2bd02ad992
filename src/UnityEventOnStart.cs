/*
 * Invokes a UnityEvent set in the Inspector once, in Start.
 */
using UnityEngine;
using UnityEngine.Events;

public class UnityEventOnStart : MonoBehaviour 
{
	[SerializeField] UnityEvent eventAtStart;
	
	void Start(){
		eventAtStart.Invoke();
	}

}
