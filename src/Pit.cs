/*
 * Turns off ground collision for characters while they are inside the linked trigger and turns it
 * back on when they leave. Also defines a shared voice filter with a maximum distance of 5 and the
 * psychotic reverb preset.
 */
using UnityEngine;

public class Pit : MonoBehaviour
{
    public static readonly VoiceFilter PitFilter  = new VoiceFilter
    {
        maxDistance = 5,
        reverbPreset = AudioReverbPreset.Psychotic
    };

    [SerializeField] private TelvivanCharacterTrigger trigger;

    private void Awake()
    {
        trigger.OnEntered.AddListener(OnEntered);
        trigger.OnExited.AddListener(OnExited);
    }

    private void OnEntered(ITelvivanCharacter character)
    {
        character.SetGroundCollision(false);
    }

    private void OnExited(ITelvivanCharacter character)
    {
        character.SetGroundCollision(true);
    }
}
