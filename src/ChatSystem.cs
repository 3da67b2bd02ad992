/*
 * Relays chat between Mirror clients through the server. A client strips tag markup and sends a
 * ChatMessageToServer. The server strips it again, looks up the sending player, and forwards a
 * ChatMessageToClient with the username and dead flag to the connections GetMessageReadables
 * picks. Clients raise OnChatMessageReceived for each forwarded message. Handlers are registered
 * when the network start events fire, and removed on the stop events and on destroy.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChatSystem : MonoBehaviour
{
    public static event Action<ChatMessageToClient> OnChatMessageReceived;

    private void Awake()
    {
        MultiplayerNetworkManager.OnServerStart.SubscribeToEvent(_OnStartServer);
        MultiplayerNetworkManager.OnClientStart.SubscribeToEvent(_OnStartClient);

        MultiplayerNetworkManager.OnServerStop += _OnStopServer;
        MultiplayerNetworkManager.OnClientStop += _OnStopClient;
    }
    private void OnDestroy()
    {
        MultiplayerNetworkManager.OnServerStart.UnsubscribeToEvent(_OnStartServer);
        MultiplayerNetworkManager.OnClientStart.UnsubscribeToEvent(_OnStartClient);

        MultiplayerNetworkManager.OnServerStop -= _OnStopServer;
        MultiplayerNetworkManager.OnClientStop -= _OnStopClient;

        // Both handlers are unregistered on destruction even when no stop event fired first.
        _OnStopClient();
        _OnStopServer();
    }

    private void _OnStartClient()
    {
        NetworkClient.RegisterHandler<ChatMessageToClient>(msg => OnChatMessageReceived?.Invoke(msg), true);
    }
    private void _OnStopClient()
    {
        NetworkClient.UnregisterHandler<ChatMessageToClient>();
    }

    private void _OnStartServer()
    {
        // The true argument is Mirror's requireAuthentication flag, so messages from
        // unauthenticated connections are not handled.
        NetworkServer.RegisterHandler<ChatMessageToServer>(OnChatMessageServer, true);
    }

    private void _OnStopServer()
    {
        NetworkServer.UnregisterHandler<ChatMessageToServer>();
    }

    private void OnChatMessageServer(NetworkConnectionToClient conn, ChatMessageToServer msg)
    {
        // The server cleans the text itself instead of relying on the client's check, and drops
        // messages that end up blank.
        if (!IsTextValid(msg.message, out msg.message))
            return;

        if (!PlayerController.GetPlayerFromConnection(conn, out PlayerController sender, false))
            return;

        string username = sender.PlayerData.username;

        var sendMessage = new ChatMessageToClient()
        {
            isSenderDead = sender.IsDead,

            username = username,
            message = msg.message
        };

        foreach (NetworkConnectionToClient player in GetMessageReadables(sender))
        {
            player.Send(sendMessage);
        }
    }

    public IEnumerable<NetworkConnectionToClient> GetMessageReadables(PlayerController sender)
    {
        // In the InGame scene every connection gets the message, with no distance or death filter.
        if (SceneManager.GetActiveScene().name == "InGame")
        {
            foreach (var player in NetworkServer.connections.Values)
                yield return player;
        }
        else
        {
            foreach (var player in PlayerController.AllPlayers)
            {
                if (!player.IsDead)
                {
                    if (sender.IsDead)
                        continue;

                    // Dead players hear everyone, while a living player hears only a living sender
                    // within 24 units. Comparing the squared length to 576 avoids a square root. A
                    // sender 20 units away gives 400 and is delivered; one 30 units away gives 900
                    // and is skipped. A living sender also gets their own message at distance 0.
                    if (((sender.transform.position - player.transform.position).sqrMagnitude > 24f * 24f))
                        continue;
                }
                
                yield return player.connectionToClient;
            }
        }
    }

    public static bool SendChatMessage(string chatMessage)
    {
        // Prepare your message
        if (!IsTextValid(chatMessage, out chatMessage))
            return false;

        // Send your chat message
        NetworkClient.Send(new ChatMessageToServer()
        {
            message = chatMessage
        });

        // True means only that the message was handed to NetworkClient.Send, not that anyone
        // received it.
        return true;
    }

    public static bool IsTextValid(string text, out string finalText)
    {
        // The lazy pattern removes each shortest span from < to >, so "<b>hi</b>" becomes "hi" and
        // "<>" becomes empty, which then fails the blank check.
        finalText = Regex.Replace(text, "<.*?>", string.Empty);

        if (string.IsNullOrWhiteSpace(finalText))
            return false;

        return true;
    }
}
