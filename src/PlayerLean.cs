/*
 * Tilts this transform with the player's horizontal velocity: forward speed pitches it and
 * sideways speed rolls it, each clamped and smoothed toward the target on every frame. The
 * component stays disabled until Initialize supplies move data, and the cameraLean setting turns
 * the effect fully on or off.
 */
using UnityEngine;
using DG.Tweening;

public class PlayerLean : MonoBehaviour
{
    [SerializeField]
    private float leanX = .5f;
    [SerializeField]
    private float leanZ = .5f;

    [Space]
    [SerializeField]
    private float maxLeanX = 5f;
    [SerializeField]
    private float maxLeanZ = 5f;

    [Space]
    [SerializeField]
    private float leanLerp = 25f;
    private PlayerMoveData md;
    /// <summary>
    /// Stays 0, which gives no lean, until OnSettingsChanged runs.
    /// </summary>
    private float cameraLeanSettingsMultiplier;

    private void Awake()
    {
        this.enabled = false;
    }

    public void Initialize(PlayerMoveData md)
    {
        this.md = md;
        this.enabled = true;

        SaveSocket.OnSettingsChanged.SubscribeToEvent(OnSettingsChanged);
    }

    private void OnSettingsChanged(SettingsSave save)
    {
        cameraLeanSettingsMultiplier = save.cameraLean ? 1f : 0f;
    }

    private void OnDestroy()
    {
        SaveSocket.OnSettingsChanged.UnsubscribeToEvent(OnSettingsChanged);
    }

    private void Update()
    {
        Vector3 forw = Quaternion.Euler(0, md.yaw, 0) * Vector3.forward;
        // Yaw minus 90 rotates forward to -X at yaw 0, so a positive vecRight means motion toward
        // that side.
        Vector3 right = Quaternion.Euler(0, md.yaw - 90, 0) * Vector3.forward;

        float vecRight = Vector3.Dot(md.velocityXZ, right) * cameraLeanSettingsMultiplier;
        float vecForw = Vector3.Dot(md.velocityXZ, forw) * cameraLeanSettingsMultiplier;

        // leanZ and maxLeanZ drive the X-axis pitch, while leanX and maxLeanX drive the Z roll.
        // Example: a forward speed of 4 with leanZ 0.5 gives 2 degrees, and a speed of 12 gives 6,
        // which is clamped to 5.
        Quaternion rot = Quaternion.Euler(Mathf.Clamp(leanZ * vecForw, -maxLeanZ, maxLeanZ), 0, Mathf.Clamp(leanX * vecRight, -maxLeanX, maxLeanX));

        // Unity clamps the Slerp factor to 1, so frames of 0.04 s or longer snap straight to the
        // target.
        transform.localRotation = Quaternion.Slerp(transform.localRotation, rot, Time.deltaTime * leanLerp);
    }
}
