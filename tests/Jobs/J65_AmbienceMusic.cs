/*
 * Tests for AmbienceManager's music layers. The highest-priority active layer plays, changes
 * cross-fade, and layers are counted per name. A non-looping layer marks itself done, local death
 * mutes the music, and a floor change clears all layers. Each test builds the ambience object the
 * same way in the constructor with three layers.
 */
using UnityEngine;
using Xunit;
using Layer = AmbienceManager.MusicLayer;

namespace Tests
{
    public class J65_AmbienceMusicTests
    {
        /// <summary>
        /// Calm and chase clips are 60 s long and the sting is 10 s, all mono at 44100 Hz.
        /// </summary>
        readonly AudioClip calmClip = AudioClip.Create("calm", 44100 * 60, 1, 44100, false);
        readonly AudioClip chaseClip = AudioClip.Create("chase", 44100 * 60, 1, 44100, false);
        readonly AudioClip stingClip = AudioClip.Create("sting", 44100 * 10, 1, 44100, false);
        readonly AmbienceManager music;
        readonly AudioSource source;

        public J65_AmbienceMusicTests()
        {
            TestWorld.Fresh();
            // The in-game scene's ambience object: its source, the volume product and the fade slot.
            var go = new GameObject("Ambience");
            go.SetActive(false);
            source = go.AddComponent<AudioSource>();
            var volumes = go.AddComponent<VolumeMultiple>();
            var fade = go.AddComponent<VolumeMultiplier>();
            // Priorities 1, 5 and 10; chase plays at half volume, and only sting does not loop.
            music = go.AddComponent<AmbienceManager>()
                .Set("source", source).Set("volumeMultiple", volumes).Set("multiplier", fade)
                .Set("layers", new[]
                {
                    new Layer { layerName = "calm", priority = 1, loop = true, musicClip = calmClip },
                    new Layer { layerName = "chase", priority = 5, loop = true, musicClip = chaseClip, volume = 0.5f },
                    new Layer { layerName = "sting", priority = 10, musicClip = stingClip, dontCareAboutLoops = true },
                });
            go.SetActive(true);
        }

        [Fact]
        public void J65_HighestLayerPlaysAndCrossFades()
        {
            music.ActivateLayer("calm");
            Driver.RunFor(2.2f);
            Assert.Same(calmClip, source.clip);
            Assert.True(source.isPlaying);
            Assert.Equal(1f, source.volume, 3);

            music.ActivateLayerYesThink("chase");
            Driver.RunFor(1f);
            Assert.Same(calmClip, source.clip);
            // One second after the switch, calm is still playing while fading, with volume between
            // 0.4 and 0.6.
            Assert.InRange(source.volume, 0.4f, 0.6f);
            Driver.RunFor(3.2f);
            // By 4.2 s the chase clip is playing at its 0.5 volume.
            Assert.Same(chaseClip, source.clip);
            Assert.Equal(0.5f, source.volume, 3);

            music.DeactivateLayer("chase");
            // Deactivating chase brings calm back at full volume.
            Driver.RunFor(4.2f);
            Assert.Same(calmClip, source.clip);
            Assert.Equal(1f, source.volume, 3);

            // Reaching another floor clears every layer.
            new GameObject("Floors").AddComponent<FloorManager>().ChangeFloor(1);
            Driver.RunFor(2.2f);
            Assert.Null(source.clip);
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void LoopingLayerPlaysAgainAfterItFadedOut()
        {
            music.ActivateLayer("calm");
            Driver.RunFor(2.2f);
            music.DeactivateLayer("calm");
            Driver.RunFor(2.2f);
            // Once the only layer is deactivated, no clip is left.
            Assert.Null(source.clip);

            music.ActivateLayer("calm");
            Driver.RunFor(2.2f);
            Assert.Same(calmClip, source.clip);
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void NonLoopingLayerInterruptsThenMarksItselfDone()
        {
            music.ActivateLayer("calm");
            Driver.RunFor(2.2f);

            music.ActivateLayer("sting");
            // The higher-priority sting takes over from calm within 4.2 s.
            Driver.RunFor(4.2f);
            Assert.Same(stingClip, source.clip);
            Layer sting = music.GetLayerByName("sting");
            Assert.False(sting.done);

            // Done one fade before its end (10 s - 2 × 2 s after the fade-in), then calm comes back.
            Driver.RunFor(6.2f);
            Assert.True(sting.done && sting.playedOnce);
            Driver.RunFor(4.2f);
            Assert.Same(calmClip, source.clip);
        }

        [Fact]
        public void LocalDeathSilencesMusicUntilRespawn()
        {
            HostedGame game = TestWorld.Host();
            music.ActivateLayer("calm");
            Driver.RunFor(2.2f);

            MapDeath.KillLocal(game);
            Driver.RunFor(0.1f);
            // Local death mutes the source within 0.1 s.
            Assert.Equal(0f, source.volume);

            game.Local.RespawnOnServer();
            Driver.RunFor(0.1f);
            // Respawning restores full volume.
            Assert.Equal(1f, source.volume, 3);
        }

        [Fact]
        public void ActivatingTwiceCountsOnceAndUnknownNamesLogAnError()
        {
            music.ActivateLayer("calm");
            // The second activation of calm does not stack: one deactivation clears it.
            music.ActivateLayer("calm");
            Driver.RunFor(2.2f);
            music.DeactivateLayer("calm");
            Driver.RunFor(2.2f);
            Assert.Null(source.clip);

            // TestWorld.Errors collects what is logged during the call, so the unknown name can be
            // checked in the log.
            string errors = TestWorld.Errors(() => music.ActivateLayer("nope"));

            Assert.Contains("nope", errors);
            Assert.Null(source.clip);
        }
    }
}
