/*
 * A lookable board entry that shows its localized prompt when looked at. When used, it shows a
 * notice for the "tba" or "demo" names or for a locked entry, and otherwise asks the parent
 * ClueBoard to start its map.
 */
using UnityEngine;

public class ClueBoardItem : MonoBehaviour, IInteractable {
	[SerializeField] private string mapName;
	[SerializeField] private LocalizedString localized;

	[SerializeField] private GameObject lockedIndicator;

	private ClueBoard clueboard;

	public string MapName { get => mapName; set => mapName = value; }

	public bool IsLocked { get; private set; }

	public Vector3? ShowAt => transform.position;

	private void Awake() {
		// The board is looked up once among the parents, so the item must sit under a ClueBoard.
		clueboard = GetComponentInParent<ClueBoard>();
	}

	public bool CanInteract(PlayerController player) => true;

	public void OnStartedLooking(PlayerController player) {
		StaticInstance<InGameUI>.Instance.ShowInteraction(localized);
	}

	public void OnStoppedLooking() {
		StaticInstance<InGameUI>.Instance.StopShowingInteraction();
	}

	public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit) => false;

	public void SetLocked(bool state) {
		IsLocked = state;

		if (lockedIndicator != null) {
			// The indicator is optional; without it only IsLocked changes.
			lockedIndicator.SetActive(state);
		}
	}

	public void Interact(PlayerController player) {
		if (mapName == "tba") {
			StaticInstance<InGameUI>.Instance.ShowInfoText("map_tba");
			return;
		}

		if (mapName == "demo") {
			StaticInstance<InGameUI>.Instance.ShowInfoText("map_demo");
			return;
		}

		if (IsLocked) {
			StaticInstance<InGameUI>.Instance.ShowInfoText("map_locked");
			return;
		}

		// The host and chaos-mode checks happen inside StartMap.
		clueboard.StartMap(mapName);
	}
}
