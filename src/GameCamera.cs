/*
 * Keeps the fallback camera from InitUI active only while no GameCamera is enabled. Each enabled
 * GameCamera adds its Camera to a shared static set and switches off the fallback camera and its
 * AudioListener. When the last one is disabled, both come back on unless the local player's camera
 * is CameraBasics.Current.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    static readonly HashSet<Camera> AllCameras = new HashSet<Camera>();

    Camera cam;
    Camera blackSeeingCamera;
    AudioListener blackSeeingCameraListener;
    void Awake()
    {
        cam = GetComponent<Camera>();

        blackSeeingCamera = InitUI.Instance.blackSeeingCamera;
        blackSeeingCameraListener = blackSeeingCamera.GetComponent<AudioListener>();
    }
    void OnEnable()
    {
        AllCameras.Add(cam);
        blackSeeingCamera.enabled = false;
        blackSeeingCameraListener.enabled = false;
    }
    void OnDisable()
    {
        AllCameras.Remove(cam);
        if (AllCameras.Count == 0)
        {
            if (PlayerController.PlayerClient.Enabled)
            {
                // Ama onun kamerasi current ise
                if (CameraBasics.Current == PlayerController.PlayerClient.Value.Cam)
                {
                    return;
                }
            }

            blackSeeingCamera.enabled = true;
            blackSeeingCameraListener.enabled = true;
        }
    }
}
