/*
 * Tests the raid boat and pirate ship enemies on a Foes-built host, with a remote watcher kept in
 * a cutscene and a player boat at the origin. The constructor pools a Badboat offset to x -6 with
 * its Johnny spawn point 2 units ahead, a HotPotato with its own FakeParent, and a BlindJohnny
 * character. Run advances time in 0.1 s slices through Foes.RunGrounded, passing the current
 * Johnny, or null before he exists. The pirate tests build a ship with Seat and Ship, then call a
 * behaviour's Update by hand and read the PlayerInput it fills.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J54_RaidTests
    {
        readonly HostedGame game;
        readonly RemoteClient watcher;

        public J54_RaidTests()
        {
            TestWorld.Fresh();
            game = Foes.Host();
            game.Join(76561198000000002, "Watcher").InCutscene = true; // (only watches)
            watcher = game.Remotes[0];
            EnemyScene.PlayerBoat(Vector3.zero);

            GameObject raid = Driver.Prefab("Badboat");
            raid.AddComponent<NetworkIdentity>();
            raid.AddComponent<FakeParent>();
            var badboat = TestWorld.Fill(raid.AddComponent<Badboat>(), 1);
            // With this offset the first test expects the boat at (-6, 0, 0). With the spawn point
            // 2 units forward, Johnny appears near (-6, 0, 2).
            TestWorld.Set(badboat, "offset", new Vector3(-6f, 0f, 0f));
            ((Transform)TestWorld.Get(badboat, "blindJohnnySpawnPoint")).localPosition = new Vector3(0f, 0f, 2f);
            GameObject potato = Driver.Prefab("HotPotato");
            potato.AddComponent<NetworkIdentity>();
            var hot = TestWorld.Fill(potato.AddComponent<HotPotato>(), 1);
            TestWorld.Set(hot, "fakeParent", potato.AddComponent<FakeParent>());
            EnemyScene.Pool(badboat, hot, Foes.Character<BlindJohnny>("BlindJohnny"));
        }

        /// <summary>
        /// Null until the raid releases Johnny; Run passes that null to RunGrounded in the
        /// meantime.
        /// </summary>
        static BlindJohnny Johnny => Object.FindFirstObjectByType<BlindJohnny>();

        void Run(float seconds)
        {
            // The number of 0.1 s slices is seconds × 10 rounded. For example, 3.9 gives 39 slices
            // and 0.2 gives 2.
            for (int i = 0; i < Mathf.RoundToInt(seconds * 10f); i++)
            {
                Foes.RunGrounded(Johnny, 0.1f);
            }
        }

        [Fact]
        public void J54_RaidBoatBringsBlindJohnnyWithAHotPotatoAndLeavesWhenItBlows()
        {
            // The player stands at (-3, 0, 2), 3 units along x from where Johnny appears.
            game.Local.Teleport(new Vector3(-3f, 0f, 2f));
            Badboat raid = SpawnManager.SpawnBadboat(true);
            var anim = (Animator)TestWorld.Get(raid, "anim");
            // After 3.9 s the boat has arrived but Johnny has not. After 2 more slices he stands
            // at his spawn point holding the potato, and the gate is opening.
            Run(3.9f);
            Assert.Equal(new Vector3(-6f, 0f, 0f), raid.transform.position);
            Assert.Null(Johnny);

            Run(0.2f);
            BlindJohnny johnny = Johnny;
            HotPotato potato = Object.FindFirstObjectByType<HotPotato>();
            Assert.True((johnny.transform.position - new Vector3(-6f, 0f, 2f)).magnitude < 0.2f);
            Assert.Same(johnny, potato.Holder);
            Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("OpenGate"));

            // Johnny turns to the player and pushes: the potato goes with the push.
            Run(1.5f);
            // After the push the local player holds the potato.
            Assert.Same(game.Local, potato.Holder);

            // The 30 s fuse ends in a hot potato explosion; the raid boat then leaves.
            Run(28f);
            Vector3 at = potato.transform.position;
            Run(0.5f);
            Assert.True(potato == null);
            ExplosionMessage blast = watcher.Received<ExplosionMessage>().Single();
            Assert.Equal(ExplosionType.HotPotato, blast.explosionType);
            Assert.Equal(at, blast.position);
            Run(1f);
            // 1 s after the blast the boat's animator is in GTFO, and 4 s later the boat is
            // destroyed.
            Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("GTFO"));
            Run(4f);
            Assert.True(raid == null);
        }

        [Fact]
        public void ThePotatoMovesOnlyOnItsHoldersPushAndItsFuseReachesJoiners()
        {
            PlayerController other = game.Join(76561198000000003, "Other");
            HotPotato potato = SpawnManager.SpawnHotPotato(Vector3.zero);
            potato.SetHolderOnServer(game.Local);
            // Only a push whose first argument is the current holder moves the potato, to the
            // second argument. Here the non-holder pushes, so nothing changes.
            GameData.OnPushed(other, game.Local);
            Assert.Same(game.Local, potato.Holder);
            GameData.OnPushed(game.Local, other);
            Assert.Same(other, potato.Holder);

            // What a joiner reads: 20 s left, carried by the holder.
            Driver.RunFor(10f);
            // The state is saved 10 s into the fuse and applied 10 s later. The potato then lasts
            // about 20 s more, past 19.8 s and gone by 20.1 s, so the restored state replaces the
            // fuse time that had already run.
            var state = new NetworkWriter();
            potato.OnSerialize(state, true);
            Driver.RunFor(10f);
            potato.OnDeserialize(new NetworkReader(state.ToArraySegment()), true);
            // One step lets the FakeParent follow the holder read from the state.
            Driver.Step();
            Assert.Same(other.Anims.ModelTransform, potato.GetComponent<FakeParent>().Follow.parent);
            Driver.RunFor(19.8f);
            Assert.True(potato != null);
            Driver.RunFor(0.3f);
            Assert.True(potato == null);
        }

        /// A seat (cannon, wheel) spawned on the host with the ForceLook it runs from.
        static T Seat<T>(string name) where T : ForceLookInteractable
        {
            var look = EnemyScene.Make<ForceLook>(name);
            // The GameObject stays inactive while the component is added and its forceLooker and
            // fields are set, so Unity defers Awake until they are in place.
            look.gameObject.SetActive(false);
            var seat = TestWorld.Fill(look.gameObject.AddComponent<T>().Set("forceLooker", look), 1);
            look.gameObject.SetActive(true);
            // Spawned on the server so the seat's ForceLook can record a server-side occupier.
            NetworkServer.Spawn(look.gameObject);
            return seat;
        }

        /// A pirate ship (its deck at the origin) with its captain, one crewman, a cannon and a wheel.
        static PirateShip Ship(CaptainPirateSkinwalker captain, CrewSkinwalker crew)
        {
            new GameObject("Grappling").AddComponent<GrapplingHookManager>();
            Cannon cannon = Seat<Cannon>("Cannon");
            ShipWheel wheel = Seat<ShipWheel>("Wheel");
            // The ship is made without being spawned, so the test can read its cannon before
            // calling NetworkServer.Spawn itself.
            return EnemyScene.Make<PirateShip>("PirateShip", s => TestWorld.Fill(s.Set("crew", new[] { crew }).Set("captain", captain)
                .Set("cannons", new[] { cannon }).Set("wheel", wheel), 1), false);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ThePirateCaptainAboardOrdersHimselfToSteerAndTheFirstCrewmanToFireTheCannonAtAPlayer(bool captainAboard)
        {
            var captain = Foes.Character<CaptainPirateSkinwalker>("Captain");
            var crew = Foes.Character<CrewSkinwalker>("Crew");
            PirateShip ship = Ship(captain, crew);
            Cannon cannon = ((Cannon[])TestWorld.Get(ship, "cannons"))[0];
            NetworkServer.Spawn(ship.gameObject);
            if (captainAboard)
            {
                ship.AddOnBoard(captain);
            }
            // After 2.1 s with the captain aboard, the captain runs PirateUseWheel and the crewman
            // runs PirateUseCannon. Without the captain, the crewman runs no PirateUseCannon and
            // the captain no PirateUseWheel.
            Foes.RunGrounded(null, 2.1f);
            var order = TestWorld.Get(crew, "currentBehaviour") as PirateShip.PirateUseCannon;
            Assert.Equal(captainAboard, TestWorld.Get(captain, "currentBehaviour") is PirateShip.PirateUseWheel);
            Assert.Equal(captainAboard, order != null);
            if (!captainAboard)
            {
                return;
            }

            // At its post and facing the ship's way, the crewman takes the cannon, turns to the player and fires.
            game.Local.Teleport(new Vector3(10f, 0f, 0f));
            var input = new PlayerInput();
            crew.data.isGrounded = true;
            // Grounded at the order's own ground position, the crewman counts as standing at his
            // post.
            crew.data.groundPosition = order.GroundPosition;
            // A single 1 s update seats him in the cannon, constrains him, turns his yaw to 90
            // degrees (toward +x, where the player is) and sets useItem.
            order.Update(1f, ref input, crew.data);
            Assert.Same(crew, cannon.ForceLook.OccupierServer);
            Assert.True(crew.data.isConstrainted);
            Assert.Equal(90f, input.camX, 2);
            Assert.True(input.useItem);

            // The captain at the wheel swings it slowly: full right a quarter swing (2.5π s) in.
            var steer = (PirateShip.PirateUseWheel)TestWorld.Get(captain, "currentBehaviour");
            input = new PlayerInput();
            captain.data.isGrounded = true;
            captain.data.groundPosition = steer.GroundPosition;
            // After 2.5π seconds at the wheel, the captain's steering input is 1.
            steer.Update(Mathf.PI * 2.5f, ref input, captain.data);
            Assert.Same(captain, ((ShipWheel)TestWorld.Get(ship, "wheel")).ForceLook.OccupierServer);
            Assert.Equal(1f, input.x, 3);
        }

        [Fact]
        public void APirateTargetsAPlayerAboardANearbyBoatAndComesBackOnHisFirstBoat()
        {
            var pirate = Foes.Character<CaptainPirateSkinwalker>("Captain");
            PlayerBoat near = EnemyScene.PlayerBoat(new Vector3(5f, 0f, 0f));
            // The nearby boat is listed only for one step, long enough for the pirate to find a
            // target on it.
            global::SeagateThink.Boats.Add(near);
            near.AddOnBoard(game.Local);
            PirateShip ship = Ship(pirate, Foes.Character<CrewSkinwalker>("Crew"));
            // Putting the pirate on the ship's ground makes the ship his first boat.
            pirate.OnMovingGroundChanged(ship.Ground);
            Driver.Step();
            global::SeagateThink.Boats.Remove(near);
            Assert.Same(game.Local, pirate.TargetPlayer);

            pirate.MyBoat = near;
            // Even with MyBoat switched to the boat at x 5, the fall-back point is 10 units above
            // the origin, on the pirate ship's deck.
            Assert.Equal(new Vector3(0f, 10f, 0f), pirate.Call("OnFallenUnderMap"));
        }
    }
}
