// Stand-in for UnityEngine.AnimationClip: an animation asset, known by its name and length.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
