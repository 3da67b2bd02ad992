/*
 * Tests ZortageneThink's map scenario on a host: Dexter's delayed spawn after the TV shop blows
 * up, the lone-player skinwalker event, the garage win that ends the map, the floor-two backrooms
 * block, and ZortageneLight's power cut. Most tests pool map objects, make the map networked,
 * host, and then step time. Private members are reached through TestWorld, Get and reflection.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace Tests
{
    public class J58_ZortageneMapTests
    {
        public J58_ZortageneMapTests() => TestWorld.Fresh();

        /// <summary>
        /// Counts how many times the game-end hook is called.
        /// </summary>
        class Ender : IGameEnd
        {
            public int calls;
            public void OnGameIsGonnaEnd() => calls++;
        }

        [Fact]
        public void J58_DexterSpawnsAtFurthestVentAfterTvShopExplodes()
        {
            TestWorld.Vents(new Vector3(0, 0, -8), new Vector3(0, 0, -30));
            MapScene.Pool();
            var map = MapScene.Networked<ZortageneThink>("Map");
            var game = TestWorld.Host();
            map.OnTVShopExploded();
            // At 0.25 s frames, 110 s takes 440 frames. No Dexter exists at 110 s, and one stands
            // at the furthest vent, z -30, by 115 s.
            Driver.FrameTime = 0.25f;
            Driver.RunFor(110f);
            Assert.Empty(Object.FindObjectsByType<Dexter>(FindObjectsSortMode.None));
            Driver.RunFor(5f);
            var dexter = Assert.Single(Object.FindObjectsByType<Dexter>(FindObjectsSortMode.None));
            Assert.Equal(new Vector3(0, 0, -30), dexter.transform.position);
        }

        [Fact]
        public void J58_LonePlayerEventSkipsUntargettablePlayers()
        {
            TestWorld.Vents(new Vector3(0, 0, -8));
            MapScene.Pool();
            MapScene.Networked<ZortageneThink>("Map");
            var game = TestWorld.Host();
            // The private static delegate is read by reflection. Invoking it acts as if the player
            // had just become alone.
            var becomeAlone = (System.Action<PlayerController>)typeof(PlayerSync).GetField("OnAnyPlayerBecomeAlone", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // A lone player who is untargettable when the 15 s pass gets no skinwalkers, even outside any safe zone.
            Random.InitState(1); // first roll >= 0.99
            becomeAlone(game.Local);
            // The cutscene starts right after the event, so the player is untargettable when the
            // 15 s run out.
            game.Local.InCutscene = true;
            Driver.RunFor(16f);
            Assert.Empty(Object.FindObjectsByType<SkinwalkerBase>(FindObjectsSortMode.None));
            game.Local.InCutscene = false;
            // Reseeding repeats the same first roll, so only targettability differs between the
            // two runs.
            Random.InitState(1);
            becomeAlone(game.Local);
            Driver.RunFor(16f);
            Assert.NotEmpty(Object.FindObjectsByType<SkinwalkerBase>(FindObjectsSortMode.None));
        }

        [Fact]
        public void J58_WinningTheGarageEndsTheMap()
        {
            MapScene.Plain<ObjectiveManager>("Objectives");
            new GameObject("Audio").AddComponent<AudioPooling>();
            var map = MapScene.Networked<ZortageneThink>("Map");
            var ender = new Ender();
            MapThinkBase.OnGameEnds.Add(ender);
            int wins = 0;
            System.Action onWin = () => wins++;
            MapThinkBase.OnMapWin += onWin;
            TestWorld.Host();
            map.WinGarageSequence();
            Driver.RunFor(0.1f);
            // Within 0.1 s the map is ending, each game-end hook and win handler has run once, and
            // plushie spawns are refused.
            Assert.True(MultiplayerNetworkManager.MapIsEnding);
            Assert.Equal(1, ender.calls);
            Assert.Equal(1, wins);
            Assert.False(map.CanSpawnSkinwalkerByPlushie());
            GameObject door = (GameObject)map.Get("garageDoor");
            Driver.RunFor(10f);
            // The garage door is still active 10.1 s after the win and inactive by 15.1 s.
            Assert.True(door.activeSelf);
            Driver.RunFor(5f);
            Assert.False(door.activeSelf);
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void J58_BackroomsBlockedOnFloorTwo(int floor, bool allowed)
        {
            var floors = MapScene.Networked<FloorManager>("Floors");
            // The floor is set before the map exists. Floor 1 allows the backrooms and floor 2
            // does not.
            TestWorld.Set(floors, "currentFloor", floor);
            var map = MapScene.Networked<ZortageneThink>("Map");
            Assert.Equal(allowed, map.CanGoToBackrooms());
        }

        [Fact]
        public void J58_PowerCutDarkensAndNotifies()
        {
            var mat = new Material((Shader)null);
            mat.SetColor(ZortageneLight.HASH_EMISSION, Color.white);
            var go = new GameObject("Light");
            go.SetActive(false);
            // Built inactive so the material list and volume profile are in place when the light
            // wakes.
            var light = TestWorld.Fill(go.AddComponent<ZortageneLight>(), 1);
            TestWorld.Set(light, "activationMats", new[] { mat });
            var profile = new VolumeProfile();
            var indirect = new IndirectLightingController();
            profile.components.Add(indirect);
            ((Volume)light.Get("volume")).profile = profile;
            go.SetActive(true);
            bool? power = null;
            var cutoff = MapScene.Plain<PowerCutoffable>("Fridge");
            ((UnityEngine.Events.UnityEvent<bool>)cutoff.Get("PowerStateChange")).AddListener(p => power = p);

            // Cutting power turns the emission black, turns the indirect lighting override on, and
            // raises PowerStateChange with false. Restoring power brings the emission back to
            // white and raises true.
            light.SetLightsStatus(false);
            Assert.False(ZortageneLight.PowerStatus);
            Assert.Equal(Color.black, mat.GetColor(ZortageneLight.HASH_EMISSION));
            Assert.True(indirect.active);
            Assert.False(power);

            light.SetLightsStatus(true);
            Assert.True(ZortageneLight.PowerStatus);
            Assert.Equal(Color.white, mat.GetColor(ZortageneLight.HASH_EMISSION));
            Assert.True(power);
        }
    }
}
