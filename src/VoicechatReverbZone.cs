/*
 * Applies a voice filter to characters while they stand in a linked trigger. Entering adds
 * targetFilter and exiting removes the same instance, so every character in the zone shares one
 * filter object.
 */
using System;
using UnityEngine;

[Serializable]
public class VoiceFilter
{
    public int priority;
    public Optional<float> maxDistance;
    public AudioReverbPreset reverbPreset;
    public Optional<float> highPassValue;
}

public class VoicechatReverbZone : MonoBehaviour
{
    [SerializeField] private TelvivanCharacterTrigger trigger;
    [SerializeField] private VoiceFilter targetFilter;
    
    void Awake()
    {
        trigger.OnEntered.AddListener(OnEntered);
        trigger.OnExited.AddListener(OnExited);
    }

    private void OnEntered(ITelvivanCharacter character)
    {
        character.AddVoiceFilter(targetFilter);
    }
    private void OnExited(ITelvivanCharacter character)
    {
        character.RemoveVoiceFilter(targetFilter);
    }
}
