/*
 * Tests for the Seagate map's saving, water projection, boat lookup and fuel totals. SaveMap
 * writes seagatesave.bin under the persistent data path, and a map built later reads it, so a
 * saved file overrides the fuel and position passed to MapScene.Seagate. Unreadable save text
 * leaves the map on those passed values.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J63_SeagateMapTests
    {
        public J63_SeagateMapTests() => TestWorld.Fresh();

        static string SavePath => Application.persistentDataPath + "/seagatesave.bin";

        [Fact]
        public void J63_SaveAndLoadRestoreStoryAndBoat()
        {
            var (map, boat) = MapScene.Seagate(220f, true, Vector3.zero);
            boat.IsStopped = true;
            TestWorld.Host();
            boat.transform.SetPositionAndRotation(new Vector3(30, 0, 40), Quaternion.Euler(0, 90, 0));
            map.Story.beatenAminakuBoss = true;
            map.SaveMap();
            string json = File.ReadAllText(SavePath);

            // A fresh world gets the saved text back and a map built with other fuel and another
            // position, so the checks show the file's values win.
            TestWorld.Fresh();
            File.WriteAllText(SavePath, json);
            (map, boat) = MapScene.Seagate(10f, false, new Vector3(5, 0, 5));
            TestWorld.Host();
            Assert.True(map.Story.beatenAminakuBoss);
            // The loaded boat is at sea again: it burns its loaded fuel while hosting starts.
            Assert.InRange(boat.FuelReserve, 219f, 219.99f);
            Assert.Equal(30f, boat.transform.position.x, 1);
            Assert.Equal(40f, boat.transform.position.z, 1);
            Assert.Equal(90f, boat.transform.eulerAngles.y, 1);
            map.SaveMap();
            // Saving again records the boat as pushed to the sea.
            Assert.Contains("\"pushedToTheSea\":true", File.ReadAllText(SavePath));
        }

        [Fact]
        public void J63_CorruptSaveStartsFresh()
        {
            // Text that cannot be parsed as JSON.
            File.WriteAllText(SavePath, "{not json");
            var (map, boat) = MapScene.Seagate(10f, false, new Vector3(5, 0, 5));
            TestWorld.Host();
            // A save object still exists, and the story, fuel and position come from the map's own
            // arguments.
            Assert.NotNull(map.Save);
            Assert.False(map.Story.beatenAminakuBoss);
            Assert.Equal(10f, boat.FuelReserve);
            Assert.Equal(new Vector3(5, 0, 5), boat.transform.position);
        }

        [Fact]
        public void J63_WaterProjectionAndClosestBoat()
        {
            // Projecting a point onto water fails before any map exists.
            Assert.False(SeagateThink.ProjectPointOnWater(Vector3.one, out _));
            var (map, boat) = MapScene.Seagate(10f, false, new Vector3(5, 0, 5));
            // Before hosting starts, no boat is found and the distance is float.MaxValue.
            Assert.Null(map.GetClosestBoat(Vector3.zero, out float none));
            Assert.Equal(float.MaxValue, none);
            TestWorld.Host();
            Assert.True(SeagateThink.ProjectPointOnWater(new Vector3(3, 7, 3), out float height));
            Assert.Equal(0f, height);
            Assert.Same(boat, map.GetClosestBoat(Vector3.zero, out float d));
            Assert.Equal(50f, d, 3);
        }

        [Fact]
        public void J63_FuelTotalCountsReserveAndCarriedCans()
        {
            var (map, boat) = MapScene.Seagate(100f, false, Vector3.zero);
            var game = TestWorld.Host();
            game.Local.Inventory.AddItem((byte)AllItems.GasCan);
            // A 100 reserve plus one carried gas can totals 250, so a carried can counts for 150.
            Assert.Equal(250f, map.GetFuelHasTotal());
            // The players' needs list the gas can with a bias of 0.5.
            Assert.Contains(map.WhatThePlayersNeedRightNow(), b => b.item == AllItems.GasCan && System.Math.Abs(b.bias - 0.5f) < 1e-4f);
        }
    }
}
