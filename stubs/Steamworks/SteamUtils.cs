// Stand-in for Steamworks.SteamUtils: image access for avatars (there are no images here).
namespace Steamworks
{
    public static class SteamUtils
    {
        /// <summary>No image handle is valid, so there is no size to give.</summary>
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return false;
        }
    }
}
