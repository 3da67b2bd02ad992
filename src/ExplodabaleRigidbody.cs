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
    /// The impulse grows with distance from the blast, because the offset vector is not normalized.
    /// </summary>
    public bool ExplotanoOnServer(Vector3 position, float force)
    {
        rb.AddForce((transform.position - position) * force, ForceMode.Impulse);
        return true;
    }
}
