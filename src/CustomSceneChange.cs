/*
 * Mirror message naming a scene and which SceneOperation to apply to it.
 */
using Mirror;

public struct CustomSceneChange : NetworkMessage
{
    public string sceneName;

    public SceneOperation operation;
}
