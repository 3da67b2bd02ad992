/*
 * Tests the boomerang on a game from UsedItemWorld.Play, with the boomerang in hand and in slot 0
 * from the constructor. One test charges for 80 frames and follows the kinematic flight out and
 * back. It steps by times derived from the flight distance, then checks the hand-over to physics.
 * The other test checks that an item the boomerang carries is released when the boomerang is
 * picked up.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J22_BoomerangTests
    {
        readonly HostedGame game;
        PlayerController Local => game.Local;

        public J22_BoomerangTests()
        {
            TestWorld.Fresh();
            game = UsedItemWorld.Play();
            ItemWorld.Hand<BoomerangItem>(Local, AllItems.Boomerang);
            Local.Inventory.AddItem(0, (byte)AllItems.Boomerang);
        }

        [Fact]
        public void J22_TheBoomerangFliesOutByItsFoldedPowerAndComesBackToPhysics()
        {
            UsedItemWorld.Charge(80);

            // Power after 80 frames, (sin(1.333 s x 2) + 1) / 2 = 0.7286, folds back past 0.5 to 0.2714: Lerp(15, 20) = 16.357 units out.
            float distance = 16.357f;
            // The outward flight lasts 0.2 s plus 0.15 s per unit: 0.2 + 0.15 x 16.357 = 2.65 s.
            float outTime = .2f + .15f * distance;
            var boomerang = UsedItemWorld.Only<Boomerang>();
            Vector3 start = boomerang.transform.position;
            Assert.Equal(Local.CameraForward, boomerang.transform.forward);
            Assert.False(Local.Inventory.Contains(AllItems.Boomerang));
            var body = boomerang.GetComponent<Rigidbody>();
            Assert.True(body.isKinematic);
            Assert.True(boomerang.GetComponent<AudioSource>().isPlaying);

            Driver.RunFor(outTime * .5f);
            // Half the out time covers 80 to 95 percent of the distance, so the flight slows
            // toward its far point.
            Assert.InRange((boomerang.transform.position - start).magnitude, distance * .8f, distance * .95f);
            Driver.RunFor(outTime * .5f);
            Assert.Equal(distance, (boomerang.transform.position - start).magnitude, 1);
            // The return takes half the out time; two frames short of that, the body is still
            // kinematic.
            Driver.RunFor(outTime * .5f - Driver.FrameTime * 2);
            Assert.True(body.isKinematic);
            Driver.Step(2);
            Assert.InRange((boomerang.transform.position - start).magnitude, 0f, .5f);
            Assert.False(body.isKinematic);
            // Back within 0.5 of the start, the body becomes non-kinematic with speed 9 against
            // the throw direction.
            Assert.Equal(-9f * Local.CameraForward, body.velocity);
        }

        [Fact]
        public void CarriedItemsAreLetGoWhenTheBoomerangIsGone()
        {
            UsedItemWorld.Charge(80);
            var boomerang = UsedItemWorld.Only<Boomerang>();
            DroppedItem carried = SpawnManager.SpawnDroppedItem(Vector3.zero, Quaternion.identity, new ItemData((byte)AllItems.Flashlight, 0));
            // What the boomerang's sweep would do on meeting it.
            Assert.True(carried.OnBoomeranged(boomerang, Vector3.zero, boomerang.transform.GetChild(0)));
            Vector3 held = carried.transform.position;

            // Picking up the flying boomerang returns it to the inventory and destroys it, and
            // what it carried must then be let go.
            boomerang.GetComponent<DroppedItem>().Interact(Local);
            Driver.Step(3);
            Assert.True(boomerang == null);
            Assert.True(Local.Inventory.Contains(AllItems.Boomerang));
            Assert.Null(carried.transform.parent);
            var body = carried.GetComponent<Rigidbody>();
            Assert.False(body.isKinematic);
            // After release, the item's body sits 0.15 to 0.2 above where it was held.
            Assert.InRange(body.position.y - held.y, .15f, .2f);
        }
    }
}
