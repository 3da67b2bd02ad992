// Stand-in for UnityEngine.Animations.Rigging.RigBuilder: holds the rig layers of an animated character.
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public class RigBuilder : MonoBehaviour
    {
        public List<RigLayer> layers { get; set; } = new List<RigLayer>();
    }
}
