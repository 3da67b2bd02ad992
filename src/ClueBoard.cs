/*
 * Locks or unlocks board entries depending on whether every scene a level requires is among the
 * save's finished maps. This runs on the server at start and on clients from the initial sync, and
 * only the host may start a map.
 */
using System.Linq;

using UnityEngine;
using Mirror;

using Debug = UnityEngine.Debug;

[System.Serializable]
public class MapRequirement {
	[Scene]
	public string[] requirements;
	[HideInInspector]
	public string[] realRequitements;

	public ClueBoardItem boardItem;

	public ClientsideUnityEventOnActivation activateIfRequirementIsReached;

	public MassActivation massActivation;
}

public class ClueBoard : NetworkBehaviour {
	[SerializeField]
	private MapRequirement[] requiredMapsForLevels;

	private bool isStartingMap = false;

	private void Awake() {
		foreach (var m in requiredMapsForLevels) {
			m.realRequitements = m.requirements.Select(x => {
				var vs = x.Split('/');
				var nm = vs[vs.Length - 1];
				// Keeps the file name without its last six characters, the length of ".unity", so
				// "Assets/Scenes/Forest.unity" becomes "Forest".
				var n = nm.Substring(0, nm.Length - 6);
				return n;
			}).ToArray();
		}
	}

	public override void OnStartServer() {
		base.OnStartServer();
		SetFinishedMaps(SaveSocket.CurrentSave.finishedMaps.ToArray());
	}

	private void SetFinishedMaps(string[] finishedMaps) {
		foreach (var map in requiredMapsForLevels) {
			// A level is locked if any requirement is missing from the finished list; an empty
			// requirement list always unlocks it.
			var locked = map.realRequitements.Except(finishedMaps).Any();

			map.boardItem.SetLocked(locked);

			if (!locked) {
				map.activateIfRequirementIsReached.Activate();
			}

			map.massActivation.SetActive(!locked);
		}
	}

	public void StartMap(string mapName) {
		if (!isServer) {
			StaticInstance<InGameUI>.Instance.ShowInfoText("ingame_nothost");
			return;
		}

		// While chaos mode is above a tiny threshold, only maps that are already finished may be
		// started.
		if (WorldServer.ChaosValueNormalized > 0.001f && !SaveSocket.CurrentSave.finishedMaps.Contains(mapName)) {
			StaticInstance<InGameUI>.Instance.ShowInfoText("ingame_cantwithchaosmode");
			return;
		}

		if (isStartingMap) {
			return;
		}
		// Set before ChangeMap, so later calls on this board return early instead of requesting
		// the change again.
		isStartingMap = true;
		MultiplayerNetworkManager.ChangeMap(mapName);
	}

	public override void OnSerialize(NetworkWriter writer, bool initialState) {
		if (initialState) {
			writer.WriteArray(SaveSocket.CurrentSave.finishedMaps.ToArray());
		}
		base.OnSerialize(writer, initialState);
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		if (initialState) {
			SetFinishedMaps(reader.ReadArray<string>());
		}
		base.OnDeserialize(reader, initialState);
	}
}
