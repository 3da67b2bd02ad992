/*
 * Tracks whether the player is using a controller or a mouse each FixedUpdate once save data has
 * loaded, sets the current sensitivity from the save settings and raises OnControllerTypeChanged
 * when the type flips. CameraRotationMultiplier multiplies that sensitivity by
 * throwingFocusMultiplier, which is reset to 1 on return to the main menu.
 */
using UnityEngine;

public class ControllerDetector : MonoBehaviour
{
    public static bool IsUsingController { get; private set; }
    public static float CameraRotationMultiplier => currentSensitivity * throwingFocusMultiplier;
    public static float currentSensitivity = 1;

    public static float throwingFocusMultiplier = 1;

    public static readonly InstantEvent<bool> OnControllerTypeChanged = new(() => true, () => IsUsingController, true);

    private void Awake()
    {
        App.OnReturnedToMainMenu += App_OnReturnedToMainMenu;
    }

    private void OnDestroy()
    {
        App.OnReturnedToMainMenu -= App_OnReturnedToMainMenu;
    }

    private void App_OnReturnedToMainMenu()
    {
        throwingFocusMultiplier = 1f;
    }

    private void FixedUpdate()
    {
        DetectInputType();
    }

    void DetectInputType()
    {
        if (!SaveSocket.SaveDataLoadedOnce)
        {
            return;
        }

        var oldValue = IsUsingController;
        CheckType();
        
        if (oldValue != IsUsingController)
        {
            OnControllerTypeChanged.Invoke();
        }
    }

    private static void CheckType()
    {
        // With controller input disabled in settings the type is always mouse, whatever the sticks
        // report.
        if (!SaveSocket.CurrentSave.settings.enableController)
        {
            IsUsingController = false;
            currentSensitivity = SaveSocket.CurrentSave.settings.sensitivityMouse;
            return;
        }

        // Nonzero joystick or d-pad axes are checked first, so they win over mouse movement in the
        // same step.
        if (Input.GetAxis("Horizontal Joy") != 0 || Input.GetAxis("Vertical Joy") != 0 ||
            Input.GetAxis("DpadHorizontal") != 0 || Input.GetAxis("DpadVertical") != 0 ||
            Input.GetAxis("Mouse X Joy") != 0 || Input.GetAxis("Mouse Y Joy") != 0)
        {
            IsUsingController = true;
            currentSensitivity = SaveSocket.CurrentSave.settings.sensitivityController;
            return;
        }

        // The 0.1 dead zone ignores small mouse drift; if neither branch matches, the previous
        // type and sensitivity stay as they were.
        if (Mathf.Abs(Input.GetAxis("Mouse X")) > 0.1f || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0.1f)
        {
            IsUsingController = false;
            currentSensitivity = SaveSocket.CurrentSave.settings.sensitivityMouse;
            return;
        }
    }
}
