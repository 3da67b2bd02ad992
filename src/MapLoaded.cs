using Mirror;

/// <summary>
/// Sent by a client to the server once it has finished loading the map.
/// </summary>
public struct MapLoaded : NetworkMessage
{
}
