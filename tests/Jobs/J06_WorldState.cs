/*
 * Checks WorldServer's shared state. Holding the chaos slider raises chaos and switches its
 * indicators and clips. Money and collectibles changes raise events and show in the HUD, and
 * purchases go through TryTransaction. A WorldServer that is not the server ignores writes and
 * takes the host's state from OnDeserialize. The CanHearThat table pins which listener hears which
 * sound. Chaos values are static on WorldServer, so they are shared across instances.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J06_WorldStateTests
    {
        public J06_WorldStateTests()
        {
            TestWorld.Fresh();
        }

        /// Whether a source is playing this clip.
        public static bool Played(AudioClip clip) =>
            Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Any(s => s.clip == clip && s.isPlaying);

        [Fact]
        public void J06_HoldingTheChaosSliderRaisesChaos()
        {
            HostedGame game = TestWorld.Host();
            var go = new GameObject("ChaosSlider");
            go.AddComponent<NetworkIdentity>();
            // Kept inactive while the fields are set, so the slider's enable hooks see the filled
            // references when the object is activated and spawned.
            go.SetActive(false);
            var slider = go.AddComponent<ChaosSlider>();
            // Four child objects serve as the chaos indicators.
            GameObject[] indicators = System.Array.ConvertAll(TestWorld.Parts<Transform>(go, 4), t => t.gameObject);
            TestWorld.Set(slider, "chaosIndicatorObjects", indicators);
            foreach (string clip in new[] { "normalClip", "chaosClip", "regularClip" })
            {
                // 441000 samples at 44100 Hz is a 10 s mono clip.
                TestWorld.Set(slider, clip, AudioClip.Create(clip, 441000, 1, 44100, false));
            }
            go.SetActive(true);
            NetworkServer.Spawn(go);

            IInteractable hold = slider;
            // Starting to hold adds the slider to the local player's slowers, and releasing
            // removes it.
            hold.LookUpdate(PlayerInput.None, true, true, default);
            Assert.Contains(slider, game.Local.Slowers);
            Driver.RunFor(3);
            // After 3 s of holding, the third indicator is lit.
            Assert.Equal(new[] { false, false, true, false }, indicators.Select(x => x.activeSelf));
            Driver.RunFor(3);
            hold.LookUpdate(PlayerInput.None, false, false, default);
            Driver.Step();

            // After 6 s the chaos is full: normalized 1, which reads as 3 and 2 in the other two
            // scales. The fourth indicator is lit, and the regular and chaos clips play.
            Assert.Equal(1f, WorldServer.ChaosValueNormalized);
            Assert.Equal(3f, WorldServer.ChaosValue_1_3);
            Assert.Equal(2, WorldServer.ChaosValue_1u_2u);
            Assert.Equal(new[] { false, false, false, true }, indicators.Select(x => x.activeSelf));
            Assert.True(Played((AudioClip)TestWorld.Get(slider, "regularClip")));
            Assert.True(Played((AudioClip)TestWorld.Get(slider, "chaosClip")));
            Assert.False(Played((AudioClip)TestWorld.Get(slider, "normalClip")));
            Assert.Empty(game.Local.Slowers);
        }

        [Fact]
        public void MoneyAndCollectiblesAreKeptOnTheServerAndShown()
        {
            TestWorld.Host();
            WorldServer world = WorldServer.Instance;
            int money = -1;
            (int, int) collectibles = default;
            System.Action<int> onMoney = x => money = x;
            System.Action<(int, int)> onCollectibles = x => collectibles = x;
            WorldServer.OnMoneyChanged.SubscribeToEvent(onMoney);
            WorldServer.OnCollectiblesChanged.SubscribeToEvent(onCollectibles);

            world.Money = 30;
            world.Collectibles = 2;
            Assert.Equal(30, money);
            // The collectibles event passes a pair; the second value, 10, does not come from this
            // test.
            Assert.Equal((2, 10), collectibles);
            Transform additions = (Transform)TestWorld.Get(InGameUI.Instance, "moneyAdditionParent");
            // The HUD adds a "+30" line for the money gained.
            Assert.Equal("+30", additions.GetChild(0).GetComponent<TMPro.TMP_Text>().text);

            // With 30 money, 31 is refused and 30 succeeds, leaving 0.
            Assert.False(world.TryTransaction(31));
            Assert.True(world.TryTransaction(30));
            Assert.Equal(0, money);
            WorldServer.OnMoneyChanged.UnsubscribeToEvent(onMoney);
            WorldServer.OnCollectiblesChanged.UnsubscribeToEvent(onCollectibles);
        }

        [Fact]
        public void ClientsIgnoreWritesAndJoinersGetChaosAndMoney()
        {
            // Created before any host exists, so its writes are ignored and both values stay 0.
            var client = new GameObject("WorldServer").AddComponent<WorldServer>();
            client.Money = 5;
            client.Collectibles = 5;
            Assert.Equal((0, 0), (client.Money, client.Collectibles));

            TestWorld.Host();
            WorldServer.Instance.Money = 40;
            WorldServer.ChaosValueNormalized = 0.5f;
            var state = new NetworkWriter();
            // The host's initial state is written, then chaos is zeroed so the read must restore
            // 0.5 along with the money of 40.
            WorldServer.Instance.OnSerialize(state, true);
            WorldServer.ChaosValueNormalized = 0;
            client.OnDeserialize(new NetworkReader(state.ToArray()), true);
            Assert.Equal((40, 0.5f), (client.Money, WorldServer.ChaosValueNormalized));
        }

        [Theory]
        [InlineData(NoiseListener.MONSTER, NoiseSource.PLAYER, WorldServer.FREQ_ALARM, 1f, 100f, true)]
        [InlineData(NoiseListener.MONSTER, NoiseSource.DRILL, WorldServer.FREQ_DRILL, 1f, 100f, true)]
        [InlineData(NoiseListener.ALARMROBOT, NoiseSource.PLAYER, WorldServer.FREQ_ALARM, 1f, 100f, false)]
        [InlineData(NoiseListener.MONSTER, NoiseSource.PLAYER, WorldServer.FREQ_FOOTSTEP, 1f, 9f, true)]
        [InlineData(NoiseListener.MONSTER, NoiseSource.PLAYER, WorldServer.FREQ_FOOTSTEP, 0.5f, 11f, false)]
        [InlineData(NoiseListener.MONSTER, NoiseSource.PLAYER, WorldServer.FREQ_FOOTSTEP, 4f, 19f, true)]
        public void CanHearThat(NoiseListener listener, NoiseSource source, float frequency, float amplitude, float distance, bool heard)
        {
            var sound = new EnemyHearableSoundData(source, new Vector3(distance, 0, 0), Vector3.up, frequency, amplitude);
            EnemyHearableSoundData told = default;
            System.Action<EnemyHearableSoundData> listen = x => told = x;
            // Captures the sound data the server passes on, then asks CanHearThat about that
            // captured value.
            WorldServer.OnSoundHeard += listen;
            WorldServer.IMadeSoundOnServer(sound);
            WorldServer.OnSoundHeard -= listen;

            Assert.Equal(sound.position, told.position);
            // The last argument is 100, written as 10 squared. Per the rows, a footstep of
            // amplitude 1 is heard at 9; at amplitude 0.5 it is not heard at 11; at amplitude 4 it
            // is heard at 19.
            Assert.Equal(heard, WorldServer.CanHearThat(listener, Vector3.zero, told, 10f * 10f));
        }
    }
}
