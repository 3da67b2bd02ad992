/*
 * Moves and tilts the camera holder along a sine wave whose rate and size follow the player's
 * normalized speed, easing toward the target every frame. Initialize supplies PlayerMoveData and
 * turns Update on; generalMultiplier stays 0 until a settings event sets it from headBob.
 */
using UnityEngine;

public class PlayerBob : MonoBehaviour
{
    public PlayerBobPreset preset;

    private float generalMultiplier;

    private float timer;
    private Vector3 targetPos;
    private Vector3 targetRot;
    private PlayerMoveData md;

    private void Awake()
    {
        // Kept off until Initialize provides md, since Update reads it.
        enabled = false;
    }

    public void Initialize(PlayerMoveData md)
    {
        this.md = md;
        enabled = true;

        SaveSocket.OnSettingsChanged.SubscribeToEvent(OnSettingsChanged);
    }

    private void OnDestroy()
    {
        SaveSocket.OnSettingsChanged.UnsubscribeToEvent(OnSettingsChanged);
    }

    private void OnSettingsChanged(SettingsSave save)
    {
        generalMultiplier = save.headBob ? 1f : 0f;
    }

    private void Update()
    {
        // Speed is capped at 2 and then scaled in the air: 3 on the ground gives 2, and 2 airborne
        // with notGroundedMultiplier 0.5 gives 1.
        float normalizedSpeed = Mathf.Min(md.normalizedSpeed * generalMultiplier, 2) * (md.isGrounded ? 1 : preset.notGroundedMultiplier);

        timer += preset.bobbingSpeed * normalizedSpeed * Time.deltaTime;

        if(timer > Mathf.PI * 2)
            timer -= Mathf.PI * 2;

        float waveSlice = Mathf.Sin(timer + preset.timeOffset);

        if (waveSlice != 0)
        {
            var num = normalizedSpeed;
            var num2 = waveSlice * num;

            targetPos.x = num2 * preset.bobXAmount * preset.bobGeneralMultiplier;
            // Y uses the negative absolute wave, so the view dips twice per cycle while X sways
            // once.
            targetPos.y = -Mathf.Abs(num2) * preset.bobYAmount * preset.bobGeneralMultiplier;
            
            targetRot.x = -targetPos.y;
            targetRot.y = -targetPos.x;
        }

        transform.SetLocalPositionAndRotation(Vector3.Lerp(transform.localPosition, targetPos, Time.deltaTime * 25), Quaternion.Slerp(transform.localRotation, Quaternion.Euler(targetRot * preset.bobRotationAmount), Time.deltaTime * 25));
    }
}
