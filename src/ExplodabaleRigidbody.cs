using UnityEngine;
using Mirror;


public class ExplodabaleRigidbody : MonoBehaviour, IExplodable
{
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        GameData.AddExplotanable(this);
    }

    private void OnDisable()
    {
        GameData.RemoveExplotanable(this);
    }

    public bool ConsideredExplodable => true;

    public Vector3 FeetPosition => transform.position;

    /// <summary>
    /// Pushes the body away from the blast with an impulse of the given force.
    /// </summary>
    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        rb.AddForce((transform.position - position).normalized * force, ForceMode.Impulse);
        return true;
    }
}
