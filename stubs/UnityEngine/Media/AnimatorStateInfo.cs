// Stand-in for UnityEngine.AnimatorStateInfo: which state an animator layer is in.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public AnimatorStateInfo(int shortNameHash)
        {
            this.shortNameHash = shortNameHash;
        }

        public int shortNameHash { get; }

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == shortNameHash;
        }
    }
}
