// Stand-in for Dissonance.Integrations.MirrorIgnorance.MirrorIgnorancePlayer: the network object that tracks a voice player.
using Mirror;

namespace Dissonance.Integrations.MirrorIgnorance
{
    public class MirrorIgnorancePlayer : NetworkBehaviour, IDissonancePlayer
    {
    }
}
