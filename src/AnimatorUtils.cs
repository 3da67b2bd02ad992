using UnityEngine;

public static class AnimatorUtils
{
    /// <summary>
    /// The clip of the animator's controller whose name hashes to stateHash (states are named
    /// after their clips); null if there is none.
    /// </summary>
    public static AnimationClip GetAnimationClip(this Animator animator, int stateHash)
    {
        foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
        {
            if (Animator.StringToHash(clip.name) == stateHash)
            {
                return clip;
            }
        }
        return null;
    }
}
