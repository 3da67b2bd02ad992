/*
 * Turns a held use button into a charged action. While the button is held, a sine wave sweeps
 * power between 0 and 1 and drives the charge slider. On release after more than 0.5 s, the
 * subclass turns that power into a value with CalculateRealPower and acts on it in ChargeEnd.
 * Equip has to run first, since it resets the timer and sets the wave's starting phase.
 */
using Mirror;
using UnityEngine;

public abstract class ChargeItem : HandItem
{
    [SerializeField] private bool startFromZero;
    [SerializeField] private AudioClip aimClip;

    [Space]
    [SerializeField, ShowOnly] private float power;
    [SerializeField] private float powerChangeSpeed = 2f;

    private float time;
    private bool lastClick;
    private float sinOffset;

    public abstract InGameUI.ChargeSliderType SliderType { get; }
    public abstract bool RemoveItemAfterCharge { get; }

    protected abstract float ChargingFovAddition { get; }

    public override void Equip(InventorySlot slot)
    {
        time = 0f;
        power = 0f;
        lastClick = false;

        // An offset of -π/2 makes the sine start at -1, so power begins at 0; with no offset it
        // begins at 0.5.
        sinOffset = startFromZero ? -Mathf.PI * 0.5f : 0f;

        InGameUI.Instance.ChangeChargeSliderType(SliderType);
        base.Equip(slot);
    }

    public override void Disequip()
    {
        InGameUI.Instance.ShowChargeSlider(false);

        if (ply.IsCharging)
        {
            // A hold cut short by unequipping never finishes, so the hook is told false.
            OnAimStop(false);
        }

        ply.IsCharging = false;
        base.Disequip();
    }

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        if (context.input.useItem)
        {
            // time is 0 only on the first frame of a hold, because it is reset after each release
            // and on Equip.
            if (time == 0f)
            {
                InGameUI.Instance.ShowChargeSlider(true);
                ply.ChargingFov = ChargingFovAddition;

                OnAimStart();
                ply.IsCharging = true;

                ply.itemSource.PlayOneShot(aimClip);
            }

            time += deltaTime;
            // Example: with speed 2, no offset and time 0.25, power is (sin 0.5 + 1) * 0.5 ≈ 0.74;
            // one full sweep takes 2π/2 ≈ 3.14 s.
            power = (Mathf.Sin(time * powerChangeSpeed + sinOffset) + 1) * 0.5f;

            InGameUI.Instance.UpdateChargeSlider(power);
        }
        else if (lastClick)
        {
            InGameUI.Instance.ShowChargeSlider(false);

            // Holds of 0.5 s or less are cancelled without calling ChargeEnd.
            var gonnaFinish = time > 0.5f;
            OnAimStop(gonnaFinish);

            ply.IsCharging = false;
            if (gonnaFinish)
            {
                var realPower = CalculateRealPower(power);
                ChargeEnd(realPower, context.slot.index);

                // The slot is emptied here only when no server runs in this process.
                if (RemoveItemAfterCharge && !NetworkServer.active)
                {
                    ply.Inventory.RemoveItem(context.slot.index);
                }
            }

            time = 0;
        }

        lastClick = context.input.useItem;
        return false;
    }

    protected abstract float CalculateRealPower(float power);

    protected virtual void OnAimStart() { }
    protected virtual void OnAimStop(bool gonnaFinish) { }
    protected abstract void ChargeEnd(float realPower, int slotIndex);
}
