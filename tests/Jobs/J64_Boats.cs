/*
 * Exercises the Seagate boats: a launched boat's course and fuel burn, refuelling, a sail-driven
 * free boat, and the seats (wheel, cannon) a player occupies through a ForceLook. It also covers a
 * side boat that docks, ejects its occupant onto the ship, and is lowered and wound back by a
 * pulley. Each test builds its objects with MapScene.Seagate and the local helpers Part and Seat,
 * calls TestWorld.Host, and only then advances time with Driver. Part keeps each object inactive
 * while its fields are set, so the components wake only after setup. Seat stacks a NetworkIdentity
 * and a ForceLook under the seat part.
 */
using AYellowpaper.SerializeInterfaces;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J64_BoatsTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts from a reset world and no
        /// boat or map carries over.
        /// </summary>
        public J64_BoatsTests() => TestWorld.Fresh();

        [Fact]
        public void J64_LaunchedBoatFollowsCourseBurningFuel()
        {
            var (_, boat) = MapScene.Seagate(100f, false, Vector3.zero);
            TestWorld.Host();
            // Before any launch, a second of play must neither burn fuel nor move the boat.
            Driver.RunFor(1f);
            Assert.Equal(100f, boat.FuelReserve);
            Assert.Equal(Vector3.zero, boat.transform.position);

            boat.LandToWaterFirstTime();
            // The first 4.1 s after launch are skipped, so the sampled 2 s window measures steady
            // travel: +2 on z and -2 fuel, which is 1 unit and 1 fuel per second.
            Driver.RunFor(4.1f);
            float fuel = boat.FuelReserve;
            float z = boat.transform.position.z;
            Driver.RunFor(2f);
            Assert.Equal(z + 2f, boat.transform.position.z, 1);
            Assert.Equal(fuel - 2f, boat.FuelReserve, 1);

            // After one point of damage both rates halve: over 2 s, z gains 1 and fuel drops 1,
            // checked to one decimal place.
            boat.DamageShip(1);
            fuel = boat.FuelReserve;
            z = boat.transform.position.z;
            Driver.RunFor(2f);
            Assert.Equal(z + 1f, boat.transform.position.z, 1);
            Assert.Equal(fuel - 1f, boat.FuelReserve, 1);
        }

        /// <summary>
        /// Worked cases: 100 + 150 gives 250 with the pump still usable, while 400 is capped at 500
        /// and the InteractWithCorrectItem is then disabled. It is looked up with includeInactive
        /// true, so it is found even when switched off.
        /// </summary>
        [Theory]
        [InlineData(100f, 250f, true)]
        [InlineData(400f, 500f, false)]
        public void J64_RefuelAddsOneCanUpToMax(float before, float after, bool canRefuelAgain)
        {
            var (_, boat) = MapScene.Seagate(before, false, Vector3.zero);
            TestWorld.Host();
            boat.FillGas();
            Assert.Equal(after, boat.FuelReserve);
            Assert.Equal(canRefuelAgain, boat.GetComponentInChildren<InteractWithCorrectItem>(true).enabled);
        }

        [Fact]
        public void J64_FreeBoatEasesToSpeedWithSailAndTurns()
        {
            var sail = new GameObject("Sail").AddComponent<Sail>();
            TestWorld.Set(sail, "maxSpeed", 4f);
            // The sail reaches the boat only through this interface wrapper in speedModifiers, set
            // in the Seagate setup callback before the boat wakes.
            var modifier = new InterfaceReference<IBoatMoveSpeedModifier, MonoBehaviour> { Value = sail };
            var (map, boat) = MapScene.Seagate(100f, true, Vector3.zero, b => TestWorld.Set(b, "speedModifiers", new[] { modifier }));
            // The wind is written straight into the auto-property backing field and points along
            // +z, the boat's forward course.
            TestWorld.Set(map, "<WindDirection>k__BackingField", Vector3.forward);
            TestWorld.Host();

            Driver.RunFor(10f);
            // After 10 s the speed is expected to have eased into 4.6–5, with the sail's maxSpeed
            // being 4.
            Assert.InRange(boat.CurrentSpeed, 4.6f, 5f);
            Assert.True(boat.transform.position.z > 20f);
            // A turn of 9 held for 10 s must give a 90° yaw, which is 9° per second.
            boat.CurrentTurn = 9f;
            Driver.RunFor(10f);
            Assert.Equal(90f, boat.transform.eulerAngles.y, 0);
        }

        /// T added to go with what setup gives it, its other serialized parts filled, then woken.
        static T Part<T>(GameObject go, System.Action<T> setup = null) where T : Component
        {
            // The object is deactivated first, so the new part's Awake runs only at
            // SetActive(true), after setup and Fill have set its fields.
            go.SetActive(false);
            var part = go.AddComponent<T>();
            setup?.Invoke(part);
            TestWorld.Fill(part, 1);
            go.SetActive(true);
            return part;
        }

        /// A seat part (wheel, cannon) on a networked object with the ForceLook it runs from.
        static T Seat<T>(GameObject go, System.Action<T> setup = null) where T : ForceLookInteractable
        {
            go.AddComponent<Mirror.NetworkIdentity>();
            // The ForceLook is built and woken before the seat, so the seat's forceLooker already
            // points at a live component when the seat wakes. The caller's setup runs after that.
            var look = Part<ForceLook>(go);
            return Part<T>(go, part =>
            {
                TestWorld.Set(part, "forceLooker", look);
                setup?.Invoke(part);
            });
        }

        /// The ship with a side boat docked at start (a rigidbody with its own cannon seat, which ejects its occupant
        /// to the ship).
        static (PlayerBoat ship, SideBoat side, Transform dock) ShipWithSideBoat()
        {
            var go = new GameObject("SideBoat");
            // The side boat carries its own Cannon seat on the same object, which is why the
            // docking test finds its ForceLook with GetComponent.
            go.AddComponent<Rigidbody>();
            Seat<Cannon>(go);
            var side = Part<SideBoat>(go, boat =>
            {
                TestWorld.Set(boat, "fakeParent", go.AddComponent<FakeParent>());
                TestWorld.Set(boat, "syncer", go.AddComponent<Mirror.NetworkRigidbodyUnreliable>());
            });
            // Filled in by the ship's setup callback, which runs during MapScene.Seagate, before
            // it returns.
            Transform dock = null;
            var (_, ship) = MapScene.Seagate(100f, false, Vector3.zero, b =>
            {
                dock = TestWorld.Child(b.gameObject, "dock").transform;
                // The dock sits at (12, 3, 0), and the docked side boat is expected at exactly
                // this position.
                dock.position = new Vector3(12, 3, 0);
                TestWorld.Set(b, "attachBoatsAtStart", new[] { side });
                TestWorld.Set(b, "dockTransforms", new[] { dock });
                TestWorld.Set(b, "boatAttachFrom", new[] { TestWorld.Child(b.gameObject, "anchor").transform });
            });
            // This is set only after Seagate returns, because the side boat is built before the
            // ship exists.
            TestWorld.Set(side, "ejectTo", ship);
            return (ship, side, dock);
        }

        [Theory]
        [InlineData(1f / 60f)]
        [InlineData(1f / 30f)]
        public void J64_WheelSeatSteersTheShipWhileOccupied(float frameTime)
        {
            // Running at both 60 and 30 fps checks that the wheel's steering rate does not depend
            // on frame time.
            Driver.FrameTime = frameTime;
            var (_, ship) = MapScene.Seagate(100f, false, Vector3.zero);
            var wheel = Seat<ShipWheel>(new GameObject("Wheel"), w => TestWorld.Set(w, "ship", ship));
            var game = TestWorld.Host();

            wheel.ForceLook.Interact(game.Local);
            Driver.SetAxis("HorizontalMovement", 1f);
            Driver.RunFor(0.5f);
            // With full right input, the turn is between 40 and 70 after 0.5 s and reaches the 90
            // cap after 1 s.
            Assert.InRange(ship.CurrentTurn, 40f, 70f);
            Driver.RunFor(0.5f);
            Assert.Equal(90f, ship.CurrentTurn);

            // A second Interact leaves the seat; afterwards opposite input must leave the turn at
            // 90, so the ship keeps its last turn when nobody is steering.
            wheel.ForceLook.Interact(game.Local);
            Assert.Null(wheel.ForceLook.OccupierServer);
            Driver.SetAxis("HorizontalMovement", -1f);
            Driver.RunFor(0.5f);
            Assert.Equal(90f, ship.CurrentTurn);
        }

        [Fact]
        public void J64_CannonSeatFiresOnCooldownUntilAmmoRunsOut()
        {
            var pool = MapScene.Pool();
            GameObject shell = Driver.Prefab("Shell");
            shell.AddComponent<Mirror.NetworkIdentity>();
            shell.AddComponent<Rigidbody>();
            // The pooled shell is filled with TestWorld.Fill, so the cannon has a projectile
            // prefab to spawn.
            pool.thrownProjectiles = new[] { TestWorld.Fill(shell.AddComponent<ProjectileInAir>(), 1) };
            var cannon = Seat<Cannon>(new GameObject("Cannon"), c =>
            {
                TestWorld.Set(c, "infiniteAmmo", false);
                // With infinite ammo off and two rounds, holding fire must stop after exactly two
                // shots.
                TestWorld.Set(c, "maxAmmo", 2);
            });
            int shots = 0;
            cannon.OnShootOnServer += _ => shots++;
            var game = TestWorld.Host();

            cannon.ForceLook.Interact(game.Local);
            Driver.Hold("Fire1", true);
            // The first shot comes within 0.1 s of holding fire, and the second within the next
            // second under the cooldown. Two shells are then in the scene.
            Driver.RunFor(0.1f);
            Assert.Equal(1, shots);
            Driver.RunFor(1f);
            Assert.Equal(2, shots);
            Assert.Equal(2, Object.FindObjectsByType<ProjectileInAir>(FindObjectsSortMode.None).Length);
        }

        [Fact]
        public void J64_SideBoatDocksAndEjectsItsOccupantOntoTheShip()
        {
            var (ship, side, dock) = ShipWithSideBoat();
            var game = TestWorld.Host();

            // At start the side boat is docked: its rigidbody is kinematic and it sits on the dock
            // transform.
            Assert.True(side.IsDocked && side.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(dock.position, side.transform.position);
            var seat = side.GetComponent<ForceLook>();
            seat.Interact(game.Local);
            Assert.Same(game.Local, seat.OccupierServer);

            // Ejecting frees the seat at once and turns off the player's constraint. The player
            // then flies toward the ship, and the run stops once they are falling at or below the
            // ship's centre height, capped at 600.
            side.EjectButton();
            Assert.Null(seat.OccupierServer);
            Assert.False(game.Local.ConstraintClient.Enabled);
            Driver.RunUntil(() => game.Local.data.velocityY < 0 && game.Local.Position.y <= ship.BoatCenter.y, 600);
            // The landing is judged horizontally only: within 0.5 of BoatCenter.
            Assert.InRange((game.Local.Position - ship.BoatCenter).WithoutYAxis().magnitude, 0f, 0.5f);
        }

        [Fact]
        public void J64_PulleyReleasesTheSideBoatThenWindsItBackOnARope()
        {
            var (_, side, dock) = ShipWithSideBoat();
            var ropeGo = new GameObject("Rope");
            // The rope starts at (6, 5, 0), and its far end is the side boat's ropeTransform.
            ropeGo.transform.position = new Vector3(6, 5, 0);
            var rope = Part<PulleySystem>(ropeGo, r =>
            {
                TestWorld.Set(r, "startTransform", r.transform);
                TestWorld.Set(r, "objectA", TestWorld.Get(side, "ropeTransform"));
                TestWorld.Set(r, "seaLevel", -100f);
            });
            var pulleyGo = new GameObject("Pulley");
            pulleyGo.AddComponent<Mirror.NetworkIdentity>();
            var pulley = Part<SideboatPulley>(pulleyGo, p =>
            {
                TestWorld.Set(p, "targetBoat", side);
                TestWorld.Set(p, "pulley", rope);
            });
            TestWorld.Host();
            // Hold feeds the pulley the two held flags directly, as if a looking player pressed or
            // released.
            void Hold(bool hold) => ((IInteractable)pulley).LookUpdate(default, hold, hold, default);

            // One press and release lets the boat go. After 1.5 s it is undocked and dynamic, the
            // rope is fully out, and the line runs from the pulley to the boat with its middle
            // sagging below the straight midpoint.
            Hold(true);
            Hold(false);
            Driver.RunFor(1.5f);
            Assert.False(side.IsDocked || side.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(1f, rope.NormalizedRopeLength);
            var line = (LineRenderer)TestWorld.Get(rope, "lineRenderer");
            Vector3 start = line.GetPosition(0), end = line.GetPosition(line.positionCount - 1);
            Assert.Equal(rope.transform.position, start);
            Assert.Equal(side.transform.position, end);
            Assert.True(line.GetPosition(line.positionCount / 2).y < Mathf.Lerp(start.y, end.y, 0.5f));

            // Holding winds the boat back: about half the rope after 0.5 s, with the boat and the
            // rope reporting the same length. It is docked on the dock again 1.7 s after winding
            // began.
            Hold(true);
            Driver.RunFor(0.5f);
            Assert.InRange(side.NormalizedRopeLength, 0.4f, 0.6f);
            Assert.Equal(side.NormalizedRopeLength, rope.NormalizedRopeLength);
            Driver.RunFor(1.2f);
            Assert.True(side.IsDocked);
            Assert.Equal(dock.position, side.transform.position);
        }
    }
}
