/*
 * Tests the vending machine and the unlimited item pile in a play session. Machine builds and
 * spawns a networked vending machine with a vent facing +x, two buttons and two offerings costing
 * 5 and 50. It counts OnSuccess calls in a one-element array and returns after one Step. A
 * purchase is expected to take world money at once and raise the vending sound, then launch the
 * item from the vent about a second later. Pile builds a guitar pile limited to one per person and
 * refused to players who already hold one.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J17_VendingMachineAndPileTests
    {
        readonly HostedGame game;
        readonly WorldServer world;
        readonly List<EnemyHearableSoundData> noises = new List<EnemyHearableSoundData>();

        public J17_VendingMachineAndPileTests()
        {
            TestWorld.Fresh();
            game = ItemWorld.Play();
            world = ItemWorld.World();
            WorldServer.OnSoundHeard += noises.Add;
        }

        (VendingMachine machine, VendingMachineButton[] buttons, int[] successes) Machine()
        {
            var go = new GameObject("VendingMachine");
            go.AddComponent<NetworkIdentity>();
            var machine = go.AddComponent<VendingMachine>();
            var vent = TestWorld.Child(go, "Vent").transform;
            vent.position = new Vector3(0f, 1f, 0f);
            vent.rotation = Quaternion.LookRotation(Vector3.right);
            TestWorld.Set(machine, "ventTransform", vent);
            var buttons = TestWorld.Child(go, "Buttons");
            TestWorld.Set(machine, "buttonsParent", buttons.transform);
            TestWorld.Set(machine, "offerings", new[]
            {
                new VendingMachineOffering { cost = 5, item = AllItems.Flashlight },
                new VendingMachineOffering { cost = 50, item = AllItems.Saw },
            });
            // An array, so the listener lambda and the caller share one counter.
            var successes = new int[1];
            ((UnityEngine.Events.UnityEvent)TestWorld.Get(machine, "OnSuccess")).AddListener(() => successes[0]++);
            // Buttons are children of buttonsParent; B0 is expected to buy the first offering and
            // B1 the second.
            var b = new[] { TestWorld.Child(buttons, "B0").AddComponent<VendingMachineButton>(), TestWorld.Child(buttons, "B1").AddComponent<VendingMachineButton>() };
            NetworkServer.Spawn(go);
            // One Step after spawning lets the machine set itself up before a button is used.
            Driver.Step();
            return (machine, b, successes);
        }

        [Fact]
        public void J17_VendingMachine_BuysAnItemThatLaunchesFromTheVent()
        {
            var (_, buttons, successes) = Machine();
            // With 12 money, the 5-cost flashlight leaves 7.
            world.Money = 12;

            buttons[0].Interact(game.Local);
            Assert.Equal(7, world.Money);
            Assert.Equal(1, successes[0]);
            Assert.Contains(noises, n => n.frequency == WorldServer.FREQ_VENDINGMACHINE);
            // Nothing appears at purchase time; the item only launches after a delay.
            Assert.Empty(Object.FindObjectsByType<DroppedItem>(FindObjectsSortMode.None));

            // After 1.05 s exactly one DroppedItem exists. It carries VENDING_MACHINE_ITEM_DATA
            // and moves at 4 along the vent's +x facing, just in front of the vent.
            Driver.RunFor(1.05f);
            var item = Object.FindObjectsByType<DroppedItem>(FindObjectsSortMode.None).Single();
            Assert.Equal(new ItemData((byte)AllItems.Flashlight, VendingMachine.VENDING_MACHINE_ITEM_DATA), item.Data.itemData);
            Assert.NotNull(item.GetComponent<VendingMachineItem>());
            Assert.Equal(4f, item.GetComponent<Rigidbody>().velocity.x, 3);
            Assert.InRange(item.transform.position.x, 0.01f, 0.5f);
            // A further 0.7 s brings its scale to 1.
            Driver.RunFor(0.7f);
            Assert.Equal(1f, item.transform.localScale.x, 3);
        }

        [Fact]
        public void PurchasesWaitForTheCooldownAndNeedIndexAndMoney()
        {
            var (machine, buttons, successes) = Machine();
            world.Money = 12;
            WorldServer.ChaosValueNormalized = 1f;

            // Index 2 is past the two offerings and buys nothing.
            machine.BuySomethingCmd(2);
            buttons[0].Interact(game.Local);
            // The second press falls within the cooldown, so only one purchase is charged and
            // money stays at 7.
            buttons[0].Interact(game.Local);
            Assert.Equal(7, world.Money);

            // The cooldown is repeatDelay x ChaosValue_1_025: 0.25 s at chaos 1.
            Driver.RunFor(0.3f);
            // The saw costs 50 and 7 is not enough, so money and the success count stay the same
            // and only the first flashlight ever appears.
            buttons[1].Interact(game.Local);
            Assert.Equal(7, world.Money);
            Assert.Equal(1, successes[0]);
            Driver.RunFor(1.1f);
            Assert.Single(Object.FindObjectsByType<DroppedItem>(FindObjectsSortMode.None));
        }

        /// <summary>
        /// A guitar pile with data 2 that refuses players already holding a guitar and hands out
        /// one per person.
        /// </summary>
        UnlimitedItemPile Pile()
        {
            var go = new GameObject("Pile");
            go.AddComponent<NetworkIdentity>();
            var pile = go.AddComponent<UnlimitedItemPile>();
            TestWorld.Set(pile, "item", AllItems.Guitar);
            TestWorld.Set(pile, "itemData", (byte)2);
            TestWorld.Set(pile, "cantPickupWhenAlreadyHas", true);
            TestWorld.Set(pile, "oneItemPerPerson", true);
            NetworkServer.Spawn(go);
            return pile;
        }

        [Fact]
        public void UnlimitedPile_PutsItsItemInTheHotbarOncePerPerson()
        {
            TestWorld.Language("ingame_alreadyhas", "ingame_inventoryfull");
            var pile = Pile();
            // The guitar goes into the slot the hotbar currently points at, with its data intact,
            // and the pile then refuses this player.
            pile.Interact(game.Local);

            Assert.Equal(new ItemData((byte)AllItems.Guitar, 2), game.Local.Inventory.GetSlot(game.Local.Interaction.HotbarIndex).AsItemData());
            Assert.False(game.Local.Interaction.IsInventoryLocked);
            Assert.Contains(noises, n => n.frequency == WorldServer.FREQ_ITEM_PICKUP);
            Assert.False(pile.CanInteract(game.Local));

            // A second try is refused with ingame_alreadyhas, and the count stays at one.
            pile.Interact(game.Local);
            Driver.Step();
            Assert.Equal("ingame_alreadyhas", ItemWorld.InfoText);
            Assert.Equal(1, game.Local.Inventory.Count(AllItems.Guitar));
        }

        [Fact]
        public void UnlimitedPile_RefusesAFullInventory()
        {
            TestWorld.Language("ingame_alreadyhas", "ingame_inventoryfull");
            var pile = Pile();
            // Four cubes leave no room, so the pile refuses with ingame_inventoryfull, hands out
            // no guitar and raises no pickup sound.
            for (int i = 0; i < 4; i++)
            {
                game.Local.Inventory.AddItem((byte)AllItems.RubiksCube);
            }
            pile.Interact(game.Local);
            Driver.Step();
            Assert.Equal("ingame_inventoryfull", ItemWorld.InfoText);
            Assert.False(game.Local.Inventory.Contains(AllItems.Guitar));
            Assert.Empty(noises);
        }
    }
}
