// Stand-in for UnityEngine.AI.NavMeshAgent: moves straight toward its destination at its speed each Update,
// turning the transform toward where it moves (Unity's updateRotation, on by default).
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private Vector3 destination;
        private bool hasDestination;

        public float speed = 3.5f;
        public Vector3 velocity;
        public bool isStopped;
        public int agentTypeID;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasDestination = true;
            return true;
        }

        /// <summary>A disabled agent drops its path, as in Unity.</summary>
        private void OnDisable()
        {
            hasDestination = false;
            velocity = Vector3.zero;
        }

        private void Update()
        {
            if (!hasDestination || isStopped)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 from = transform.position;
            Vector3 to = Vector3.MoveTowards(from, destination, speed * Time.deltaTime);
            transform.position = to;
            velocity = Time.deltaTime > 0f ? (to - from) / Time.deltaTime : Vector3.zero;
            Vector3 flat = new Vector3(to.x - from.x, 0f, to.z - from.z);
            if (flat.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
            if (to == destination)
            {
                hasDestination = false;
            }
        }
    }
}
