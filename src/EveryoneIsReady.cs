/*
 * Mirror network message whose only field names a scene to unload.
 */
using Mirror;

public struct EveryoneIsReady : NetworkMessage
{
    public string sceneToUnload;
}
