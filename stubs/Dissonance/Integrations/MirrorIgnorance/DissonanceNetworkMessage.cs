// Stand-in for Dissonance.Integrations.MirrorIgnorance.DissonanceNetworkMessage and its wire format: a packet of voice data.
using System;
using Mirror;

namespace Dissonance.Integrations.MirrorIgnorance
{
    public struct DissonanceNetworkMessage : NetworkMessage
    {
        public ArraySegment<byte> Data;
    }

    public static class DissonanceNetworkMessageExtensions
    {
        public static void Serialize(this NetworkWriter writer, DissonanceNetworkMessage value)
        {
            writer.WriteArraySegmentAndSize(value.Data);
        }

        public static DissonanceNetworkMessage Deserialize(this NetworkReader reader)
        {
            return new DissonanceNetworkMessage { Data = reader.ReadArraySegmentAndSize() };
        }
    }
}
