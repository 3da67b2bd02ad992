/*
 * Serializable plain classes for one save: the story flags and the player boat's state. The boat's
 * position is stored as X and Z only, along with its yaw, fuel and whether it was pushed out to
 * sea.
 */
using System;
using UnityEngine;

[Serializable]
public class SeagateStory
{
    public bool reachedShootoutZone;
    public bool stoppedByAminakuIsland;
    public bool beatenAminakuBoss;
    public bool givenCupcakeToCellMonster;
}

[Serializable]
public class PlayerBoatSaveData
{
    public bool pushedToTheSea;

    public float positionX;
    public float positionZ;
    public float yaw;
    public float fuelReserve;
}

[Serializable]
public class SeagateSaveData
{
    public SeagateStory story;
    public PlayerBoatSaveData playerBoat;
}
