/// <summary>
/// Player inventory with a given slot count, adding nothing to Inventory.
/// </summary>
public class PlayerInventory : Inventory
{
    public PlayerInventory(int slotsCount) : base(slotsCount) { }
}
