// Stand-in for Mirror.NetworkRigidbodyUnreliable: sends a rigidbody's motion to clients; the host's client shares the body, so there is nothing to send.
namespace Mirror
{
    public class NetworkRigidbodyUnreliable : NetworkBehaviour
    {
        /// <summary>Drops the buffered snapshots; none are kept here.</summary>
        public virtual void ResetState()
        {
        }
    }
}
