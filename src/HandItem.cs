/*
 * Base class for held items. Initialize and InitializeBasic store the player, sync and animator
 * references that subclass code relies on, so they must run before Equip or UpdateScript. The
 * hooks do nothing by default, except the sound hooks, which pass an optional special clip to the
 * sound manager.
 */
using Mirror;
using UnityEngine;

public abstract class HandItem : NetworkBehaviour
{
    [SerializeField] private Optional<AudioClip> specialPickupSound;
    [SerializeField] private Optional<AudioClip> specialEquipSound;
    [SerializeField] private Optional<AudioClip> specialDropSound;

    protected PlayerSync syncer;
    protected PlayerAnimator anims;
    protected PlayerController ply;

    public virtual void Initialize(PlayerController ply, PlayerSync syncer)
    {
        this.ply = ply;
        this.syncer = syncer;
    }

    public virtual void InitializeBasic(PlayerAnimator anims)
    {
        this.anims = anims;
    }

    public virtual void Equip(InventorySlot slot)
    {
        gameObject.SetActive(true);
        // Replaying the slot's stored data byte makes subclass visuals match the state saved in
        // the slot.
        OnDataChanged(slot.data);

        TelvivanSoundManager.SM.PlayEquipSound(ply, specialEquipSound);
    }
    public virtual void Disequip()
    {
    }

    public virtual void EquipTPS()
    {

    }

    public virtual void DisequipTPS()
    {

    }

    public virtual void Drop()
    {
        TelvivanSoundManager.SM.PlayDropSound(ply, specialDropSound);
    }

    public virtual void OnItemPickedUp(in PlayerInventoryContext context)
    {
        TelvivanSoundManager.SM.PlayPickupSound(ply, specialPickupSound);
    }

    /// <summary>
    /// Subclasses that return true do so only after writing context.slot.data.
    /// </summary>
    public virtual bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        return false;
    }

    public virtual void OnDataChanged(byte data)
    {

    }
}
