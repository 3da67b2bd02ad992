/*
 * A pirate skinwalker subclass with empty think and update overrides, holding a captain's order
 * and a time before which the order is not acted on.
 */
using UnityEngine;
using static PirateSkinwalker;

public class CrewSkinwalker : PirateSkinwalker
{
   private CaptainsOrder captainsOrder = default;
   private float orderApplyTime = default;

   protected override void ThinkScript()
   {
   }

   protected override void UpdateScript()
   {
   }

   private void CrewThink()
   {
      if (Time.time < orderApplyTime)
         return;

      // SuitYourself is replaced by a random order. Random.Range with int bounds excludes the
      // upper bound, so the cast value runs from 1 to one less than the enum's name count.
      if (captainsOrder == CaptainsOrder.SuitYourself)
         captainsOrder = (CaptainsOrder) Random.Range(1, System.Enum.GetNames(typeof(CaptainsOrder)).Length);

      switch (captainsOrder)
      {
         case CaptainsOrder.BoardEnemyShip:
            break;

         case CaptainsOrder.HandleSails:
            break;

         case CaptainsOrder.ThrowCannonball:
            break;

         default:
            break;
      }
   }
}
