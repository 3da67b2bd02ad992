/*
 * Drives a networked story character that rides a cart and guides players through the Yozgat map.
 * On the server, a coroutine runs once per second. It tracks which characters the face can see and
 * tells each player whether they are being waited for. When every targetable player is in view, it
 * advances the story flags, and after enough idle ticks it repeats a reminder dialog. Dialog
 * requests go out from the server as client RPCs. Each instance queues them, and its Start
 * coroutine plays them one batch at a time, suspending the idle face animation meanwhile. Map
 * events call the public handlers, which set story flags, send objective messages and schedule
 * animations or dialogs with TryUtils.InvokeIn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Splines;
using UnityEngine.Video;
using static YozgatThink;
using Random = UnityEngine.Random;

public class YozgatTelerick : Drill, IPreventLoneliness
{
    /// <summary>
    /// Story progress flags. ProgressStory and the event handlers set them, and Think reads them to
    /// choose which reminder dialog to repeat.
    /// </summary>
    [Serializable]
    public class YozgatTelerickStory
    {
        public bool metFirst;
        public bool metAfterMudurEncounter; //we expect eveything to be done at theis time (encountered the mudur)
        public bool waitingForPlayersToBoardElevatorToTrickThem; //discovered we need to trick them
        public bool skipElevatorTrick; //the trick is now completed
        public bool nowGoSeekHeart;
        public bool reachedButDidntPutHeart;
        public bool sayonara; //then we load next map
    }

    /// <summary>
    /// Reports the cart's position, the same point PlayDialogs uses to decide whether the camera is
    /// close enough to show subtitles.
    /// </summary>
    public Vector3 Position => cart.position;
    private static readonly int HASH_FACETEXTURE = Shader.PropertyToID("_Face");
    /// <summary>
    /// PlayTelerickAnimationRpc compares these animator state hashes to choose which sound clip
    /// goes with the crossfade.
    /// </summary>
    private static readonly int HASH_FIRSTAPPEAR = Animator.StringToHash("FirstAppear");
    private static readonly int HASH_READYTOPUSH = Animator.StringToHash("ReadyForPush");
    private static readonly int HASH_CONCERTLOCATION = Animator.StringToHash("ConcertLocation");
    private static readonly int HASH_OFFERASS = Animator.StringToHash("OfferAss");
    private static readonly int HASH_MYASS = Animator.StringToHash("ItsMyAss");

    /// <summary>
    /// Indexed by casting a TelerickFace to byte, so the element order must follow the enum order.
    /// </summary>
    [SerializeField] [LabeledArray(typeof(TelerickFace))]
    private TelerickFaceDetails[] faceDetails;

    /// <summary>
    /// Indexed by casting a TelerickDialogEvents value to byte in GetByEvent, so it needs one entry
    /// per enum value, in enum order.
    /// </summary>
    [SerializeField] [LabeledArray(typeof(TelerickDialogEvents))]
    private TelerickDialogEvent[] dialogs;

    /// <summary>
    /// OnStartServer replaces this with a fresh instance, so the server always starts with every
    /// flag false.
    /// </summary>
    [SerializeField] private YozgatTelerickStory story;

    [Space] [SerializeField] private Animator telerickAnimator;
    [SerializeField] private SubtitleDispenser.Speaker speaker;
    [SerializeField] private MeshRenderer faceMesh;
    [SerializeField] private AudioSource headSource;
    [SerializeField] private Transform faceTransform;
    [SerializeField] private Animator reactorAnimator;
    [SerializeField] private AudioClip reactorFallClip;
    /// <summary>
    /// Stored squared so it can be compared with sqrMagnitude without a square root; the default is
    /// a 24-unit radius.
    /// </summary>
    [SerializeField] private float hearDistanceSQR = 24.0f * 24.0f;
    [SerializeField] private Texture2D[] idleAnimation;
    [SerializeField] private AudioClip telerickReadyClip;
    [SerializeField] private AudioClip telerickTurnClip;
    [SerializeField] private AudioClip telerickConcertClip;
    [Space] [SerializeField] private VideoPlayer retroTvPlayer;
    [SerializeField] private SubtitleDispenser retroTvDispenser;
    [SerializeField] private InteractHoldOnce retroTvInteract;
    [SerializeField] private DelayUnityEvent retroTvDelay;
    [Space] [SerializeField] private float pushStartTime;
    [SerializeField] private float pushEndTime;
    /// <summary>
    /// Number of one-second think ticks before a reminder dialog fires.
    /// </summary>
    [SerializeField] private int thinkWaitToRepeat = 12;
    [SerializeField] private bool everybodyIsHere;
    /// <summary>
    /// Counts push releases. The push handler resets it after a long push or once the PushPlay
    /// dialog has fired.
    /// </summary>
    [SerializeField] private int playedWithPushing;
    /// <summary>
    /// Think increments this on each tick where someone is visible. Queuing a dialog sets it to -30
    /// and finishing playback sets it to 0, so a reminder waits at least thinkWaitToRepeat ticks
    /// after the last speech ends.
    /// </summary>
    [SerializeField] private int dialogRepeatThinker;
    [SerializeField] private bool canPushNow;

    private MaterialPropertyBlock faceBlock;
    /// <summary>
    /// Filled by PlayDialogsOnClient and drained one entry at a time by Start.
    /// </summary>
    private Queue<(Dialogue[] dialogues, string afterEvent)> dialogQueue;
    /// <summary>
    /// Kept outside Idle, so a restarted idle loop continues from the last shown frame instead of
    /// frame zero.
    /// </summary>
    private int idleAnimationIndex;
    private IEnumerator idleRoutine;
    private IEnumerator thinkRoutine;
    [Space] [SerializeField] private float idleFaceAnimationChangeInterval = 0.25f;
    [SerializeField] private float idleResetTime = 0.5f;
    private const float THINK_TIME = 1f;
    /// <summary>
    /// One WaitForSeconds is cached and reused every tick so Think doesn't allocate each second.
    /// </summary>
    private WaitForSeconds waiter;
    private Cooldown pushDialogCooldown;
    /// <summary>
    /// The previous and current sets are swapped every tick; tempSet is scratch space for computing
    /// who arrived and who left.
    /// </summary>
    private HashSet<ITelvivanCharacter> previousVisiblePlayers;
    private HashSet<ITelvivanCharacter> visiblePlayers;
    private HashSet<ITelvivanCharacter> tempSet;

    /// <summary>
    /// Runs on every instance, server and client alike. Each frame it either starts the next queued
    /// dialog batch and waits for it to finish completely, or makes sure the idle face loop is
    /// running. Because it waits, batches never overlap, and the idle loop always restarts from
    /// scratch, with its initial delay, after speech.
    /// </summary>
    private IEnumerator Start()
    {
        dialogQueue = new Queue<(Dialogue[] dialogues, string)>();
        pushDialogCooldown = new Cooldown();
        faceBlock = new MaterialPropertyBlock();

        while (true)
        {
            if (dialogQueue.TryDequeue(out var x))
            {
                // Stopped before speaking so the idle loop cannot overwrite the faces that the
                // dialog sets.
                if (idleRoutine != null)
                {
                    StopCoroutine(idleRoutine);
                    idleRoutine = null;
                }

                yield return StartCoroutine(PlayDialogs(x.dialogues, x.afterEvent));
            }
            else
            {
                if (idleRoutine == null)
                {
                    idleRoutine = Idle();
                    StartCoroutine(idleRoutine);
                }

                yield return null;
            }
        }
    }

    /// <summary>
    /// Waits 4.2 seconds (0.2 × 21) before animating, then steps through idleAnimation at
    /// idleFaceAnimationChangeInterval. The index wraps with modulo, so with four textures it shows
    /// 0, 1, 2, 3, 0 and so on.
    /// </summary>
    private IEnumerator Idle()
    {
        yield return new WaitForSeconds(0.2f * 21);
        while (true)
        {
            SetFace(idleAnimation[idleAnimationIndex]);
            while (idleAnimationIndex < idleAnimation.Length)
            {
                yield return new WaitForSeconds(idleFaceAnimationChangeInterval);
                idleAnimationIndex = (idleAnimationIndex + 1) % idleAnimation.Length;
                SetFace(idleAnimation[idleAnimationIndex]);
            }

            yield return new WaitForSeconds(idleResetTime);
        }
    }

    /// <summary>
    /// Server-only setup. Think, the visibility sets and the story instance exist only on the
    /// server, which is why the story logic and RPC senders run there.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();


        previousVisiblePlayers = new HashSet<ITelvivanCharacter>();
        visiblePlayers = new HashSet<ITelvivanCharacter>();
        tempSet = new HashSet<ITelvivanCharacter>();
        story = new YozgatTelerickStory();
        waiter = new WaitForSeconds(THINK_TIME);
        thinkRoutine = Think();
        StartCoroutine(thinkRoutine);
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Registered only while the client side is active and removed again in OnStopClient.
        GameData.LonelinessPreventers.Add(this);
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        GameData.LonelinessPreventers.Remove(this);
    }

    /// <summary>
    /// Each tick refreshes visibility first. If anyone is visible and everyone targetable is
    /// present, it tries ProgressStory and, on success, clears the waiting UI for all clients.
    /// Otherwise, as long as someone is visible, it counts ticks toward a reminder.
    /// </summary>
    private IEnumerator Think()
    {
        while (true)
        {
            yield return waiter;
            HandleVisiblePlayers();

            // Short-circuit order matters: ProgressStory has side effects and must only run when
            // players are present and everybodyIsHere is true.
            if (visiblePlayers.Count > 0 && everybodyIsHere && ProgressStory())
            {
                NoLongerWaitingForEveryoneRpc();
            }
            else if (visiblePlayers.Count > 0)
            {
                dialogRepeatThinker++;
                // An equality check, so the reminder fires once per reset of the counter rather
                // than on every tick past the threshold.
                if (dialogRepeatThinker == thinkWaitToRepeat)
                {
                    // Checked in priority order, so the elevator reminder wins over the later
                    // stages while its flags hold.
                    if (!story.skipElevatorTrick && story.waitingForPlayersToBoardElevatorToTrickThem)
                    {
                        PlayScriptedDialog("okaygetin");
                    }
                    else if (story.nowGoSeekHeart)
                    {
                        PlayScriptedDialog("stillstanding");
                    }
                    else if (story.reachedButDidntPutHeart)
                    {
                        PlayScriptedDialog("reachconcert");
                    }
                    else if (story.sayonara)
                    {
                        PlayScriptedDialog("sayonara");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sent only to the given player's connection, unlike NoLongerWaitingForEveryoneRpc, which
    /// reaches every client.
    /// </summary>
    [TargetRpc]
    private void WaitingForEveryoneTargetRpc(NetworkConnectionToClient conn)
    {
        InGameUI.Instance.WaitingForOtherPlayersState(true);
    }

    [TargetRpc]
    private void NoLongerWaitingForEveryoneTargetRpc(NetworkConnectionToClient conn)
    {
        InGameUI.Instance.WaitingForOtherPlayersState(false);
    }

    [ClientRpc]
    private void NoLongerWaitingForEveryoneRpc()
    {
        InGameUI.Instance.WaitingForOtherPlayersState(false);
    }

    /// <summary>
    /// Rebuilds the set of characters the face can see, then diffs it against the previous tick.
    /// Players who just came into view are told they are being waited for, and players who left
    /// have that state cleared, but only while HasStoryToProgress holds.
    /// </summary>
    private void HandleVisiblePlayers()
    {
        //swap them
        var tmp = previousVisiblePlayers;
        // Swapping reuses both sets instead of allocating new ones each tick. Swapped first, so
        // the older set is the one refilled and visiblePlayers holds this tick's players afterwards.
        previousVisiblePlayers = visiblePlayers;
        visiblePlayers = tmp;

        // Cleared after the swap because this set still holds the results from two ticks ago.
        visiblePlayers.Clear();
        foreach (var p in EntityUtils.GetCharactersThatCanBeSeen(faceTransform.position, faceTransform.forward, 360,
                     7, -1, false))
        {
            visiblePlayers.Add(p);
        }

        // Current minus previous gives the characters that appeared this tick.
        tempSet.Clear();
        tempSet.UnionWith(visiblePlayers);
        tempSet.ExceptWith(previousVisiblePlayers);
        foreach (var added in tempSet)
        {
            if (added is PlayerController p && HasStoryToProgress())
            {
                WaitingForEveryoneTargetRpc(p.connectionToClient);
            }
        }

        // Previous minus current gives the characters that left this tick.
        tempSet.Clear();
        tempSet.UnionWith(previousVisiblePlayers);
        tempSet.ExceptWith(visiblePlayers);
        foreach (var removed in tempSet)
        {
            if (removed != null && removed is PlayerController p && HasStoryToProgress())
            {
                NoLongerWaitingForEveryoneTargetRpc(p.connectionToClient);
            }
        }


        // True when no targetable player is outside the visible set. With zero targetable players
        // the difference is empty, so this is also true.
        everybodyIsHere = !EntityUtils.TargettablePlayers(x => !x.IsNotTargettable)
            .Except(visiblePlayers).Any();
    }

    /// <summary>
    /// Broadcasts only from an active server; on a client the call silently does nothing.
    /// </summary>
    private void PlayDialogOnServer(TelerickDialogEvents evnt, int dialogIndex)
    {
        if (!NetworkServer.active) return;

        PlayDialogsRpc(evnt, dialogIndex);
    }

    /// <summary>
    /// Mirrors the two conditions of ProgressStory without changing anything, so the waiting UI is
    /// shown only when meeting everyone would actually advance the story.
    /// </summary>
    private bool HasStoryToProgress()
    {
        if (!story.metFirst)
        {
            return true;
        }

        if (!story.metAfterMudurEncounter && story.nowGoSeekHeart && RadioTowerManager.EncounteredMudur)
        {
            //yeah we are!
            //will we let him play with his toys? calm down dude! only if he is really a deano
            foreach (var player in PlayerController.AllPlayers)
            {
                if (player.Inventory.Contains(AllItems.MudurHeart))
                {
                    return true;
                }
            }
        }

        return false;
    }

    [ClientRpc]
    private void PlayDialogsRpc(TelerickDialogEvents evnt, int dialogIndex)
    {
        PlayDialogsOnClient(evnt, dialogIndex);
    }

    /// <summary>
    /// Looks up the play entry and queues either the whole line array or a single line from its
    /// rotating cursor. Nothing is queued when the cursor is exhausted on a non-looping entry.
    /// </summary>
    private void PlayDialogsOnClient(TelerickDialogEvents evnt, int dialogIndex)
    {
        var tdp = GetByEvent(evnt).playEvents[dialogIndex];
        if (tdp.playSeperately)
        {
            var dg = tdp.GetSeperatedDialog();
            if (dg == null) return;
            dialogQueue.Enqueue((new[] { dg }, tdp.afterEvent));
        }
        else
        {
            dialogQueue.Enqueue((tdp.dialogs, tdp.afterEvent));
        }
        dialogRepeatThinker = -30; //okay we had enough of you, moving on!
    }

    /// <summary>
    /// Plays one batch. Each dialogue's delay counts from the start of the batch, so the wait is
    /// the difference from the previous line. For delays 0, 2.5 and 4 it waits 0, 2.5 and then 1.5
    /// seconds.
    /// </summary>
    private IEnumerator PlayDialogs(Dialogue[] dialogs, string afterEvent)
    {
        MapThinkBase.ShutOffRetroTelevision(retroTvPlayer, retroTvDispenser, retroTvInteract, retroTvDelay);

        var prev = 0.0f;
        foreach (var dialog in dialogs)
        {
            yield return new WaitForSeconds(dialog.delay - prev);
            // Faces are looked up through the enum's byte value in faceDetails.
            SetFace(faceDetails[(byte)dialog.face].face);

            headSource.PlayOneShot(dialog.talkClip);

            prev = dialog.delay;
            // Subtitles need the player setting, an enabled subtitle and a camera within
            // hearDistanceSQR of the cart.
            if (SaveSocket.CurrentSave.settings.subtitles && dialog.subtitle.Enabled)
            {
                if (CameraBasics.Current != null &&
                    (CameraBasics.Current.transform.position - cart.position).sqrMagnitude <= hearDistanceSQR)
                {
                    InGameUI.Instance.ShowSubtitle(speaker, dialog.subtitle.Value);
                }
            }
        }

        dialogRepeatThinker = 0;
        if (!string.IsNullOrEmpty(afterEvent))
        {
            // An uppercase first letter marks a method on this component, invoked by name. Any
            // other name is passed on as a map event.
            if (char.IsUpper(afterEvent[0]))
            {
                Invoke(afterEvent, 0);
            }
            else
            {
                MapEvents.Instance.ExecuteMapEvent(afterEvent);
            }
        }
    }


    /// <summary>
    /// A property block sets the texture on this renderer only, without creating or changing a
    /// shared material.
    /// </summary>
    private void SetFace(Texture2D face)
    {
        faceBlock.SetTexture(HASH_FACETEXTURE, face);
        faceMesh.SetPropertyBlock(faceBlock);
    }

    private TelerickDialogEvent GetByEvent(TelerickDialogEvents evnt)
    {
        return dialogs[(byte)evnt];
    }

    [Serializable]
    public class TelerickFaceDetails
    {
        public Texture2D face;
    }

    [Serializable]
    public class TelerickDialogPlay
    {
        public string customName;
        [Range(0, 1)] public float chance;
        public bool playSeperately;
        public bool loop;
        public string afterEvent;
        public Dialogue[] dialogs;

        /// <summary>
        /// Private and not serialized, so the cursor starts at zero at runtime and advances across
        /// calls.
        /// </summary>
        private int lastPlayIndex;

        /// <summary>
        /// Returns lines one per call. With three lines it yields 0, 1, 2, then null, or 0 again if
        /// loop is set.
        /// </summary>
        public Dialogue GetSeperatedDialog()
        {
            if (lastPlayIndex == dialogs.Length)
            {
                if (!loop)
                {
                    return null;
                }

                lastPlayIndex = 0;
            }

            return dialogs[lastPlayIndex++];
        }
    }

    [Serializable]
    public class Dialogue
    {
        /// <summary>
        /// Seconds from the start of the batch, not from the previous line.
        /// </summary>
        public float delay;
        public TelerickFace face;
        public AudioClip talkClip;
        public Optional<LocalizedString> subtitle;
    }


    /// <summary>
    /// Reaching the end of a spline triggers nothing here; the story advances through the event
    /// handlers instead.
    /// </summary>
    protected override IEnumerator _OnSplineEnded(int splineIndex)
    {
        yield break;
    }

    /// <summary>
    /// Counts for every player as long as the cart reference exists.
    /// </summary>
    public bool DoesPreventLonelinessTowards(PlayerController player)
    {
        return cart != null;
    }

    /// <summary>
    /// Linear search for the first entry whose customName matches. An error is logged when none
    /// does.
    /// </summary>
    public void PlayScriptedDialog(string dialogName)
    {
        var arr = GetByEvent(TelerickDialogEvents.Scripted).playEvents;
        for (int i = 0, arrLength = arr.Length; i < arrLength; i++)
        {
            if (arr[i].customName == dialogName)
            {
                PlayScriptedDialog(i);
                return;
            }
        }

        Debug.LogError("bu isimle telerick eventi bulunamadi: " + dialogName);
    }

    public void PlayScriptedDialog(int dialogIndex)
    {
        PlayDialogOnServer(TelerickDialogEvents.Scripted, dialogIndex);
    }

    public override bool CanInteract(PlayerController player)
    {
        // Pushing stays disabled until SetPushableNow's delayed callback sets canPushNow.
        return canPushNow && base.CanInteract(player);
    }

    public void AddPushDialogCooldown()
    {
        pushDialogCooldown.SetCooldown(3.0f);
    }

    /// <summary>
    /// Runs on every client and plays push reactions locally, without going through the server. It
    /// is skipped near the end of the spline and throttled by a 3.2-second cooldown, so quick
    /// toggles are ignored. Only the first pusher (amount 1) or the last release (amount 0)
    /// triggers a reaction. Example: push 2 s and release gives count 1 and PushStop; push 1 s and
    /// release again gives count 2, PushPlay, and the count resets.
    /// </summary>
    [ClientRpc]
    protected override void OnInteractionPlayerAmountChangeRpc(int amount)
    {
        base.OnInteractionPlayerAmountChangeRpc(amount);
        if (splinePosition > 0.9f)
        {
            //dont
            return;
        }

        if (pushDialogCooldown.InCooldown()) return;
        pushDialogCooldown.SetCooldown(3.2f);

        if (amount == 0)
        {
            //playerreleased
            playedWithPushing++;
            pushEndTime = Time.time;
            // A push longer than six seconds counts as real pushing, so the tally of short pushes
            // starts over.
            if (pushEndTime - pushStartTime > 6.0f)
            {
                playedWithPushing = 0;
            }

            if (playedWithPushing >= 2 && pushEndTime - pushStartTime < 6.0f)
            {
                //played with me :(
                playedWithPushing = 0;
                PlayDialogsOnClient(TelerickDialogEvents.PushPlay, 0);
                return;
            }

            PlayDialogsOnClient(TelerickDialogEvents.PushStop, 0);
        }
        else if (amount == 1)
        {
            //started to push
            pushStartTime = Time.time;
            PlayDialogsOnClient(TelerickDialogEvents.PushStart, 0);
        }
    }

    /// <summary>
    /// Returns true only when it changed the story. The first call handles the first meeting. Once
    /// the heart-seeking stage is reached and the encounter has happened, a player carrying the
    /// heart triggers the return dialog and closes that stage.
    /// </summary>
    private bool ProgressStory()
    {
        if (!story.metFirst)
        {
            PlayTelerickAnimationRpc(HASH_FIRSTAPPEAR);
            NetworkServer.SendToReady(new ObjectiveMessage
            {
                complete = true,
                objectiveName = ("yozgat_" + "bighouse"),
            });
            NetworkServer.SendToReady(new ObjectiveMessage
            {
                complete = false,
                objectiveName = ("yozgat_" + "listen"),
            });

            // Set immediately rather than inside the delayed callback, so the next tick cannot
            // start the first meeting again.
            story.metFirst = true;
            //speedrun support
            TryUtils.InvokeIn(this, 3.0f, delegate
            {
                string end = "firstmeet";
                foreach (var player in PlayerController.AllPlayers)
                {
                    if (player.Inventory.Contains(AllItems.MudurHeart))
                    {
                        end = "firstmeet_speedrun";
                        story.skipElevatorTrick = true;
                        NetworkServer.SendToReady(new ObjectiveMessage
                        {
                            complete = true,
                            objectiveName = ("yozgat_" + "returntotelerick"),
                        });
                        break;
                    }
                }

                // Both requests are queued in order, so the shared lines always play before the
                // variant.
                PlayScriptedDialog("firstmeet_shared");
                PlayScriptedDialog(end);
            });
            return true;
        }

        if (!story.metAfterMudurEncounter && story.nowGoSeekHeart && RadioTowerManager.EncounteredMudur)
        {
            //yeah we are!
            //will we let him play with his toys? calm down dude! only if he is really a deano
            foreach (var player in PlayerController.AllPlayers)
            {
                if (player.Inventory.Contains(AllItems.MudurHeart))
                {
                    NetworkServer.SendToReady(new ObjectiveMessage
                    {
                        complete = true,
                        objectiveName = ("yozgat_" + "returntotelerick"),
                    });
                    PlayScriptedDialog("foundheart");
                    story.metAfterMudurEncounter = true;
                    story.nowGoSeekHeart = false;
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Server-only. Unless the trick is skipped, it notifies active skinwalkers and enters the
    /// waiting-to-trick stage; otherwise it issues the final elevator objective.
    /// </summary>
    public void OnElevatorTriggerActivated()
    {
        if (!NetworkServer.active) return;
        if (!story.skipElevatorTrick)
        {
            foreach (var skinwalker in MapThinkBase.activeSkinwalkers)
            {
                skinwalker.OnGameIsGonnaEnd();
            }

            story.waitingForPlayersToBoardElevatorToTrickThem = true;
            NetworkServer.SendToReady(new ObjectiveMessage
            {
                complete = false,
                objectiveName = ("yozgat_" + "elevator_tricked"),
            });
        }
        else
        {
            //speedrun
            NetworkServer.SendToReady(new ObjectiveMessage
            {
                complete = false,
                objectiveName = ("yozgat_" + "elevator_final"),
            });
        }
    }

    /// <summary>
    /// Server-only. The first boarding completes the trick and turns the elevator collider on.
    /// After 13.5 seconds it turns the collider off, starts heart seeking and plays the tricked
    /// dialog. If the trick was already skipped, it calls YT.WinRpc instead.
    /// </summary>
    public void OnEverybodyBoardedElevator()
    {
        if (!NetworkServer.active) return;
        if (!story.skipElevatorTrick)
        {
            story.skipElevatorTrick = true;
            story.waitingForPlayersToBoardElevatorToTrickThem = false;
            NetworkServer.SendToReady(new ObjectiveMessage
            {
                complete = true,
                objectiveName = ("yozgat_" + "elevator_tricked"),
            });
            MapEvents.Instance.ExecuteMapEventOnServer("yozgat_specific_elevator_collider_on");

            TryUtils.InvokeIn(this, 13.5f, delegate
            {
                //telerick will wait for them for 13.5 sec at elevator
                story.nowGoSeekHeart = true;
                MapEvents.Instance.ExecuteMapEventOnServer("yozgat_specific_elevator_collider_off");
                PlayScriptedDialog("tricked");
            });
        }
        else
        {
            //speedrun
            YT.WinRpc();
        }
    }

    public void SetConcertAPath()
    {
        if (!NetworkServer.active) return;
        // Delayed 3.8 seconds before the ready animation and its dialog play.
        TryUtils.InvokeIn(this, 3.8f, delegate
        {
            PlayTelerickAnimationRpc(HASH_READYTOPUSH);
            PlayScriptedDialog("goconcert");
        });
    }

    /// <summary>
    /// Not limited to the server: the objective and canPushNow change on whichever instance calls
    /// this.
    /// </summary>
    public void SetPushableNow()
    {
        TryUtils.InvokeIn(this, 3f, delegate
        {
            //telerick is at its last spline, so activates pushing over it
            StaticInstance<ObjectiveManager>.Instance.ActivateObjective("yozgat_" + "pushtelerick");
            canPushNow = true;
        });
    }

    /// <summary>
    /// Server-only. Completes the push objective, enters the reached-concert stage and queues its
    /// dialog one second later.
    /// </summary>
    public void OnReachedConcertZone()
    {
        if (!NetworkServer.active) return;
        PlayTelerickAnimationRpc(HASH_CONCERTLOCATION);
        NetworkServer.SendToReady(new ObjectiveMessage
        {
            complete = true,
            objectiveName = ("yozgat_" + "pushtelerick"),
        });
        story.reachedButDidntPutHeart = true;
        YT.NoEnemiesPastThisPoint();


        TryUtils.InvokeIn(this, 1f, delegate { PlayScriptedDialog("reachconcert"); });
    }

    /// <summary>
    /// The objective and start trigger are activated on every caller before the server check; the
    /// animation, dialog and flag changes happen on the server only.
    /// </summary>
    public void OnHeartPlugged()
    {
        //all the players have plugged it in, lets go!
        StaticInstance<ObjectiveManager>.Instance.ActivateObjective("yozgat_" + "concert");
        ConcertManager.startTrigger.SetActive(true);
        if (!NetworkServer.active) return;

        TryUtils.InvokeIn(this, 2.00f, delegate { PlayTelerickAnimationRpc(HASH_MYASS); });
        TryUtils.InvokeIn(this, 1f, delegate { PlayScriptedDialog("plugheart"); });
        story.reachedButDidntPutHeart = false;
        story.nowGoSeekHeart = false;
        story.skipElevatorTrick = true;
    }

    /// <summary>
    /// The reactor fall and heart spawn are scheduled on every caller, 7.5 seconds plus about 1.08
    /// seconds (13/12). The server plays the offer animation at 6 seconds and the next one at 12
    /// seconds.
    /// </summary>
    public void OnConcertEnded()
    {
        TryUtils.InvokeIn(this, 7.5f, delegate
        {
            reactorAnimator.CrossFadeInFixedTime(InGameUI.HASH_ANIM_OUT, 0.2f);
            AudioPooling.UseVfx().PlaySound(reactorAnimator.transform.position, reactorFallClip, 1, 1, 24f);
            TryUtils.InvokeIn(this, 1.0f / 12 * 13, delegate { ConcertManager.SpawnHeart(); });
        });

        if (!NetworkServer.active) return;
        TryUtils.InvokeIn(this, 6f, delegate
        {
            PlayTelerickAnimationRpc(HASH_OFFERASS);
            TryUtils.InvokeIn(this, 6f, delegate { PlayTelerickAnimationRpc(HASH_MYASS); });
        });
        PlayScriptedDialog("concertend");
        story.sayonara = true;
    }

    /// <summary>
    /// Plays the clip that belongs to the state, if any, then crossfades into it over 0.2 seconds.
    /// </summary>
    [ClientRpc]
    private void PlayTelerickAnimationRpc(int hash)
    {
        if (hash == HASH_CONCERTLOCATION)
        {
            headSource.PlayOneShot(telerickConcertClip);
        }
        else if (hash == HASH_READYTOPUSH)
        {
            headSource.PlayOneShot(telerickReadyClip);
        }
        else if (hash == HASH_FIRSTAPPEAR || hash == HASH_OFFERASS || hash == HASH_MYASS)
        {
            headSource.PlayOneShot(telerickTurnClip);
        }

        telerickAnimator.CrossFadeInFixedTime(hash, 0.2f);
        
    }

    /// <summary>
    /// Byte-backed, so the values 0 to 7 index faceDetails.
    /// </summary>
    public enum TelerickFace : byte
    {
        Neutral,
        Angry,
        Happy,
        Sad,
        Confusion,
        Envy,
        Proud,
        Blink,
    }

    public class ThoughtsAboutCharacter
    {
        public float happiness;
        public float disgust;
        public float angriness;
        public float impatience;
        public float lastStartedSeenTime, lastStoppedSeenTime;
    }

    [Serializable]
    public struct TelerickDialogEvent
    {
        [Range(0, 1)] public float generalChance;

        public TelerickDialogPlay[] playEvents;
    }

    /// <summary>
    /// Byte-backed, so the values 0 to 3 index the dialogs array through GetByEvent.
    /// </summary>
    public enum TelerickDialogEvents : byte
    {
        Scripted,
        PushStart,
        PushStop,
        PushPlay
    }
}
