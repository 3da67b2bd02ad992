/*
 * Turns a spawned object into a physics item ejected from the vending machine, popping it in from
 * near-zero scale and putting it back at its spawn point if it falls out of the world.
 */
using DG.Tweening;
using UnityEngine;

public class VendingMachineItem : MonoBehaviour
{
    private const float DEFAULT_FORCE = 4f;
    
    private Vector3 startPos;
    private Rigidbody rb;
    
    public void Initialize(Vector3 direction)
    {
        startPos = transform.position;
        rb = gameObject.AddComponent<Rigidbody>();
        gameObject.AddComponent<TrambolinableRigidbody>();
        gameObject.AddComponent<ExplodabaleRigidbody>();
        transform.localScale = Vector3.one * 0.001f;
        transform.DOScale(1f, 0.6f).SetEase(Ease.OutBack);
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        // Speed is DEFAULT_FORCE times the length of direction, so a unit vector gives 4 units per
        // second.
        rb.velocity = DEFAULT_FORCE * direction;
        rb.excludeLayers = LayerMask.GetMask("Player", "Enemy");
        rb.includeLayers = LayerMask.GetMask("Trigger");
        
    }
    private void FixedUpdate()
    {
        if(transform.position.y < -50f)
        {
            transform.position = startPos;
        }
    }
}
