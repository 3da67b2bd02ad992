/*
 * Tests items held in the hand in a hosted game: the ID card display and item sway, the
 * charge-and-throw bottle, and a sanity consumable. Each test gets its hand item from
 * ItemWorld.Hand for the local player. It puts the matching item in the inventory where needed and
 * drives key or Fire1 input. Private fields are read and written through TestWorld.Get and Set.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J18_HandItemsTests
    {
        readonly HostedGame game;
        PlayerController Local => game.Local;

        public J18_HandItemsTests()
        {
            TestWorld.Fresh();
            game = ItemWorld.Play();
        }

        [Fact]
        public void J18_EquippingTheIDCardShowsItsOwnerAndTheItemSways()
        {
            var card = ItemWorld.Hand<IDCardItem>(Local, AllItems.IDCard);
            var sway = Local.GetComponentInChildren<ItemSway>();
            // Sway settings are set directly so that one frame of Mouse X movement turns the
            // rotation away from identity.
            TestWorld.Set(sway, "smooth", 60f);
            TestWorld.Set(sway, "multiplier", 2f);

            // Alpha5 selects index 4 and equips the card; the same frame also feeds mouse movement
            // for the sway.
            Driver.Press("Alpha5");
            Driver.SetAxis("Mouse X", 1f);
            Driver.Step();

            Assert.Equal(4, Local.Interaction.HotbarIndex);
            Assert.Same(card, Local.Interaction.CurrentItemInHand);
            Assert.True(card.gameObject.activeSelf);
            Assert.True(Local.itemSource.isPlaying);
            Assert.True(((MeshRenderer)TestWorld.Get(card, "avatarRenderer")).enabled);
            // The card is expected to show the holder's username and steam id as text, with the
            // avatar renderer enabled.
            Assert.Equal(Local.PlayerData.username, ((TMPro.TMP_Text)TestWorld.Get(card, "usernameText")).text);
            Assert.Equal(Local.PlayerData.steamId.ToString(), ((TMPro.TMP_Text)TestWorld.Get(card, "employeeIdText")).text);
            Assert.NotEqual(Quaternion.identity, sway.transform.localRotation);

            // A card whose player index matches nobody is shown blank.
            card.OnDataChanged(200);
            Assert.False(((MeshRenderer)TestWorld.Get(card, "avatarRenderer")).enabled);
            Assert.Equal(string.Empty, ((TMPro.TMP_Text)TestWorld.Get(card, "usernameText")).text);
        }

        [Fact]
        public void ChargeItem_ReleaseWithinHalfASecondCancelsLaterReleaseThrows()
        {
            // The networked spawn manager is set up because releasing a full charge spawns a
            // ProjectileInAir.
            ItemWorld.Networked<SpawnManagerNetworked>("SpawnManagerNetworked");
            var bottle = ItemWorld.Hand<ThrowableProjectileItem>(Local, AllItems.ThrowableBottle);
            TestWorld.Set(bottle, "projectileType", ProjectileType.BOTTLE);
            Local.Inventory.AddItem(0, (byte)AllItems.ThrowableBottle);
            var slider = (UnityEngine.UI.Slider)TestWorld.Get(InGameUI.Instance, "chargeSlider");

            Driver.Hold("Fire1", true);
            // Holding for 0.3 s starts charging and shows the slider; releasing before half a
            // second cancels, so the bottle stays and nothing is thrown.
            Driver.RunFor(0.3f);
            Assert.True(Local.IsCharging);
            Assert.True(slider.gameObject.activeSelf);
            Driver.Hold("Fire1", false);
            Driver.Step();
            Assert.False(Local.IsCharging);
            Assert.False(slider.gameObject.activeSelf);
            Assert.True(Local.Inventory.Contains(AllItems.ThrowableBottle));
            Assert.Empty(Object.FindObjectsByType<ProjectileInAir>(FindObjectsSortMode.None));

            Driver.Hold("Fire1", true);
            // The slider follows the oscillating power, so the expected value is computed from the
            // same 45 frames and Driver.FrameTime.
            Driver.Step(45);
            // power = (sin(t x 2) + 1) / 2 after 45 frames held, thrown at Lerp(5, 50, power).
            float power = (Mathf.Sin(45 * Driver.FrameTime * 2f) + 1f) * 0.5f;
            Assert.Equal(power, slider.value, 3);
            Driver.Hold("Fire1", false);
            Driver.Step();
            var thrown = Object.FindObjectsByType<ProjectileInAir>(FindObjectsSortMode.None).Single();
            // The throw speed is checked to one decimal against the power-derived speed, and the
            // bottle leaves the inventory.
            Assert.Equal(Mathf.Lerp(5f, 50f, power), thrown.Rigidbody.velocity.magnitude, 1);
            Assert.False(Local.Inventory.Contains(AllItems.ThrowableBottle));
        }

        [Fact]
        public void Consumable_PressConsumesOnceAndAnEmptyServerSlotIsNotConsumed()
        {
            var drink = ItemWorld.Hand<SanityConsumableItem>(Local, AllItems.YeniRaki);
            // Gives the drink a clip so consuming plays a sound; the test counts AudioVfx objects
            // to see it.
            TestWorld.Set(drink, "consumeClip", TestWorld.Clip("clip"));
            Local.Syncer.Sanity = 50f;
            Local.Inventory.AddItem(0, (byte)AllItems.YeniRaki);
            Local.Inventory.AddItem(1, (byte)AllItems.YeniRaki);

            // Two drinks in slots 0 and 1; holding Fire1 for 3 frames consumes only one of them
            // and plays one sound.
            Driver.Hold("Fire1", true);
            Driver.Step(3);
            Assert.Equal(1, Local.Inventory.Count(AllItems.YeniRaki));
            var sounds = Object.FindObjectsByType<AudioVfx>(FindObjectsSortMode.None).Length;
            Assert.Equal(1, sounds);

            // The consume command for slot 0, which is expected to be empty after the press,
            // changes neither the drink count nor the sound count.
            drink.Call("ConsumeCmd", 0);
            Assert.Equal(1, Local.Inventory.Count(AllItems.YeniRaki));
            Assert.Equal(sounds, Object.FindObjectsByType<AudioVfx>(FindObjectsSortMode.None).Length);
        }
    }
}
