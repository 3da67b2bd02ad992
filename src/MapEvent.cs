/*
 * Serializable pairing of an event type string with a UnityEvent.
 */
using System;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;


[Serializable]
public struct MapEvent
{
    public string eventType;

    public UnityEvent mapEvent;
}
