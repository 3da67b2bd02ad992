using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;

public class ItemSweeper : MonoBehaviour, IActivatable
{
    [SerializeField]
    private Transform safePoint;
    /// <summary>
    /// Shared buffer; any overlaps past 200 colliders per box are ignored.
    /// </summary>
    private static readonly Collider[] sweepBuffer = new Collider[200];
    public void Activate()
    {
        BoxCollider[] boxes = transform.GetComponentsInChildren<BoxCollider>();

        bool didAnything = false;
        for (int i = 0, l = boxes.Length; i < l; i++)
        {
            BoxCollider box = boxes[i];
            var bounds = box.bounds;
            int length = Physics.OverlapBoxNonAlloc(bounds.center, bounds.extents, sweepBuffer, box.transform.rotation, (int)LayerManager.GroundLayer);
            for (int j = 0; j < length; ++j)
            {
                Collider col = sweepBuffer[j];
                if (col.CompareTag(ItemOnGround.ItemTag.Value))
                {
                    didAnything = true;
                    // Items are moved through their FakeParent so the follow target moves with
                    // them instead of being pulled back.
                    col.GetComponentInParent<FakeParent>().TeleportFollow(safePoint.position, safePoint.rotation);
                }
            }
        }
        if (didAnything)
        {
            SoundManager.PlayClientside3DAudio(new Audio3DMessage(safePoint.position, AudioNetworkedClips.EscapeAversionPurchaseSuccessful, 1f, 1f, 76f));
        }
        // The sweeper works once and then removes itself, whether or not it found anything.
        Destroy(gameObject);
    }
}
