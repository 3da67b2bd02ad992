/*
 * Serializable snapshot of player settings, covering display, input, audio, voice chat and
 * subtitle choices, plus a version number stored with them.
 */
using System;

[Serializable]
public struct SettingsSave
{
    public int resIndex;

    public int displayIndex;

    public int fullscreenIndex;

    public int graphicsIndex;

    public int vsync;

    public float sensitivityMouse;

    public float sensitivityController;

    public float lensDistortion;

    public bool motionBlur;

    public bool headBob;

    public bool cameraLean;

    public bool cameraEffects;

    public bool invertY;

    public bool invertScroll;

    /// <summary>
    /// Defaults to Deactivated, the zero member, when a fresh struct is created.
    /// </summary>
    public VoiceChatMode voicechat;

    public string usingMicrophone;

    public bool enableController;

    public float masterVolume;

    public float voicechatOutputVolume;

    public float voicechatInputVolume;

    public bool subtitles;

    public int version;
}
