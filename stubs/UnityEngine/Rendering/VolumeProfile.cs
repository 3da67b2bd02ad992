// Stand-in for UnityEngine.Rendering.VolumeProfile: the list of effect settings of a volume.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Finds the first listed component that is a T, or gives null and false.
    /// </summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c is T found)
                {
                    component = found;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }
}
