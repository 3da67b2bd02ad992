/*
 * Each member is a distinct power of two, so values combine; InHouse | OnBoat is 513.
 */
using System;

[Flags]
public enum SafeFlags
{
    None = 0,
    InHouse = 1,
    ChaseZone = 2,
    NoInsanityStuff = 4,
    NoEnemyTargetting = 8,
    InConcertZone = 16,
    InCabin = 32,
    InRathole = 64,
    NoInstrumental = 128,
    NoBoxing = 256,
    OnBoat = 512,
    OnIsland = 1024
}
