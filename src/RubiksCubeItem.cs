/*
 * A hand item that steps through six animation states, one per use with a one-second cooldown, and
 * keeps its progress in the slot's data byte so OnDataChanged can reapply it. Each step asks for a
 * sanity increase, with a larger one on the last step. Use is refused when sanity is already high
 * or the last state has been reached.
 */
using UnityEngine;

public class RubiksCubeItem : HandItem
{
    private static readonly int[] ANIMATION_HASHES = { 
        Animator.StringToHash("Rubiks_Anim_0"),
        Animator.StringToHash("Rubiks_Anim_1"),
        Animator.StringToHash("Rubiks_Anim_2"),
        Animator.StringToHash("Rubiks_Anim_3"),
        Animator.StringToHash("Rubiks_Anim_4"),
        Animator.StringToHash("Rubiks_Anim_5")
    };

    [SerializeField] private Animator anim;
    [SerializeField] private AudioClip useClip;
    private readonly Cooldown cooldown = new Cooldown();
    
    public override void Equip(InventorySlot slot)
    {
        base.Equip(slot);
        // Clears the cooldown so the first press after equipping works.
        cooldown.SetCooldown(0f);
    }

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        base.UpdateScript(context, deltaTime);
        if (context.input.useItem && !cooldown.InCooldown())
        {
            cooldown.SetCooldown(1f);
            return UseItem(context);
        }

        return false;
    }

    private bool UseItem(in PlayerInventoryContext context)
    {
        // At 92 sanity or more, use is refused with an info text, and the one-second cooldown set
        // before the call still applies.
        if (ply.Syncer.Sanity >= 92f)
        {
            StaticInstance<InGameUI>.Instance.ShowInfoText("ingame_sane");            
            return false;
        }
        
        // Data 5 is the last state, so further uses do nothing; for example, data 4 becomes 5 and
        // gives the increase of 50.
        if (context.slot.data >= ANIMATION_HASHES.Length - 1)
            return false;

        context.slot.data++;
        OnDataChanged(context.slot.data);
            
        anim.CrossFadeInFixedTime(ANIMATION_HASHES[context.slot.data], 0f);
        SoundManager.PlayOneShotViaSource(ply.itemSource, useClip, 1f, Random.Range(0.8f, 1.2f), 24f);

        if (context.slot.data != ANIMATION_HASHES.Length - 1)
        {
            ply.Syncer.IncreaseSanityPleaseCmd(20f);
        }
        else
        {
            Debug.Log("kup bitti!");
            ply.Syncer.IncreaseSanityPleaseCmd(50f);
        }
        
        return true;
    }

    public override void OnDataChanged(byte data) => SetAnimationState(data);
    private void SetAnimationState(byte state)
    {
        // A zero-length crossfade one second into the state, followed by Update(0), applies the
        // pose right away instead of on the next frame.
        anim.CrossFadeInFixedTime(ANIMATION_HASHES[state], 0f, 0, 1f, 1f);
        anim.Update(0f);
    }
}
