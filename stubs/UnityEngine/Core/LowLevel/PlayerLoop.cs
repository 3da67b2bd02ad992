// Stand-in for UnityEngine.LowLevel.PlayerLoop: src only imports the namespace; the loop itself is UnityEngine.Driver.
namespace UnityEngine.LowLevel
{
    public static class PlayerLoop
    {
    }
}
