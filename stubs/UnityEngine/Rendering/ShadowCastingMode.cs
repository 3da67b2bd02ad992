// Stand-in for UnityEngine.Rendering.ShadowCastingMode: how a renderer casts shadows (Unity's values).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        ShadowsOnly = 3,
    }
}
