/*
 * Ties a NavMesh-driven character to a shared manager. Awake caches the Animator and NavMeshAgent
 * and records the spawn position. Start registers the object with ZortageneAminakuManager, and
 * OnDestroy unregisters it. Callers drive movement through SetState, and GoingBack removes the
 * object once it is back near its spawn point.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UIElements;

public class Aminaku : MonoBehaviour
{
    private static readonly int HASH_PARAM_SPEED = Animator.StringToHash("speed");

    Vector3 startPoint;
    public NavMeshAgent Agent => agent;
    NavMeshAgent agent;
    public Animator Anim => anim;
    Animator anim;
    public Vector3 StartPoint => startPoint;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        startPoint = transform.position;
    }

    public void GoingBack()
    {
        // The squared distance is compared with 1, so this fires within one unit of the start
        // point. Farther away, the method does nothing.
        if ((startPoint - transform.position).sqrMagnitude < 1)
        {
            Destroy(gameObject);
            return;
        }
    }

    private void Start()
    {
        ZortageneAminakuManager.Instance.RegisterAminaku(this);
    }

    private void OnDestroy()
    {
        TryUtils.Try(() => ZortageneAminakuManager.Instance.UnregisterAminaku(this));
    }

    public void SetState(Vector3 targetPosition, float deltaTime)
    {
        agent.SetDestination(targetPosition);
        // The animator speed is the squared agent velocity times the manager's inverse-squared
        // factor, so no square root is taken.
        var speed = agent.velocity.sqrMagnitude * ZortageneAminakuManager.OneOverSpeedSqr;
        anim.SetFloat(HASH_PARAM_SPEED, speed);
    }
}
