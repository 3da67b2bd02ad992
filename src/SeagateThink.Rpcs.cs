/*
 * Moves every player into the dungeon cells behind a screen fade, through one routine shared by
 * the client RPC and direct calls. On the server it respawns players and clears their interior
 * first. After a quarter-second delay it teleports each player to a cell spawnpoint, and the
 * server records each player's cell index in cellPositions.
 */
using DG.Tweening;
using Mirror;
using UnityEngine;

public partial class SeagateThink
{
    [ClientRpc]
    void DungeonDizRpc()
    {
        DungeonDiz();
    }

    void DungeonDiz()
    {
        //inits fade
        StaticInstance<InitUI>.Instance.Fade(1);

        //every player is respawned and stopped until teleported into the cells
        if (NetworkServer.active)
        {
            // A fresh map on each run drops cell indices from any earlier run, and only the server
            // fills it.
            cellPositions = new();
            foreach (var player in PlayerController.AllPlayers)
            {
                player.RespawnOnServer();
                player.SetInteriorOnServer(null);
            }
        }

        foreach (var player in PlayerController.AllPlayers)
        {
            player.StoppedByBlackScreen = true;
        }

        TryUtils.InvokeIn(this, .25f, () =>
        {
            int spawnPointsCount = cellSpawnpoints.childCount;
            for (int i = 0, count = PlayerController.AllPlayers.Count; i < count; i++)
            {
                PlayerController player = PlayerController.AllPlayers[i];
                // Players wrap around the spawnpoints: with 3 spawnpoints the fourth player (i =
                // 3) gets cell 0.
                int positionInBoat = i % spawnPointsCount;
                if (NetworkServer.active)
                {
                    cellPositions[player] = positionInBoat;
                }

                Transform cell = cellSpawnpoints.GetChild(positionInBoat);
                player.Teleport(cell.position);
                // Yaw is copied so each player faces the way their cell spawnpoint faces.
                player.data.yaw = cell.eulerAngles.y;
                player.StoppedByBlackScreen = false;
            }

            //fades out
            StaticInstance<InitUI>.Instance.Fade(0);
        });
    }
}
