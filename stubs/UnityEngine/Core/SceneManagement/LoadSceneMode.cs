// Stand-in for UnityEngine.SceneManagement.LoadSceneMode and UnloadSceneOptions: how a scene is loaded and unloaded.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1
    }
}
