/*
 * Toggles a networked radio. A local interaction sends a command to the server, which either stops
 * playback or picks a track by weight, then broadcasts the result as a track index to every
 * client. Clients apply that index to the AudioSource and fire the matching UnityEvent, and
 * source.clip is the only record of whether the radio is on.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class Radio : NetworkBehaviour, IInteractable {
	public Vector3? ShowAt => transform.position;

    [SerializeField]
    private AudioSource source;
    [SerializeField]
    private RadioTrack[] tracks;

	[SerializeField]
    private UnityEvent OnActivate;
	[SerializeField]
    private UnityEvent OnDeactivate;

	public bool CanInteract(PlayerController player) => true;
	
	public void OnStartedLooking(PlayerController player) => InGameUI.Instance.ShowInteraction();

	public void OnStoppedLooking() => InGameUI.Instance.StopShowingInteraction();

	public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit) {
		return false;
	}

	public void Interact(PlayerController player) {
		ToggleCmd();
	}

	[Command(requiresAuthority = false)]
	private void ToggleCmd() {
		// A non-null clip means the radio is playing, so the toggle turns it off; -1 is the stop
		// signal that StateRpc checks for.
		if (source.clip != null) {
			StateRpc(-1);
			return;
		}

		StateRpc(CalculateWeightedRandomRadioTrackIndex());
	}

	[ClientRpc]
	private void StateRpc(int index) {
		if (index == -1) {
			source.Stop();
			source.clip = null;
			OnDeactivate.Invoke();
			return;
		}

		source.clip = tracks[index].clip;
		source.Play();
		OnActivate.Invoke();
	}

	/// <summary>
	/// Roulette selection: draws a number in [0, total weight] and returns the first track whose
	/// running sum reaches it. With weights 1 and 3 and a draw of 2.5, the sums are 1 then 4, so
	/// index 1 is chosen.
	/// </summary>
	private int CalculateWeightedRandomRadioTrackIndex() {
        float totalWeight = 0;

        foreach (RadioTrack person in tracks) {
            totalWeight += person.playProbability;
        }

        float randomNumber = UnityEngine.Random.value * totalWeight;

        float cumulativeWeight = 0f;

        for (int i = 0, l = tracks.Length; i < l; i++) {
	        RadioTrack person = tracks[i];

            cumulativeWeight += person.playProbability;

            if (randomNumber <= cumulativeWeight) {
                return i;
            }
        }

        throw new InvalidOperationException("Failed to select an item. Check percentage calculations.");
	}
}
