using Mirror;
using Steamworks;
using UnityEngine;

/// <summary>
/// Joining players introduce themselves with their Steam id, name and game version. The server
/// keeps the request as the connection's authenticationData (the player's data once spawned) and
/// refuses a client whose version differs from its own.
/// </summary>
public class MultiplayerAuthenticator : NetworkAuthenticator
{
    public const byte ACCEPTED = 0;
    public const byte REJECTED_OLD_VERSION = 1;

    public struct AuthRequestMessage : NetworkMessage
    {
        public ulong steamId;
        public string username;
        public string version;
    }

    public struct AuthResponseMessage : NetworkMessage
    {
        /// <summary>
        /// ACCEPTED or the reason for refusing.
        /// </summary>
        public byte rejection;
    }

    public override void OnStartServer()
    {
        NetworkServer.RegisterHandler<AuthRequestMessage>(OnAuthRequestMessage, false);
    }

    public override void OnStopServer()
    {
        NetworkServer.UnregisterHandler<AuthRequestMessage>();
    }

    public override void OnStartClient()
    {
        NetworkClient.RegisterHandler<AuthResponseMessage>(OnAuthResponseMessage, false);
    }

    public override void OnStopClient()
    {
        NetworkClient.UnregisterHandler<AuthResponseMessage>();
    }

    public override void OnClientAuthenticate()
    {
        NetworkClient.Send(new AuthRequestMessage
        {
            steamId = (ulong)SteamUser.GetSteamID(),
            username = SteamFriends.GetPersonaName(),
            version = Application.version,
        });
    }

    private void OnAuthRequestMessage(NetworkConnectionToClient conn, AuthRequestMessage msg)
    {
        if (msg.version != Application.version)
        {
            conn.Send(new AuthResponseMessage { rejection = REJECTED_OLD_VERSION });
            // The refusal is given a second to reach the client before the disconnect.
            TryUtils.InvokeIn(this, 1f, () => ServerReject(conn));
            return;
        }

        conn.authenticationData = msg;
        conn.Send(new AuthResponseMessage { rejection = ACCEPTED });
        ServerAccept(conn);
    }

    private void OnAuthResponseMessage(AuthResponseMessage msg)
    {
        if (msg.rejection == ACCEPTED)
        {
            ClientAccept();
        }
        else
        {
            // Back to the main menu with the reason; this also stops the client.
            MultiplayerNetworkManager.ReturnToMainMenu(AllPopups.OldVersion);
        }
    }
}
