// Stand-in for UnityEngine.LineRenderer: a line through points, which are held.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        // (a new line renderer has two points, as in Unity)
        private Vector3[] positions = { Vector3.zero, Vector3.forward };

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            positionCount = positions.Length;
            positions.CopyTo(this.positions, 0);
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }
}
