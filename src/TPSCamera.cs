/*
 * Third-person orbit camera singleton with no Update of its own; callers run UpdateScript each
 * frame. UpdateScript turns mouse or stick input into yaw and pitch, rotates this pivot, and pulls
 * the child camera in when geometry blocks the view behind the player. Awake subscribes to
 * settings changes to pick up the invert-Y sign, and OnDestroy unsubscribes. IsCameraActive
 * switches this component, the camera and its AudioListener together.
 */
using UnityEngine;

public class TPSCamera : StaticInstance<TPSCamera>
{
    public float TargetDistanceMultiplier { get; set; } = 1f;
    [SerializeField] float targetDistance = 3;
    [SerializeField] float distanceOffset = 0.01f;
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private Camera cam;
    public Camera Cam => cam;
    public FakeParent fakeParent;

    public bool IsCameraActive
    {
        get => enabled;
        set
        {
            enabled = value;
            cam.enabled = value;
            cam.GetComponent<AudioListener>().enabled = value;

            if (value)
            {
                // Only enabling changes the current camera. Disabling leaves CameraBasics.Current
                // as it was.
                CameraBasics.Current = cam;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        #region Register Camera Shaker

        // The shaker is looked up on the camera's parent, so the camera must have a parent
        // transform.
        if (cam.transform.parent.TryGetComponent(out EZCameraShake.CameraShaker shaker))
        {
            CameraBasics.AddShaker(shaker);
        }

        #endregion

        SaveSocket.OnSettingsChanged.SubscribeToEvent(OnSettingsChanged);
    }

    private float invertYSign;

    private void OnSettingsChanged(SettingsSave save)
    {
        // This is -1 when invert-Y is on and 1 otherwise, and it multiplies all vertical look
        // input.
        invertYSign = save.invertY ? -1 : 1;
    }

    private float yaw;
    private float pitch;

    private void OnDestroy()
    {
        SaveSocket.OnSettingsChanged.UnsubscribeToEvent(OnSettingsChanged);
    }

    public void UpdateScript()
    {
        float mouseX, mouseY;

        if (InGameUI.IsGamePaused)
        {
            mouseX = 0;
            mouseY = 0;
        }
        else if (SaveSocket.CurrentSave.settings.enableController)
        {
            mouseX = (Input.GetAxisRaw($"Mouse X") + Input.GetAxisRaw($"Mouse X Joy")) * ControllerDetector.CameraRotationMultiplier;
            // With controller support on, the mouse and joystick axes are summed, so both work at
            // the same time. Y is negated because a positive Euler X rotation tilts the view down.
            mouseY = -(Input.GetAxisRaw($"Mouse Y") + Input.GetAxisRaw($"Mouse Y Joy")) * invertYSign * ControllerDetector.CameraRotationMultiplier;
        }
        else
        {
            mouseX = Input.GetAxisRaw("Mouse X") * ControllerDetector.CameraRotationMultiplier;
            mouseY = -Input.GetAxisRaw("Mouse Y") * invertYSign * ControllerDetector.CameraRotationMultiplier;
        }

        yaw += mouseX;
        pitch += mouseY;
        // Clamping just short of ±90 keeps the view from reaching straight up or down, where yaw
        // and pitch become degenerate.
        pitch = Mathf.Clamp(pitch, -89.99f, 89.99f);
        // The C# remainder keeps the sign, so yaw stays within (-360, 360). For example, -370
        // becomes -10.
        yaw %= 360f;

        Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
        transform.rotation = rotation;

        float targetDistanceInternal = targetDistance * TargetDistanceMultiplier;
        // A raycast from the pivot backwards against the player-ground layer limits the distance.
        // For example, with a target of 3, a multiplier of 1 and a wall hit at 2.2, dist is 2.2
        // and the local z is -(2.2 - 0.01) = -2.19.
        float dist = Physics.Raycast(transform.position, rotation * Vector3.back, out RaycastHit hit, targetDistanceInternal, (int)LayerManager.PlayerGroundLayer, QueryTriggerInteraction.Ignore) ? hit.distance : targetDistanceInternal;
        cameraTransform.transform.localPosition = new Vector3(0f, 0f, -(dist - distanceOffset));
    }

    public void UpdateFakeParent()
    {
        fakeParent.ForceUpdate();
    }

    /// <summary>
    /// Pitch is not clamped here; the next UpdateScript clamps it.
    /// </summary>
    public void SetLook(float pitch, float yaw)
    {
        this.yaw = yaw;
        this.pitch = pitch;
    }
}
