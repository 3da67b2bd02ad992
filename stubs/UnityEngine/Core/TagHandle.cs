// Stand-in for UnityEngine.TagHandle: a tag looked up once for Component.CompareTag.
namespace UnityEngine
{
    public struct TagHandle
    {
        internal string tagName;

        /// <summary>Every tag exists here (there is no tag manager), so this only wraps the name.</summary>
        public static TagHandle GetExistingTag(string tagName) => new TagHandle { tagName = tagName };
    }
}
