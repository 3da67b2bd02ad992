/*
 * Invokes named map events on every client. A server call goes through a ClientRpc to
 * ExecuteMapEvent, which finds the event by name and invokes it. Unknown names are logged as
 * errors.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A script that can call events on all clients.
/// </summary>
public class MapEvents : StaticInstanceNetworked<MapEvents>
{
    [SerializeField]
    private MapEvent[] mapEvents;

    public readonly Dictionary<string, MapEvent> mapEventsDict = new Dictionary<string, MapEvent>();

    protected override void Awake()
    {
        base.Awake();
        for (int i = 0; i < mapEvents.Length; i++)
        {
            // Keys come from each event's eventType; when two entries share a name, the later one
            // wins.
            mapEventsDict[mapEvents[i].eventType] = mapEvents[i];
        }
    }

    public void ExecuteMapEventOnServer(string mapEvent)
    {
        ExecuteMapEventRpc(mapEvent);
    }

    [ClientRpc]
    private void ExecuteMapEventRpc(string mapEvent)
    {
        ExecuteMapEvent(mapEvent);
    }

    /// <summary>
    /// Runs only on the calling machine; use ExecuteMapEventOnServer to reach all clients.
    /// </summary>
    public void ExecuteMapEvent(string mapEvent)
    {
        if (mapEventsDict.TryGetValue(mapEvent, out MapEvent mapEvent1))
        {
            mapEvent1.mapEvent.Invoke();
            return;
        }
        Debug.LogError("There was not an event named '" + mapEvent + "'");
    }
}
