/*
 * Synchronized random choice among AudioClip items, using the base class unchanged.
 */
using UnityEngine;

public class RandomAudioClip : RandomSynced<AudioClip> {
}
