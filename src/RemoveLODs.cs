using UnityEngine;

public class RemoveLODs : MonoBehaviour
{
    /// <summary>
    /// Every LODGroup in the scene, inactive ones included, keeps only LOD 0. The group itself is
    /// then destroyed so it no longer switches renderers.
    /// </summary>
    void Start()
    {
        foreach (var lods in FindObjectsByType<LODGroup>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            var allLods = lods.GetLODs();
            for (int i = 1, l = allLods.Length; i < l; i++)
            {
                // Destroys the GameObject of every renderer in each lower LOD, except objects that
                // also hold a LOD 0 renderer.
                foreach (var r in allLods[i].renderers)
                {
                    if (!System.Array.Exists(allLods[0].renderers, top => top.gameObject == r.gameObject))
                        Destroy(r.gameObject);
                }
            }
            Destroy(lods);
        }
    }
}
