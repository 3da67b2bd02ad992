using Mirror;

/// <summary>
/// Tells a client that the host kicked it; the server disconnects it shortly after.
/// </summary>
public struct KickMessage : NetworkMessage
{
}
