// Stand-in for Mirror.Transport: the link under Mirror; there are no sockets here, so it only marks which one is in use.
using UnityEngine;

namespace Mirror
{
    public abstract class Transport : MonoBehaviour
    {
        public static Transport active;
    }
}
