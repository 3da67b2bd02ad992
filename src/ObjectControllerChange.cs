/*
 * On an input type change, sets the main texture of one shared material on key to the controller
 * or keyboard texture.
 */
using UnityEngine;

public class ObjectControllerChange : ControllerChangeBase<MeshRenderer, Texture2D>
{
    [SerializeField]
    int materialIndex;
    protected override void ControllerDetector_OnControllerTypeChanged(bool isUsingController)
    {
        key.sharedMaterials[materialIndex].mainTexture = isUsingController ? controller : keyboard;
    }
}
