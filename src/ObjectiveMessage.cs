/*
 * Mirror network message naming an objective and whether it is complete.
 */
using Mirror;

public struct ObjectiveMessage : NetworkMessage
{
    public string objectiveName;

    public bool complete;
}
