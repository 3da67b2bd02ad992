/*
 * Tests the text chat on a host with a ChatSystem object. A typed line is shown locally, sent to
 * remote clients and raised on OnChatMessageReceived. Blank text and unjoined connections are
 * filtered out. On a map, delivery depends on distance and on whether the sender is dead. Lines
 * shown are read as children of the HUD's chat message parent, and delivery as ChatMessageToClient
 * messages recorded by each RemoteClient.
 */
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class J05_TextChatTests
    {
        public J05_TextChatTests()
        {
            TestWorld.Fresh();
            // Created after the world reset and before the host, once per test.
            new GameObject("ChatSystem").AddComponent<ChatSystem>();
        }

        static Transform ChatLines => ((Transform)TestWorld.Get(InGameUI.Instance, "chatMessageParent"));

        [Fact]
        public void J05_TypedLineReachesEveryoneInTheLobby()
        {
            SteamStandIn.SetRunning(1, "Hosty");
            SteamAPI.Init();
            HostedGame game = TestWorld.Host();
            game.Join(2, "Guest");
            // A listener added once the game is running hears the line too.
            string heard = null;
            ChatSystem.OnChatMessageReceived += m => heard = m.username + ": " + m.message;

            // Enter opens the chat field and the second Enter sends it. The bold markup is
            // stripped, so the sent message is just "hello". The local line reads "Hosty : hello".
            Driver.Press("Enter");
            Driver.Step(2);
            ((TMP_InputField)TestWorld.Get(InGameUI.Instance, "chatSendField")).text = "<b>hello</b>";
            Driver.Press("Enter");
            Driver.Step(3);

            Assert.Equal("Hosty : hello", ChatLines.GetChild(ChatLines.childCount - 1).GetComponent<TMP_Text>().text);
            ChatMessageToClient received = Assert.Single(game.Remotes[0].Received<ChatMessageToClient>());
            Assert.Equal(("Hosty", "hello", false), (received.username, received.message, received.isSenderDead));
            Assert.Equal("Hosty: hello", heard);
        }

        [Fact]
        public void BlankTextAndStrangersAreNotSent()
        {
            HostedGame game = TestWorld.Host();
            game.Join(2, "Guest");
            // This connection authenticates with the current version but is never joined. Its chat
            // line produces no local line and nothing for the joined guest.
            var stranger = new RemoteClient(9);
            stranger.Send(new MultiplayerAuthenticator.AuthRequestMessage { version = Application.version });
            int lines = ChatLines.childCount;

            // Markup around only a space leaves nothing to send, so SendChatMessage reports false.
            Assert.False(ChatSystem.SendChatMessage("<i> </i>"));
            stranger.Send(new ChatMessageToServer { message = "psst" });
            Driver.Step(3);

            Assert.Equal(lines, ChatLines.childCount);
            Assert.Empty(game.Remotes[0].Received<ChatMessageToClient>());
        }

        [Fact]
        public void OnAMapTheLivingHearOnlyTheLivingNearby()
        {
            HostedGame game = TestWorld.Host();
            PlayerController near = game.Join(2, "Near");
            PlayerController far = game.Join(3, "Far");
            PlayerController dead = game.Join(4, "Dead");
            Driver.RegisterScene("Map", () => { });
            // Loads the map additively and makes it active, so chat follows the map rules.
            SceneManager.LoadScene("Map", LoadSceneMode.Additive);
            Driver.RunFor(2.5f);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Map"));
            dead.TakeDamageOnServer(new DamageContext { damage = 500, backroomsDeMultiplier = 1 });
            Assert.True(dead.IsDead);

            // Positions are reset on each call: host at 0, Near at 20, Far at 50. Remotes is
            // indexed by connection ID minus one, so Near (connection 1) is Remotes[0].
            void Say(PlayerController sender)
            {
                game.Local.transform.position = Vector3.zero;
                near.transform.position = new Vector3(20, 0, 0);
                far.transform.position = new Vector3(50, 0, 0);
                game.Remotes[sender.connectionToClient.connectionId - 1].Send(new ChatMessageToServer { message = "hi" });
                Driver.Step();
            }

            // Near's line reaches Near itself and the dead player but not Far, who is 30 units
            // away.
            Say(near);
            Assert.Single(game.Remotes[0].Received<ChatMessageToClient>());
            Assert.Empty(game.Remotes[1].Received<ChatMessageToClient>());
            Assert.Single(game.Remotes[2].Received<ChatMessageToClient>());

            // The dead player's line does not reach the living Near; the dead player's own copy is
            // flagged isSenderDead.
            Say(dead);
            Assert.Single(game.Remotes[0].Received<ChatMessageToClient>());
            Assert.True(game.Remotes[2].Received<ChatMessageToClient>()[1].isSenderDead);
        }
    }
}
