/*
 * Step plays a footstep clip through the source, passing a random value from 0.9 to 1.1.
 */
using UnityEngine;

public class DexterAnimationEvents : MonoBehaviour
{
    [SerializeField] private AudioSource source;
	[SerializeField] private AudioClipMultiple footstepClips;

    public void Step()
    {   
        footstepClips.PlayOneShot(source, 1, 0.9f + UnityEngine.Random.value * 0.2f);
    }
}
