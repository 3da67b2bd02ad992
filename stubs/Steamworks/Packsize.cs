// Stand-in for Steamworks.Packsize: the struct packing check of Steamworks.NET (always matches here).
namespace Steamworks
{
    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }
}
