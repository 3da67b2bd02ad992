// Stand-in for UnityEngine.Rendering.ShadowCastingMode: how a renderer casts shadows (Unity's values).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        On = 1,
        ShadowsOnly = 3,
    }
}
