// Stand-in for UnityEngine.MeshRenderer: the renderer of a mesh.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
