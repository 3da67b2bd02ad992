/*
 * Ties the arcade room ambience to its machines. It lowers one volume slot as the machines' sound
 * multiplier rises. Locking and unlocking all machines also toggles wall-occlusion modifiers and
 * stops or restarts the ambience with a rising pitch.
 */
using System.Collections;
using UnityEngine;

public class ArcadeAmbienceAdjuster : MonoBehaviour
{
    [SerializeField] private Transform arcadeMachinesParent;
    [SerializeField] private VolumeMultiple source;

    [SerializeField] private AudioSource src;
    [SerializeField] private AudioBehindWallModifier[] modifiers;

    private ArcadeMachine[] arcadeMachines;
    private int index;

    private void Start()
    {
        // Registers a volume slot; the returned index must be used for every later SetVolume call
        // on this source.
        index = source.RegisterVolumeSetterInstant(1);
        // Passing true also collects inactive machines, so they are subscribed and locked too.
        arcadeMachines = arcadeMachinesParent.GetComponentsInChildren<ArcadeMachine>(true);
        foreach (var item in arcadeMachines)
        {
            item.OnSoundMultiplierChanged += Item_OnSoundMultiplierChanged;
        }
    }

    private void Item_OnSoundMultiplierChanged(float mult)
    {
        // Inverse mapping: a multiplier of 0.3 sets this slot to 0.7.
        source.SetVolume(index, 1 - mult);
    }

    public void LockArcades()
    {
        SetArcadesLockState(true);
        foreach (var item in modifiers)
            item.Enabled = false;
        src.Stop();
    }
    public void UnlockArcades()
    {
        SetArcadesLockState(false);
        foreach (var item in modifiers)
            item.Enabled = true;
        // Pitch starts low and is raised by UnlockRoutine to give a wind-up effect.
        src.pitch = 0.1f;
        src.Play();
        StartCoroutine(UnlockRoutine());
    }

    public void SetArcadesLockState(bool state)
    {
        foreach(var item in arcadeMachines)
        {
            item.HasShutdown = state;
        }
    }

    private IEnumerator UnlockRoutine()
    {
        float timePassed = 0;
        while(timePassed < 1f)
        {
            // Dividing by 4 makes the ramp from 0.1 to 1 last about four seconds.
            timePassed += Time.deltaTime / 4f;
            src.pitch = Mathf.Lerp(0.1f, 1f, timePassed);
            yield return null;
        }
        // Snaps to exactly 1, since the last step can overshoot.
        src.pitch = 1;
    }

}
