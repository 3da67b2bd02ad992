/*
 * Lets players vote to skip the active cutscene. Each client fills a skip bar by holding the Skip
 * button and sends one command once it is full. The server keeps a skipped flag for each connected
 * player; when none is left false, it resets the flags and tells every client to skip. Joining
 * players start unskipped and leaving players are dropped, so either event can change the outcome.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Mirror;

public class CinematicSkipper : NetworkBehaviour {
	private const float SKIP_PROGRESS_SPEED = 1f;
	private const float SKIP_REGRESS_SPEED = -2f;

	private const float DEFAULT_SKIP_TIME = 0.3f;

	private Dictionary<PlayerController, bool> skipped;

	private bool didWeSkip;

	/// <summary>
	/// The timer starts at 0.3, so holding the button fills the bar in 0.7 seconds, while letting
	/// go drains it at 2 per second.
	/// </summary>
	private float skipTimer = DEFAULT_SKIP_TIME;

	public override void OnStartServer() {
		base.OnStartServer();
		skipped = new Dictionary<PlayerController, bool>();
		PlayerController.OnPlayerJoined += PlayerController_OnPlayerJoined;
		PlayerController.OnPlayerLeft += PlayerController_OnPlayerLeft;
	}

	public override void OnStopServer() {
		base.OnStopServer();
		PlayerController.OnPlayerJoined -= PlayerController_OnPlayerJoined;
		PlayerController.OnPlayerLeft -= PlayerController_OnPlayerLeft;
	}

	private void Awake() {
		CinematicHandler.OnAnyCinematicEnded += CinematicHandler_OnAnyCinematicEnded;
	}

	private void OnDestroy() {
		CinematicHandler.OnAnyCinematicEnded -= CinematicHandler_OnAnyCinematicEnded;
		PlayerController.OnPlayerJoined -= PlayerController_OnPlayerJoined;
		PlayerController.OnPlayerLeft -= PlayerController_OnPlayerLeft;
	}

	// server
	private void PlayerController_OnPlayerLeft(PlayerController ply) {
		skipped.Remove(ply);

		CheckSkipCutscene();
	}

	// server
	private void PlayerController_OnPlayerJoined(PlayerController ply) {
		skipped[ply] = false;

		CheckSkipCutscene();
	}

	private void Update() {
		if (didWeSkip || CinematicHandler.ActiveCinematic == null) return;

		skipTimer += Time.deltaTime * (Input.GetButton("Skip") ? SKIP_PROGRESS_SPEED : SKIP_REGRESS_SPEED);
		skipTimer = Mathf.Clamp01(skipTimer);

		StaticInstance<InGameUI>.Instance.SetSkipPercentage(skipTimer);

		// Clamp01 returns exactly 1 at the top, so the equality test is reliable; didWeSkip makes
		// the command go out only once per cutscene.
		if (skipTimer == 1f) {
			didWeSkip = true;
			ISkippedCmd();
		}
	}

	[Command(requiresAuthority = false)]
	private void ISkippedCmd(NetworkConnectionToClient conn = null) {
		if (!PlayerController.GetPlayerFromConnection(conn, out var ply, false)) {
			Debug.LogError("wtf");
			return;
		}

		skipped[ply] = true;

		CheckSkipCutscene();
	}

	private void CheckSkipCutscene() {
		if (!NetworkServer.active || CinematicHandler.ActiveCinematic == null) {
			return;
		}

		if (skipped.Any(x => !x.Value)) {
			Debug.Log("sinematigi gecmeyenler var hala yhaaa");
			return;
		}

		foreach (var key in skipped.Keys.ToArray()) {
			skipped[key] = false;
		}

		OnSkippedRpc();
	}

	[ClientRpc]
	private void OnSkippedRpc() {
		CinematicHandler.ActiveCinematic.Skip();
	}

	private void CinematicHandler_OnAnyCinematicEnded(CinematicHandler handler) {
		didWeSkip = false;

		// Resetting here lets the bar and the command work again for the next cutscene.
		skipTimer = DEFAULT_SKIP_TIME;

		StaticInstance<InGameUI>.Instance.SetSkipPercentage(0f);
	}
}
