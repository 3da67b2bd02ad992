/*
 * Tracks which room trigger volumes this object overlaps and turns volume enters and exits into
 * room enters and exits. RoomVolume triggers call EnterVolume and ExitVolume. A room counts as
 * entered on the first overlapping volume that points to it, and as exited when the last such
 * volume is left. RoomManager is told about both. The entity registers with RoomManager when the
 * server starts and unregisters when it is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class RoomEntity : MonoBehaviour
{
    public Optional<PlayerController> Player { get; private set; }

    public RoomManager.RoomData CurrentRoom { get; private set; }

    /// <summary>
    /// Holds the volumes currently overlapped. Several volumes can share one room, so room
    /// membership is found by scanning this set for a matching targetRoomData.
    /// </summary>
    private readonly HashSet<RoomVolume> insideVolume = new();

    private void Awake()
    {
        // player is null when no PlayerController is attached, and that value is what gets
        // wrapped.
        TryGetComponent(out PlayerController player);
        Player = new Optional<PlayerController>(player);

        MultiplayerNetworkManager.OnServerStart.SubscribeToEvent(OnServerStart);
    }

    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnServerStart.UnsubscribeToEvent(OnServerStart);
        TryUtils.Try(() => RoomManager.UnregisterEntity(this));
    }

    private void OnServerStart()
    {
        RoomManager.RegisterEntity(this);
    }

    public void ClearVolumes()
    {
        // The set is copied because ExitVolume removes from insideVolume while this loop runs.
        foreach (RoomVolume volume in insideVolume.ToArray()) ExitVolume(volume);
    }

    public void EnterVolume(RoomVolume volume)
    {
        // The scan runs before Add, so the new volume is never matched against itself.
        bool alreadyInRoom = false;
        foreach (RoomVolume oldVolume in insideVolume)
            if (oldVolume.targetRoomData == volume.targetRoomData)
            {
                alreadyInRoom = true;
                break;
            }

        // Entering a volume that is already in the set changes nothing.
        if (!insideVolume.Add(volume)) return;
        if (!alreadyInRoom)
        {
            // CurrentRoom follows the latest newly entered room. For example, inside room A,
            // entering a volume of room B sets it to B.
            CurrentRoom = volume.targetRoomData;
            OnRoomChanged?.Invoke(this, CurrentRoom);
            RoomManager.OnEnterRoom(this, volume.targetRoomData);
        }
    }

    public void ExitVolume(RoomVolume volume)
    {
        if (!insideVolume.Remove(volume)) return;
        bool alreadyInRoom = false;
        foreach (RoomVolume otherVolume in insideVolume)
            if (otherVolume.targetRoomData == volume.targetRoomData)
            {
                alreadyInRoom = true;
                break;
            }

        // CurrentRoom is cleared only when no volumes remain. So after entering A then B, leaving
        // B while still in A keeps CurrentRoom as B.
        if (insideVolume.Count == 0)
        {
            CurrentRoom = null;
            OnRoomChanged?.Invoke(this, CurrentRoom);
        }

        // The exit is reported only when no remaining volume shares the room.
        if (!alreadyInRoom)
        {
            RoomManager.OnExitRoom(this, volume.targetRoomData);
        }
    }

    public event Action<RoomEntity, RoomManager.RoomData> OnRoomChanged;
}
