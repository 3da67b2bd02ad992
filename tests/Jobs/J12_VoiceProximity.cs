/*
 * Checks how a joined player's voice playback is shaped by trigger zones, added voice filters and
 * cutscene state. Voice builds a playback object and hands it to the player, Zone builds a trigger
 * zone, and each test then drives trigger messages through Driver.Send and reads the resulting
 * audio source and filter settings. The world is static and reset per test, so tests run one at a
 * time.
 */
using Dissonance;
using Dissonance.Audio.Playback;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J12_VoiceProximityTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from a freshly reset
        /// world.
        /// </summary>
        public J12_VoiceProximityTests()
        {
            TestWorld.Fresh();
        }

        /// Bob's voice playback arrives, as Dissonance spawns it: an audio source with the filters the prefab has.
        internal static AudioSource Voice(PlayerController bob)
        {
            // The filter components are added before the player receives the playback, so they are
            // already on the object when OnVoiceComponentArrived runs; Driver.Step then advances
            // one step before the source is returned.
            var go = new GameObject("Voice");
            go.AddComponent<AudioSource>();
            go.AddComponent<AudioReverbFilter>();
            go.AddComponent<AudioHighPassFilter>();
            go.AddComponent<AudioOcclusion>();
            go.AddComponent<AudioDistortionFilter>();
            bob.OnVoiceComponentArrived(null, go.AddComponent<VoicePlayback>());
            Driver.Step();
            return go.GetComponent<AudioSource>();
        }

        static GameObject Zone<T>(VoiceFilter filter = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // The object stays inactive while the private trigger and target filter are set
            // through TestWorld.Set, so both are in place before the zone is switched on.
            go.SetActive(false);
            var trigger = go.AddComponent<TelvivanCharacterTrigger>();
            T zone = go.AddComponent<T>();
            TestWorld.Set(zone, "trigger", trigger);
            if (filter != null)
            {
                TestWorld.Set(zone, "targetFilter", filter);
            }
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void J12_PitAndReverbZoneShapeTheVoice()
        {
            HostedGame game = PlayerWorld.Play();
            PlayerController bob = game.Join(76561198000000002, "Bob");
            // The push-to-talk setting is saved before the voice arrives, and the broadcast mode
            // is expected to follow it.
            SaveSocket.CurrentSave.settings.voicechat = VoiceChatMode.PushToTalk;
            SaveSocket.SaveSettingsOnly();
            AudioSource voice = Voice(bob);
            Assert.Equal(CommActivationMode.PushToTalk, bob.broadcast.Mode);
            Collider body = bob.GetComponent<CharacterController>();

            GameObject pit = Zone<Pit>();
            Driver.Send(pit, "OnTriggerEnter", body);
            Assert.False(bob.HasGroundCollision);
            // Entering the pit alone removes ground collision, cuts the range to 5 and sets the
            // Psychotic reverb.
            Assert.Equal(5f, voice.maxDistance);
            Assert.Equal(AudioReverbPreset.Psychotic, voice.GetComponent<AudioReverbFilter>().reverbPreset);

            GameObject hall = Zone<VoicechatReverbZone>(new VoiceFilter { priority = 1, reverbPreset = AudioReverbPreset.Hallway, highPassValue = 400f });
            Driver.Send(hall, "OnTriggerEnter", body);
            // With the priority-1 hall filter also active, the range is 42 and the hall's
            // high-pass and reverb apply.
            Assert.Equal(42f, voice.maxDistance);
            Assert.Equal(400f, voice.GetComponent<AudioHighPassFilter>().cutoffFrequency);
            Assert.Equal(AudioReverbPreset.Hallway, voice.GetComponent<AudioReverbFilter>().reverbPreset);

            Driver.Send(hall, "OnTriggerExit", body);
            // Leaving the hall returns to the pit's range of 5 and a 10 high-pass cutoff; leaving
            // the pit as well gives 42, the same range seen inside the hall.
            Assert.Equal(5f, voice.maxDistance);
            Assert.Equal(10f, voice.GetComponent<AudioHighPassFilter>().cutoffFrequency);
            Driver.Send(pit, "OnTriggerExit", body);
            Assert.True(bob.HasGroundCollision);
            Assert.Equal(42f, voice.maxDistance);
        }

        [Fact]
        public void J12_EqualPriorityKeepsTheLaterFilter()
        {
            HostedGame game = PlayerWorld.Play();
            PlayerController bob = game.Join(76561198000000002, "Bob");
            AudioSource voice = Voice(bob);
            // Both filters have the same default priority, so the one added later sets the range:
            // 9, not 8.
            bob.AddVoiceFilter(new VoiceFilter { maxDistance = 8f });
            bob.AddVoiceFilter(new VoiceFilter { maxDistance = 9f });
            Assert.Equal(9f, voice.maxDistance);
            // A small speaker's range is scaled down by the small multiplier.
            bob.data.isSmall = true;
            // This filter is the latest, so 10 is the chosen range; with isSmall set, the source
            // ends up at 1.
            bob.AddVoiceFilter(new VoiceFilter { maxDistance = 10f });
            Assert.Equal(1f, voice.maxDistance, 3);
        }

        [Fact]
        public void J12_OnlyTheOutOfPlayCanHearTheOutOfPlay()
        {
            HostedGame game = PlayerWorld.Play();
            PlayerController bob = game.Join(76561198000000002, "Bob");
            AudioSource voice = Voice(bob);
            Assert.Equal(CommActivationMode.VoiceActivation, bob.broadcast.Mode);

            game.Local.InCutscene = true;
            // A listener in a cutscene cannot hear a speaker who is still in play: the broadcast
            // mode drops to None.
            Assert.Equal(CommActivationMode.None, bob.broadcast.Mode);

            bob.InCutscene = true;
            Assert.Equal(CommActivationMode.VoiceActivation, bob.broadcast.Mode);
            // With both in a cutscene the voice is heard again, but flat (spatial blend 0) and
            // without occlusion.
            Assert.Equal(0f, voice.spatialBlend);
            Assert.False(voice.GetComponent<AudioOcclusion>().enabled);

            game.Local.InCutscene = false;
            // Once the listener leaves the cutscene, the voice is positional and occluded again,
            // even though the speaker is still in it.
            Assert.Equal(1f, voice.spatialBlend);
            Assert.True(voice.GetComponent<AudioOcclusion>().enabled);
        }
    }
}
