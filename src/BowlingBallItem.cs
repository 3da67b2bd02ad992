/*
 * Charge item that is used up after charging. It asks the networked spawn manager for a bowling
 * ball 0.4 above the player, turned to the player's yaw, with the folded charge as power.
 */
using UnityEngine;

public class BowlingBallItem : ChargeItem
{
    public override InGameUI.ChargeSliderType SliderType => InGameUI.ChargeSliderType.MidWeighted;
    public override bool RemoveItemAfterCharge => true;
    protected override float ChargingFovAddition => -20f;

    protected override float CalculateRealPower(float power)
    {
        // Folds the charge so that the middle of the slider peaks: 0.5 gives 0.5, while 0.2 and
        // 0.8 both give 0.2.
        return Mathf.PingPong(power, .5f);
    }

    protected override void ChargeEnd(float realPower, int slotIndex)
    {
        StaticInstanceNetworked<SpawnManagerNetworked>.Instance.RequestSpawnBowlingBallCmd(ply.transform.position + new Vector3(0, .4f, 0), Quaternion.Euler(0, ply.data.yaw, 0), realPower, slotIndex);
    }

    #region Weave features
    public override bool Weaved()
    {
        return true;
    }
    #endregion
}
