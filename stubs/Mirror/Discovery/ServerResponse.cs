// Stand-in for Mirror.Discovery.ServerRequest and ServerResponse: the LAN discovery messages (no discovery runs here; they have their wire format only).
using System;

namespace Mirror.Discovery
{
    public struct ServerRequest : NetworkMessage
    {
    }

    public struct ServerResponse : NetworkMessage
    {
        public Uri uri;
        public long serverId;
    }
}
