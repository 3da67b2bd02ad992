// Stand-in for Steamworks.DllCheck: the native library version check of Steamworks.NET (there is no native library here).
namespace Steamworks
{
    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }
}
