/*
 * Exercises the sound code: networked 3D messages and collision impacts played through pooled
 * AudioVfx sources, and VolumeMultiple's product of default and registered volumes, set instantly
 * or eased. It also covers fade-in and occlusion filters, a behind-wall modifier that blends two
 * source groups and a low-pass filter, weighted radio tracks, a sound prop's cooldown, and a
 * gramophone crank. HostWithSounds gives the shared sound manager one clip per enum value.
 * Playing() is the common probe: it lists the pooled AudioVfx sources that are currently playing,
 * so counts of it are counts of live sounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J66_SoundManagerTests
    {
        public J66_SoundManagerTests() => TestWorld.Fresh();

        /// A hosted game whose sound manager (TestWorld's) holds a clip for each networked sound and body type.
        static SoundDataScriptable HostWithSounds()
        {
            TestWorld.Host();
            SoundDataScriptable data = TelvivanSoundManager.SM.SoundData;
            // Clips are built in enum name order and later indexed by (int) of the enum value.
            // This holds only while those enums run 0, 1, 2… in declaration order.
            data.networkedClips = Enum.GetNames<AudioNetworkedClips>().Select(n => TestWorld.Clip(n)).ToArray();
            data.physicsSounds = Enum.GetNames<PhysicsBodyType>().Select(n => new AudioClipMultiple { clips = new[] { TestWorld.Clip(n) } }).ToArray();
            return data;
        }

        static GameObject MainCamera()
        {
            var cam = new GameObject("Camera");
            cam.AddComponent<AudioListener>();
            // This becomes the camera that code reading CameraBasics.Current sees. The no-camera
            // wall test depends on this staying null when MainCamera is not called.
            CameraBasics.Current = cam.AddComponent<Camera>();
            return cam;
        }

        static List<AudioSource> Playing() => UnityEngine.Object.FindObjectsByType<AudioVfx>(FindObjectsSortMode.None)
            .Select(v => v.GetComponent<AudioSource>()).Where(s => s.isPlaying).ToList();

        [Fact]
        public void J66_NetworkedAndImpactSoundsPlayThroughThePool()
        {
            SoundDataScriptable data = HostWithSounds();

            // The message carries position (1, 2, 3), volume 0.7 and pitch 1.2. After one step,
            // exactly one pooled source must play the Money clip with those three values through
            // the master mixer group.
            NetworkServer.SendToAll(new Audio3DMessage(new Vector3(1, 2, 3), AudioNetworkedClips.Money, 0.7f, 1.2f));
            Driver.Step();

            AudioSource played = Assert.Single(Playing());
            Assert.Same(data.networkedClips[(int)AudioNetworkedClips.Money], played.clip);
            Assert.Equal((new Vector3(1, 2, 3), 0.7f, 1.2f), (played.transform.position, played.volume, played.pitch));
            Assert.Same(GameData.MasterGroup, played.outputAudioMixerGroup);
            Driver.RunFor(1f);
            // A second later no pooled source is still playing.
            Assert.Empty(Playing());

            // A ball hitting the floor: one impact sound per body type per 0.1 s, weak hits make none.
            var ball = new GameObject("Ball").AddComponent<PhysicsSFX>().Set("velocityThreshold", 4f);
            ball.BodyType = PhysicsBodyType.Basketball;
            // A fake hit: impulse only along y and one contact at (5, 0, 5), which becomes the
            // sound's position.
            Collision Hit(float impulse) => new Collision { impulse = new Vector3(0, impulse, 0), contacts = new[] { new ContactPoint { point = new Vector3(5, 0, 5) } } };
            Driver.Send(ball.gameObject, "OnCollisionEnter", Hit(1f));
            // An impulse of 1 stays silent. Of two impulse-3 hits in the same instant only one
            // plays, because of the per-body-type gap.
            Assert.Empty(Playing());
            Driver.Send(ball.gameObject, "OnCollisionEnter", Hit(3f));
            Driver.Send(ball.gameObject, "OnCollisionEnter", Hit(3f));
            played = Assert.Single(Playing());
            Assert.Same(data.physicsSounds[(int)PhysicsBodyType.Basketball].clips[0], played.clip);
            Assert.Equal(new Vector3(5, 0, 5), played.transform.position);
            Driver.RunFor(0.15f);
            // After 0.15 s, past the 0.1 s gap, the same hit plays again, so two sources are live.
            Driver.Send(ball.gameObject, "OnCollisionEnter", Hit(3f));
            Assert.Equal(2, Playing().Count);
        }

        [Fact]
        public void VolumeIsDefaultTimesSettersInstantOrEased()
        {
            var go = new GameObject("Speaker");
            var source = go.AddComponent<AudioSource>();
            var volume = go.AddComponent<VolumeMultiple>().Set("defaultVolume", 0.5f);
            volume.UpdateSpeed = 1f;

            // Instant setter: default 0.5 × 0.5 = 0.25, applied without a frame.
            int half = volume.RegisterVolumeSetterInstant(0.5f);
            Assert.Equal(0.25f, source.volume, 4);
            int quarter = volume.RegisterVolumeSetter(0.25f);
            Driver.Step();
            // The eased setter aims at 0.5 × 0.5 × 0.25 = 0.0625. At UpdateSpeed 1, one 1/60 s
            // step moves the volume 1/60 toward it, and 0.5 s later it has arrived.
            Assert.Equal(0.25f - 1f / 60f, source.volume, 4);
            Driver.RunFor(0.5f);
            Assert.Equal(0.0625f, source.volume, 4);

            volume.UnregisterVolumeSetter(half);
            // After unregistering, setting the old index has no effect. The target becomes 0.5 ×
            // 0.25 = 0.125, and only the quarter setter remains in GetIndexes.
            volume.SetVolume(half, 0f);
            Driver.RunFor(0.5f);
            Assert.Equal(0.125f, source.volume, 4);
            Assert.Equal(new[] { quarter }, volume.GetIndexes().ToArray());

            // An instant setter during a fade ends the fade.
            volume.SetVolume(quarter, 1f);
            Driver.Step();
            // The fade started toward 0.5 × 1 = 0.5 is cut by the new instant 0.5 setter. The
            // volume jumps to 0.5 × 1 × 0.5 = 0.25 and stays there.
            volume.RegisterVolumeSetterInstant(0.5f);
            Driver.RunFor(0.1f);
            Assert.Equal(0.25f, source.volume, 4);
        }

        [Fact]
        public void SourceFadesInAndOpensUpWithNothingInTheWay()
        {
            MainCamera();
            var go = new GameObject("Radio");
            var source = go.AddComponent<AudioSource>();
            source.clip = TestWorld.Clip("music", 10f);
            go.AddComponent<AudioFadeIn>().Set("fadeInAtStart", true).Set("fadeTime", 2f);
            go.AddComponent<AudioOcclusion>();

            Driver.RunFor(1f);
            // With a 2 s fade, the volume is near half at 1 s and at full 1 at 2.1 s.
            Assert.InRange(source.volume, 0.45f, 0.55f);
            Assert.True(source.isPlaying);
            Driver.RunFor(1.1f);

            Assert.Equal(1f, source.volume);
            // With nothing between the camera and the radio, occlusion leaves the low-pass cutoff
            // at 10000–10100 and the reverb dryLevel at -1.
            Assert.InRange(go.GetComponent<AudioLowPassFilter>().cutoffFrequency, 10000f, 10100f);
            Assert.Equal(-1f, go.GetComponent<AudioReverbFilter>().dryLevel);
        }

        [Fact]
        public void BehindWallSourcesBlendByCameraDistance()
        {
            GameObject cam = MainCamera();
            var outside = new GameObject("Outside").AddComponent<AudioSource>().gameObject.AddComponent<VolumeMultiple>();
            var inside = new GameObject("Inside").AddComponent<AudioSource>().gameObject.AddComponent<VolumeMultiple>();
            var filter = new GameObject("Filter").AddComponent<AudioLowPassFilter>();
            TestWorld.Scene<AudioBehindWallModifier>("AudioBehindWallModifier", m => m.Set("filter", new[] { filter }).Set("fullSourcesMultiples", new[] { outside })
                .Set("oneMinusSourcesMultiples", new[] { inside }).Set("blendVolume", 4f).Set("blendFilter", 4f));
            var wall = (BoxCollider)((AudioBehindWallModifier)UnityEngine.Object.FindFirstObjectByType<AudioBehindWallModifier>()).Get("bounds");
            // The wall's bounds are 2 units wide, so they reach x = ±1; the camera at x = 2 is
            // outside them.
            wall.size = Vector3.one * 2f;
            cam.transform.position = new Vector3(2f, 0, 0);

            Driver.RunFor(4f);

            // After 4 s the full group is at 0.25 and the one-minus group at 0.75. The filter
            // cutoff sits a quarter of the way from 22000 to 1565, rounded to whole hertz.
            Assert.Equal((0.25f, 0.75f), (outside.GetComponent<AudioSource>().volume, inside.GetComponent<AudioSource>().volume));
            Assert.Equal(Mathf.Lerp(22000f, 1565f, 0.25f), filter.cutoffFrequency, 0);
        }

        [Fact]
        public void BehindWallFilterKeepsItsCutoffWithoutACamera()
        {
            var filter = new GameObject("Filter").AddComponent<AudioLowPassFilter>();
            filter.cutoffFrequency = 22000f;
            TestWorld.Scene<AudioBehindWallModifier>("AudioBehindWallModifier", m => m.Set("filter", new[] { filter }));

            Driver.RunFor(2f);

            Assert.Null(CameraBasics.Current);
            // With no current camera, the modifier must leave the filter's cutoff untouched.
            Assert.Equal(22000f, filter.cutoffFrequency);
        }

        [Fact]
        public void RadioPlaysWeightedTrackOrStopsAndNeedsTracks()
        {
            var on = new List<string>();
            var radio = TestWorld.Scene<Radio>("Radio");
            AudioClip[] clips = { TestWorld.Clip("a"), TestWorld.Clip("b") };
            // Probabilities of 0 and 1 make the pick deterministic: the second clip always plays.
            radio.Set("tracks", new[] { new RadioTrack { playProbability = 0f, clip = clips[0] }, new RadioTrack { playProbability = 1f, clip = clips[1] } });
            ((UnityEvent)radio.Get("OnActivate")).AddListener(() => on.Add("on"));
            ((UnityEvent)radio.Get("OnDeactivate")).AddListener(() => on.Add("off"));
            var source = (AudioSource)radio.Get("source");

            // Interact toggles the radio. The first call plays the chosen clip and fires
            // OnActivate; the second clears the clip and fires OnDeactivate, in that order.
            radio.Interact(null);
            Assert.Same(clips[1], source.clip);
            Assert.True(source.isPlaying);
            radio.Interact(null);
            Assert.Null(source.clip);
            Assert.Equal(new[] { "on", "off" }, on);

            radio.Set("tracks", new RadioTrack[0]);
            // With no tracks, turning the radio on throws InvalidOperationException instead of
            // playing nothing.
            Assert.Throws<InvalidOperationException>(() => radio.Interact(null));
        }

        [Fact]
        public void SoundPropDropsRequestsDuringServerCooldown()
        {
            var host = TestWorld.Host();
            var prop = new GameObject("Bell").AddComponent<PlaySoundOnInteraction>()
                .Set("delay", 1f).Set("audioClips", new AudioClipMultiple { clips = new[] { TestWorld.Clip("ding", 0.2f) } });
            prop.gameObject.AddComponent<NetworkIdentity>();
            NetworkServer.Spawn(prop.gameObject);

            // Two requests back to back inside the 1 s server delay play one sound. After 1 s the
            // 0.2 s clip has ended and a new request plays, so there is again exactly one.
            prop.Interact(host.Local);
            prop.Interact(host.Local);
            Assert.Single(Playing());
            Driver.RunFor(1f);
            prop.Interact(host.Local);
            Assert.Single(Playing());
        }

        [Fact]
        public void GramophoneCrankDrivesMusicNoiseAndSanity()
        {
            var host = TestWorld.Host();
            var noises = new List<float>();
            Action<EnemyHearableSoundData> heard = d => noises.Add(d.frequency);
            // The listener records the frequency of every sound enemies can hear, and it is
            // removed before the asserts so later sounds cannot add to the list.
            WorldServer.OnSoundHeard += heard;
            var gramophone = TestWorld.Scene<Gramophone>("Gramophone", g => g.gameObject.AddComponent<NetworkIdentity>());
            var source = (AudioSource)gramophone.Get("source");
            source.clip = TestWorld.Clip("song", 60f);
            NetworkServer.Spawn(gramophone.gameObject);

            ((IInteractable)gramophone).LookUpdate(default, true, true, default);
            Driver.RunFor(3f);
            WorldServer.OnSoundHeard -= heard;

            Assert.True(source.isPlaying);
            Assert.InRange(source.pitch, 0.8f, 1.1f);
            Assert.True(gramophone.ShouldAddSanity(host.Local, out float add));
            Assert.Equal(2.1f, add);
            Assert.NotEmpty(noises);

            ((IInteractable)gramophone).LookUpdate(default, false, false, default);
            // Releasing the crank stops sanity gain at once, and the music has stopped within 5 s.
            Assert.False(gramophone.ShouldAddSanity(host.Local, out _));
            Driver.RunFor(5f);
            Assert.False(source.isPlaying);
        }
    }
}
