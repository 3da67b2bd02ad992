using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hotbar of the local player: one icon per slot, a marker on the held slot, and the emote
/// panel that replaces it while emoting.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    [SerializeField] private Image[] slotIcons;
    [SerializeField] private GameObject[] slotSelections;
    [SerializeField] private GameObject slotsObject;
    [SerializeField] private GameObject emotesObject;

    private PlayerController player;
    private PlayerInventory inventory;

    /// <summary>
    /// Shows this player's inventory and follows its changes and the held slot.
    /// </summary>
    public void SetInventory(PlayerController player, PlayerInventory inventory)
    {
        Unsubscribe();

        this.player = player;
        this.inventory = inventory;
        inventory.OnSlotChanged += RefreshSlot;
        player.Interaction.OnItemSwitched_C += ShowSelected;

        for (int i = 0; i < inventory.slotsCount; i++)
        {
            RefreshSlot(inventory.GetSlot(i));
        }
        ShowSelected(inventory.GetSlot(player.Interaction.HotbarIndex));
    }

    public void SetShowingEmote(bool showing)
    {
        emotesObject.SetActive(showing);
        slotsObject.SetActive(!showing);
    }

    private void RefreshSlot(InventorySlot slot)
    {
        var icon = slotIcons[slot.index];
        icon.enabled = slot.HasItem();
        if (slot.HasItem())
        {
            icon.sprite = slot.GetScriptable().itemIcon;
        }
    }

    private void ShowSelected(InventorySlot slot)
    {
        for (int i = 0; i < slotSelections.Length; i++)
        {
            slotSelections[i].SetActive(slot != null && i == slot.index);
        }
    }

    private void Unsubscribe()
    {
        if (inventory != null)
        {
            inventory.OnSlotChanged -= RefreshSlot;
            player.Interaction.OnItemSwitched_C -= ShowSelected;
        }
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }
}
