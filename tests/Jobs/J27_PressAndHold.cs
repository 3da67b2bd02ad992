/*
 * Tests the interactable components InteractOnce, InteractHoldOnce, HoldUpdateInteractable,
 * InteractWithCorrectItem and InteractEverybody. Spawn adds the component to an inactive networked
 * object, runs the setup delegate, then activates the object and spawns it on the server. Set
 * writes private fields during that setup. Look calls LookUpdate with the interact flag given, and
 * the tests step frames with Driver between calls.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J27_PressAndHoldTests
    {
        readonly HostedGame game;
        readonly PlayerController me;

        public J27_PressAndHoldTests()
        {
            TestWorld.Fresh();
            game = TestWorld.Host();
            me = game.Local;
        }

        static T Spawn<T>(System.Action<T> setup = null) where T : Component
        {
            var go = InteractableWorld.Net(typeof(T).Name);
            // Kept inactive so Unity runs Awake and OnEnable only after setup has written the
            // fields.
            go.SetActive(false);
            T c = go.AddComponent<T>();
            setup?.Invoke(c);
            go.SetActive(true);
            Mirror.NetworkServer.Spawn(go);
            return c;
        }

        /// What PlayerInteraction does each frame while the player looks at it with interact held or not.
        static void Look(IInteractable target, bool interact) => target.LookUpdate(new PlayerInput { interact = interact }, interact, false, default);

        [Fact]
        public void J27_InteractOnce_RunsAtOnce_ActivatesAfterDelay_OnlyOnce()
        {
            int immediate = 0, activated = 0;
            // finishDelay is 1 s, and doImmediately gets a new event so the test can count its
            // calls.
            var once = Spawn<InteractOnce>(c => c.Set("finishDelay", 1f).doImmediately = new UnityEvent());
            once.doImmediately.AddListener(() => immediate++);
            once.OnActivate += () => activated++;

            Assert.True(once.CanInteract(me));
            once.Interact(me);
            Assert.Equal(1, immediate);
            // After the first Interact, CanInteract is false, and a second Interact fires neither
            // event again.
            Assert.False(once.CanInteract(me));
            once.Interact(me);
            Driver.RunFor(0.9f);
            // At 0.9 s it is not yet activated; by 1.1 s it is.
            Assert.False(once.IsActivated);
            Driver.RunFor(0.2f);
            Assert.True(once.IsActivated);
            Assert.Equal((1, 1), (immediate, activated));
        }

        [Fact]
        public void J27_InteractHoldOnce_FiresAfterHoldFor_WithInterruption_AndSlowsTheHolder()
        {
            int interrupted = 0;
            var hold = Spawn<InteractHoldOnce>(c =>
            {
                // One interruption at 0.5 s into the hold, counted through its server event.
                var cut = new InteractInterruption { interruptAtSecond = 0.5f, DoOnServer = new UnityEvent() };
                cut.DoOnServer.AddListener(() => interrupted++);
                c.Set("holdFor", 1f).Set("interruptions", new[] { cut });
            });
            hold.OnStartedLooking(me);
            Look(hold, true);
            // Holding adds the component to the player's slowers; letting go removes it.
            Assert.Contains(hold, me.Slowers);
            Driver.RunFor(0.6f);
            // At 0.6 s the interruption has fired once and the 1 s hold is not complete.
            Assert.Equal(1, interrupted);
            Assert.False(hold.IsActivated);
            Driver.RunFor(0.5f);
            Assert.True(hold.IsActivated);
            Look(hold, false);
            Assert.DoesNotContain(hold, me.Slowers);
        }

        [Fact]
        public void J27_InteractHoldOnce_LookingAwayCountsAsRelease()
        {
            var hold = Spawn<InteractHoldOnce>(c => c.Set("holdFor", 1f));
            hold.OnStartedLooking(me);
            Look(hold, true);
            Driver.RunFor(0.5f);
            // Looking away after 0.5 s ends the hold; another full second does not complete it.
            hold.OnStoppedLooking();
            Driver.RunFor(1f);
            Assert.False(hold.IsActivated);
        }

        [Theory]
        [InlineData(false, 0.2f, 0.2f)]
        [InlineData(true, 0.6f, 0.4f)]
        public void J27_HoldUpdateInteractable_MovesValue_ClampedOrPingPong(bool pingPong, float holdSeconds, float expected)
        {
            var slider = Spawn<HoldUpdateInteractable>(c =>
            {
                c.Set("maxValue", 0.5f).Set("moveSpeed", 1f).Set("pingPong", pingPong);
                c.OnValueChanged = new UnityEvent<float>();
            });
            float shown = -1f;
            slider.OnValueChanged.AddListener(v => shown = v);
            Look(slider, true);
            Driver.RunFor(holdSeconds - 0.05f);
            Look(slider, false);
            Assert.Equal(expected, slider.Value, 2);
            // The listener received the final value.
            Assert.Equal(slider.Value, shown);
            Driver.RunFor(0.5f);
            // After release, the value stays where it stopped.
            Assert.Equal(expected, slider.Value, 2);
        }

        [Fact]
        public void J27_InteractWithCorrectItem_ActivatesWithTheItemFromTheFront_AndSpendsIt()
        {
            var lockObj = Spawn<InteractWithCorrectItem>(c => c.Set("requiredItem", AllItems.IDCard));
            lockObj.OnActivation = new UnityEvent();
            lockObj.OnActivationOnOnlyActivator = new UnityEvent();
            // One unit in front of the player it refuses while facing forward, and accepts once it
            // is turned to face back toward the player.
            lockObj.transform.position = me.Position + Vector3.forward;
            Assert.False(lockObj.CanInteract(me));
            lockObj.transform.rotation = Quaternion.LookRotation(Vector3.back);
            Assert.True(lockObj.CanInteract(me));

            // With nothing held, Interact does not activate it.
            lockObj.Interact(me);
            Assert.False(lockObj.IsActivated);
            // A flashlight is the wrong item.
            me.Inventory.AddItem((byte)AllItems.Flashlight);
            Driver.Step(2);
            lockObj.Interact(me);
            Assert.False(lockObj.IsActivated);
            me.Inventory.SetItem(0, (byte)AllItems.IDCard, 0);
            Driver.Step(2);
            lockObj.Interact(me);
            Assert.True(lockObj.IsActivated);
            // With the ID card in slot 0 it activates, and the card is removed from the slot.
            Assert.False(me.Inventory.GetSlot(0).HasItem());
        }

        [Fact]
        public void J27_InteractEverybody_ActivatesWhenEveryTargettablePlayerJoined_SmallPlayersRefused()
        {
            int activated = 0;
            var all = Spawn<InteractEverybody>();
            all.OnActivate += () => activated++;
            // A small player may not interact.
            me.data.isSmall = true;
            Assert.False(all.CanInteract(me));
            me.data.isSmall = false;
            Assert.True(all.CanInteract(me));
            // With only the local player present, one Interact fires OnActivate once, and
            // IsActivated reads false afterwards.
            all.Interact(me);
            Assert.Equal(1, activated);
            Assert.False(all.IsActivated);
        }

        [Fact]
        public void J27_InteractEverybody_ActivatesWhenTheOnlyPlayerNotJoinedDies()
        {
            PlayerController bob = game.Join(2, "Bob");
            PlayerController carol = game.Join(3, "Carol");
            TestWorld.OnMap();
            int activated = 0;
            var all = Spawn<InteractEverybody>();
            all.OnActivate += () => activated++;
            all.Interact(me);
            // Bob joins through the command sent with his connection; Carol has not joined, so
            // nothing fires yet.
            all.Call("IInteractedCmd", bob.connectionToClient);
            Assert.Equal(0, activated);
            // Carol's death leaves only players who have joined alive, and OnActivate fires once.
            Assert.True(carol.TakeDamageOnServer(new DamageContext { damage = 500, backroomsDeMultiplier = 1 }));
            Assert.True(carol.IsDead);
            Assert.Equal(1, activated);
        }
    }
}
