/*
 * Asset holding default item pickup, drop and equip clips, enum-labelled clip arrays for
 * networked, footstep and physics sounds, plus airhorn and fart sounds.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Telvivan/New Sound Data")]
public class SoundDataScriptable : ScriptableObject
{
    public AudioClip defaultPickupSound;
    public AudioClip defaultDropSound;
    public AudioClip defaultEquipSound;

    [LabeledArray(typeof(AudioNetworkedClips), false)]
    public AudioClip[] networkedClips;
    [LabeledArray(typeof(SurfaceType), false)]
    public AudioClipMultiple[] footstepSounds;
    [LabeledArray(typeof(PhysicsBodyType), false)]
    public AudioClipMultiple[] physicsSounds;

    public AudioClip airhornSound;
    public AudioClipMultiple fart;
}
