// Stand-in for Mirror.NetworkBehaviourSyncVar: a NetworkBehaviour reference as it travels (netId and component index).
namespace Mirror
{
    public struct NetworkBehaviourSyncVar
    {
        public uint netId;
        public byte componentIndex;

        public NetworkBehaviourSyncVar(uint netId, int componentIndex)
        {
            this.netId = netId;
            this.componentIndex = (byte)componentIndex;
        }
    }
}
