// Stand-in for UnityEngine.Component: something attached to a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject ownerObject;
        internal bool awakeCalled;
        internal bool startCalled;

        public GameObject gameObject => ownerObject;

        public Transform transform => ownerObject.transform;

        internal override Object NameOwner => ownerObject;

        /// <summary>True when the engine loop should run this component's messages.</summary>
        internal virtual bool IsLive => ownerObject.activeInHierarchy;

        /// <summary>
        /// A tag that is not defined simply fails to match here, where Unity reports an error.
        /// </summary>
        public bool CompareTag(string tag) => ownerObject.tag == tag;

        public bool CompareTag(TagHandle tag) => ownerObject.tag == tag.tagName;

        public T GetComponent<T>() => ownerObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => ownerObject.TryGetComponent(out component);

        public T GetComponentInChildren<T>(bool includeInactive = false) => ownerObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => ownerObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => ownerObject.GetComponentInParent<T>(includeInactive);
    }
}
