// Stand-in for Mirror.NetworkManagerHUD: Mirror's on-screen start buttons (there is no screen here).
using UnityEngine;

namespace Mirror
{
    public class NetworkManagerHUD : MonoBehaviour
    {
    }
}
