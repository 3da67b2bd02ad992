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
                // Destroys the GameObject of only the first renderer in each lower LOD, and throws
                // if that LOD has no renderers.
                Destroy(allLods[i].renderers[0].gameObject);
            }
            Destroy(lods);
        }
    }
}
