/*
 * Kinds of noise listener, numbered from zero in declaration order.
 */
using UnityEngine;
using UnityEngine.Events;


public enum NoiseListener
{
    ALARMROBOT,
    MONSTER,
    TELERICK
}
