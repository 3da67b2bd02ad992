/*
 * Tests the flashlight and the flare gun in a hosted game through hand items and driven Fire1
 * input. The flashlight's on state is its slot data, and the light follows that data. The flare
 * gun's slot data is 1 when loaded and 0 when empty. A reload takes a flare shell from the
 * inventory, and a shot clears the data and spawns a FlareInAir. The last test calls the reload
 * command for a joined guest.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J19_FlashlightAndFlareGunTests
    {
        readonly HostedGame game;
        PlayerController Local => game.Local;

        public J19_FlashlightAndFlareGunTests()
        {
            TestWorld.Fresh();
            game = ItemWorld.Play();
        }

        [Fact]
        public void J19_FlashlightTogglesItsLightEveryFifthOfASecondWhileHeld()
        {
            var flashlight = ItemWorld.Hand<FlashlightItem>(Local, AllItems.Flashlight);
            TestWorld.Set(flashlight, "clickClip", TestWorld.Clip("clip"));
            var light = ((Light)TestWorld.Get(flashlight, "lightPointer")).gameObject;
            Local.Inventory.AddItem(0, (byte)AllItems.Flashlight);
            // The light starts off while the slot data is 0.
            Assert.False(light.activeSelf);

            // One press turns it on: slot data becomes 1, the light shows and the click plays.
            Driver.Press("Fire1");
            Driver.Step();
            Assert.Equal(1, Local.Inventory.GetSlot(0).data);
            Assert.True(light.activeSelf);
            Assert.True(Local.itemSource.isPlaying);

            // Held for a quarter second: toggles off at once, then on again at 0.2 s.
            Driver.RunFor(0.3f);
            Driver.Hold("Fire1", true);
            Driver.Step();
            Assert.False(light.activeSelf);
            // 0.23 s is just past the 0.2 s toggle, so the light is back on, matching data that
            // still reads 1.
            Driver.RunFor(0.23f);
            Driver.Hold("Fire1", false);
            Assert.Equal(1, Local.Inventory.GetSlot(0).data);
            Assert.True(light.activeSelf);

            // A remote view shows the light from the synced data.
            flashlight.OnDataChanged(0);
            Assert.False(light.activeSelf);
        }

        [Fact]
        public void FlareGun_ReloadsWithAShellThenFiresABurningFlare()
        {
            TestWorld.Language("sa");
            ItemWorld.Networked<SpawnManagerNetworked>("SpawnManagerNetworked");
            ItemWorld.Hand<FlareGunItem>(Local, AllItems.FlareGun);
            Local.Inventory.AddItem(0, (byte)AllItems.FlareGun);

            // No shell: only the info text.
            Driver.Press("Fire1");
            Driver.Step();
            Assert.Equal("sa", ItemWorld.InfoText);
            Assert.Equal(0, Local.Inventory.GetSlot(0).data);

            // With a shell in slot 1, a press reloads: the gun's data becomes 1 and the shell is
            // used up.
            Local.Inventory.AddItem(1, (byte)AllItems.FlareShell);
            Driver.Press("Fire1");
            Driver.Step(2);
            Assert.Equal(1, Local.Inventory.GetSlot(0).data);
            Assert.False(Local.Inventory.Contains(AllItems.FlareShell));

            // The reload locks firing for 2 s.
            Driver.Press("Fire1");
            Driver.Step(2);
            Assert.Equal(1, Local.Inventory.GetSlot(0).data);
            Assert.Empty(Object.FindObjectsByType<FlareInAir>(FindObjectsSortMode.None));

            // After 2 s a press fires: the data drops to 0 and one flare leaves at speed 50 with
            // drag 0.5.
            Driver.RunFor(2f);
            Driver.Press("Fire1");
            Driver.Step();
            Assert.Equal(0, Local.Inventory.GetSlot(0).data);
            var flare = Object.FindObjectsByType<FlareInAir>(FindObjectsSortMode.None).Single();
            Assert.Equal(50f, flare.Rigidbody.velocity.magnitude, 1);
            Assert.Equal(0.5f, flare.Rigidbody.drag);

            // Falling while it burns, the upward force of 2 slows the fall; a contact ends the burn.
            flare.transform.position = Vector3.up * 100f;
            flare.Rigidbody.velocity = Vector3.down;
            Driver.RunFor(1f);
            // Velocity gained in 1 s of burning, measured from the starting -1.
            float burning = flare.Rigidbody.velocity.y + 1f;
            Driver.Send(flare.gameObject, "OnCollisionEnter", new Collision { contacts = new[] { new ContactPoint() } });
            flare.Rigidbody.velocity = Vector3.down;
            Driver.RunFor(1f);
            float burnt = flare.Rigidbody.velocity.y + 1f;
            // The burning change over the burnt change is expected near (9.81 - 2) / 9.81, checked
            // to 2 decimals.
            Assert.Equal(-7.81f / -9.81f, burning / burnt, 2);
        }

        [Fact]
        public void FlareGun_AJoinedPlayersReloadUsesUpOneOfTheirShellsOnTheServer()
        {
            PlayerController guest = game.Join(2, "Guest");
            // The gun belongs to the guest, who holds two shells.
            var gun = ItemWorld.Hand<FlareGunItem>(guest, AllItems.FlareGun);
            guest.Inventory.AddItem(0, (byte)AllItems.FlareGun);
            guest.Inventory.AddItem(1, (byte)AllItems.FlareShell);
            guest.Inventory.AddItem(2, (byte)AllItems.FlareShell);

            // The guest's reload reaches the server as its command.
            gun.Call("UseShellPleaseCmd");
            // Exactly one of the guest's two shells is taken.
            Assert.Equal(1, guest.Inventory.Count(AllItems.FlareShell));
        }
    }
}
