// Stand-in for UnityEngine.TextureFormat: pixel formats of textures (Unity's values).
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }
}
