/*
 * Mirror network message carrying one chat line, sender name and death flag.
 */
using Mirror;

public struct ChatMessageToClient : NetworkMessage
{
    public bool isSenderDead;

    public string username;

    public string message;
}
