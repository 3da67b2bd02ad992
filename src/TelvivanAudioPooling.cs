/*
 * Sound pool whose output goes through the game's master mixer group.
 */
using UnityEngine;
using UnityEngine.Audio;

public class TelvivanAudioPooling : AudioPooling
{
    public override AudioMixerGroup Group => GameData.MasterGroup;
}
