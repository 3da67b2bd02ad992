/*
 * A trigger volume that forwards RoomEntity overlaps to those entities once Initialize binds it to
 * a room's data. On Awake it drops its mesh, makes its collider a trigger and moves to the Trigger
 * layer. Volumes of rooms disabled at start have their collider turned off until ActivateRoom
 * turns it back on.
 */
using UnityEngine;

public class RoomVolume : MonoBehaviour
{
    public RoomManager.RoomData targetRoomData;

    /// <summary>
    /// Trigger events are ignored until Initialize has supplied room data.
    /// </summary>
    private bool initialized => targetRoomData != null;

    public void Initialize(RoomManager.RoomData targetRoomData)
    {
        this.targetRoomData = targetRoomData;
        if (targetRoomData.room.isDisabled)
            TryUtils.Try(() => GetComponent<Collider>().enabled = false);
    }

    private void Awake()
    {
        Destroy(GetComponent<MeshFilter>());
        Destroy(GetComponent<MeshRenderer>());
        TryUtils.Try(() => GetComponent<Collider>().isTrigger = true);
        gameObject.layer = LayerMask.NameToLayer("Trigger");
    }

    public void ActivateRoom()
    {
        TryUtils.Try(() => GetComponent<Collider>().enabled = true);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!initialized) return;
        if (!other.TryGetComponent(out RoomEntity entity)) return;
        entity.EnterVolume(this);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!initialized) return;
        if (!other.TryGetComponent(out RoomEntity entity)) return;
        entity.ExitVolume(this);
    }
}
