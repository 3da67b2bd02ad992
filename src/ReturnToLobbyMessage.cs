using Mirror;

/// <summary>
/// Sent by the host to bring every player back to the lobby scene.
/// </summary>
public struct ReturnToLobbyMessage : NetworkMessage
{
}
