/*
 * Lists the item kinds as one-byte values numbered from zero in declaration order, the form
 * ItemSpreadItem stores.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// Inserting or reordering members shifts the value of every later member.
/// </summary>
public enum AllItems : byte
{
    Flashlight,
    Saw,
    DoorKey,
    GasCan,
    CabinetKey,
    VanTire,
    RubiksCube,
    Aminaking,
    BowlingBall,
    IDCard,
    ThrowableBottle,
    Airhorn,
    Bounty,
    Zorran,
    Recorder,
    Guitar,
    Violin,
    Accordion,
    PlushieZorti,
    JimmysKey,
    MudurHeart,
    BoxingGloves,
    GrapplingHook,
    Snowball,
    Boomerang,
    YeniRaki,
    WaterGun,
    AminakuCrown,
    ThrowableCheese,
    ThrowableCupcake,
    FlareGun,
    FlareShell,
    IcedCoffee,
    Tutorial,
}
