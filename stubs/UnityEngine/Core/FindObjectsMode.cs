// Stand-in for UnityEngine.FindObjectsSortMode and UnityEngine.FindObjectsInactive: the options of Object.FindObjectsByType.
namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None = 0
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1
    }
}
