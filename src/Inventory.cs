/*
 * Fixed-size item store where each slot holds a byte item index, with ITEM_EMPTY (255) marking a
 * free slot, plus a byte of data. Adding fills the requested slot, or the first free one if that
 * slot is occupied. Every change raises OnSlotChanged so listeners can mirror the slot.
 */
using System;

public class Inventory
{
    public const byte ITEM_EMPTY = 255;
    private readonly InventorySlot[] slots;
    public readonly int slotsCount;
    public event Action<InventorySlot> OnSlotChanged;
    public event Action<InventorySlot> OnItemAdded;
    public event Action OnItemAddedCountAsTutorial;
    public Inventory(int slotsCount)
    {
        this.slotsCount = slotsCount;
        slots = new InventorySlot[slotsCount];
        for (int i = 0; i < slotsCount; i++)
        {
            slots[i] = new InventorySlot(i);
        }
    }
    
    /// <summary>
    /// When the inventory is full, GetFirstEmptySlot yields -1 and the add returns false.
    /// </summary>
    public bool AddItem(byte itemIndex, byte data = 0) => AddItem(GetFirstEmptySlot(), itemIndex, data);
    
    public bool AddItem(int index, byte itemIndex, byte data = 0)
    {
        // Raised for every item except Tutorial, and before the capacity check.
        if(itemIndex!=(byte)AllItems.Tutorial)OnItemAddedCountAsTutorial?.Invoke();
        // An occupied target falls back to the first free slot, e.g. asking for slot 2 when it is
        // taken and slot 0 is free stores into slot 0.
        if(index != -1 && slots[index].HasItem())index = GetFirstEmptySlot();
        if(index == -1)
        {
            return false;
        }

        SetItem(index, itemIndex, data);

        return true;
    }

    public void SetItem(int index, byte itemIndex, byte data)
    {
        // Clears bits 0x80 and 0x40 so only the low six bits are stored: 0xC5 becomes 0x05.
        data = (byte)(data & ~0x80);
        data = (byte)(data & ~0x40);

        // There is no occupancy check here, so SetItem overwrites whatever the slot held.
        slots[index].itemIndex = itemIndex;
        slots[index].data = data;
        OnItemAdded?.Invoke(slots[index]);
        OnSlotChanged?.Invoke(slots[index]);
    }

    public void ClearInventory()
    {
        for (int i = 0; i < slotsCount; i++)
        {
            // Only slots that held an item raise OnSlotChanged.
            if (slots[i].HasItem())
            {
                slots[i].ClearSlot();
                OnSlotChanged?.Invoke(slots[i]);
            }
        }
    }

    public void RemoveItem(int index)
    {
        slots[index].ClearSlot();
        OnSlotChanged?.Invoke(slots[index]);
    }

    public InventorySlot GetSlot(int index) => slots[index];

    private int GetFirstEmptySlot()
    {
        for (int i = 0, length = slots.Length; i < length; i++)
        {
            if (slots[i].HasItem()) continue;
            return i;
        }

        return -1;
    }

    public bool IsFull()
    {
        return GetFirstEmptySlot() == -1;
    }

    public bool Contains(AllItems item)
    {
        for (int i = 0, length = slots.Length; i < length; i++)
        {
            if (slots[i].itemIndex == (byte)item)
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns the first matching slot, or -1 when none matches.
    /// </summary>
    public bool Contains(AllItems item, out int index)
    {
        for (int i = 0, length = slots.Length; i < length; i++)
        {
            if (slots[i].itemIndex == (byte)item)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }

    public int Count(AllItems item)
    {
        int count = 0;
        for (int i = 0, length = slots.Length; i < length; i++)
        {
            if (slots[i].itemIndex == (byte)item)
            {
                count++;
            }
        }
        return count;
    }
}
