/*
 * Swaps an Image's sprite between the controller and keyboard sprites whenever the input type
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPromptUI : ControllerChangeBase<Image, Sprite>
{
    protected override void ControllerDetector_OnControllerTypeChanged(bool isUsingController)
    {
        key.sprite = isUsingController ? controller : keyboard;
    }
}
