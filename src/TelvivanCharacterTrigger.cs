/*
 * Tracks which triggerable characters are inside a trigger and raises OnEntered and OnExited once
 * per entry and exit, using a set to ignore duplicate trigger calls. Players who leave, die or
 * fall to the backrooms are removed through static PlayerController events, so they get an exit
 * even without a trigger exit. On destroy every remaining character is removed, firing OnExited
 * for each.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class TelvivanCharacterTrigger : MonoBehaviour {
	public HashSet<ITelvivanCharacter> TelvivanCharactersInside => telvivanCharactersInside;
	private readonly HashSet<ITelvivanCharacter> telvivanCharactersInside = new HashSet<ITelvivanCharacter>();

	public UnityEvent<ITelvivanCharacter> OnEntered;
	public UnityEvent<ITelvivanCharacter> OnExited;

	private void Awake() {
		// Removes the mesh so the volume is not drawn.
		Destroy(GetComponent<MeshRenderer>());
		Destroy(GetComponent<MeshFilter>());

		PlayerController.OnPlayerLeft += TryRemovePlayer;
		PlayerController.OnPlayerDied += TryRemovePlayer;
		PlayerController.OnPlayerFallenToBackrooms += TryRemovePlayer;
	}

	private void OnDestroy() {
		PlayerController.OnPlayerLeft -= TryRemovePlayer;
		PlayerController.OnPlayerDied -= TryRemovePlayer;
		PlayerController.OnPlayerFallenToBackrooms -= TryRemovePlayer;

		// Iterates over a copy because RemovePlayer changes the set.
		foreach (ITelvivanCharacter c in telvivanCharactersInside.ToArray()) {
			RemovePlayer(c);
		}
	}

	private void TryRemovePlayer(PlayerController ply) {
		if (!ply.IsTelvivanTriggerable) {
			return;
		}

		RemovePlayer(ply);
	}

	private void OnTriggerEnter(Collider other) {
		if (!other.TryGetComponent(out ITelvivanCharacter c) || !c.IsTelvivanTriggerable) {
			return;
		}

		if (telvivanCharactersInside.Add(c)) {
			OnEntered.Invoke(c);
		}
	}

	private void OnTriggerExit(Collider other) {
		if (!other.TryGetComponent(out ITelvivanCharacter c) || !c.IsTelvivanTriggerable) {
			return;
		}

		RemovePlayer(c);
	}

	public void RemovePlayer(ITelvivanCharacter character) {
		if (telvivanCharactersInside.Remove(character)) {
			OnExited.Invoke(character);
		}
	}
}
