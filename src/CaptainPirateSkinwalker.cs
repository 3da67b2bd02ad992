/*
 * Extends the pirate skinwalker so its normal state first runs a captain-specific think step and
 * then the base behavior; the other overrides have empty bodies.
 */
using UnityEngine;
using UnityEngine.AI;
using static PirateSkinwalker;

public class CaptainPirateSkinwalker : PirateSkinwalker
{
   protected override void NormalState(ref PlayerInput input)
   {
      CaptainThink();

      base.NormalState(ref input);
   }

   private void CaptainThink()
   {
   }

   protected override void UpdateScript()
   {
   }

   protected override void ThinkScript()
   {
   }

   private void DriveShip()
   {
      
   }
}
