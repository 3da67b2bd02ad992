/*
 * Lets a player play a held instrument. The server keeps a shared table of which players play
 * which piece, and clients start the clip at an offset so everyone hears the same point in it. A
 * use-button press toggles playing locally and sends IWantToPlayMusicCmd or
 * IStoppedPlayingMusicCmd. The server answers the owner through ResponseTargetRpc, which sets
 * iKnowThatImPlaying, and tells all clients to start or stop the clip. While playing, UpdateScript
 * samples the audio to set the first-person animation speed and, when loud, reports a noise to the
 * server; a coroutine started in Equip rechecks zone flags every second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public class InstrumentItem : HandItem
{
    /// <summary>
    /// One server-side entry recording that a player joined a piece with a given instrument;
    /// removals match entries by player.
    /// </summary>
    public class SyncedMusicPart
    {
        public PlayerController player;
        public InstrumentType instrument;
    }

    /// <summary>
    /// Server-side record of one piece being played, with parts listing who plays it. When
    /// cantBeDestroyed is false, the record is removed once its last part leaves; records created
    /// in this class always set it false.
    /// </summary>
    public class SyncedMusic
    {
        public bool cantBeDestroyed;
        public List<SyncedMusicPart> parts;
    }

    public enum InstrumentMusic { HeartHeartMusic, ConcertPart1, ConcertPart2 }
    public enum InstrumentType { Recorder, Guitar, Violin, Accordion }

    /// <summary>
    /// Server-side table keyed by piece, written only by the commands below. This class never adds
    /// concert pieces, so requests for them fail unless an entry already exists.
    /// </summary>
    public static readonly Dictionary<InstrumentMusic, SyncedMusic> syncedMusics = new Dictionary<InstrumentMusic, SyncedMusic>();

    [SerializeField] private InstrumentType instrumentType;
    [SerializeField] private string animationIdle, animationPlay;
    [SerializeField] private SkinnedMeshRenderer extraMesh;
    [SerializeField, Space] private Animator fpsAnims;
    /// <summary>
    /// Indexed by the InstrumentMusic value cast to int, so the array order must match the enum
    /// order.
    /// </summary>
    [SerializeField, LabeledArray(typeof(InstrumentMusic))] private AudioClip[] instrumentClips;
    /// <summary>
    /// SampleAudio scales the mean amplitude by intensityMultiplier and clamps it between
    /// minIntensity and maxIntensity. damageThreshold is compared with that clamped value, and
    /// damageFrequency divides the random delay between noise reports.
    /// </summary>
    [SerializeField] private float intensityMultiplier = 22.5f, minIntensity = 0.1f, maxIntensity = 7.56f, sampleInterval = 0.05f, damageThreshold = 0.2f, damageFrequency = 2f;
    private readonly float[] samples = new float[sampleSize];
    /// <summary>
    /// Client-side start time per piece, shared by all instances and indexed by enum value; null
    /// means none is recorded, so the next client-side join sets it.
    /// </summary>
    private static readonly double?[] InstrumentMusicsClient = new double?[Enum.GetValues(typeof(InstrumentMusic)).Length];
    private float lastSample;
    /// <summary>
    /// lastClick holds the previous frame's use input for press-edge detection; toggleClick is the
    /// local wish to be playing.
    /// </summary>
    private bool lastClick, toggleClick;

    /// <summary>
    /// Set only by ResponseTargetRpc from the server's answer; null means not playing.
    /// </summary>
    private InstrumentMusic? iKnowThatImPlaying;
    private float damageTimer, readTimer;
    private static readonly int HASH_IDLE = Animator.StringToHash("Idle"), HASH_PLAY = Animator.StringToHash("Play");
    /// <summary>
    /// Kept so Disequip can stop the same coroutine instance that Equip started on the player.
    /// </summary>
    private IEnumerator periodicRoutine;

    public override void Equip(InventorySlot slot)
    {
        lastClick = toggleClick = false;
        // With damageTimer at 0.5, a steady sample of 1.0 reaches the first noise report after
        // half a second of loud play.
        damageTimer = 0.5f;
        StaticInstance<InGameUI>.Instance.SetCrosshairState(true);
        base.Equip(slot);

        periodicRoutine = CheckPeriodically();
        // The coroutine runs on the player object, not on this item.
        ply.StartCoroutine(periodicRoutine);
    }

    public override void Disequip()
    {
        StaticInstance<InGameUI>.Instance.SetCrosshairState(false);
        // Stops the sound locally right away; the server call below also tells all clients to
        // stop.
        ply.instrumentSource.Stop();
        ply.instrumentSource.spatialBlend = 1;
        ply.StopCoroutine(periodicRoutine);
        lastClick = toggleClick = false;
        // playIdle is false here, so clients don't switch the third-person pose back to the
        // instrument idle while unequipping.
        IStoppedPlayingMusicCmd(false);
        base.Disequip();
    }

    private IEnumerator CheckPeriodically()
    {
        WaitForSeconds waiter = new WaitForSeconds(1);
        while (true)
        {
            yield return waiter;
            // While playing, outside a concert zone it keeps going, and inside one it keeps going
            // only on a concert piece. A NoInstrumental flag, or a non-concert piece inside a
            // concert zone, falls through to a forced stop.
            if (iKnowThatImPlaying != null)
            {
                if (!((ITelvivanCharacter)ply).HasSafeFlagAny(SafeFlags.NoInstrumental))
                {
                    if (!((ITelvivanCharacter)ply).HasSafeFlagAny(SafeFlags.InConcertZone))
                        continue;
                    else if (iKnowThatImPlaying.Value == InstrumentMusic.ConcertPart1)
                        continue;
                    else if (iKnowThatImPlaying.Value == InstrumentMusic.ConcertPart2)
                        continue;
                }
                toggleClick = false;
                IStoppedPlayingMusicCmd(true);
            }
            else if (((ITelvivanCharacter)ply).HasSafeFlagAny(SafeFlags.InConcertZone))
            {
                toggleClick = true;
                OnClicked();
            }
        }
    }

    public override void EquipTPS()
    {
        base.EquipTPS();
        if (extraMesh != null)
            extraMesh.enabled = true;
        this.anims.PlayInstrumentalAnimation(animationIdle);
    }

    public override void DisequipTPS()
    {
        base.DisequipTPS();
        if (extraMesh != null)
            extraMesh.enabled = false;
        this.anims.StopInstrumentalAnimation();
    }

    /// <summary>
    /// Stops playing and returns to the idle pose; it can be called from outside this class.
    /// </summary>
    public void ForceStop()
    {
        toggleClick = false;
        IStoppedPlayingMusicCmd(true);
    }

    public override bool UpdateScript(in PlayerInventoryContext context, float deltaTime)
    {
        // Only an up-to-down transition of the use button toggles. While on a concert piece the
        // button is ignored, and the periodic check controls play instead.
        if (context.input.useItem && !lastClick)
            if (iKnowThatImPlaying == null || iKnowThatImPlaying.Value != InstrumentMusic.ConcertPart1 && iKnowThatImPlaying.Value != InstrumentMusic.ConcertPart2)
            {
                toggleClick = !toggleClick;
                OnClicked();
            }
        if (iKnowThatImPlaying != null)
        {
            readTimer += deltaTime;
            if (readTimer >= sampleInterval)
            {
                // Subtracting keeps the leftover time: with a 0.05 interval and 0.07 accumulated,
                // 0.02 carries over to the next sample.
                readTimer -= sampleInterval;
                // The same clamped loudness sets the first-person animation speed and drives the
                // noise-report countdown.
                fpsAnims.speed = lastSample = SampleAudio();
            }

            if (lastSample >= damageThreshold)
            {
                // Louder playing counts down faster; for example, a sample of 2 with deltaTime
                // 0.02 takes 0.04 off.
                damageTimer -= deltaTime * lastSample;
                if (damageTimer < 0)
                {
                    // The next delay is random; with damageFrequency 2 it adds 0.25 to 0.55, which
                    // the loudness then scales down.
                    damageTimer += UnityEngine.Random.Range(0.5f, 1.1f) / damageFrequency;
                    GiveDamageCmd();
                }
            }
        }
        else
            fpsAnims.speed = 1;
        
        lastClick = context.input.useItem;
        return false;
    }

    private void OnClicked()
    {
        // toggleClick true means ask to start; false means ask the server to stop.
        if (toggleClick)
        {
            InstrumentMusic instrumentMusic;
            // Inside a concert zone on a map with a MapThinkBase instance, the piece comes from
            // the concert. If the concert has no target piece, the start is cancelled and the
            // toggle is reset.
            if (StaticInstanceNetworked<MapThinkBase>.Instance != null && ((ITelvivanCharacter)ply).HasSafeFlagAny(SafeFlags.InConcertZone))
            {
                if (!YozgatConcert.TargetConcertMusic.HasValue)
                {
                    toggleClick = false;
                    return;
                }

                instrumentMusic = YozgatConcert.TargetConcertMusic.Value;
            }
            else
            {
                instrumentMusic = InstrumentMusic.HeartHeartMusic;
            }

            // NoInstrumental blocks starting; it is checked after the piece has been chosen.
            if (((ITelvivanCharacter)ply).HasSafeFlagAny(SafeFlags.NoInstrumental))
            {
                toggleClick = false;
                return;
            }

            IWantToPlayMusicCmd(instrumentMusic);
        }
        else
            IStoppedPlayingMusicCmd(true);
    }

    [Command]
    private void GiveDamageCmd()
    {
        // Runs on the server and only reports a player noise at the item audio source's position,
        // facing the camera, with the player's index; the two numbers are passed through
        // unchanged.
        EnemyHearableSoundData soundData =
            new EnemyHearableSoundData(
                NoiseSource.PLAYER, 
                ply.itemSource.transform.position, 
                ply.CameraForward, 
                1.15f, 
                1.45f, 
                ply.playerIndex);
        WorldServer.IMadeSoundOnServer(in soundData);
    }

    [Command]
    private void IWantToPlayMusicCmd(InstrumentMusic music)
    {
        // For a missing entry, concert pieces are refused with a null response, while other pieces
        // get a new destroyable entry.
        if (!syncedMusics.TryGetValue(music, out SyncedMusic data))
        {
            if (music == InstrumentMusic.ConcertPart1 || music == InstrumentMusic.ConcertPart2)
            {
                ResponseTargetRpc(null);
                return;
            }

            data = new SyncedMusic()
            {
                parts = new List<SyncedMusicPart>(),
                cantBeDestroyed = false,
            };
            
            syncedMusics.Add(music, data);
        }

        // Joining doesn't check for duplicates; the RemoveAll in the stop command clears every
        // entry for the player anyway.
        data.parts.Add(new SyncedMusicPart()
        {
            player = ply,
            instrument = instrumentType,
        });

        // The owner learns the piece as a byte, and every client starts the clip.
        ResponseTargetRpc(new byte?((byte) music));
        ThereIsANewPlayerRpc(music);
    }

    [Command]
    private void IStoppedPlayingMusicCmd(bool playIdle)
    {
        // Becomes true once this player is removed from any entry.
        bool shouldSendResponse = false;
        foreach (KeyValuePair<InstrumentMusic,SyncedMusic> pair in syncedMusics)
        {
            shouldSendResponse |= pair.Value.parts.RemoveAll((a) => a.player == ply) > 0;
            // An emptied destroyable entry is dropped and clients clear its start time. The loop
            // breaks because the dictionary can't be changed while it is being enumerated, so
            // later entries aren't visited in this call.
            if (!pair.Value.cantBeDestroyed && pair.Value.parts.Count == 0)
            {
                ThisMusicIsNoLongerBeingPlayedRpc(pair.Key);
                syncedMusics.Remove(pair.Key);
                break;
            }
        }

        // If the player still appears in any entry, no stop is sent.
        if (syncedMusics.Any(x => x.Value.parts.Any(y => y.player == ply)))
            return;
        
        // The stop goes out when the player was removed somewhere, or when the table is empty.
        if (shouldSendResponse || syncedMusics.Count == 0)
        {
            ResponseTargetRpc(null);
            ThisPlayerNoLongerPlaysRpc(playIdle);
        }
    }

    [TargetRpc]
    private void ResponseTargetRpc(byte? isPlaying)
    {
        // A null answer means the server refused the start or stopped the player; the local toggle
        // is cleared and first-person play crossfades to idle, otherwise to play.
        if (isPlaying != null)
            iKnowThatImPlaying = (InstrumentMusic)isPlaying.Value;
        else
            iKnowThatImPlaying = null;

        if (isPlaying == null)
            toggleClick = false;

        if (isPlaying != null)
            fpsAnims.CrossFadeInFixedTime(HASH_PLAY, 0.2f, 0);
        else
            fpsAnims.CrossFadeInFixedTime(HASH_IDLE, 0.2f, 0);
    }

    [ClientRpc]
    private void ThereIsANewPlayerRpc(InstrumentMusic music)
    {
        anims.PlayInstrumentalAnimation(animationPlay);
        ply.instrumentSource.clip = instrumentClips[(int)music];
        // Concert pieces play non-spatial, and all others play fully 3D.
        ply.instrumentSource.spatialBlend = (music == InstrumentMusic.ConcertPart1 || music == InstrumentMusic.ConcertPart2) ? 0f : 1f;
        ply.instrumentSource.Play();
        
        // The first client-side join of a non-concert piece records the start time, and later
        // joiners reuse it.
        if (InstrumentMusicsClient[(int) music] == null)
            InstrumentMusicsClient[(int) music] = Time.realtimeSinceStartupAsDouble;

        // The time elapsed in the piece: measured from the concert's start times for concert
        // pieces, otherwise from the recorded client start.
        double sync = ((music switch
        {
            InstrumentMusic.ConcertPart1 => Time.realtimeSinceStartupAsDouble - YozgatConcert.ConcertMusic1StartTime,
            InstrumentMusic.ConcertPart2 => Time.realtimeSinceStartupAsDouble - YozgatConcert.ConcertMusic2StartTime,
            _ => Time.realtimeSinceStartupAsDouble - InstrumentMusicsClient[(int)music].Value
        }));
        // Wraps the elapsed time into the clip length, so 25 s into a 10 s clip starts at 5 s; the
        // clamp keeps a negative offset at 0.
        ply.instrumentSource.time = Mathf.Clamp((float)sync % ply.instrumentSource.clip.length, 
            0, ply.instrumentSource.clip.length);
    }

    [ClientRpc]
    private void ThisPlayerNoLongerPlaysRpc(bool playIdle)
    {
        // The third-person pose returns to idle only when asked; Disequip passes false.
        if (playIdle)
            anims.PlayInstrumentalAnimation(animationIdle);
        ply.instrumentSource.Stop();
        ply.instrumentSource.spatialBlend = 1;
    }

    [ClientRpc]
    private void ThisMusicIsNoLongerBeingPlayedRpc(InstrumentMusic music) =>
        InstrumentMusicsClient[(int) music] = null;

    private const int sampleSize = 16;
    /// <summary>
    /// Averages the absolute value of 16 output samples from channel 0, then scales and clamps it;
    /// a mean of 0.1 times 22.5 gives 2.25, inside the 0.1 to 7.56 range.
    /// </summary>
    private float SampleAudio()
    {
        ply.instrumentSource.GetOutputData(samples, 0);
        float sample = 0;
        for (int i = 0; i < sampleSize; i++) 
            sample += Mathf.Abs(samples[i]);
        sample /= sampleSize;
        return Mathf.Clamp(sample * intensityMultiplier, minIntensity, maxIntensity);
    }
}
