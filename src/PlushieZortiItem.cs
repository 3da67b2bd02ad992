/*
 * A consumable that shows either the seasonal or the normal model in both views. Consuming it is
 * always allowed, and on the server it spawns a plushie at the player's position in their current
 * interior.
 */
using UnityEngine;

public class PlushieZortiItem : ConsumableItem
{
    [SerializeField] private GameObject plushieNormal, plushieChristmas;

    public override void Equip(InventorySlot slot)
    {
        // Exactly one of the two models is active, chosen before the base Equip runs.
        plushieNormal.SetActive(!ChristmasManager.IsChristmasTime);
        plushieChristmas.SetActive(ChristmasManager.IsChristmasTime);
        
        base.Equip(slot);
    }
    
    public override void EquipTPS()
    {
        plushieNormal.SetActive(!ChristmasManager.IsChristmasTime);
        plushieChristmas.SetActive(ChristmasManager.IsChristmasTime);
        
        base.EquipTPS();
    }

    protected override bool CanAndShouldConsume(in PlayerInventoryContext context) => true;
    
    protected override void ConsumeOnServer()
    {
        Vector3 pos = ply.Position;
        SpawnManager.SpawnPlushieTelvivan(in pos, ply.CurrentInterior);
    }
}
