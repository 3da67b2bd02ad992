// Stand-in for UnityEngine.Mesh: a mesh asset (src only passes meshes around).
namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
