/*
 * Static helpers that choose which player a spectator watches, walking PlayerController.AllPlayers
 * in a ring and skipping dead players.
 */
using UnityEngine;
using DG.Tweening;
using Mirror;
using UnityEngine.Playables;

public static class SpectatorSystem
{
    public static PlayerController GetPlayerByIndex(int index)
    {
        return PlayerController.AllPlayers[index];
    }

    public static int GetPlayerIndex(PlayerController player)
    {
        for (int i = 0; i < PlayerController.AllPlayers.Count; i++)
        {
            var current = PlayerController.AllPlayers[i];
            if (current == player)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Starts from the slot after currentIndex and checks the current player last: with three
    /// players and currentIndex 1, it tries 2, then 0, then 1. If every player is dead or the list
    /// is empty, currentIndex becomes -1 and null is returned.
    /// </summary>
    public static PlayerController GetNextSpectator(ref int currentIndex)
    {
        if (currentIndex == -1)
            currentIndex = 0;

        for (int i = 0; i < PlayerController.AllPlayers.Count; i++)
        {
            var nextIndex = (i + currentIndex + 1) % PlayerController.AllPlayers.Count;

            var player = PlayerController.AllPlayers[nextIndex];

            if (!player.IsDead)
            {
                currentIndex = nextIndex;
                return player;
            }
        }

        currentIndex = -1;

        return null;
    }
}
