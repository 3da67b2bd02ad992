/*
 * A placed scene item that the server, half a second after a map load, respawns as a networked
 * dropped item at its own position and rotation. When the spawn callback reports a matching unique
 * index, the new item takes over this object's world scale and parent, and this placeholder
 * destroys itself.
 */
using System;
using UnityEngine;

[AddComponentMenu("Elevator/Interactions/WorldItem")]
[SelectionBase]
public class WorldItem : MonoBehaviour
{
	void Start()
	{
		SpawnManager.OnItemSpawned_C += this._OnItemSpawned;
		MultiplayerNetworkManager.OnMapLoaded.SubscribeToEvent(Dimension_OnDimensionLoadedOnServer);
	}

	void OnDestroy()
	{
		SpawnManager.OnItemSpawned_C -= this._OnItemSpawned;
		MultiplayerNetworkManager.OnMapLoaded.UnsubscribeToEvent(Dimension_OnDimensionLoadedOnServer);
	}
	
	
	private void Dimension_OnDimensionLoadedOnServer()
	{
		if (!Mirror.NetworkServer.active)
		{
			return;
		}
		this.InvokeIn(0.5f, delegate
		{
			Vector3 position = this.transform.position;
			Quaternion rotation = this.transform.rotation;
			SpawnManager.SpawnDroppedItem(position, rotation, new ItemData((byte)this.itemType, this.itemData), this.uniqueIndex);
		});
	}
	
	void _OnItemSpawned(ItemOnGround item, int uniqueIndex)
	{
		// Every spawn event reaches every WorldItem, so only the one with the same index claims
		// the item.
		if (uniqueIndex != this.uniqueIndex)
		{
			return;
		}
		SpawnManager.SpawnedButDoesntHaveParents.Remove(uniqueIndex);
		item.transform.localScale = this.transform.lossyScale;
		item.SetFakeParent(this.transform.parent);
		// The placeholder is no longer needed once the real item is in place.
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public byte itemData;

	public static int LastUniqueIndex = 0;

	public AllItems itemType;

	[SerializeField]
	[ShowOnly]
	[Space]
	private int uniqueIndex;
}
