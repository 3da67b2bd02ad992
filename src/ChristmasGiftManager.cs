using Mirror;
using UnityEngine;

public class ChristmasGiftManager : MonoBehaviour
{
    [SerializeField] private int giftsAmount = 15;

    private void Awake()
    {
        MultiplayerNetworkManager.OnServerStart.SubscribeToEvent(OnServerStart);
    }
    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnServerStart.UnsubscribeToEvent(OnServerStart);
    }

    /// <summary>
    /// Outside the season the gifts object is removed as soon as this instance acts as a server.
    /// </summary>
    private void OnServerStart()
    {
        if (ChristmasManager.IsChristmasTime) return;
        Destroy(gameObject);
    }
}
