/*
 * Exercises PlayerInventory on its own, without a running game. The tests check the order in which
 * slots fill and the events each add or clear raises. They also check the answers to full, count
 * and contains queries, refusal once every slot is taken, and bounds checks on slot indexes.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    public class J15_InventoryModelTests
    {
        public J15_InventoryModelTests() => TestWorld.Fresh();

        [Fact]
        public void J15_InventoryModel_AddsToFirstEmptySlotRaisesEventsAndAnswersQueries()
        {
            // Three slots, filled by three adds: each add should raise both events once, in slot
            // order 0, 1, 2, and the third leaves the inventory full.
            var inventory = new PlayerInventory(3);
            var added = new List<int>();
            var changed = new List<int>();
            inventory.OnItemAdded += s => added.Add(s.index);
            inventory.OnSlotChanged += s => changed.Add(s.index);

            Assert.True(inventory.AddItem((byte)AllItems.Flashlight, 0xC5));
            Assert.True(inventory.AddItem(0, (byte)AllItems.Airhorn));
            Assert.True(inventory.AddItem(2, (byte)AllItems.Airhorn));

            Assert.Equal(new[] { 0, 1, 2 }, added);
            Assert.Equal(new[] { 0, 1, 2 }, changed);
            // Data 0xC5 given with the flashlight is expected back as 0x05, so the slot keeps only
            // part of the data byte.
            Assert.Equal(new ItemData((byte)AllItems.Flashlight, 0x05), inventory.GetSlot(0).AsItemData());
            Assert.Equal((byte)AllItems.Airhorn, inventory.GetSlot(1).itemIndex);
            Assert.True(inventory.IsFull());
            Assert.Equal(2, inventory.Count(AllItems.Airhorn));
            // Contains reports the first matching slot, index 1, although slot 2 also holds an
            // airhorn.
            Assert.True(inventory.Contains(AllItems.Airhorn, out int at));
            Assert.Equal(1, at);
            Assert.False(inventory.Contains(AllItems.IDCard));
        }

        [Fact]
        public void FullInventoryRefusesAndRemoveOrClearEmptiesOnlyOccupiedSlots()
        {
            var inventory = new PlayerInventory(2);
            inventory.AddItem((byte)AllItems.Saw);
            inventory.AddItem((byte)AllItems.Saw);
            // Both the plain add and the slot-targeted add are refused once every slot is taken,
            // and no guitar is written.
            Assert.False(inventory.AddItem((byte)AllItems.Guitar));
            Assert.False(inventory.AddItem(1, (byte)AllItems.Guitar));
            Assert.Equal(0, inventory.Count(AllItems.Guitar));

            inventory.RemoveItem(0);
            Assert.Equal(Inventory.ITEM_EMPTY, inventory.GetSlot(0).itemIndex);
            // An emptied slot reads as ITEM_EMPTY and converts to a null ItemData.
            Assert.Null(inventory.GetSlot(0).AsItemData());

            var changed = new List<int>();
            // The listener is attached after RemoveItem so only ClearInventory's events are
            // recorded: slot 0 is already empty and raises nothing, and only slot 1 does.
            inventory.OnSlotChanged += s => changed.Add(s.index);
            inventory.ClearInventory();
            Assert.Equal(new[] { 1 }, changed);
            Assert.False(inventory.Contains(AllItems.Saw));
        }

        [Fact]
        public void BadSlotIndexThrows()
        {
            var inventory = new PlayerInventory(2);
            // Index 2 is one past the end of a two-slot inventory; both reading and writing out of
            // range throw IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => inventory.GetSlot(2));
            Assert.Throws<IndexOutOfRangeException>(() => inventory.SetItem(-1, 0, 0));
        }
    }
}
