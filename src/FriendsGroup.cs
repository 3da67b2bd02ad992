/*
 * Keeps a set of players and derives values from it: Center averages their positions, and
 * GetFriendsNearby counts members other than a given player. The set is a public readonly HashSet,
 * so callers add and remove players directly, and adding the same player twice has no effect.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FriendsGroup
{
    public readonly HashSet<PlayerController> players = new HashSet<PlayerController>();

    public int AmountOfPlayersInGroup => players.Count;


    public Vector3 Center
    {
        get
        {
            Vector3 zero = Vector3.zero;
            // An empty group throws instead of returning a point, and a single player's position
            // is returned directly. Example: players at (0,0,0) and (4,0,2) give (2,0,1).
            switch (AmountOfPlayersInGroup)
            {
                case 0:
                    throw new Exception("no players in this group");
                case 1:
                    return players.First().Position;
                default:
                    foreach (PlayerController player in players)
                    {
                        if (!(player == null))
                        {
                            zero += player.Position;
                        }
                    }
                    zero /= (float)players.Count;
                    return zero;
            }
        }
    }

    public int GetFriendsNearby(PlayerController me)
    {
        int num = 0;
        foreach (PlayerController player in players)
        {
            // Every other member is counted regardless of distance, so if me is not in the set the
            // result is the full count.
            if (!(player == me))
            {
                num++;
            }
        }
        return num;
    }
}
