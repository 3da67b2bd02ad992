/*
 * A consumable that asks for a fixed sanity increase when used and refuses with an info text only
 * at exactly 100 sanity; its server-side consume step does nothing.
 */
using UnityEngine;

public class SanityConsumableItem : ConsumableItem
{
    [SerializeField] private float sanityAdd;
    
    protected override bool CanAndShouldConsume(in PlayerInventoryContext context)
    {
        if (ply.Syncer.Sanity == 100f)
        {
            StaticInstance<InGameUI>.Instance.ShowInfoText("ingame_sane");
            return false;
        }
        
        ply.Syncer.IncreaseSanityPleaseCmd(sanityAdd);
        return true;
    }

    protected override void ConsumeOnServer()
    {
        
    }
}
