/*
 * Charging a punch raises its power from 9 to 35. On release, the local player is pushed forward,
 * and 0.1 seconds later is launched upward if grounded or driven down if airborne. The server
 * enables the box trigger with the clamped power for 0.4 seconds, while every client plays the
 * punch sound and animation. BoxingInProgress stays true from aim start until either an aim cancel
 * or 0.5 seconds after the punch. Each Cmd/Rpc pair mirrors aim, cancel and hit animations on all
 * clients.
 */
using Mirror;
using UnityEngine;

public class BoxingGlovesItem : ChargeItem
{
    [SerializeField] private BoxableTrigger boxTrigger;
    [SerializeField] private Animator anim;
    [SerializeField] private AudioClipMultiple punchClips;

    static readonly int ANIM_HASH_PUNCH = Animator.StringToHash("Punch");
    
    public override InGameUI.ChargeSliderType SliderType => InGameUI.ChargeSliderType.Default;

    public override bool RemoveItemAfterCharge => false;

    protected override float ChargingFovAddition => 10;

    public bool BoxingInProgress { get; private set; }

    /// <summary>
    /// Charge 0 gives 9, charge 0.5 gives 22, and charge 1 gives 35.
    /// </summary>
    protected override float CalculateRealPower(float power) => Mathf.Lerp(9, 35, power);

    public override void Disequip()
    {
        base.Disequip();
        // Clears the acceleration override that ChargeEnd sets to 0.
        ply.data.forcedAcceleration = null;
        boxTrigger.gameObject.SetActive(false);
    }

    protected override void ChargeEnd(float realPower, int slotIndex)
    {
        var ray = ply.GetRay();
        var dir = ray.direction;

        anim.CrossFadeInFixedTime(ANIM_HASH_PUNCH, 0.2f, 0);

        // Acceleration is forced to 0 during the punch, and horizontal speed becomes power / 1.5;
        // for example, power 35 gives about 23.3 along the player's forward direction.
        ply.data.forcedAcceleration = 0;
        ply.data.velocityXZ = ply.Forward * realPower / 1.5f;

        TryUtils.InvokeIn(this, 0.1f, () =>
        {
            if (ply.data.isGrounded)
            {
                // Launch speed is sqrt(-2 * g * h * multiplier), where h is the larger of 5 times
                // the aim's y and the jump height. For example, g = -9.81, h = 2 and a multiplier
                // of 1 give about 6.26. Horizontal speed is then cut to 20%.
                ply.data.velocityY =
                    Mathf.Sqrt(Physics.gravity.y * -2 *
                               Mathf.Max(dir.y * 5, ply.config.jumpHeight)
                               * ply.config.gravityMultiplier);
                
                ply.data.isGrounded = false;
                ply.data.velocityXZ *= 0.2f;
            }
            else
            {
                // Horizontal speed is scaled by the flat part of the aim. Min(dir.y * 24, 0) is 0
                // or negative, so aiming down with dir.y = -0.5 gives sqrt(-9.81 * 2 * -12) ≈ 15.3
                // downward, while aiming up gives 0.
                ply.data.velocityXZ *= MathUtils.WithoutYAxis(dir).magnitude;
                ply.data.velocityY =
                    -Mathf.Sqrt(Physics.gravity.y * 2 *
                                Mathf.Min(dir.y * 24, 0)
                                * ply.config.gravityMultiplier);
            }
            
            // Shake strength runs from 0.09 to 0.35 across the power range.
            CameraBasics.ShakeOnce(realPower / 100);
        });
        
        HitCmd(realPower);

        // Restores normal acceleration and ends the boxing state 0.5 seconds after release.
        TryUtils.InvokeIn(ply, 0.5f, () =>
        {
            ply.data.forcedAcceleration = null;
            BoxingInProgress = false;
        });
    }

    protected override void OnAimStart()
    {
        base.OnAimStart();
        BoxingInProgress = true;
        anim.CrossFadeInFixedTime(ThrowableProjectileItem.ANIM_HASH_AIM, 0.2f, 0);
        AimCmd();
    }
    
    protected override void OnAimStop(bool gonnaThrow)
    {
        base.OnAimStop(gonnaThrow);
        if (!gonnaThrow)
        {
            BoxingInProgress = false;
            anim.CrossFadeInFixedTime(ThrowableProjectileItem.ANIM_HASH_IDLE, 0.2f, 0);
            AimCancelCmd();
        }
    }

    [Command]
    private void HitCmd(float realPower)
    {
        // The client-sent power is clamped to 9..35 on the server, and NaN becomes 9.
        float minPower = CalculateRealPower(0);
        float maxPower = CalculateRealPower(1);
        realPower = float.IsNaN(realPower) ? minPower : Mathf.Clamp(realPower, minPower, maxPower);

        var ray = ply.GetRay();

        // The trigger takes its camera data from the server's copy of the player's view ray.
        boxTrigger.CameraPosition = ray.origin;
        boxTrigger.CameraForward = ray.direction;
        boxTrigger.Power = realPower;
        boxTrigger.gameObject.SetActive(true);
        
        HitRpc();
        
        // The trigger stays active for 0.4 seconds, then hides again.
        TryUtils.InvokeIn(ply, 0.4f, () => 
            boxTrigger.gameObject.SetActive(false));
    }

    [ClientRpc]
    private void HitRpc()
    {
        ply.itemSource.PlayOneShot(punchClips.GetClip());
        ply.Anims.PlayShoryukenAnimation();
    }
    
    [Command]
    private void AimCmd()
    {
        AimRpc();
    }

    [ClientRpc]
    private void AimRpc()
    {
        ply.Anims.PlayShoryukenAimAnimation();
    }
    
    [Command]
    private void AimCancelCmd()
    {
        AimCancelRpc();
    }
    
    [ClientRpc]
    private void AimCancelRpc()
    {
        ply.Anims.CancelShoryukenAnimation();
    }
}
