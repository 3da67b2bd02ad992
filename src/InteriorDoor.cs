/*
 * Moves a player into the linked interior, or out when toOutside is set.
 */
using UnityEngine;

public class InteriorDoor : MonoBehaviour
{
   [SerializeField] private Interior interior;
   [SerializeField] private bool toOutside;

   public void ActivateOnServer(PlayerController player)
   {
      player.SetInteriorOnServer(interior, !toOutside);
   }
}
