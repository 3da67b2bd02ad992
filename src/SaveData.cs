/*
 * Serializable container for the settings to persist, plus sets of finished map names and enemies
 * seen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class SaveData
{
    public SettingsSave settings;

    public HashSet<string> finishedMaps;

    public HashSet<Enemies> enemiesSeen;

    /// <summary>
    /// Builds fresh default settings, using the first microphone Unity reports, or an empty string
    /// when there is none. Callers get a new object on each call, so changing it leaves later
    /// defaults untouched.
    /// </summary>
    public static SettingsSave GetDefaultSettings()
    {
        return new SettingsSave
        {
            sensitivityMouse = 3,
            sensitivityController = 10,
            fullscreenIndex = 0,
            resIndex = 0,
            graphicsIndex = 0,
            masterVolume = 0.8f,
            voicechatOutputVolume = 1.5f,
            voicechatInputVolume = 1.65f,
            voicechat = VoiceChatMode.AlwaysActive,
            usingMicrophone = Microphone.devices != null && Microphone.devices.Length > 0 ? Microphone.devices[0] : string.Empty,
            enableController = false,
            lensDistortion = 0.3f,
            motionBlur = true,
            subtitles = true,
            version = 18,
            vsync = 0,
            invertY = false,
            invertScroll = false,
            headBob = true,
            cameraLean = true,
            cameraEffects = true,
        };
    }
}
