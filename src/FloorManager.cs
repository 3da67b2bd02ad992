using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Tracks the floor the players are on, on maps with floors. The server changes it (from the
/// scene's floor triggers) and every peer raises OnFloorChanged.
/// </summary>
public class FloorManager : StaticInstanceNetworked<FloorManager>
{
    /// <summary>
    /// (old floor, new floor), raised on every peer.
    /// </summary>
    public static event Action<int, int> OnFloorChanged;

    /// <summary>
    /// The floor the map starts on.
    /// </summary>
    [SerializeField] private int currentFloor;

    /// <summary>
    /// Respawn point per floor, set by checkpoints; entering a floor that has one makes it the
    /// spawn point.
    /// </summary>
    public readonly Dictionary<int, Vector3> floorSpawnpoints = new Dictionary<int, Vector3>();

    public int CurrentFloor => currentFloor;

    [Server]
    public void ChangeFloor(int newFloor)
    {
        if (newFloor == currentFloor)
        {
            return;
        }

        if (floorSpawnpoints.TryGetValue(newFloor, out var spawnpoint))
        {
            MultiplayerNetworkManager.spawnPoint = spawnpoint;
        }

        FloorChangedRpc(currentFloor, newFloor);
    }

    [ClientRpc]
    private void FloorChangedRpc(int oldFloor, int newFloor)
    {
        currentFloor = newFloor;
        OnFloorChanged?.Invoke(oldFloor, newFloor);
    }
}
