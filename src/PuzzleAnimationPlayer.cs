/*
 * When activated on the server, tells every client to enable a list of animators one after
 * another. It waits delay seconds after each one and raises UnityEvents at the start, after each
 * animator and at the end.
 */
using UnityEngine;
using UnityEngine.Events;
using Mirror;
using System.Collections;

public class PuzzleAnimationPlayer : NetworkBehaviour, IActivatable
{
    [SerializeField] private Animator[] anims;
    [SerializeField] private float delay;

    public UnityEvent OnAnimationStarted;
    public UnityEvent OnPerAnimationFinished;
    public UnityEvent OnAnimationEnded;

    public bool AnimationEnded { get; private set; }

    public void Activate()
    {
        if (isServer)
            ActivateRpc();
    }

    [ClientRpc]
    private void ActivateRpc()
    {
        StartCoroutine(PlayAnimations());
    }

    private IEnumerator PlayAnimations()
    {
        OnAnimationStarted?.Invoke();

        for (int i = 0; i < anims.Length; i++)
        {
            anims[i].enabled = true;

            yield return new WaitForSeconds(delay);

            OnPerAnimationFinished?.Invoke();
        }

        OnAnimationEnded?.Invoke();
        // Set on each machine only after the whole sequence has finished, and never set back to
        // false here.
        AnimationEnded = true;
    }
}
