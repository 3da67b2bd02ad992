/*
 * Skinwalker variant whose ritual start and stop do nothing, and whose Weaved always returns true.
 */
using UnityEngine;
using Mirror;
public class SkinwalkerBackrooms : FriendlySkinwalker
{
    public override void StartRitual(PlayerController chosenOne){

    }

    public override void StopRitual(){

    }

    public override bool Weaved()
    {
        return true;
    }
}
