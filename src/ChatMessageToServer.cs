/*
 * Mirror message carrying only the chat text; no sender name is included.
 */
using Mirror;

public struct ChatMessageToServer : NetworkMessage
{
    public string message;
}
