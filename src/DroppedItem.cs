/*
 * A networked item lying on the ground that a player picks up through a request-and-confirm
 * exchange. The client locks its inventory and asks the server. The server grants the item to the
 * first requester while it is initialized and tells every client who won; the winner adds it to
 * its hotbar and confirms. On confirmation the server checks the sender against the grant, mirrors
 * the item into that player's inventory, makes a pickup noise for enemies, raises the pickup
 * events and destroys the object. A refused request gets a targeted decline that lifts the lock.
 */
using DG.Tweening;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

[SelectionBaseAttribute]
public class DroppedItem : ItemOnGround, IBoomerangable
{
	public UnityEvent<DroppedItem, PlayerController> OnItemPickedOnServer;

	private PlayerController pickupGrantedTo;

	public override void Interact(PlayerController player)
	{
		if (player.Inventory.IsFull())
		{
			StaticInstance<InGameUI>.Instance.ShowInfoText("ingame_inventoryfull");
			return;
		}
		// The lock stays until the server's grant or decline reaches this client.
		player.Interaction.AddInventoryLock("pt");
		RequestPickupCmd();
	}

	public bool PickupOnServer(PlayerController ply)
	{
		if (!initialized)
		{
			return false;
		}

		pickupGrantedTo = ply;
		ResponseFromRequestRpc(ply);
		// Clearing initialized makes later requests for this item fail, so only one player is
		// granted it.
		initialized = false;

		return true;
	}
	[Command(requiresAuthority = false)]
	private void RequestPickupCmd(NetworkConnectionToClient conn = null)
	{
		bool wasSuccessful = false;
        if (PlayerController.GetPlayerFromConnection(conn, out PlayerController ply))
        {
            if (!PickupOnServer(ply))
            {
				wasSuccessful = true;
			}
        }
		else
		{
			wasSuccessful = true;
		}

		// The decline goes out when the connection has no player or the item was already granted.
		if (wasSuccessful)
		{
			ItemPickupDeclineTargetRpc(conn);
		}
	}

	[TargetRpc]
    public void ItemPickupDeclineTargetRpc(NetworkConnectionToClient conn)
    {
        PlayerController playerClient = PlayerController.PlayerClient.Value;
        playerClient.Interaction.RemoveInventoryLock("pt");
    }

	[ClientRpc]
	public void ResponseFromRequestRpc(PlayerController picker)
	{
		var ply = PlayerController.PlayerClient.Value;

		if (picker != ply)
		{
			return;
		}

		// Need to do it here to avoid trying to take items on the same frame twice
		// When an item gets destroyed, it will check, if you can take it
		// If you can, it will subtract the row 
		// We don't want that to trigger when the condition is not met
		ply.Interaction.RemoveInventoryLock("pt");

		if (ply.Inventory.AddItem(ply.Interaction.HotbarIndex, data.itemData.itemIndex, data.itemData.data))
		{
			// If AddItem returns false, no confirmation is sent and the object stays.
			initialized = false;

			IGotTheItemYouCanDestroyItNowCmd(ply.Interaction.HotbarIndex);
		}
	}

	[Command(requiresAuthority = false)]
	public void IGotTheItemYouCanDestroyItNowCmd(int hotbarIndex, NetworkConnectionToClient conn = null)
	{
		if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController ply))
		{
			return;
		}

		if (pickupGrantedTo == null || pickupGrantedTo != ply)
		{
			return;
		}
		pickupGrantedTo = null;

		// For the host player, ResponseFromRequestRpc already added the item on this same process.
		if (!ply.isLocalPlayer)
		{
			ply.Inventory.AddItem(hotbarIndex, data.itemData.itemIndex, data.itemData.data);
		}

		var message = new EnemyHearableSoundData(NoiseSource.PLAYER, transform.position, Vector3.up, WorldServer.FREQ_ITEM_PICKUP);
		WorldServer.IMadeSoundOnServer(message);

		OnItemPickedRpc(ply);

		SpawnManager.OnItemPicked_C?.Invoke(ply, this);
		OnItemPickedOnServer?.Invoke(this, ply);

		NetworkServer.Destroy(gameObject);
	}
	[ClientRpc]
	private void OnItemPickedRpc(PlayerController picker)
	{
		// The server raised this event itself before sending the Rpc, so a host skips it.
		if (NetworkServer.active)
		{
			return;
		}

		SpawnManager.OnItemPicked_C?.Invoke(picker, this);
	}

	public override void OnStartedLooking(PlayerController player)
	{
		StaticInstance<InGameUI>.Instance.ShowInteraction(new LocalizedString("interact_collect", GameData.FindItem(data.itemData.itemIndex).itemName.SimpleLocalize()));
	}

	public override void OnStoppedLooking()
	{
		StaticInstance<InGameUI>.Instance.StopShowingInteraction();
	}

	public override bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
	{
		return false;
	}

	// Boomerang
	public bool OnBoomeranged(Boomerang boomerang, Vector3 checkPosition, Transform rotatorTransform)
	{
		// Already being attracted to something
		if (transform.parent != null)
		{
			return false;
		}

		// Parented to the rotator, the item follows it, sitting 0.11 units above the rotator's
		// origin with a non-trigger collider.
		fakeParent.SetParent(null, false);
		transform.SetParent(rotatorTransform);

		col.isTrigger = false;

		transform.SetLocalPositionAndRotation(new Vector3(0, 0.11f, 0), Quaternion.identity);

		return true;
	}

	
	
	public override bool Weaved()
	{
		return true;
	}
}
