// Stand-in for UnityEngine.SceneManagement.Scene: a handle to a loaded (or loading) scene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;

        /// <summary>False for a scene that was never loaded or has been unloaded.</summary>
        public bool IsValid() => data != null && data.valid;
    }

    /// <summary>What the engine keeps for a scene: its name and its root objects.</summary>
    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly System.Collections.Generic.List<GameObject> roots = new System.Collections.Generic.List<GameObject>();
        internal bool loaded;
        internal bool valid = true;

        internal SceneData(string name)
        {
            this.name = name;
        }
    }
}
