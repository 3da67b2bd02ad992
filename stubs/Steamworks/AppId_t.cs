// Stand-in for Steamworks.AppId_t: an app's id on Steam.
namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }
}
