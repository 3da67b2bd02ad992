// Stand-in for UnityEngine.Cursor and UnityEngine.CursorLockMode: the mouse cursor's state, held as set.
namespace UnityEngine
{
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }
}
