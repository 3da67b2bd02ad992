/*
 * Networked interactable that plays a random clip from its set when any player interacts. Interact
 * sends a command to the server that needs no authority. The server ignores the command while its
 * cooldown runs; otherwise it starts a cooldown of the configured delay, picks a pitch and tells
 * clients to play the clip at this object. Looking at the object shows the interaction prompt.
 */
using Mirror;
using UnityEngine;

public class PlaySoundOnInteraction : NetworkBehaviour, IInteractable
{
    [SerializeField] private float delay;
    [SerializeField] private float pitchDeviation;
    [SerializeField] private AudioClipMultiple audioClips;
    
    [SerializeField] private float minPitch = 1;

    /// <summary>
    /// Exists only while the server runs: it is created in OnStartServer and cleared in
    /// OnStopServer, and only the server command reads it.
    /// </summary>
    private Cooldown cooldown;

    public Vector3? ShowAt => transform.position;

    public override void OnStartServer()
    {
        base.OnStartServer();
        cooldown = new Cooldown();
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        cooldown = null;
    }

    public bool CanInteract(PlayerController player) => true;

    public void Interact(PlayerController player)
    {
        InteractCmd();
    }

    #region Start of Looking / LookUpdate / End of Looking

    bool IInteractable.LookUpdate(in PlayerInput input, in bool interact, in bool interactDown,
        in RaycastHit hit)
    {
        return LookUpdate(in input, in interact, in interactDown, in hit);
    }

    public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit)
    {
        return false;
    }

    public void OnStartedLooking(PlayerController player)
    {
        StaticInstance<InGameUI>.Instance.ShowInteraction();
    }

    public void OnStoppedLooking()
    {
        StaticInstance<InGameUI>.Instance.StopShowingInteraction();
    }

    #endregion
    
    [Command(requiresAuthority = false)]
    private void InteractCmd()
    {
        if (cooldown.InCooldown())
            return;

        // set cooldown before interaction... on the server
        cooldown.SetCooldown(delay);

        // The difference of two uniform values falls between -1 and 1 and is peaked at 0. With
        // minPitch 1 and deviation 0.2, the pitch lies between 0.8 and 1.2 and is most often near
        // 1.
        float pitch = minPitch + (Random.value - Random.value) * pitchDeviation;
        PlaySoundRpc(pitch);
    }

    [ClientRpc]
    private void PlaySoundRpc(float pitch)
    {
        AudioPooling.UseVfx().PlaySound(transform.position, audioClips.GetClip(), 1f, pitch, 24f);
    }
}
