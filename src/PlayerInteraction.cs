/*
 * Drives what the local player looks at, interacts with and holds on each frame. UpdateScript
 * casts the view ray twice, once for lookables and once for interactables filtered by CanInteract.
 * It fires look start and stop callbacks when the hit target changes, and calls Interact on the
 * frame the interact input is first pressed. It then handles dropping and hotbar switching, and
 * finally updates the equipped HandItem, sending the slot data to the server when the item reports
 * a change on a client. SwitchItem is where hand items are disequipped and equipped, and inventory
 * locks block hotbar changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerInteraction
{
    /// <summary>
    /// Reach is 2 units normally and 0.2 when the player is small; the look raycast uses the fixed
    /// AD_READ_MAX_DISTANCE instead.
    /// </summary>
    public float MaxDistance => 2f * (ply.data.isSmall ? .1f : 1f);

    /// <summary>
    /// When set, pressing interact calls this one target and the interactable raycast is skipped
    /// entirely, so lastInteractable keeps its previous value.
    /// </summary>
    public IInteractable ForceInteractable
    {
        get;
        set;
    }

    /// <summary>
    /// Last resort - when you have nothing else to look at
    /// </summary>
    public IInteractable LastResortInteractable
    {
        get;
        set;
    }

    public const float AD_READ_MAX_DISTANCE = 9;

    private readonly PlayerController ply;
    private readonly PlayerInventory inventory;
    private readonly PlayerAnimator anims;

    private readonly HandItem[] items;
    private bool lastInteract;
    private bool lastDrop;

    private int hotbarIndex;
    private InventorySlot currentSlot;
    private HandItem currentItemInHand;

    public event Action<InventorySlot> OnItemSwitched_C;

    private IInteractable lastInteractable;
    private ILookable lastLookable;

    public bool CanUseItem => !anims.IsEmoting && !ply.data.isSmall;

    public int HotbarIndex
    {
        get => hotbarIndex;
        set
        {
            // Returns early only when the same index is set again and its slot is still the
            // equipped one, so re-selecting after the slot object changed still re-equips.
            if (hotbarIndex == value && currentSlot == inventory.GetSlot(value))
            {
                return;
            }

            // While locked, the assignment is dropped and the index keeps its old value.
            if (IsInventoryLocked)
            {
                return;
            }

            hotbarIndex = value;

            SwitchItem(inventory.GetSlot(value));
        }
    }
    public InventorySlot CurrentSlot => currentSlot;
    public HandItem CurrentItemInHand => currentItemInHand;

    public PlayerInteraction(PlayerController ply, PlayerAnimator anims, PlayerSync syncer, PlayerInventory inventory, InteractionData data)
    {
        this.ply = ply;
        this.anims = anims;
        this.inventory = inventory;

        //Get all the items from our hand
        items = new HandItem[data.itemsParent.childCount];
        int i = 0;
        // Array position follows child order under itemsParent, and GetItemByIndex looks items up
        // by slot.itemIndex, so that order must match the item indices.
        foreach (Transform childTransform in data.itemsParent)
        {
            var c = childTransform.GetComponent<HandItem>();
            items[i++] = c;

            // Every hand item is initialized, for owned and remote players alike.
            c.InitializeBasic(ply.Anims);
            c.Initialize(ply, syncer);
        }

        if (ply.isOwned)
        {
            //And subscribe to anything that happens with the inventory
            inventory.OnSlotChanged += Inventory_OnSlotChanged;
            inventory.OnItemAdded += OnItemPickedUp;

            // Created only for the owned player; IsInventoryLocked and the lock methods read this
            // dictionary.
            inventoryLock = new Dictionary<string, Cooldown>
            {
                [INVLOCK_PICKITEM] = new Cooldown(),
                [INVLOCK_INTERACTITEM] = new Cooldown(),
                [INVLOCK_PICKITEMFROMPILE] = new Cooldown()
            };

            // Setting the field to -1 first makes the setter's equality check fail, so assigning 0
            // reaches SwitchItem and equips slot 0 unless the inventory is locked.
            hotbarIndex = -1;
            HotbarIndex = 0;
        }
        else
        {
            //We're not owned so we don't need items in our hand - ALERT - awake is being called very late, so we can't "ClearItemInHands" on awake here
            ClearItemInHands();
        }
    }

    private void OnItemPickedUp(InventorySlot slot)
    {
        // The item is notified on pickup whether or not its slot is the selected one.
        var item = items[slot.itemIndex];
        var ctx = ply.GetInventoryContext(slot);
        item.OnItemPickedUp(in ctx);
    }

    private void Inventory_OnSlotChanged(InventorySlot slot)
    {
        // Only a change to the selected slot re-equips, because other slots have nothing in hand.
        if (slot.index == hotbarIndex)
        {
            SwitchItem(slot);
        }
    }

    public void UpdateScript(PlayerInput input, float deltaTime)
    {
        //Interactables
        {
            var ray = ply.GetRay();

            // Lookables are searched up to 9 units with no filter, and trigger colliders count as
            // hits.
            if (RaycastUtils.RaycastFindObject(ray.origin, ray.direction, AD_READ_MAX_DISTANCE, LayerManager.HitLayer, out var hit, out ILookable lookable, null, RaycastUtils.FindObjectType.InParents, QueryTriggerInteraction.Collide, ply.gameObject))
            {
                // Callbacks fire only when the target changes. While the same target stays under
                // the ray, the UI marker is moved instead, and an OverrideShowAt under the hit
                // transform takes priority over the lookable's own ShowAt.
                if (lastLookable != lookable)
                {
                    if (lastLookable != null)
                    {
                        lastLookable.OnStoppedLooking();
                    }
                    lookable.OnStartedLooking(ply);
                }
                else
                {
                    var overr = hit.transform.GetComponentInChildren<OverrideShowAt>();
                    if (overr != null)
                    {
                        StaticInstance<InGameUI>.Instance.ChangeLookablePosition(overr.ShowAt);
                    }
                    else if (lookable.ShowAt.HasValue)
                    {
                        StaticInstance<InGameUI>.Instance.ChangeLookablePosition(lookable.ShowAt.Value);
                    }
                }
            }
            else if (lastLookable != null)
            {
                lastLookable.OnStoppedLooking();
            }

            lastLookable = lookable;

            if (ForceInteractable != null)
            {
                //We have a forced interactable, we want the player to interact with us. This overrides everything
                if (input.interact && !lastInteract)
                {
                    ForceInteractable.Interact(ply);
                }
            }
            else
            {
                // This ray is shorter (MaxDistance) and accepts only targets whose CanInteract
                // returns true for this player.
                if (RaycastUtils.RaycastFindObject(ray.origin, ray.direction, MaxDistance, LayerManager.HitLayer, out hit, out IInteractable interactable, ctx => ctx.CanInteract(ply), RaycastUtils.FindObjectType.InParents, QueryTriggerInteraction.Collide, ply.gameObject))
                {
                    // A newly hit target gets OnStartedLooking and a reset UI position, and a
                    // press on that same frame still reaches Interact below.
                    if (lastInteractable != interactable)
                    {
                        lastInteractable?.OnStoppedLooking();
                        interactable.OnStartedLooking(ply);
                        StaticInstance<InGameUI>.Instance.ResetInteractionPosition();
                    }
                    else
                    {
                        var overr = hit.transform.GetComponentInChildren<OverrideShowAt>();
                        if (overr != null)
                        {
                            StaticInstance<InGameUI>.Instance.ChangeInteractionPosition(overr.ShowAt);
                        }
                        else if (interactable.ShowAt.HasValue)
                        {
                            StaticInstance<InGameUI>.Instance.ChangeInteractionPosition(interactable.ShowAt.Value);
                        }

                        var interactableCopy = interactable;
                        var click = input.interact;
                        var pressed = input.interact && !lastInteract;
                        // LookUpdate gets both the held state and the press edge. If it returns
                        // true, looking ends and interactable is cleared, so no Interact runs this
                        // frame. Because lastInteractable then becomes null, the next hit on the
                        // same object counts as a new target.
                        if (interactableCopy.LookUpdate(in input, in click, in pressed, hit))
                        {
                            interactable.OnStoppedLooking();
                            interactable = null;
                        }
                    }

                    // Interact fires only on the press edge: holding the input across frames
                    // triggers it once, on the frame where lastInteract was false.
                    if (input.interact && !lastInteract)
                    {
                        if (interactable != null)
                        {
                            interactable.Interact(ply);
                        }
                    }
                }
                else if (lastInteractable != null)
                {
                    lastInteractable.OnStoppedLooking();
                }

                // The fallback fires only when nothing was targeted on this frame or the previous
                // one, so the first frame after losing a target never triggers it.
                if (interactable == null && lastInteractable == null && input.interact && !lastInteract)
                {
                    if (LastResortInteractable != null)
                    {
                        LastResortInteractable.Interact(ply);
                    }
                }

                lastInteractable = interactable;
            }

            // Stored after both branches, so the press edge is measured the same way whether or
            // not a ForceInteractable is set.
            lastInteract = input.interact;
        }

        // Dropping and switching are blocked while the emote input is held, while emoting, or
        // while the player is small.
        if (!input.emote && CanUseItem)
        {
            //Drop item logic
            if (input.drop && !lastDrop && ply.data.isGrounded)
            {
                // Drops the selected slot once per press, and only while grounded.
                DropItem(HotbarIndex);
            }

            //Tool swap (mouse scroll wheel) logic
            if (input.toolSwitchIndexScroll != 0)
            {
                // Scroll takes precedence over a direct index. Because the scroll value is
                // subtracted, a positive value selects a lower slot, and the result passes through
                // MathUtils.Mod with the slot count; the setter still applies the locks.
                HotbarIndex = MathUtils.Mod(HotbarIndex - input.toolSwitchIndexScroll, inventory.slotsCount);
            }
            else if (input.toolSwitchIndex != -1)
            {
                // A toolSwitchIndex of -1 means no direct selection; any other value is assigned
                // as it is.
                HotbarIndex = input.toolSwitchIndex;
            }
        }

        //Do item logic
        if (currentSlot != null && currentSlot.HasItem())
        {
            // Runs even while emoting or small, as long as the selected slot holds an item.
            var item = currentItemInHand;
            var ctx = new PlayerInventoryContext(ply, input, currentSlot);
            // When the item reports a change and this instance is not the server, the slot index,
            // item index and data are sent through UpdateItemDataCmd; on the server no command is
            // sent.
            if (item.UpdateScript(in ctx, deltaTime) && !Mirror.NetworkServer.active)
            {
                ply.UpdateItemDataCmd(currentSlot.index, currentSlot.itemIndex, currentSlot.data);
            }
        }

        // Updated last, so the drop check above compares against the previous frame.
        lastDrop = input.drop;
    }

    public void DropItem(int inventoryIndex)
    {
        // An empty slot is ignored without any effect.
        var item = inventory.GetSlot(inventoryIndex);
        if (!item.HasItem())
        {
            //Some sort of error lol
            return;
        }

        //Find this item
        var held = GetItemByIndex(item.itemIndex);
        // The hand item handles its own drop before the spawn request, which places the dropped
        // item 0.4 units above the player, turned to the player's yaw, and passes the slot index.
        held.Drop();

        StaticInstanceNetworked<SpawnManagerNetworked>.Instance.RequestSpawnDroppedItemCmd(ply.transform.position + new Vector3(0f, .4f, 0f), Quaternion.Euler(0f, ply.data.yaw, 0f), inventoryIndex);

        if (!Mirror.NetworkServer.active)
        {
            //This must be synced _AFTER_ the SpawnDroppedItemCmd or else the data won't be filled
            inventory.RemoveItem(inventoryIndex);
        }
    }

    /// <summary>
    /// Switch item in hand to this object
    /// </summary>
    /// <param name="slot"></param>
    public void SwitchItem(InventorySlot slot)
    {
        // A null slot skips this check, so unequipping works even when items can't be used. A
        // non-null slot is refused while emoting or small, which leaves the current item equipped.
        if (slot != null && !CanUseItem)
        {
            //If we cannot use our item (switching-while-using only?) then we cannot switch either
            //This also checks IsEmoting while we are calling with slot.isEmpty
            return;
        }

        //Diequip old item
        if (currentItemInHand != null)
        {
            currentItemInHand.Disequip();
        }

        // Order matters: the old item is disequipped, then every hand object is hidden, and only
        // then is the new item equipped, so Equip always starts with all hand objects inactive.
        currentSlot = slot;

        //Turn everything off
        ClearItemInHands();

        //Equip new one
        if (slot != null && slot.HasItem())
        {
            currentItemInHand = this.GetItemByIndex(slot.itemIndex);
            currentItemInHand.Equip(slot);
        }
        else
        {
            currentItemInHand = null;
        }

        // Raised on every completed switch, with null when there is no slot.
        OnItemSwitched_C?.Invoke(currentSlot);
    }

    public void ClearItemInHands()
    {
        foreach (var item in items)
        {
            //Turn gameobject off
            item.gameObject.SetActive(false);
        }
    }

    public T GetItemByType<T>(AllItems items) where T : HandItem
    {
        // The AllItems value is cast to byte and used as the array index, so enum values must
        // follow child order. The as cast yields null when the item is not a T.
        return GetItemByIndex((byte)items) as T;
    }

    private HandItem GetItemByIndex(byte index)
    {
        return items[index];
    }

    //Locking inventory so that you can't switch items
    private readonly Dictionary<string, Cooldown> inventoryLock;
    public const string INVLOCK_PICKITEM            = "pt";
    public const string INVLOCK_PICKITEMFROMPILE    = "ptp";
    public const string INVLOCK_INTERACTITEM        = "ii";
    /// <summary>
    /// Being small locks switching regardless of cooldowns; otherwise, any of the three locks still
    /// in cooldown blocks it.
    /// </summary>
    public bool IsInventoryLocked => ply.data.isSmall || inventoryLock.Any(x => x.Value.InCooldown());
    /// <summary>
    /// Lock names must be one of the INVLOCK constants, because any other key makes the dictionary
    /// indexer throw KeyNotFoundException. Removing a lock sets its cooldown to 0 rather than
    /// deleting the entry.
    /// </summary>
    public void AddInventoryLock(string lockName) { inventoryLock[lockName].SetCooldown(3); }
    public void RemoveInventoryLock(string lockName) { inventoryLock[lockName].SetCooldown(0); }
}
