/*
 * Switches a building's renderers between the Interior layer and their normal layers, depending on
 * whether the camera is inside. Start records the layer of each renderer under this object and of
 * objects later reported by the spawn observers, then begins in the outside state. SetCameraInside
 * moves all recorded objects to the Interior layer or back.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Interior : NetworkBehaviour
{
   private Dictionary<GameObject, int> differentLayerObjects;

   public Vector3 insidePos;
   public float insideYaw;

   public Vector3 outsidePos;
   public float outsideYaw;

   [Space]
   [SerializeField] private ObjectSpawnObserver[] spawnObserver;
   [SerializeField] private MassActivation activateIfInside;

   private bool currentState;

   private static int interiorLayer;
   private static int triggerLayer;
   private static int? defaultLayer;

   private void Start()
   {
      // The layer indices are static and looked up once, by the first instance, using the nullable
      // default layer as the marker.
      if (defaultLayer == null)
      {
         defaultLayer = LayerMask.NameToLayer("Default");
         triggerLayer = LayerMask.NameToLayer("Trigger");
         interiorLayer = LayerMask.NameToLayer("Interior");
      }

      differentLayerObjects = new Dictionary<GameObject, int>();

      foreach (ObjectSpawnObserver item in spawnObserver)
      {
         item.OnObjectSpawned += (GameObject obj) =>
         {
            CollectLayersRecursively(obj);
            SetCameraInside(currentState);
         };

         item.OnObjectSpawnedBatch += (GameObject[] arr) =>
         {
            foreach (GameObject cool in arr)
               CollectLayersRecursively(cool);

            SetCameraInside(currentState);
         };
      }

      foreach (Transform item in transform)
         CollectLayersRecursively(item.gameObject);

      SetCameraInside(false);
   }

   private void CollectLayersRecursively(GameObject obj)
   {
      if (obj.layer != triggerLayer && obj.TryGetComponent<Renderer>(out _))
      {
         // Objects already on the Interior layer are recorded as Default, so they still get a
         // normal layer when inside. Trigger objects and objects without a Renderer are skipped,
         // though their children are still searched.
         differentLayerObjects[obj] = obj.layer == interiorLayer ? defaultLayer.Value : obj.layer;
      }

      foreach (Transform item in obj.transform)
         CollectLayersRecursively(item.gameObject);
   }

   public void SetCameraInside(bool value)
   {
      if (activateIfInside != null)
         activateIfInside.SetActive(value);

      currentState = value;

      foreach (var o in differentLayerObjects)
      {
         var obj = o.Key;

         // Recorded objects that were destroyed compare equal to null and are skipped.
         if (obj == null) 
            continue;

         if (!value)
            obj.layer = interiorLayer;
         else
            obj.layer = o.Value;
      }
   }
}
