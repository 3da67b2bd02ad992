// Stand-in for UnityEngine.LODGroup: holds the detail levels of an object.
namespace UnityEngine
{
    public class LODGroup : Component
    {
        private LOD[] lods = new LOD[0];

        public LOD[] GetLODs()
        {
            return (LOD[])lods.Clone();
        }

        public void SetLODs(LOD[] lods)
        {
            this.lods = (LOD[])lods.Clone();
        }
    }
}
