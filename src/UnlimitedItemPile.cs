/*
 * Hands out copies of one configured item without running out, through a client-server handshake.
 * Interact checks locally, locks the inventory under the key "ptp" and sends RequestPickupCmd. The
 * server answers through a client RPC, and the requester's client unlocks, adds the item to its
 * own inventory and reports back through IGotTheItem. There the server adds the item for remote
 * players and records the pickup. If the server cannot resolve the requesting player, a target RPC
 * only releases the lock.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class UnlimitedItemPile : NetworkBehaviour, IInteractable
{
    [SerializeField] private bool cantPickupWhenAlreadyHas;
    [SerializeField] private bool oneItemPerPerson;

    [SerializeField, Space] private AllItems item;
    [SerializeField] private byte itemData;
    
    /// <summary>
    /// Local to each client. It is set after this client's own successful pickup, and with
    /// oneItemPerPerson it makes CanInteract return false.
    /// </summary>
    private bool iPickedUpOnce;
    private readonly HashSet<PlayerController> pickedUpOnServer = new();
    
    public Vector3? ShowAt => null;
    
    public bool CanInteract(PlayerController player)
    {
        return !player.Interaction.IsInventoryLocked && (!iPickedUpOnce || !oneItemPerPerson);
    }
    public void OnStartedLooking(PlayerController player)
    {
        StaticInstance<InGameUI>.Instance.ShowInteraction(new LocalizedString("interact_collect", new[] { GameData.FindItem((byte)item).itemName.SimpleLocalize() }));
    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingInteraction();
    }
    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return false;
    }
    public void Interact(PlayerController player)
    {
        if (cantPickupWhenAlreadyHas && player.Inventory.Contains(item))
        {
            StaticInstance<InGameUI>.Instance.ShowInfoText("ingame_alreadyhas");
            return;
        }
        if (player.Inventory.IsFull())
        {
            StaticInstance<InGameUI>.Instance.ShowInfoText("ingame_inventoryfull");
            return;
        }
        // CanInteract returns false while this lock is held, so repeated presses send no more
        // requests until ResponseFromRequestRpc or ItemPickupDeclineTargetRpc releases it.
        player.Interaction.AddInventoryLock("ptp");
        RequestPickupCmd();
    }

    [Command(requiresAuthority = false)]
    private void RequestPickupCmd(NetworkConnectionToClient conn = null)
    {
        bool doRefuse = false;
        if (PlayerController.GetPlayerFromConnection(conn, out var player))
        {
            // Broadcast to all clients along with the picker, since only the picker's client
            // changes its own inventory.
            ResponseFromRequestRpc(player);
        }
        else
        {
            doRefuse = true;
        }

        if (doRefuse)
        {
            ItemPickupDeclineTargetRpc(conn);
        }
    }

    [TargetRpc]
    public void ItemPickupDeclineTargetRpc(NetworkConnectionToClient conn)
    {
        PlayerController.PlayerClient.Value.Interaction.RemoveInventoryLock("ptp");
    }

    [ClientRpc]
    public void ResponseFromRequestRpc(PlayerController picker)
    {
        PlayerController plyClient = PlayerController.PlayerClient.Value;
        // Every client receives this broadcast, and all but the requester ignore it.
        if (picker != plyClient)
        {
            return;
        }

        plyClient.Interaction.RemoveInventoryLock("ptp");
        
        if (plyClient.Inventory.AddItem(plyClient.Interaction.HotbarIndex, (byte)item, itemData))
        {
            iPickedUpOnce = true;
            IGotTheItem(plyClient.Interaction.HotbarIndex);
        }
    }
    
    [Command(requiresAuthority = false)]
    public void IGotTheItem(int hotbarIndex, NetworkConnectionToClient conn = null)
    {
        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController player)) { return; }
        // On a host, the host's own player already received the item in ResponseFromRequestRpc.
        // Only remote players get the server-side add, after the server repeats the client checks.
        if (!player.isLocalPlayer)
        {
            if (player.Interaction.IsInventoryLocked && false) { }
            if (oneItemPerPerson && pickedUpOnServer.Contains(player)) { return; }
            if (cantPickupWhenAlreadyHas && player.Inventory.Contains(item)) { return; }
            if (player.Inventory.IsFull()) { return; }
            player.Inventory.AddItem(hotbarIndex, (byte)item, itemData);
        }
        pickedUpOnServer.Add(player);
        
        //make sound, heard by enemies
        var sound = new EnemyHearableSoundData(NoiseSource.PLAYER, this.transform.position, Vector3.up, 0.1f, 1f, null);
        // The sound is emitted for every reported pickup, including the host's own.
        WorldServer.IMadeSoundOnServer(in sound);
    }
}
