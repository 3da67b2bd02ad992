/*
 * A single inventory position: a fixed index plus an item byte and a data byte, empty when the
 * item byte is ITEM_EMPTY. ItemData is an immutable value copy of the same pair, with equality
 * over both bytes.
 */
using System;

[Serializable]
public class InventorySlot
{
    public readonly int index;
    public byte itemIndex;
    public byte data;

    public InventorySlot(int index)
    {
        this.index = index;
        // New slots start empty.
        this.ClearSlot();
    }

    public bool HasItem()
    {
        return itemIndex != Inventory.ITEM_EMPTY;
    }

    public void ClearSlot()
    {
        itemIndex = Inventory.ITEM_EMPTY;
        data = 0;
    }

    public ItemScriptable GetScriptable()
    {
        return GameData.FindItem(itemIndex);
    }

    public ItemData? AsItemData()
    {
        // Empty slots yield null rather than an ItemData holding ITEM_EMPTY.
        return HasItem() ? new ItemData(itemIndex, data) : null;
    }
}

public readonly struct ItemData : IEquatable<ItemData>
{
    public readonly byte itemIndex;
    public readonly byte data;

    public ItemData(byte itemIndex, byte data)
    {
        this.itemIndex = itemIndex;
        this.data = data;
    }

    public ItemData(in ItemData itemData, byte data)
    {
        this.itemIndex = itemData.itemIndex;
        // Data bits are ORed in, so they can only be added: existing 0x04 combined with 0x01 gives
        // 0x05.
        this.data =(byte)(data|itemData.data);
    }

    public bool Equals(ItemData other) => other.itemIndex == this.itemIndex && other.data == this.data;

    public override bool Equals(object obj)
    {
        if (!base.Equals(obj) || !(obj is ItemData other))
            return false;
        return this.Equals(other);
    }

    public override int GetHashCode() => HashCode.Combine(this.itemIndex, this.data);

    public bool HasItem() => itemIndex != Inventory.ITEM_EMPTY;
}
