// Stand-in for Steamworks.AvatarImageLoaded_t: the callback for an avatar that finished downloading (never sent here: there are no avatars).
namespace Steamworks
{
    public struct AvatarImageLoaded_t
    {
    }
}
