/*
 * A charged throw: the base class turns charge into power through a ping-pong curve. When charging
 * ends, the item asks the networked spawn manager to spawn a boomerang along the player's view
 * ray, and the item is then removed. Aiming crossfades to the aim animation, and a cancelled aim
 * crossfades back to idle.
 */
using UnityEngine;

public class BoomerangItem : ChargeItem
{
    [SerializeField] Animator anim;

    public static readonly int ANIM_HASH_AIM = Animator.StringToHash("Aim");
    public static readonly int ANIM_HASH_IDLE = Animator.StringToHash("IdleEquipEnd");

    public override InGameUI.ChargeSliderType SliderType => InGameUI.ChargeSliderType.MidWeighted;

    public override bool RemoveItemAfterCharge => true;

    protected override float ChargingFovAddition => 5;

    /// <summary>
    /// PingPong rises from 0 to 0.5 and then falls back again: charge 0.3 gives 0.3, charge 0.7
    /// also gives 0.3, and charge 1 gives 0.
    /// </summary>
    protected override float CalculateRealPower(float power) => Mathf.PingPong(power, 0.5f);

    protected override void ChargeEnd(float realPower, int slotIndex)
    {
        var ray = ply.GetRay();
        // The spawn point sits 0.1 units along the view ray and 0.3 units below it, facing the ray
        // direction.
        StaticInstanceNetworked<SpawnManagerNetworked>.Instance.RequestSpawnBoomerangCmd(
            ray.origin + ray.direction * 0.1f + Vector3.down * 0.3f,
            Quaternion.LookRotation(ray.direction),
            realPower,
            slotIndex
        );
    }

    protected override void OnAimStart()
    {
        base.OnAimStart();
        anim.CrossFadeInFixedTime(ANIM_HASH_AIM, 0.2f, 0);
    }

    protected override void OnAimStop(bool gonnaThrow)
    {
        base.OnAimStop(gonnaThrow);

        // When a throw follows, no idle crossfade is played here.
        if (!gonnaThrow)
        {
            anim.CrossFadeInFixedTime(ANIM_HASH_IDLE, 0.2f, 0);
        }
    }
}
