/*
 * Kinds of surface material, with Concrete as the zero default.
 */
using UnityEngine;

public enum SurfaceType
{
    Concrete,
    Grass,
    Metal,
    Tile,
    CarpetAndMud,
    Wood,
    BasketballGround,
    Snow
}
