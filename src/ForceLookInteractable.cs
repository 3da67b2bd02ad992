/*
 * Base class for networked objects that a character occupies through a ForceLook. It subscribes to
 * the ForceLook's server and client occupancy events. When occupation begins, it starts the
 * subclass's LifetimeServer coroutine with the occupant on the server and LifetimeClient on
 * clients, and it stops them when occupation ends. Listeners are added on start and removed on
 * stop, and again in OnDestroy.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public abstract class ForceLookInteractable : NetworkBehaviour
{
   [SerializeField] protected ForceLook forceLooker;

   /// <summary>
   /// These are stored so that the exact coroutine started for the current occupation can be
   /// stopped later.
   /// </summary>
   private IEnumerator cannonServerLifetime;
   private IEnumerator cannonClientLifetime;

   public ForceLook ForceLook => forceLooker;
   public Transform ConstraintTransform => forceLooker.ConstraintTransform;

   public override void OnStartServer()
   {
      base.OnStartServer();

      forceLooker.OnStartedOccupiedServer.AddListener(OnStartedOccupiedServer);
      forceLooker.OnStoppedOccupiedServer.AddListener(OnStoppedOccupiedServer);
   }

   public override void OnStopServer()
   {
      base.OnStopServer();

      forceLooker.OnStartedOccupiedServer.RemoveListener(OnStartedOccupiedServer);
      forceLooker.OnStoppedOccupiedServer.RemoveListener(OnStoppedOccupiedServer);
   }

   public override void OnStartClient()
   {
      base.OnStartClient();

      forceLooker.OnStartedOccupied.AddListener(OnStartedOccupiedClient);
      forceLooker.OnStoppedOccupied.AddListener(OnStoppedOccupiedClient);
   }

   public override void OnStopClient()
   {
      base.OnStopClient();

      forceLooker.OnStartedOccupied.RemoveListener(OnStartedOccupiedClient);
      forceLooker.OnStoppedOccupied.RemoveListener(OnStoppedOccupiedClient);
   }

   private void OnDestroy()
   {
      // Removing listeners here too covers destruction without a matching stop callback; removing
      // a UnityEvent listener that was never added does nothing.
      forceLooker.OnStartedOccupiedServer.RemoveListener(OnStartedOccupiedServer);
      forceLooker.OnStoppedOccupiedServer.RemoveListener(OnStoppedOccupiedServer);
      forceLooker.OnStartedOccupied.RemoveListener(OnStartedOccupiedClient);
      forceLooker.OnStoppedOccupied.RemoveListener(OnStoppedOccupiedClient);
   }

   private void OnStartedOccupiedServer(ITelvivanCharacter cc)
   {
      // The occupant is passed to the subclass coroutine so it can read that character's input and
      // view angles.
      cannonServerLifetime = LifetimeServer(cc);

      StartCoroutine(cannonServerLifetime);
   }

   private void OnStoppedOccupiedServer()
   {
      if (cannonServerLifetime != null)
         StopCoroutine(cannonServerLifetime);

      cannonServerLifetime = null;
   }

   private void OnStartedOccupiedClient()
   {
      cannonClientLifetime = LifetimeClient();

      StartCoroutine(cannonClientLifetime);
   }

   private void OnStoppedOccupiedClient()
   {
      // Stops the client coroutine only if one is stored, like the server side.
      if (cannonClientLifetime != null)
         StopCoroutine(cannonClientLifetime);

      cannonClientLifetime = null;
   }

   /// <summary>
   /// Subclasses loop in these until stopped, so each runs only while the object is occupied.
   /// </summary>
   protected abstract IEnumerator LifetimeServer(ITelvivanCharacter owner);
   protected abstract IEnumerator LifetimeClient();
}
