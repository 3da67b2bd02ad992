/*
 * Plays a PlayableDirector cutscene on every client. The server triggers it through Activate,
 * PlayOnServer or, when playAtStart is set, on map load, and a ClientRpc then starts playback,
 * marks all players as in a cutscene and registers a zero ambience volume setter. Only the server
 * watches the director's stopped event; it then tells clients to end, which releases players,
 * fires the end events and clears ActiveCinematic. Clients joining mid-cutscene get the playing
 * state and current time through initial serialization.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Mirror;
using UnityEngine.Playables;

public class CinematicHandler : NetworkBehaviour, IActivatable
{
    [SerializeField] private PlayableDirector director;

    [SerializeField] private UnityEvent OnSkipped;
    [SerializeField] private UnityEvent OnEnded;

    public bool playAtStart = false;
    public bool butCurrentlyTestingSoEndAutomatically = false;

    public static event Action<CinematicHandler> OnAnyCinematicEnded;

    public static CinematicHandler ActiveCinematic
    {
        get;
        private set;
    }

    private int ambienceVolumeIndex;

    private void Awake()
    {
        MultiplayerNetworkManager.OnMapLoaded.SubscribeToEvent(OnMapLoaded);
    }

    private void OnDestroy()
    {
        // Ending here while still active keeps players from staying flagged InCutscene and
        // releases the ambience setter.
        if (ActiveCinematic == this)
        {
            Debug.LogWarning("Active cinematic has been ended OnDestroy, evade this like plague...");
            OnCinematicEndedFunction();
        }

        MultiplayerNetworkManager.OnMapLoaded.UnsubscribeToEvent(OnMapLoaded);
    }

    private void OnMapLoaded()
    {
        // Only the server starts the map-load cinematic; the RPC carries it to the clients.
        if (!NetworkServer.active)
        {
            return;
        }
        if (playAtStart)
        {
            PlayCinematicRpc();
        }
    }

    // Other objects without IActivatable interface may call this
    public void PlayOnServer()
    {
        Activate();
    }

    [ContextMenu(nameof(Activate))]
    public void Activate()
    {
        if (!NetworkServer.active)
        {
            return;
        }

        PlayCinematicRpc();
    }

    [ClientRpc]
    private void PlayCinematicRpc()
    {
        PlayCinematicOnClient();
    }

    private void PlayCinematicOnClient()
    {
        PlayCinematicFunction();
        // TryEndCinematic checks this value, so only the handler recorded here can release the
        // ambience setter.
        ActiveCinematic = this;

        if (StaticInstance<AmbienceManager>.Instance)
        {
            ambienceVolumeIndex = StaticInstance<AmbienceManager>.Instance.VolumeMultiple.RegisterVolumeSetter(0);
        }

        if (butCurrentlyTestingSoEndAutomatically)
        {
            Skip();
        }
    }

    private void PlayCinematicFunction()
    {
        director.gameObject.SetActive(true);
        director.Play();

        if (NetworkServer.active) // Server
        {
            // Only the server listens for the end of playback, and the handler unsubscribes
            // itself, so one play produces one end RPC.
            director.stopped += OnCinematicEndedOnServer;
        }

        foreach (var player in PlayerController.AllPlayers)
        {
            player.InCutscene = true;
        }
    }

    private void OnCinematicEndedOnServer(PlayableDirector obj)
    {
        director.stopped -= OnCinematicEndedOnServer;
        OnCinematicEndedRpc();
    }

    [ClientRpc]
    private void OnCinematicEndedRpc()
    {
        OnCinematicEndedFunction();
    }

    private void OnCinematicEndedFunction()
    {
        foreach (var player in PlayerController.AllPlayers)
        {
            player.InCutscene = false;
        }

        TryUtils.Try(delegate { OnEnded.Invoke(); });

        TryUtils.Try(delegate { OnAnyCinematicEnded?.Invoke(this); });

        TryEndCinematic();
        Debug.Log($"The cinematic has ended {director.transform.name}!!!");
    }

    public void Skip()
    {
        // TryEndCinematic does nothing once this handler is no longer active, so the later end RPC
        // cannot unregister the ambience setter a second time.
        TryEndCinematic();
        director.time = director.duration;
        OnSkipped.Invoke();
    }

    private void TryEndCinematic()
    {
        if (ActiveCinematic != this)
        {
            return;
        }

        if (StaticInstance<AmbienceManager>.Instance)
        {
            StaticInstance<AmbienceManager>.Instance.VolumeMultiple.UnregisterVolumeSetter(ambienceVolumeIndex);
        }
        ActiveCinematic = null;
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            bool hasCinematicPlayed = ActiveCinematic == this;
            writer.WriteBool(hasCinematicPlayed);

            if (hasCinematicPlayed)
            {
                // The time is written only after a true flag, so the reader must read the double
                // only in that case, in the same order.
                writer.WriteDouble(director.time);
            }
        }

        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            bool hasCinematicPlayed = reader.ReadBool();
            if (hasCinematicPlayed)
            {
                PlayCinematicOnClient();
                // The seek comes after PlayCinematicOnClient, so the late joiner starts the
                // cutscene first and then jumps to the server's current time.
                director.time = reader.ReadDouble();
            }
        }

        base.OnDeserialize(reader, initialState);
    }
}
