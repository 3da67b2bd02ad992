/*
 * Enables or disables every listed Behaviour component together, leaving their GameObjects active.
 */
using UnityEngine;

public class MassActivationBehaviour : MonoBehaviour
{
    [SerializeField] private Behaviour[] behaviours;

    public void SetActive(bool state)
    {
        for (int i = 0, k = behaviours.Length; i < k; i++)
        {
            behaviours[i].enabled = state;
        }
    }
}
