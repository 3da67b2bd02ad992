/*
 * Tests the airhorn and the guitar on a hosted game. Each test hands the local player the item
 * with ItemWorld.Hand and puts it in slot 0. It then drives input frames through Driver and checks
 * three things: the audio sources, the noises the server hears, and the static
 * InstrumentItem.syncedMusics table. The constructor hooks the noises list to
 * WorldServer.OnSoundHeard, so every sound the server registers is recorded in the order it came.
 * The Guitar helper writes the instrument's fields directly, then steps one frame before any input
 * is sent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Music = InstrumentItem.InstrumentMusic;

namespace Tests
{
    public class J20_AirhornAndInstrumentsTests
    {
        readonly HostedGame game;
        /// <summary>
        /// Collects every EnemyHearableSoundData raised during a test; the asserts read it by order
        /// and by count.
        /// </summary>
        readonly List<EnemyHearableSoundData> noises = new List<EnemyHearableSoundData>();
        PlayerController Local => game.Local;

        public J20_AirhornAndInstrumentsTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            ItemWorld.RegisterItems();
            ItemWorld.Sounds();
            // Subscribed in the constructor, so the list sees sounds from the test's first frame
            // on.
            WorldServer.OnSoundHeard += noises.Add;
        }

        [Fact]
        public void J20_AirhornBlastsTwoNoisesAndTheHornEveryPointSevenSeconds()
        {
            ItemWorld.Hand<AirhornItem>(Local, AllItems.Airhorn);
            Local.Inventory.AddItem(0, (byte)AllItems.Airhorn);

            Driver.Hold("Fire1", true);
            Driver.RunFor(0.3f);
            Assert.True(Local.itemSource.isPlaying);
            // The first blast gives two noises at frequency 1.2, with amplitude 1 first and
            // amplitude 2 second.
            Assert.Equal(new[] { (1.2f, 1f), (1.2f, 2f) }, noises.Select(n => (n.frequency, n.amplitude)));

            // Held on: the 0.7 s cooldown lets one more blast through by 1 s.
            Driver.RunFor(0.7f);
            Driver.Hold("Fire1", false);
            // Two blasts of two noises each give 4 in total: one blast at the press and one after
            // the 0.7 s cooldown.
            Assert.Equal(4, noises.Count);
        }

        InstrumentItem Guitar()
        {
            var guitar = ItemWorld.Hand<InstrumentItem>(Local, AllItems.Guitar);
            // There are three clips and minIntensity is 0.5. Later asserts compare the playing
            // clip with clip 0 and the animator speed with 0.5.
            TestWorld.Set(guitar, "instrumentType", InstrumentItem.InstrumentType.Guitar);
            TestWorld.Set(guitar, "instrumentClips", new[] { TestWorld.Clip("clip"), TestWorld.Clip("clip"), TestWorld.Clip("clip") });
            TestWorld.Set(guitar, "minIntensity", 0.5f);
            Local.Inventory.AddItem(0, (byte)AllItems.Guitar);
            // One frame after the item is added to slot 0, so the held item is in place before
            // Fire1 is pressed.
            Driver.Step();
            return guitar;
        }

        void Zone(SafeFlags flags)
        {
            var zone = new GameObject("Zone").AddComponent<SafeTrigger>();
            zone.SafeFlags = flags;
            // Sends OnTriggerEnter with the player's CharacterController, as physics would when
            // the player walks into a SafeTrigger with these flags.
            Driver.Send(zone.gameObject, "OnTriggerEnter", Local.GetComponent<CharacterController>());
        }

        [Fact]
        public void Instrument_ClickJoinsTheSyncedDefaultTrackLoudnessMakesNoisesClickAgainStops()
        {
            var guitar = Guitar();
            Driver.Press("Fire1");
            Driver.Step();

            // Single() fails if the click produced anything other than exactly one part in the
            // default track's entry.
            var part = InstrumentItem.syncedMusics[Music.HeartHeartMusic].parts.Single();
            Assert.Same(Local, part.player);
            Assert.Equal(InstrumentItem.InstrumentType.Guitar, part.instrument);
            Assert.True(Local.instrumentSource.isPlaying);
            Assert.Same(((AudioClip[])TestWorld.Get(guitar, "instrumentClips"))[0], Local.instrumentSource.clip);

            // Loudness 0.5 (over the 0.2 threshold) drains the 0.5 s timer in 1 s: a noise.
            Driver.RunFor(1.1f);
            Assert.Contains(noises, n => n.frequency == WorldServer.FREQ_INSTRUMENT);
            // The animator speed matches the minIntensity of 0.5 set in Guitar.
            Assert.Equal(0.5f, ((Animator)TestWorld.Get(guitar, "fpsAnims")).speed);

            Driver.Press("Fire1");
            Driver.Step();
            // A second click removes the part, and the table ends empty.
            Assert.Empty(InstrumentItem.syncedMusics);
            Assert.False(Local.instrumentSource.isPlaying);
        }

        [Fact]
        public void Instrument_NoInstrumentalZoneBlocksAndStopsPlaying()
        {
            Guitar();
            Driver.Press("Fire1");
            Driver.Step();
            Assert.True(Local.instrumentSource.isPlaying);

            Zone(SafeFlags.NoInstrumental);
            // The instrument is already playing when the zone is entered; within 1.1 s the zone
            // has stopped it and cleared its track.
            Driver.RunFor(1.1f);
            Assert.Empty(InstrumentItem.syncedMusics);
            Assert.False(Local.instrumentSource.isPlaying);

            Driver.Press("Fire1");
            Driver.Step();
            // A click while inside the zone starts nothing.
            Assert.Empty(InstrumentItem.syncedMusics);
        }

        [Fact]
        public void Instrument_ConcertPartNeedsItsEntryAndIsNotStoppedByClick()
        {
            var guitar = Guitar();
            guitar.Call("IWantToPlayMusicCmd", Music.ConcertPart1);
            // With no ConcertPart1 entry in the table, the request adds nothing and plays nothing.
            Assert.Empty(InstrumentItem.syncedMusics);
            Assert.False(Local.instrumentSource.isPlaying);

            // The entry is created with cantBeDestroyed set and an empty parts list; only after
            // this does the same request take effect.
            InstrumentItem.syncedMusics[Music.ConcertPart1] = new InstrumentItem.SyncedMusic { cantBeDestroyed = true, parts = new List<InstrumentItem.SyncedMusicPart>() };
            guitar.Call("IWantToPlayMusicCmd", Music.ConcertPart1);
            // A spatialBlend of 0 makes the source play as 2D sound rather than from the player's
            // position.
            Assert.Equal(0f, Local.instrumentSource.spatialBlend);
            Driver.Press("Fire1");
            Driver.Step();
            // The click that stops a default track leaves the concert part in the table and still
            // playing.
            Assert.Single(InstrumentItem.syncedMusics[Music.ConcertPart1].parts);
            Assert.True(Local.instrumentSource.isPlaying);
        }
    }
}
