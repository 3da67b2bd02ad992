using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leaves footprints on snow: copies of the footprint prefab, reusing the oldest once the limit is
/// reached.
/// </summary>
public class FootprintManager : StaticInstance<FootprintManager>
{
    [SerializeField] private GameObject footprintPrefab;
    [SerializeField] private int maxFootprints = 64;

    private readonly Queue<GameObject> footprints = new Queue<GameObject>();

    /// <summary>
    /// Places a footprint at pos facing yaw; a left print is the right one mirrored.
    /// </summary>
    public void Footprint(Vector3 pos, float yaw, bool isLeftFoot)
    {
        var print = footprints.Count < maxFootprints ? Instantiate(footprintPrefab, transform) : footprints.Dequeue();
        footprints.Enqueue(print);

        print.transform.SetPositionAndRotation(pos, Quaternion.Euler(0f, yaw, 0f));
        print.transform.localScale = new Vector3(isLeftFoot ? -1f : 1f, 1f, 1f);
    }
}
