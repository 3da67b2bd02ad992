/*
 * Tests map-level logic: ZortageneThink's timed skinwalker spawns from vents, MapEvents dispatch
 * by name, vent distance queries and RoomManager's per-room time per entity. Each test starts from
 * TestWorld.Fresh. Objects whose fields must be set before they wake are built inactive and
 * switched on afterwards. A game is then hosted and time moves with Driver.RunFor.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    public class J57_MapBrainTests
    {
        public J57_MapBrainTests() => TestWorld.Fresh();

        [Fact]
        public void J57_TickSpawnsFriendlySkinwalkerAtFurthestVent()
        {
            TestWorld.Vents(new Vector3(0, 0, -5), new Vector3(0, 0, -40));
            MapScene.Pool();
            var map = MapScene.Networked<ZortageneThink>("Map");
            TestWorld.Host();
            map.skinwalkerSpawnCooldown = 7f;
            Driver.RunFor(5.05f);
            Assert.Empty(MapThinkBase.activeSkinwalkers);
            // The cooldown is exactly 2 after 5.05 s, not 1.95, so it falls by 5 at a tick rather
            // than with each frame.
            Assert.Equal(2f, map.skinwalkerSpawnCooldown, 3);

            Driver.RunFor(5f);
            // The next tick takes the cooldown below zero. A skinwalker then spawns at the
            // furthest vent, z -40 rather than z -5, and the cooldown resets to between 120 and
            // 240.
            var skinwalker = Assert.Single(MapThinkBase.activeSkinwalkers);
            Assert.Equal(new Vector3(0, 0, -40), skinwalker.transform.position);
            Assert.InRange(map.skinwalkerSpawnCooldown, 120f, 240f);
        }

        [Fact]
        public void J57_AtMostTwoSkinwalkers()
        {
            TestWorld.Vents(new Vector3(0, 0, -40));
            MapScene.Pool();
            var map = MapScene.Networked<ZortageneThink>("Map");
            TestWorld.Host();
            // Three forced ticks give three chances to spawn, yet only two skinwalkers exist.
            for (int i = 0; i < 3; i++)
            {
                map.skinwalkerSpawnCooldown = 0f;
                Driver.RunFor(5f);
            }
            Assert.Equal(2, MapThinkBase.activeSkinwalkers.Count);
        }

        [Fact]
        public void J57_MapEventsRunByNameAndLogUnknown()
        {
            int opened = 0;
            var open = new UnityEvent();
            open.AddListener(() => opened++);
            var go = new GameObject("MapEvents");
            // Inactive while mapEvents is set, so the component wakes with the list already in
            // place.
            go.SetActive(false);
            go.AddComponent<Mirror.NetworkIdentity>();
            var events = go.AddComponent<MapEvents>();
            TestWorld.Set(events, "mapEvents", new[] { new MapEvent { eventType = "open", mapEvent = open } });
            go.SetActive(true);
            TestWorld.Host();

            events.ExecuteMapEventOnServer("open");
            events.ExecuteMapEvent("open");
            string errors = TestWorld.Errors(() => events.ExecuteMapEvent("close"));
            // The server call and the direct call each ran the "open" event once, and the unknown
            // name only logs an error.
            Assert.Equal(2, opened);
            Assert.Contains("There was not an event named 'close'", errors);
        }

        [Fact]
        public void J57_VentQueries()
        {
            // The vents lie 10, 20 and 50 units from the origin.
            var vents = TestWorld.Vents(new Vector3(0, 0, 10), new Vector3(0, 0, -20), new Vector3(50, 0, 0));
            var game = TestWorld.Host();

            Assert.True(vents.GetVentClosestToPosition(Vector3.zero, false, out var v));
            Assert.Equal(new Vector3(0, 0, 10), v.pos);
            // With the flag set, the vent at z 10 is passed over and the one at z -20 is returned.
            Assert.True(vents.GetVentClosestToPosition(Vector3.zero, true, out v));
            Assert.Equal(new Vector3(0, 0, -20), v.pos);
            Assert.True(vents.GetVentFurthestFromPosition(Vector3.zero, true, out v));
            Assert.Equal(new Vector3(50, 0, 0), v.pos);
            // Only the vent 20 away falls between 15 and 30, and no vent lies between 60 and 90.
            Assert.True(vents.GetVentClosestToPosition(Vector3.zero, 15f, 30f, out v));
            Assert.Equal(new Vector3(0, 0, -20), v.pos);
            Assert.False(vents.GetVentClosestToPosition(Vector3.zero, 60f, 90f, out _));
            Assert.True(vents.GetVentPositionAccordingToPlayers(30f, new[] { game.Local }, out Vector3 far));
            Assert.Equal(new Vector3(50, 0, 0), far);
            Assert.False(vents.GetVentPositionAccordingToPlayers(60f, new[] { game.Local }, out _));
        }

        [Fact]
        public void J57_RoomsTrackEntityTimeAndChanges()
        {
            var go = new GameObject("Rooms");
            go.SetActive(false);
            go.AddComponent<Mirror.NetworkIdentity>();
            var rooms = go.AddComponent<RoomManager>();
            // There are two rooms, hall at index 0 and lab at index 1, each with one point (x 0
            // and x 10) and one box volume.
            TestWorld.Set(rooms, "roomSetup", new[] { new RoomManager.RoomSetup { roomName = "hall" }, new RoomManager.RoomSetup { roomName = "lab" } });
            TestWorld.Set(rooms, "ports", new RoomManager.RoomPort[0]);
            GameObject setup = TestWorld.Child(go, "setup");
            var volumes = new RoomVolume[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject room = TestWorld.Child(setup, "room");
                TestWorld.Child(TestWorld.Child(room, "points"), "p").transform.position = new Vector3(i * 10, 0, 0);
                GameObject volume = TestWorld.Child(TestWorld.Child(room, "volumes"), "v");
                volume.AddComponent<BoxCollider>();
                volumes[i] = volume.AddComponent<RoomVolume>();
            }
            go.SetActive(true);
            var walker = new GameObject("walker");
            var entity = walker.AddComponent<RoomEntity>();
            var col = walker.AddComponent<CapsuleCollider>();
            int changes = 0;
            entity.OnRoomChanged += (_, _) => changes++;
            TestWorld.Host();

            Driver.Send(volumes[1].gameObject, "OnTriggerEnter", col);
            Assert.Equal("lab", entity.CurrentRoom.room.roomName);
            Driver.RunFor(1f);
            Driver.Send(volumes[1].gameObject, "OnTriggerExit", col);
            Assert.Null(entity.CurrentRoom);
            // Entering the lab and leaving it each raise OnRoomChanged once.
            Assert.Equal(2, changes);
            Assert.Equal(entity, RoomManager.Data[1].GetMostTimeSpendingEntity(true, false));
            // About 1 s inside the lab is recorded for the walker, while the hall has no entity
            // with any time.
            Assert.InRange(RoomManager.Data[1].totalTimeSpent[entity], 0.7f, 1.1f);
            Assert.Null(RoomManager.Data[0].GetMostTimeSpendingEntity(true, false));
        }
    }
}
