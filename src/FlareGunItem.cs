/*
 * Runs a single-shot flare gun whose loaded state lives in bit 0 of the slot's data byte. Each
 * fresh press does one of two things. If the gun is loaded, it fires: it clears the bit and asks
 * the spawn manager for a flare projectile along the view ray. If not, it reloads: it spends one
 * FlareShell from the inventory and starts a 2 s cooldown that blocks the next shot.
 */
using System;
using Mirror;
using UnityEngine;

public class FlareGunItem : HandItem
{
    [SerializeField] private Animator anim;

    private bool lastUse;
    private Cooldown reloadCooldown;

    private const byte RELOADED_DATA = 1 << 0;

    public override void Equip(InventorySlot slot)
    {
        reloadCooldown = new Cooldown();
        base.Equip(slot);
    }

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        if (context.input.useItem && !lastUse)
        {
            var data = context.slot.data;
            if ((data & RELOADED_DATA) == RELOADED_DATA)
            {
                if (reloadCooldown.InCooldown())
                {
                    return false;
                }

                data &= unchecked( (byte) ~RELOADED_DATA );
                var ray = ply.GetRay();
                // The projectile starts 0.1 units along the ray so it leaves from just in front of
                // the view origin.
                StaticInstanceNetworked<SpawnManagerNetworked>.Instance.RequestSpawnProjectileCmd(ProjectileType.FLARE, ray.origin + (ray.direction * 0.1f),
                                                                                                  ray.direction, 50, -1);
            }
            else
            {
                if (!ply.Inventory.Contains(AllItems.FlareShell))
                {
                    InGameUI.Instance.ShowInfoText("sa");
                    return false;
                }

                // The command removes the shell on the server for a remote client; the shared call
                // removes it locally.
                UseShellPleaseCmd();
                UseShellShared();

                reloadCooldown.SetCooldown(2f);
                data |= RELOADED_DATA;
            }

            Debug.Log($"reloaded {data}");
            context.slot.data = data;
            lastUse = context.input.useItem;
            // Returning true reports that the slot's data byte was rewritten.
            return true;
        }

        lastUse = context.input.useItem;
        return false;
    }

    [Command]
    private void UseShellPleaseCmd()
    {
        // On a host, the owning client's local call has already removed a shell from this same
        // inventory, so removing again here would spend a second one.
        if (connectionToClient == NetworkServer.localConnection) // listen
        {
            return;
        }

        UseShellShared();
    }

    private void UseShellShared()
    {
        if (!ply.Inventory.Contains(AllItems.FlareShell, out int index))
        {
            return;
        }

        ply.Inventory.RemoveItem(index);
    }
}
