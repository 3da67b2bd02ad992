/*
 * Identifiers for UI hints, numbered from zero in declaration order.
 */
using UnityEngine;


public enum UIHints
{
    TabForMoreInfo,
    SpaceToJump,
    CtrlToCrouch,
    EToInteract
}
