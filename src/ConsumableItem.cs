/*
 * Consumes the item on a fresh press when the subclass allows it. The client asks the server
 * through ConsumeCmd, and the server applies the effect, empties the slot and has every client
 * play the consume sound.
 */
using Mirror;
using UnityEngine;

public abstract class ConsumableItem : HandItem
{
    private bool lastClick;
    [SerializeField] private AudioClip consumeClip;

    public override void Equip(InventorySlot slot)
    {
        lastClick = false;
        base.Equip(slot);
    }

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        if (context.input.useItem && !lastClick && CanAndShouldConsume(context))
        {
            ConsumeCmd(context.slot.index);

            // A client with no local server also empties the slot at once instead of waiting for
            // the server.
            if (!NetworkServer.active)
            {
                ply.Inventory.RemoveItem(context.slot.index);
            }
        }

        lastClick = context.input.useItem;
        return false;
    }

    protected abstract bool CanAndShouldConsume(in PlayerInventoryContext context);

    [Command]
    private void ConsumeCmd(int slotIndex)
    {
        // A request for a slot that is already empty does nothing.
        if (!ply.Inventory.GetSlot(slotIndex).HasItem())
        {
            return;
        }

        ConsumeOnServer();

        ply.Inventory.RemoveItem(slotIndex);
        OnConsumedRpc();
    }

    protected abstract void ConsumeOnServer();

    [ClientRpc]
    private void OnConsumedRpc()
    {
        AudioPooling.UseVfx().PlaySound(ply.DefaultHeadHeight, consumeClip);
    }
}
