/*
 * Moves dropped items out of marked areas to a safe point, once. Activate scans every child
 * BoxCollider as a world-space box and teleports each tagged item found inside to safePoint. If
 * anything moved, it plays one sound there. The sweeper then destroys itself.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

public class ItemSweeper : MonoBehaviour, IActivatable
{
    [SerializeField]
    private Transform safePoint;
    /// <summary>
    /// Shared non-allocating buffer; each box reports at most 200 colliders, and any beyond that
    /// are not moved.
    /// </summary>
    private static readonly Collider[] sweepBuffer = new Collider[200];
    public void Activate()
    {
        BoxCollider[] boxes = transform.GetComponentsInChildren<BoxCollider>();

        bool didAnything = false;
        for (int i = 0, l = boxes.Length; i < l; i++)
        {
            BoxCollider box = boxes[i];
            Vector3 center = box.transform.TransformPoint(box.center);
            // World half extents: for example size (2,1,2) with lossy scale (3,1,1) gives
            // (3,0.5,1).
            Vector3 halfExtents = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f;
            int length = Physics.OverlapBoxNonAlloc(center, halfExtents, sweepBuffer, box.transform.rotation, (int)LayerManager.GroundLayer);
            for (int j = 0; j < length; ++j)
            {
                Collider col = sweepBuffer[j];
                if (col.CompareTag(ItemOnGround.ItemTag.Value))
                {
                    didAnything = true;
                    // Items are moved through their FakeParent rather than their transform, so any
                    // following they do stays consistent.
                    col.GetComponentInParent<FakeParent>().TeleportFollow(safePoint.position, safePoint.rotation);
                }
            }
        }
        if (didAnything)
        {
            SoundManager.PlayClientside3DAudio(new Audio3DMessage(safePoint.position, AudioNetworkedClips.EscapeAversionPurchaseSuccessful, 1f, 1f, 76f));
        }
        Destroy(gameObject);
    }
}
