using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class J33_ProgressTests : IDisposable
    {
        readonly HostedGame game;
        readonly PlayerController me;
        readonly GameFinisher finisher;
        string completed;

        public J33_ProgressTests()
        {
            TestWorld.Fresh();
            SaveSocket.Load();
            game = T10.Host();
            me = game.Local;
            T10.OnMap();
            var go = T10.Net("Finish");
            finisher = go.AddComponent<GameFinisher>();
            Mirror.NetworkServer.Spawn(go);
            GameFinisher.OnMapComplete += Completed;
        }

        void Completed(string scene) => completed = scene;

        /// The win outlives the world (a static of the network manager): stopping the host clears it, as leaving does.
        public void Dispose()
        {
            GameFinisher.OnMapComplete -= Completed;
            game.Manager.StopHost();
            MultiplayerNetworkManager.CancelEndGame();
        }

        [Fact]
        public void J33_GameFinisher_SavesTheFinishedMap_RaisesCompletion_AndEndsTheGame()
        {
            finisher.Activate();
            Assert.Equal("Map", completed);
            Assert.Contains("Map", SaveSocket.CurrentSave.finishedMaps);
            Assert.Contains("Map", File.ReadAllText(Application.persistentDataPath + "/finished.json"));
            Driver.RunFor(5.1f);
            Assert.True(MultiplayerNetworkManager.ReachedEndGamePointOfNoReturn);
            Assert.False(me.IsDead);
        }

        [Fact]
        public void J33_GameFinisher_KillEverybody_KillsInsteadOfCompleting()
        {
            finisher.KillEverybody = true;
            finisher.Activate();
            Assert.True(me.IsDead);
            Assert.Null(completed);
        }
    }
}
