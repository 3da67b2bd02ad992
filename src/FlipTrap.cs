/*
 * Flips a trap half a turn when a targettable character inside it stops being safe, then resets it
 * after two seconds. Each trigger entry starts a watch coroutine for that character. The cant flag
 * blocks overlapping flips, and Relife re-arms the trap for anyone still inside.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class FlipTrap : MonoBehaviour
{
   [SerializeField] private TelvivanCharacterTrigger trigger;
   [SerializeField] private BoxCollider col;
   [SerializeField] private Animator anim;

   private static readonly int HASH_FLIP_FORWARD = Animator.StringToHash("FlipForward");
   private static readonly int HASH_FLIP_BACK = Animator.StringToHash("FlipBack");

   private bool cant;

   private void OnEnable()
   {
      trigger.OnEntered.AddListener(OnEntered);
   }

   private void OnDisable()
   {
      trigger.OnEntered.RemoveListener(OnEntered);
   }

   private void OnEntered(ITelvivanCharacter cc)
   {
      if (cant)
         return;

      StartCoroutine(LogicCoroutine(cc));
   }

   private IEnumerator LogicCoroutine(ITelvivanCharacter cc)
   {
      // Waits while the character stays targettable, inside and safe. Leaving or becoming
      // untargettable ends the watch without a flip.
      while (EntityUtils.IsTargettableCharacter(cc) && trigger.TelvivanCharactersInside.Contains(cc) && cc.IsSafe)
         yield return null;

      if (EntityUtils.IsTargettableCharacter(cc) && trigger.TelvivanCharactersInside.Contains(cc))
      {
         // Another character's watch may have flipped the trap during the wait.
         if (cant)
            yield break;

         cant = true;
         col.enabled = false;

         Tweener tw;

         // A character on the forward side (positive horizontal dot product) flips the trap to
         // +180 degrees on X; otherwise it flips to -180.
         if (Vector3.Dot(MathUtils.WithoutYAxis(cc.Position - transform.position), MathUtils.WithoutYAxis(transform.forward)) > 0)
            tw = transform.DORotate(new Vector3(180, 0, 0), 2f);
         else
            tw = transform.DORotate(new Vector3(-180, 0, 0), 2f);

         // Rewinding on completion snaps the rotation back to where the tween started.
         tw.OnComplete(() => { tw.Rewind(true); });
   
         yield return new WaitForSeconds(2f);

         Relife();
      }
      else
         yield break;
   }

   private void Relife()
   {
      cant = false;
      col.enabled = true;

      ITelvivanCharacter cc = trigger.TelvivanCharactersInside.FirstOrDefault();

      if (cc != null)
         OnEntered(cc);
   }
}
