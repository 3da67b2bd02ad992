/// <summary>
/// Bundles the player, their input and the inventory slot, and is passed as an in parameter to item
/// methods such as UpdateScript.
/// </summary>
public struct PlayerInventoryContext
{
    public PlayerController player;
    public PlayerInput input;
    public InventorySlot slot;
    
    public PlayerInventoryContext(PlayerController player, PlayerInput input, InventorySlot slot)
    {
        this.player = player;
        this.input = input;
        this.slot = slot;
    }
}
