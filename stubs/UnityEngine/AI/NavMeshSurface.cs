// Stand-in for Unity.AI.Navigation.NavMeshSurface: a navmesh surface; adding or removing its data does nothing here.
using UnityEngine;

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        public void AddData()
        {
        }

        public void RemoveData()
        {
        }
    }
}
