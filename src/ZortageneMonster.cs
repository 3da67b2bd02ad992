/*
 * Base for networked monsters that register for game-end notice and are destroyed when the floor
 * they were created on is left. Start records the current floor and subscribes to floor changes
 * unless the monster is flagged to persist. OnDestroy undoes both registrations.
 */
using Mirror;
using UnityEngine;

public abstract class ZortageneMonster : NetworkBehaviour, IFloorInhabitant, IGameEnd {
    public int FloorIndex { get; set; }

    [SerializeField] private bool cantBeDestroyedByFloorChange;

    protected virtual void Start() {
        MapThinkBase.OnGameEnds.Add(this);

        if (StaticInstanceNetworked<FloorManager>.Instance != null)
            FloorIndex = StaticInstanceNetworked<FloorManager>.Instance.CurrentFloor;

        if (!cantBeDestroyedByFloorChange)
            FloorManager.OnFloorChanged += FloorManager_OnFloorChanged;

    }

    private void FloorManager_OnFloorChanged(int oldFloor, int newFloor) {
        // Only a real change away from this monster's own floor counts; moves between other floors
        // are ignored.
        if (oldFloor == FloorIndex && newFloor != oldFloor) {
            OnFloorChanged();
        }
    }

    protected virtual void OnDestroy() {
        MapThinkBase.OnGameEnds.Remove(this);
        FloorManager.OnFloorChanged -= FloorManager_OnFloorChanged;
    }

    protected virtual void OnFloorChanged() {
        if (cantBeDestroyedByFloorChange)
            return;

        Debug.Log("KAT DEGISTI HADI BANA EYIVALLAH!!!");
        NetworkServer.Destroy(gameObject);
    }


    public abstract void OnGameIsGonnaEnd();

    public override bool Weaved() {

        return true;
    }
}
