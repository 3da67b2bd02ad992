/*
 * Declares a networked behaviour that adds no members of its own.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Events;

public class FinishCarAndGetOutOfThere : NetworkBehaviour
{
}
