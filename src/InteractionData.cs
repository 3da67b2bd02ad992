/*
 * Serializable struct whose single field references an items parent transform.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

[Serializable]
public struct InteractionData
{
    public Transform itemsParent;
}
