/*
 * Plays the splash video and moves on to the main menu when it ends. Any of four buttons seeks to
 * the end once. The end handler calls CustomFadeIn(0.1) and waits 0.1 seconds. It then loads
 * MainMenu and unloads SplashScreen, calling CustomFadeOut(2) from a load callback.
 */
using UnityEngine;
using UnityEngine.Video;

public class SplashScreen : MonoBehaviour
{
    [SerializeField]
    VideoPlayer videoPlayer;

    /// <summary>
    /// Set once, so that repeated presses do not keep seeking to the end.
    /// </summary>
    bool skipped;

    void Start()
    {
        CameraBasics.Current = GetComponent<Camera>();
        videoPlayer.loopPointReached += OnVideoEnded;
    }
    void OnDestroy()
    {
        videoPlayer.loopPointReached -= OnVideoEnded;
    }

    void Update()
    {
        if (skipped)
        {
            return;
        }
        if (Input.GetButtonDown("Cancel") || Input.GetButtonDown("Escape") || Input.GetButtonDown("Submit") || Input.GetButtonDown("Skip"))
        {
            // Setting time to the length seeks to the end of the video.
            videoPlayer.time = videoPlayer.length;
            skipped = true;
        }    
    }

    void OnVideoEnded(VideoPlayer source)
    {
        Debug.Log("splash screen ended!");
        InitUI.Instance.CustomFadeIn(0.1f);
        this.InvokeIn(0.1f, () =>
        {
            App.LoadSceneAndUnloadOther(
                InitUI.Instance,
                new string[]
                {
                    "MainMenu",
                },
                new string[]
                {
                    "SplashScreen",
                },
                true,
                null,
                () =>
                {
                    InitUI.Instance.CustomFadeOut(2f);
                },
                null,
                0f
            );
        });
    }
}
