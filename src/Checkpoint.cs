/*
 * Moves the shared respawn point to this checkpoint when activated, unless a checkpoint with a
 * higher priority was already set. The spawn position, interior and priority live in static fields
 * on MultiplayerNetworkManager, so the latest accepted checkpoint wins for everyone reading them.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour, IActivatable
{
    [SerializeField]
    private Transform checkpointTransform;
    [SerializeField]
    private Interior spawnInterior;

    [SerializeField, Tooltip("sayi buyudukce oncelik artar")]
    private int priority;

    [SerializeField]
    private Optional<int> floorIndex;

    public void Activate()
    {
        // The comparison is strict, so equal priority replaces the old one: with 2 stored,
        // priority 1 is skipped but priority 2 is applied.
        if(MultiplayerNetworkManager.lastSetCheckpointPriority > priority)
        {
            Debug.LogError("Tried setting " + checkpointTransform.name + " as checkpoint, but there already was more prioritized one, so we are skipping this one!");
            return;
        }

        if(floorIndex.Enabled)
        {
            // Also writes this position into the floor's spawn slot; the index must lie inside
            // floorSpawnpoints.
            StaticInstanceNetworked<FloorManager>.Instance.floorSpawnpoints[floorIndex.Value] = checkpointTransform.position;
        }

        Debug.Log("Setting current checkpoint as : " + checkpointTransform.name + "!");
        MultiplayerNetworkManager.spawnPoint = checkpointTransform.position;
        MultiplayerNetworkManager.spawnInterior = spawnInterior;
        MultiplayerNetworkManager.lastSetCheckpointPriority = priority;
    }
}
