// Stand-in for UnityEngine.RenderTextureFormat: pixel formats of render textures (Unity's values).
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        R16 = 28,
    }
}
