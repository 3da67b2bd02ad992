/*
 * A charged item that throws a projectile and is removed after the charge. ChargeEnd turns the
 * charge into a speed between minPower and maxPower, plays an optional throw sound, and asks the
 * server to spawn the projectile from just ahead of the player's ray, passing the slot index.
 */
using UnityEngine;

public class ThrowableProjectileItem : ChargeItem
{
    [SerializeField] private Animator anim;
    [SerializeField] private ProjectileType projectileType;
    [SerializeField] private AudioClip throwClip;
    [SerializeField] private float minPower = 5f, maxPower = 50f;
    public static readonly int ANIM_HASH_AIM = Animator.StringToHash("Aim"), ANIM_HASH_IDLE = Animator.StringToHash("IdleEquipEnd");

    public override InGameUI.ChargeSliderType SliderType => InGameUI.ChargeSliderType.Default;
    public override bool RemoveItemAfterCharge => true;

    /// <summary>
    /// The mapping is linear: a charge of 0.5 with the defaults gives 5 + 0.5 × 45 = 27.5.
    /// </summary>
    protected override float CalculateRealPower(float power) => Mathf.Lerp(minPower, maxPower, power);
    
    protected override void ChargeEnd(float realPower, int slotIndex)
    {
        Ray ray = ply.GetRay();
        // The origin moves 0.1 along the player's facing.
        ray.origin += ply.Forward * .1f;
        
        if (throwClip != null)
            ply.itemSource.PlayOneShot(throwClip);
        
        StaticInstanceNetworked<SpawnManagerNetworked>.Instance.RequestSpawnProjectileCmd(projectileType, ray.origin, ray.direction, realPower, slotIndex, null);
    }

    protected override void OnAimStart()
    {
        base.OnAimStart();
        anim.CrossFadeInFixedTime(ANIM_HASH_AIM, 0.2f, 0);
    }
    
    protected override void OnAimStop(bool gonnaThrow)
    {
        base.OnAimStop(gonnaThrow);
        // Only a cancelled aim crossfades back to idle; a throw leaves the current animation as it
        // is.
        if (!gonnaThrow)
            anim.CrossFadeInFixedTime(ANIM_HASH_IDLE, 0.2f, 0);
    }

    protected override float ChargingFovAddition => 7f;
}
