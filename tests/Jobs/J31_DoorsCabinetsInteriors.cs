/*
 * Tests for cabinets and interior doors. A cabinet set open on the server makes one enemy-hearable
 * noise and moves its joint by openAngle, rotating or translating. Activating it closes it again,
 * and OnToggled reports each change. With no server running, the setter does nothing. An interior
 * door moves the host inside or outside. While the player is inside, the house's renderers leave
 * the Interior layer for Default (0), and objects spawned there follow that layer. The constructor
 * sends every heard sound into noises for the assertions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J31_DoorsCabinetsInteriorsTests
    {
        /// <summary>
        /// One list per test instance, filled by the OnSoundHeard subscription in the constructor.
        /// </summary>
        readonly List<EnemyHearableSoundData> noises = new List<EnemyHearableSoundData>();

        public J31_DoorsCabinetsInteriorsTests()
        {
            TestWorld.Fresh();
            WorldServer.OnSoundHeard += noises.Add;
        }

        /// <summary>
        /// The curve runs linearly from 0 to 1, so a finished animation puts the joint exactly at
        /// openAngle. For Translate the test reads that 90 as a distance on the local y axis.
        /// </summary>
        static (Cabinet cabinet, Transform joint) Build(CabinetOpenType type)
        {
            var go = InteractableWorld.Net("Cabinet");
            go.SetActive(false);
            var cabinet = go.AddComponent<Cabinet>();
            var joint = go.Child("Door").transform;
            cabinet.Set("cabinetJoint", joint).Set("openType", type).Set("openAngle", 90f)
                .Set("openCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f)).Set("openClip", TestWorld.Clip("open", 0.1f));
            cabinet.OnToggled = new UnityEvent<bool>();
            go.SetActive(true);
            return (cabinet, joint);
        }

        [Theory]
        [InlineData(CabinetOpenType.Rotate)]
        [InlineData(CabinetOpenType.Translate)]
        public void J31_Cabinet_OpensWithNoise_AnimatesTheJoint_AndToggles(CabinetOpenType type)
        {
            var (cabinet, joint) = Build(type);
            InteractableWorld.Sounds();
            InteractableWorld.StartServer();
            var toggled = new List<bool>();
            cabinet.OnToggled.AddListener(toggled.Add);

            cabinet.IsOpen = true;
            // Setting the same value twice yields only one noise (checked next), so a repeat set
            // does not reopen the cabinet.
            cabinet.IsOpen = true;
            Assert.Single(noises);
            Assert.Equal(1.05f, noises[0].frequency);
            Driver.RunFor(0.6f);
            if (type == CabinetOpenType.Translate)
            {
                Assert.Equal(90f, joint.localPosition.y, 3);
            }
            else
            {
                Assert.Equal(90f, joint.localEulerAngles.y, 3);
            }
            // Activate toggles the open cabinet shut, which is why toggled ends as true then
            // false.
            cabinet.Activate();
            Driver.RunFor(0.6f);
            Assert.False(cabinet.IsOpen);
            // For Rotate the position never moved, so this check holds in both cases; the closing
            // angle itself is not asserted.
            Assert.Equal(Vector3.zero, joint.localPosition);
            Assert.Equal(new[] { true, false }, toggled);
        }

        [Fact]
        public void J31_Cabinet_IgnoresTheSetterOffTheServer()
        {
            var (cabinet, _) = Build(CabinetOpenType.Rotate);
            // No StartServer call here, so the test expects the setter to be ignored and no noise
            // to be raised.
            cabinet.IsOpen = true;
            Assert.False(cabinet.IsOpen);
            Assert.Empty(noises);
        }

        [Fact]
        public void J31_InteriorDoor_TakesThePlayerInside_RenderersLeaveTheInteriorLayer_SpawnsAdoptIt()
        {
            var house = InteractableWorld.Net("House");
            house.SetActive(false);
            var interior = house.AddComponent<Interior>();
            var observer = house.AddComponent<ObjectSpawnObserver>();
            interior.insidePos = new Vector3(0f, 0f, 20f);
            interior.outsidePos = new Vector3(0f, 0f, -5f);
            interior.Set("spawnObserver", new[] { observer });
            var wall = house.Child<MeshRenderer>("Wall").gameObject;
            house.SetActive(true);
            var door = new GameObject("Door").AddComponent<InteriorDoor>();
            door.Set("interior", interior);
            PlayerController me = TestWorld.Host().Local;
            int inside = LayerMask.NameToLayer("Interior");
            // The wall sits on the Interior layer from the moment the house activates, before
            // anyone has entered.
            Assert.Equal(inside, wall.layer);

            door.ActivateOnServer(me);
            Assert.Equal(interior, me.CurrentInterior);
            Assert.Equal(interior.insidePos, me.Position);
            // Layer 0 is Unity's Default layer, the one used while the player is inside.
            Assert.Equal(0, wall.layer);
            var spawned = house.Child("Spawned");
            spawned.AddComponent<MeshRenderer>();
            // The ObjectSpawnInvoker marks this object as spawned after the player went in. After
            // one frame the test expects it on layer 0, and on exit it returns to Interior
            // together with the wall.
            spawned.AddComponent<ObjectSpawnInvoker>();
            Driver.Step();
            Assert.Equal(0, spawned.layer);

            // The same door, flagged toOutside, sends the player to outsidePos and clears
            // CurrentInterior.
            door.Set("toOutside", true);
            door.ActivateOnServer(me);
            Assert.Null(me.CurrentInterior);
            Assert.Equal(interior.outsidePos, me.Position);
            Assert.Equal(inside, wall.layer);
            Assert.Equal(inside, spawned.layer);
        }
    }
}
