// Stand-in for UnityEngine.ScriptableObject: a data asset; the start or a test creates it with new.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
