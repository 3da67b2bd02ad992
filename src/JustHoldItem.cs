/*
 * A hand item that adds no behavior of its own; everything comes from HandItem.
 */
using UnityEngine;

public class JustHoldItem : HandItem
{
}
