/*
 * Toggles a flashlight on and off. The on state is stored in bit 0 of the slot's data byte, so it
 * persists across re-equipping, and OnDataChanged turns the light object on or off to match
 * whenever the byte is applied, including from Equip.
 */
using System;
using Steamworks;
using UnityEngine;

public class FlashlightItem : HandItem
{
    public const byte ISOPEN_DATA = 1 << 0;

    static public readonly int HASH_ANIM_ACTION = Animator.StringToHash("Action");

    [SerializeField] private Light lightPointer;
    [SerializeField] private AudioClip clickClip;
    [SerializeField] private Animator anim;

    private readonly Cooldown cooldown = (new Cooldown());

    public override void Equip(InventorySlot slot)
    {
        base.Equip(slot);
        // A zero cooldown lets the first press after equipping act at once.
        cooldown.SetCooldown(0f);
    }

    public override void OnItemPickedUp(in PlayerInventoryContext context)
    {
        base.OnItemPickedUp(context);
    }

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        // Holding the button keeps toggling once every 0.2 s, because only the cooldown gates
        // presses.
        if (context.input.useItem && !cooldown.InCooldown())
        {
            cooldown.SetCooldown(0.2f);
            anim.CrossFadeInFixedTime(HASH_ANIM_ACTION, 0f);

            var data = context.slot.data;
            if ((data & ISOPEN_DATA) != ISOPEN_DATA)
            {
                data |= ISOPEN_DATA;
            }
            else
            {
                data &= unchecked((byte)~ISOPEN_DATA);
            }

            Debug.Log($"new flashlight data {data}");
            context.slot.data = data;
            OnDataChanged(data);

            SoundManager.PlayOneShotViaSource(ply.itemSource, clickClip, 1f, UnityEngine.Random.Range(0.85f, 1.15f));
            // Returning true reports that the slot's data byte was rewritten.
            return true;
        }
        return false;
    }

    public override void OnDataChanged(byte data)
    {
        base.OnDataChanged(data);
        if (lightPointer != null)
        {
            lightPointer.gameObject.SetActive((data & ISOPEN_DATA) != 0);
        }
    }
}
