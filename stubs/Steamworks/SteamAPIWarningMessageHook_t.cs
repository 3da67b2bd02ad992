// Stand-in for Steamworks.SteamAPIWarningMessageHook_t: the delegate Steam calls with its warning messages.
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);
}
