/*
 * Tests for the puzzle pieces: keypads, the all and any connectors, the puzzle door, hit targets,
 * the turnstile, the card reader, the push crate, the input listener and the animation player.
 * Each helper builds its component on an inactive GameObject, sets private fields by name through
 * Set, and only then activates it, so the component's startup code sees the wired fields.
 * Connectors and doors are wired before InteractableWorld.StartServer is called, and each test
 * then drives the pieces through AddInput, Activate, Interact or simulated time and checks what
 * they show, where they move and how often they fire.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J28_PuzzleLogicTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this constructor gives each test a fresh
        /// world.
        /// </summary>
        public J28_PuzzleLogicTests() => TestWorld.Fresh();

        /// <summary>
        /// The generic type lets the same wiring build a plain Keypad or a ColoredKeypad. The
        /// display is a TMP_Text on a child named "Display", and the renderer and audio source sit
        /// on the keypad object itself.
        /// </summary>
        static T Pad<T>(string combo) where T : Keypad
        {
            var go = new GameObject("Keypad");
            go.SetActive(false);
            var pad = go.AddComponent<T>();
            pad.Set("keypadCombo", combo).Set("panelMesh", go.AddComponent<MeshRenderer>())
                .Set("keypadDisplayText", go.Child<TMP_Text>("Display")).Set("audioSource", go.AddComponent<AudioSource>());
            go.SetActive(true);
            return pad;
        }

        /// <summary>
        /// Reads the text straight from the keypad's private display field, which is what the
        /// player would see.
        /// </summary>
        static string Display(Keypad pad) => ((TMP_Text)pad.Get("keypadDisplayText")).text;

        /// <summary>
        /// Sends each character as its own input and then "enter". For example, Type(pad, "13")
        /// sends "1", "3", "enter".
        /// </summary>
        static void Type(Keypad pad, string keys)
        {
            foreach (char c in keys)
            {
                pad.AddInput(c.ToString());
            }
            pad.AddInput("enter");
        }

        /// <summary>
        /// Returns the Animator with the door so tests can read its state. opensOnce chooses
        /// between toggling and staying open, as the theory below checks.
        /// </summary>
        static (PuzzleDoor door, Animator anim) Door(bool opensOnce)
        {
            var go = InteractableWorld.Net("Door");
            go.SetActive(false);
            var door = go.AddComponent<PuzzleDoor>();
            var anim = go.AddComponent<Animator>();
            door.Set("anim", anim).Set("opensOnce", opensOnce);
            return (door, anim);
        }

        /// <summary>
        /// Each keypad becomes an IActivator reference and the door the single IActivatable.
        /// TConnector picks the rule that joins them: PuzzleConnector or PuzzleConnectorAny.
        /// </summary>
        static void Connect<TConnector>(PuzzleDoor door, params Keypad[] pads) where TConnector : MonoBehaviour
        {
            var go = new GameObject("Connector");
            go.SetActive(false);
            go.AddComponent<TConnector>().Set("activators", pads.Select(InteractableWorld.Ref<IActivator>).ToArray())
                .Set("activatables", new[] { InteractableWorld.Ref<IActivatable>(door) });
            go.SetActive(true);
        }

        /// <summary>
        /// Only base layer 0 is checked, and the door counts as open when that layer's current
        /// state is named "Open".
        /// </summary>
        static bool Opened(Animator anim) => anim.GetCurrentAnimatorStateInfo(0).IsName("Open");

        [Fact]
        public void J28_Keypads_GrantAccess_ConnectorOpensTheDoor_OnlyWhenAllAreActive()
        {
            // opensOnce is false here, but only the first opening is checked.
            var (door, anim) = Door(false);
            Keypad digits = Pad<Keypad>("1234");
            Keypad colours = Pad<ColoredKeypad>("rgby");
            Connect<PuzzleConnector>(door, digits, colours);
            // The server starts only after the pads, door and connector are all wired.
            InteractableWorld.StartServer();

            Type(digits, "1234");
            Assert.Equal("Granted", Display(digits));
            Assert.True(digits.IsActivated);
            // One granted keypad out of two is not enough for PuzzleConnector, so the door stays
            // shut.
            Assert.False(Opened(anim));

            colours.AddInput("r");
            colours.AddInput("g");
            // For the four-key combo "rgby", two entries show as two coloured squares and the two
            // remaining slots as dots.
            Assert.Equal("<color=white>[<color=red>■</color><color=green>■</color>●●]</color>", Display(colours));
            colours.AddInput("b");
            colours.AddInput("y");
            colours.AddInput("enter");
            // The second keypad is granted, both activators are now active, and the connector
            // opens the door.
            Assert.True(Opened(anim));
        }

        [Fact]
        public void J28_Keypad_Denied_IgnoresInputWhileShown_ThenResets_GrantLocks()
        {
            Keypad pad = Pad<Keypad>("12");
            int activations = 0;
            pad.OnActivate += () => activations++;
            // "13" against the combo "12" is refused.
            Type(pad, "13");
            Assert.Equal("Denied", Display(pad));
            // Input while "Denied" is shown is dropped and does not change the display.
            pad.AddInput("1");
            Assert.Equal("Denied", Display(pad));
            // Just over a second later the message clears to an empty display, and no activation
            // has fired.
            Driver.RunFor(1.1f);
            Assert.Equal("", Display(pad));
            Assert.Equal(0, activations);

            // This time the combo is correct.
            Type(pad, "12");
            // Unlike "Denied", "Granted" is still shown after the same wait, and the later "9" is
            // ignored, so a granted keypad stays locked and fires once.
            Driver.RunFor(1.1f);
            pad.AddInput("9");
            Assert.Equal("Granted", Display(pad));
            Assert.Equal(1, activations);
        }

        [Theory]
        [InlineData(false, "Close")]
        [InlineData(true, "Open")]
        public void J28_PuzzleDoor_TogglesOrStaysOpen_WithAnyConnector(bool opensOnce, string second)
        {
            // With opensOnce false the second Activate closes the door. With true it stays "Open".
            var (door, anim) = Door(opensOnce);
            Keypad a = Pad<Keypad>("1"), b = Pad<Keypad>("2");
            Connect<PuzzleConnectorAny>(door, a, b);
            InteractableWorld.StartServer();
            // Only b is solved, which is enough for PuzzleConnectorAny.
            Type(b, "2");
            Assert.True(Opened(anim));
            // A direct Activate stands in for a second trigger of the door.
            door.Activate();
            Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName(second));
        }

        [Fact]
        public void J28_ActivateByHit_AcceptsOnlyItsDamageTypes_IgnoresHitsWhileActive_ThenRearms()
        {
            var go = InteractableWorld.Net("Target");
            var target = go.AddComponent<ActivateByHit>();
            // Only boxing hits are accepted, and deactivateIn re-arms the target one second after
            // it activates.
            target.Set("acceptedDamageTypes", new[] { DamageType.Boxing });
            target.deactivateIn = new Optional<float>(1f);
            int activations = 0;
            target.OnActivate += () => activations++;
            InteractableWorld.StartServer();

            // An explosion is not an accepted damage type, so the hit is refused and returns
            // false.
            Assert.False(target.ExplotanoOnServer(Vector3.zero, 1f));
            target.OnBoxedOnServer(Vector3.zero, Vector3.forward, 1f);
            // The second punch lands while the target is active and is ignored, so the count stays
            // at one.
            target.OnBoxedOnServer(Vector3.zero, Vector3.forward, 1f);
            Assert.True(target.IsActivated);
            Assert.Equal(1, activations);
            // After 1.1 s, past the one-second deactivateIn, the target is inactive again.
            Driver.RunFor(1.1f);
            Assert.False(target.IsActivated);
        }

        [Fact]
        public void J28_Tourniquet_OpensOnCard_ReclosesTurningTheRotor()
        {
            var go = InteractableWorld.Net("Turnstile");
            go.SetActive(false);
            var gate = go.AddComponent<Tourniquet>();
            var card = go.Child<InteractWithCorrectItem>("Card");
            var trigger = go.Child<ClientsideTrigger>("Pass");
            var barrier = go.Child("Barrier");
            var rotor = go.Child("Rotor").transform;
            // A linear 0-to-1 curve makes the rotor's turn progress evenly, and startActive starts
            // the gate in its active state.
            gate.Set("cardInsert", card).Set("barrier", barrier).Set("trigger", trigger).Set("rotator", rotor)
                .Set("lcdScreen", go.AddComponent<MeshRenderer>()).Set("startActive", true)
                .Set("rotationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            InteractableWorld.Sounds();
            InteractableWorld.StartServer();

            // Opening lifts the barrier and enables the pass trigger.
            gate.Activate();
            Assert.False(barrier.activeSelf);
            Assert.True(trigger.gameObject.activeSelf);
            // Reclosing brings the barrier back, turns the trigger off and turns the rotor within
            // 0.6 s.
            gate.Reclose();
            Driver.RunFor(0.6f);
            Assert.True(barrier.activeSelf);
            Assert.False(trigger.gameObject.activeSelf);
            // eulerAngles.z is reported in the range 0 to 360, so a -120° turn reads as 240, and
            // subtracting 360 gives -120, checked to one decimal place.
            Assert.Equal(-120f, rotor.eulerAngles.z - 360f, 1);
        }

        [Fact]
        public void J28_CardReader_ASwipeWhileAlreadyOpen_StillLiftsTheSwipersInventoryLock()
        {
            PlayerController me = TestWorld.Host().Local;
            var go = InteractableWorld.Net("Reader");
            go.SetActive(false);
            // spendItem is false, so the card stays in the inventory after a swipe.
            var reader = go.AddComponent<InteractWithCorrectItem>().Set("requiredItem", AllItems.IDCard).Set("spendItem", false)
                .Set("OnActivation", new UnityEngine.Events.UnityEvent()).Set("OnActivationOnOnlyActivator", new UnityEngine.Events.UnityEvent());
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            // Puts the ID card in slot 0. The two frames that follow let the inventory change
            // settle before interacting.
            me.Inventory.SetItem(0, (byte)AllItems.IDCard, 0);
            Driver.Step(2);

            reader.Interact(me);
            Assert.True(reader.IsActivated);
            // The reader is already activated, yet the second swipe must still leave the swiper's
            // inventory unlocked.
            reader.Interact(me);
            Assert.False(me.Interaction.IsInventoryLocked);
        }

        [Fact]
        public void J28_PushPuzzle_MovesAlongItsSplineAtSpeedTimesPushersPerPlayer_ActivatesAtTheEnd()
        {
            HostedGame game = TestWorld.Host();
            // A second player joins, so one pusher out of two players pushes at half speed.
            game.Join(7, "Second");
            var go = InteractableWorld.Net("Crate");
            go.SetActive(false);
            var path = new GameObject("Path").AddComponent<UnityEngine.Splines.SplineContainer>();
            path.Spline = new UnityEngine.Splines.Spline(new[] { new UnityEngine.Splines.BezierKnot(new Vector3(0f, 0f, 0f)), new UnityEngine.Splines.BezierKnot(new Vector3(0f, 0f, 10f)) });
            path.transform.position = new Vector3(10f, 0f, 0f); // the path is laid out away from the origin
            var crate = go.AddComponent<PushPuzzle>().Set("splineContainer", path).Set("moveSpeed", 0.5f);
            int activations = 0;
            crate.OnActivate += () => activations++;
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            // On spawn the crate is placed at the spline start, which is local (0,0,0) plus the
            // container's x offset of 10.
            Assert.Equal(10f, go.transform.position.x, 3);
            Assert.Equal(0f, go.transform.position.z, 3);

            ((IInteractable)crate).LookUpdate(default, true, true, default);
            Driver.RunFor(1f);
            Assert.Equal(10f, go.transform.position.x, 3);
            Assert.Equal(2.5f, go.transform.position.z, 0); // one of two players: 0.25 of the path per second
            Assert.False(crate.IsActivated);
            // In 4.5 s at a quarter of the path per second, the crate passes the full 10-unit path
            // (4 s needed) and stops at the end.
            Driver.RunFor(3.5f);
            Assert.True(crate.IsActivated);
            Assert.Equal(1, activations);
            Assert.Equal(10f, go.transform.position.z, 1);
            // A finished crate offers no more interaction.
            Assert.False(crate.CanInteract(game.Local));
        }

        [Fact]
        public void J28_InputListener_ActivatesWhenTheLastActionsOfThePlayerInsideMatch()
        {
            PlayerController me = TestWorld.Host().Local;
            var go = InteractableWorld.Net("Listener");
            go.SetActive(false);
            var listener = go.AddComponent<PlayerInputListener>().Set("requiredActions", new[]
            {
                PlayerInputListener.PlayerActions.WalkLeft, PlayerInputListener.PlayerActions.WalkRight, PlayerInputListener.PlayerActions.WalkForward,
            });
            int activations = 0;
            listener.OnActivate += () => activations++;
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            // Sets an input axis and then steps two frames, so the change reaches the listener
            // before the next check.
            void Axis(string axis, float value)
            {
                Driver.SetAxis(axis, value);
                Driver.Step(2);
            }

            Axis("HorizontalMovement", -1f); // outside: not heard
            Axis("HorizontalMovement", 0f);
            // Entering the trigger with the player's CharacterController makes the listener start
            // hearing that player's actions.
            Driver.Send(go, "OnTriggerEnter", me.GetComponent<CharacterController>());
            Axis("HorizontalMovement", 1f);
            Axis("VerticalMovement", 1f);
            Assert.False(listener.IsActivated); // right, forward
            Axis("HorizontalMovement", -1f);
            Axis("HorizontalMovement", 1f);
            // Releasing vertical movement adds no action. It lets the next forward press count
            // again.
            Axis("VerticalMovement", 0f);
            Assert.False(listener.IsActivated); // forward, left, right
            Axis("VerticalMovement", 1f);
            Assert.True(listener.IsActivated); // left, right, forward

            // a guest moving on inside keeps sending actions: it stays activated and fires once
            listener.Call("AppendActionCmd", PlayerInputListener.PlayerActions.WalkLeft);
            Assert.True(listener.IsActivated);
            // These commands are called directly, as a guest's client would send them.
            listener.Call("AppendActionCmd", PlayerInputListener.PlayerActions.WalkRight);
            listener.Call("AppendActionCmd", PlayerInputListener.PlayerActions.WalkForward);
            Assert.Equal(1, activations);
        }

        [Fact]
        public void J28_AnimationPlayer_RunsItsAnimatorsOneByOneWithTheDelay_OnTheServersWord()
        {
            var go = InteractableWorld.Net("Animations");
            go.SetActive(false);
            var anims = new[] { go.Child<Animator>("A"), go.Child<Animator>("B") };
            // Both animators start disabled, so being enabled marks that an animation has started.
            anims[0].enabled = anims[1].enabled = false;
            var player = go.AddComponent<PuzzleAnimationPlayer>().Set("anims", anims).Set("delay", 0.5f);
            // The events are assigned here because a component added in code starts without
            // serialized instances.
            player.OnAnimationStarted = new UnityEngine.Events.UnityEvent();
            player.OnPerAnimationFinished = new UnityEngine.Events.UnityEvent();
            player.OnAnimationEnded = new UnityEngine.Events.UnityEvent();
            int finished = 0;
            player.OnPerAnimationFinished.AddListener(() => finished++);
            go.SetActive(true);
            // Before the server starts, Activate does nothing.
            player.Activate();
            Assert.False(anims[0].enabled); // not a server yet
            InteractableWorld.StartServer();

            player.Activate();
            // One frame on the server enables the first animator, and the second waits for the 0.5
            // s delay.
            Driver.Step();
            Assert.True(anims[0].enabled);
            Assert.False(anims[1].enabled);
            // 0.55 s is just past the delay: the first animation counts as finished and the second
            // has started, but the whole sequence has not ended.
            Driver.RunFor(0.55f);
            Assert.True(anims[1].enabled);
            Assert.Equal(1, finished);
            Assert.False(player.AnimationEnded);
            // Another 0.5 s finishes the second animation, which raises the per-animation count to
            // two and ends the sequence.
            Driver.RunFor(0.5f);
            Assert.Equal(2, finished);
            Assert.True(player.AnimationEnded);
        }
    }
}
