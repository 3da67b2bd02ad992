// Stand-in for Steamworks.SteamAPICall_t: the handle of an asynchronous Steam call whose result a CallResult waits for.
namespace Steamworks
{
    public struct SteamAPICall_t
    {
        /// <summary>The handle Steam gives when a call could not be made (k_uAPICallInvalid).</summary>
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }
}
