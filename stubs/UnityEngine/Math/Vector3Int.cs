// Stand-in for UnityEngine.Vector3Int: a 3D integer vector.
namespace UnityEngine
{
    public struct Vector3Int
    {
        public int x;
        public int y;
        public int z;

        public Vector3Int(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
