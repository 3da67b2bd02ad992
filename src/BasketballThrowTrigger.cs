/*
 * Lets the player who controls a basketball charge and throw it by holding and releasing interact.
 * While the button is held, a sine wave moves the charge between 0 and 1 on the slider. On release
 * after more than half a second, CalculateRealPower turns that charge into a throw strength for
 * Basketball.ThrowBallCmd. OnStartedLooking resets the shared time, power and lastClick state for
 * each new look. FollowPlayerRoutine moves the trigger to the ball's throw position and turns it
 * to the local player's facing every frame.
 */
using Mirror;
using System.Collections;
using UnityEngine;

/// <summary>
/// Interaction trigger used to charge and throw a basketball.
/// </summary>
public class BasketballThrowTrigger : MonoBehaviour, IInteractable
{
    [SerializeField] private AudioClip aimClip;
    [SerializeField] private AudioClip throwClip;

    [SerializeField] private float throwingFov = -20f;
    [SerializeField] private float powerChangeSpeed;
    [SerializeField] private float sinOffset;
    [SerializeField] private float minPower = 5f;
    [SerializeField] private float maxPower = 50f;

    private Basketball basketball;

    public Vector3? ShowAt => null;

    private float time;
    private float power;
    private bool lastClick;
    private IEnumerator followPlayerRoutine;

    public void Initialize(Basketball basketball)
    {
        this.basketball = basketball;
    }

    public bool CanInteract(PlayerController player)
    {
        // Only the player currently controlling the initialized basketball can interact;
        // Initialize must run first so basketball is set.
        return basketball.ControllingPlayer == player;
    }

    /// <summary>
    /// Left empty because charging and throwing are handled frame by frame in LookUpdate.
    /// </summary>
    public void Interact(PlayerController player) { }
    public void OnStartedLooking(PlayerController player)
    {
        time = 0;
        power = 0;
        lastClick = false;
        sinOffset = 0;
        InGameUI.Instance.ChangeChargeSliderType(InGameUI.ChargeSliderType.MidWeighted);
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        var player = PlayerController.PlayerClient.Value;

        if (input.interact)
        {
            // Because time is reset to zero after every release, this block runs once, on the
            // first held frame of each charge.
            if (time == 0)
            {
                InGameUI.Instance.ShowChargeSlider(true);
                player.ChargingFov = throwingFov;
                player.IsCharging = true;
                player.itemSource.PlayOneShot(aimClip);
            }

            time += Time.deltaTime;
            // Sine output in -1..1 is shifted and halved into 0..1; with sinOffset reset to 0, the
            // first frame gives about 0.5.
            power = (Mathf.Sin(time * powerChangeSpeed + sinOffset) + 1) * 0.5f;
            InGameUI.Instance.UpdateChargeSlider(power);
        }

        else if (lastClick)
        {
            InGameUI.Instance.ShowChargeSlider(false);
            player.IsCharging = false;

            // A release at 0.5 seconds or less throws nothing, but time is still reset below.
            if (time > 0.5f)
            {
                // Calculate realpower with 0.5 breakpoint.
                float realPower = CalculateRealPower(power);

                basketball.ThrowBallCmd(realPower);
            }

            time = 0f;
        }
        // Remembering this frame's press makes the release branch run only on the first frame
        // after letting go.
        lastClick = input.interact;

        return false;
    }

    public void OnStoppedLooking()
    {
        InGameUI.Instance.ShowChargeSlider(false);
        PlayerController.PlayerClient.Value.IsCharging = false;
    }

    private float CalculateRealPower(float power)
    {
        // PingPong folds power so that the middle of the slider is strongest: power 0.5 gives 1
        // and lerps to maxPower 50, while 0.25 and 0.75 both give 0.5 and lerp to 27.5.
        return Mathf.Lerp(minPower, maxPower, Mathf.PingPong(power, .5f) * 2);
    }

    #region Network Lateupdate Related Stuff

    public void StartFollowingPlayer()
    {
        // Stopping the previous routine first keeps two followers from running at once.
        StopFollowingPlayer();
        followPlayerRoutine = FollowPlayerRoutine();
        StartCoroutine(followPlayerRoutine);
    }
    public void StopFollowingPlayer()
    {
        if (followPlayerRoutine is not null)
            StopCoroutine(followPlayerRoutine);
    }
    private IEnumerator FollowPlayerRoutine()
    {
        // The loop ends, and following stops, once the local player client is disabled.
        while (PlayerController.PlayerClient.Enabled)
        {
            var player = PlayerController.PlayerClient.Value;
            var pos = basketball.GetThrowPosition(player);

            transform.position = pos;
            transform.forward = player.Forward;

            yield return null;
        }
    }

    #endregion
}
