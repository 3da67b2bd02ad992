/*
 * Represents an item lying in the world and networks its setup through Mirror. The server calls
 * InitializeOnServer. Clients rebuild the same state from OnDeserialize. Both paths end in
 * InitializeOnClient, which sets up the preview mesh and collider, may snap the item to the
 * ground, and turns on the flare. It also registers the item with SpawnManager and can attach a
 * moving behaviour from extraData. The extraData layout is chosen by the same branch order in
 * InitializeOnClient, OnSerialize and OnDeserialize, so the three must stay in step.
 */
using DG.Tweening;
using Mirror;
using System;
using UnityEngine;

public abstract class ItemOnGround : NetworkBehaviour, IInteractable, IHasFakeParent
{
    public abstract void Interact(PlayerController player);

    public abstract bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit);

    public abstract void OnStartedLooking(PlayerController player);

    public abstract void OnStoppedLooking();

    public DroppedItemData Data => data;

    public FakeParent FakeParent => fakeParent;

    /// <summary>
    /// The hint point is the centre of the preview's rendered bounds, or the object's own position
    /// when there is no preview.
    /// </summary>
    public virtual Vector3? ShowAt => preview != null ? preview.MeshRenderer.bounds.center : transform.position;

    /// <summary>
    /// Bit flag in the item's data byte; InitializeOnClient shows the flare object only when this
    /// bit is set.
    /// </summary>
    public const byte ITEM_FLARE = 128;

    [SerializeField]
    protected MeshCollider col;
    [SerializeField]
    private Object3DPreview preview;
    [SerializeField]
    private Mesh fallbackMesh;

    [SerializeField]
    private GameObject flare;

    protected object[] extraData;
    protected DroppedItemData data;
    protected FakeParent fakeParent;
    protected bool initialized;
    /// <summary>
    /// Shared by all instances and resolved once by the first Awake; ItemSweeper reads its Value,
    /// so at least one ItemOnGround must have woken before a sweep.
    /// </summary>
    public static TagHandle? ItemTag;

    private void Awake()
    {
        fakeParent = GetComponent<FakeParent>();

        if (!ItemTag.HasValue)
            ItemTag = TagHandle.GetExistingTag(nameof(ItemOnGround));
    }

    /// <summary>
    /// Removes this item from SpawnManager's registry; any exception from the removal is ignored.
    /// </summary>
    private void OnDestroy()
    {
        try
        {
            SpawnManager.SpawnedButDoesntHaveParents.Remove(data.uniqueIndex);
        }
        catch { }
    }

    /// <summary>
    /// Runs on the server; when that process is also a client (host), it builds the visuals at
    /// once, because OnDeserialize will not run there.
    /// </summary>
    public void InitializeOnServer(ItemData itemData, int uniqueIndex, object[] extraData = null)
    {
        // Iced coffee is always rebuilt with only the ITEM_FLARE bit, so its flare is lit whatever
        // data byte was passed in.
        if (itemData.itemIndex == (byte)AllItems.IcedCoffee)
            itemData = new ItemData((byte)AllItems.IcedCoffee, ITEM_FLARE);

        data = new DroppedItemData(uniqueIndex, itemData);
        this.extraData = extraData;
        if (NetworkClient.active)
        {
            try
            {
                InitializeOnClient(out _);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Returns the details used for the preview, or null when there is no preview, so overrides can
    /// extend the setup.
    /// </summary>
    protected virtual void InitializeOnClient(out Object3DDetailsScriptable details)
    {
        if (preview != null)
        {
            var item = GameData.FindItem(data.itemData.itemIndex);
            // Seasonal details replace the normal ones only when the item has them enabled and
            // ChristmasManager reports the season.
            if (item.christmasDetails.Enabled && ChristmasManager.IsChristmasTime)
                details = item.christmasDetails.Value;
            else
                details = item.details;

            preview.Preview(details);

            try
            {
                col.sharedMesh = details.mesh;
            }
            catch (Exception)
            {
                // If assigning the mesh throws, the fallback mesh keeps the collider usable.
                col.sharedMesh = fallbackMesh;
            }

            // Convex is needed for a trigger MeshCollider, and the trigger keeps the item from
            // blocking movement until a special type makes it solid.
            col.convex = true;
            col.isTrigger = true;
        }
        else
            details = null;

        // An index of -1 marks an item that is dropped loose. It is dropped onto the ground: a 0.3
        // radius sphere starts 0.31 above the item and is cast down up to 2.5 units, triggers
        // ignored. On a hit the item moves to the hit point and follows the surface it landed on.
        if (data.uniqueIndex == -1)
        {
            if (Physics.SphereCast(transform.position + new Vector3(0f, 0.31f, 0f), 0.3f, Vector3.down, out RaycastHit hit, 2.5f, (int)LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
            {
                transform.position = hit.point;
                SetFakeParent(hit.transform);
            }
        }

        // CanInteract refuses the item until this point is reached.
        initialized = true;

        if (flare != null)
            flare.SetActive((data.itemData.data & ITEM_FLARE) == ITEM_FLARE);

        SpawnManager.OnItemSpawned_C?.Invoke(this, data.uniqueIndex);
        SpawnManager.OnRandomItemSpawned_C?.Invoke(this, data.uniqueIndex);
        // Items with index -1 or int.MaxValue are kept out of the registry that OnDestroy cleans
        // up.
        if (data.uniqueIndex != -1 && data.uniqueIndex != int.MaxValue)
            SpawnManager.SpawnedButDoesntHaveParents[data.uniqueIndex] = this;

        if (extraData != null)
        {
            // Bit 64 is tested before the item type, so a flagged bowling ball or boomerang is set
            // up as a VendingMachineItem. extraData layouts: bit 64 takes [Vector3]; BowlingBall
            // takes [direction, twang, moveValue]; Boomerang takes [direction, moveValue].
            if ((data.itemData.data & 64) == 64)
            {
                InitializeSpecialTypeItem();
                gameObject.AddComponent<VendingMachineItem>().Initialize((Vector3)extraData[0]);
            }
            else if (Is(AllItems.BowlingBall))
            {
                InitializeSpecialTypeItem();
                Vector3 direction = (Vector3)extraData[0];
                Vector3 twang = (Vector3)extraData[1];
                float moveValue = (float)extraData[2];
                gameObject.AddComponent<BowlingBall>().Initialize(direction, twang, moveValue);
            }
            else if (Is(AllItems.Boomerang))
            {
                InitializeSpecialTypeItem();
                Vector3 direction = (Vector3)extraData[0];
                float moveValue = (float)extraData[1];
                gameObject.AddComponent<Boomerang>().Initialize(direction, moveValue);
            }
        }
    }

    /// <summary>
    /// Detaches the item from its fake parent and makes it a solid collider that ignores the Player
    /// and Enemy layers.
    /// </summary>
    private void InitializeSpecialTypeItem()
    {
        SetFakeParent(null);
        col.excludeLayers = LayerMask.GetMask("Player", "Enemy");
        col.isTrigger = false;
    }

    public void SetFakeParent(Transform parent)
    {
        fakeParent.SetParent(parent, false);
    }

    /// <summary>
    /// False while the player's inventory is locked or before InitializeOnClient has finished.
    /// </summary>
    public virtual bool CanInteract(PlayerController player)
    {
        return !player.Interaction.IsInventoryLocked && initialized;
    }

    public bool Is(AllItems item) => data.itemData.itemIndex == (byte)item;

    /// <summary>
    /// Sends data only in the initial spawn state: DroppedItemData, a bool for extraData, then the
    /// payload. The payload follows the same branch order as InitializeOnClient.
    /// </summary>
    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            writer.WriteDroppedItemData(data);

            // When extraData exists but matches no branch, true is written with no payload, and
            // the reader then leaves extraData unset.
            writer.WriteBool(extraData != null);
            if (extraData != null)
            {
                if ((data.itemData.data & 64) == 64)
                {
                    writer.WriteVector3((Vector3)extraData[0]);
                }
                else if (Is(AllItems.BowlingBall))
                {
                    writer.WriteVector3((Vector3)extraData[0]);
                    writer.WriteVector3((Vector3)extraData[1]);
                    writer.WriteFloat((float)extraData[2]);
                }
                else if (Is(AllItems.Boomerang))
                {
                    writer.WriteVector3((Vector3)extraData[0]);
                    writer.WriteFloat((float)extraData[1]);
                }
            }
        }

        base.OnSerialize(writer, initialState);
    }

    /// <summary>
    /// Reads the fields in the order OnSerialize wrote them, then sets up the client. Exceptions
    /// are logged so that Mirror's base deserialization still runs.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            data = reader.ReadDroppedItemData();
            if (reader.ReadBool())
            {
                if ((data.itemData.data & 64) == 64)
                {
                    extraData = new object[]
                    {
                        reader.ReadVector3()
                    };
                }
                else if (Is(AllItems.BowlingBall))
                {
                    extraData = new object[]
                    {
                        reader.ReadVector3(),
                        reader.ReadVector3(),
                        reader.ReadFloat()
                    };
                }
                else if (Is(AllItems.Boomerang))
                {
                    extraData = new object[]
                    {
                        reader.ReadVector3(),
                        reader.ReadFloat()
                    };
                }
            }

            try
            {
                InitializeOnClient(out _);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        base.OnDeserialize(reader, initialState);
    }
}
