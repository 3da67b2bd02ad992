/*
 * Drives the local player through simulated input frames to check hotbar scrolling and number-key
 * selection, dropping the held item, and which interactable receives the Interact button. Each
 * test builds a playing world with PlayerWorld.Play. It then feeds Driver presses, holds and axis
 * values and advances frames with Step or RunFor before asserting on PlayerInteraction and the
 * inventory. Every assertion therefore follows at least one stepped frame after its input.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J13_LookAndInteractTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this reset runs before each case.
        /// </summary>
        public J13_LookAndInteractTests()
        {
            TestWorld.Fresh();
        }

        /// <summary>
        /// Stub interactable that accepts any player, has no look behaviour and counts Interact
        /// calls in pressed, so a test can see which candidate the interaction system chose.
        /// </summary>
        class Button : IInteractable
        {
            public int pressed;
            public Vector3? ShowAt => null;
            public bool CanInteract(PlayerController player) => true;
            public void OnStartedLooking(PlayerController player) { }
            public bool LookUpdate(in PlayerInput input, in bool interact, in bool interactDown, in RaycastHit hit) => false;
            public void OnStoppedLooking() { }
            public void Interact(PlayerController player) => pressed++;
        }

        /// <summary>
        /// Presses once, then steps frames (two unless the caller asks for fewer) so the press is
        /// processed before the caller asserts.
        /// </summary>
        static void Tap(string buttonOrKey, int frames = 2)
        {
            Driver.Press(buttonOrKey);
            Driver.Step(frames);
        }

        /// Interact counts from the second frame held: the HUD takes the press frame (InGameUI.ClickedOnInteract).
        static void Interact()
        {
            Driver.Hold("Interact", true);
            Driver.Step(2);
            // Releasing and stepping once more leaves the button up, so two Interact calls in a
            // row register as two separate presses.
            Driver.Hold("Interact", false);
            Driver.Step();
        }

        [Fact]
        public void J13_ScrollToTheIdCardAndDropIt()
        {
            PlayerController p = PlayerWorld.Play().Local;
            // The item registry and spawn managers are set up only in this test, because it spawns
            // a DroppedItem.
            ItemWorld.RegisterItems();
            ItemWorld.Spawner();
            ItemWorld.Networked<SpawnManagerNetworked>("SpawnManagerNetworked");
            Assert.Equal(0, p.Interaction.HotbarIndex);

            // A scroll of +1 from index 0 is expected to land on index 4, where the starting
            // inventory holds an item with index 9.
            Driver.SetAxis("Mouse ScrollWheel", 1f);
            Driver.Step();
            // The axis is reset so later frames do not keep scrolling.
            Driver.SetAxis("Mouse ScrollWheel", 0f);
            Assert.Equal(4, p.Interaction.HotbarIndex);
            HandItem card = p.Interaction.CurrentItemInHand;
            Assert.True(card.gameObject.activeSelf);
            Assert.Equal(9, p.Interaction.CurrentSlot.itemIndex);

            // Grounding matters: J13_NoDropInTheAir shows the drop key does nothing while the
            // player is airborne.
            PlayerWorld.Ground(p);
            // One frame is enough for slot 4 to empty and a DroppedItem to appear at the player's
            // x position (to 3 decimals), but the hand only clears after the following Step.
            Tap("Drop", 1);
            Assert.False(p.Inventory.GetSlot(4).HasItem());
            DroppedItem dropped = Object.FindFirstObjectByType<DroppedItem>();
            Assert.NotNull(dropped);
            Assert.Equal(p.transform.position.x, dropped.transform.position.x, 3);
            Driver.Step();
            Assert.Null(p.Interaction.CurrentItemInHand);
        }

        [Fact]
        public void J13_ForcedInteractableWinsOverTheLastResort()
        {
            PlayerController p = PlayerWorld.Play().Local;
            var fallback = new Button();
            var forced = new Button();
            // With only a last-resort interactable set, the first press goes to it.
            p.Interaction.LastResortInteractable = fallback;
            Interact();
            Assert.Equal(1, fallback.pressed);

            // Once a forced interactable is set it takes the press, and the fallback's count stays
            // at 1.
            p.Interaction.ForceInteractable = forced;
            Interact();
            Assert.Equal(1, forced.pressed);
            Assert.Equal(1, fallback.pressed);
        }

        [Theory]
        [InlineData("emoting")]
        [InlineData("small")]
        [InlineData("locked")]
        public void J13_SwitchingIsRefusedWhileEmotingSmallOrLocked(string state)
        {
            PlayerController p = PlayerWorld.Play().Local;
            // Each case puts the player in one state that should block Alpha5 from switching to
            // index 4.
            switch (state)
            {
                case "emoting":
                    p.Anims.StartEmoting(0);
                    break;
                case "small":
                    p.Smallify(false);
                    break;
                case "locked":
                    p.Interaction.AddInventoryLock(PlayerInteraction.INVLOCK_PICKITEM);
                    break;
            }
            Tap("Alpha5");
            Assert.Equal(0, p.Interaction.HotbarIndex);

            // Only the lock case is rechecked: after 3 seconds the same key switches to index 4,
            // so the pick-item lock is expected to have lapsed by then.
            if (state == "locked")
            {
                Driver.RunFor(3f);
                Tap("Alpha5");
                Assert.Equal(4, p.Interaction.HotbarIndex);
            }
        }

        [Fact]
        public void J13_NoDropInTheAir()
        {
            PlayerController p = PlayerWorld.Play().Local;
            // The player is never grounded here, so the drop key leaves the item in slot 4.
            Tap("Alpha5");
            Tap("Drop");
            Assert.True(p.Inventory.GetSlot(4).HasItem());
        }
    }
}
