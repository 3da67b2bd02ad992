// Stand-in for UnityEngine.GraphicsBuffer: a GPU buffer (src only imports its members with `using static`).
namespace UnityEngine
{
    public class GraphicsBuffer
    {
    }
}
