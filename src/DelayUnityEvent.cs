/*
 * Runs a list of UnityEvents one after another on activation, each waiting its own delay first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class DelayUnityEvent : MonoBehaviour, IActivatable
{
    [System.Serializable]
    public class DelayUnit
    {
        public float delay;
        public UnityEvent actions;
    }

    [SerializeField]
    private DelayUnit[] units;

    public void Activate()
    {
        StartCoroutine(DelayUnities());
    }

    private IEnumerator DelayUnities()
    {
        for (int i = 0; i < units.Length; i++)
        {
            // Delays add up: delays of 1 and 2 fire the second unit 3 seconds after Activate; each
            // call starts another sequence.
            yield return new WaitForSeconds(units[i].delay);
            units[i].actions.Invoke();
        }
    }
}
