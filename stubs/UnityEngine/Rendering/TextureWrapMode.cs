// Stand-in for UnityEngine.TextureWrapMode: how a texture repeats past its edges.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Clamp = 1,
    }
}
