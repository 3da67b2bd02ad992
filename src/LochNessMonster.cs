/*
 * Every three seconds on the server, collects the boats of all targetable players into a set, so
 * each boat is stored once however often it is seen.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class LochNessMonster : ZortageneMonster
{
    private const float THINK_TIME = 3f;
    
    private WaitForSeconds waiter;
    private HashSet<Boat> playerBoats;
    public override void OnStartServer()
    {
        base.OnStartServer();
        // Created in OnStartServer, so the set exists only on the server.
        playerBoats = new HashSet<Boat>();
        waiter = new WaitForSeconds(THINK_TIME);
        StartCoroutine(Lifetime());
    }

    private IEnumerator Lifetime()
    {
        while (true)
        {
            foreach (var ply in EntityUtils.TargettablePlayers())
            {
                if (ply.MyBoat != null)
                    playerBoats.Add(ply.MyBoat);
            }
            
            yield return waiter;   
        }
    }
    
    public override void OnGameIsGonnaEnd()
    {
    }
}
