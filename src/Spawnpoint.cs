/*
 * Registers this object's position as the network manager's spawn point on Awake and clears the
 * spawn interior.
 */
using UnityEngine;

public class Spawnpoint : MonoBehaviour
{
    private void Awake()
    {
        MultiplayerNetworkManager.spawnPoint = transform.position;
        MultiplayerNetworkManager.spawnInterior = null;
    }
}
