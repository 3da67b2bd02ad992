/*
 * Drives two sets of GameObjects in opposite states, so one SetActive call shows one group and
 * hides the other.
 */
using UnityEngine;

public class MassActivation : MonoBehaviour, IActivatable
{
    [SerializeField] private GameObject[] objects;
    [SerializeField] private GameObject[] inverseObjects;
    
    public void Activate()
    {
        SetActive(true);
    }

    public void SetActive(bool state)
    {
        for (int i = 0, k = objects.Length; i < k; i++)
        {
            objects[i].SetActive(state);
        }
        
        // Inverse objects get the negated state.
        for (int i = 0, k = inverseObjects.Length; i < k; i++)
        {
            inverseObjects[i].SetActive(!state);
        }
    }
}
