/*
 * Each frame, tilts this object to follow the ground beneath it while keeping its parent's
 * heading. Rays cast down from sample points that rotate with the object collect ground normals;
 * their average becomes the up direction only if every ray hits, otherwise the parent's up is
 * used. The rotation eases toward the target at a rate set by speed.
 */
using UnityEngine;

public class StickToGround : MonoBehaviour
{
    [SerializeField] private Vector3[] samplePoints;
    [SerializeField] private float speed = 5f;
    [SerializeField] private float checkDistance = 0.5f;
    
    Transform parent;

    void Awake()
    {
        parent = transform.parent;   
    }

    void Update()
    {
        int groundedHits = 0;
        Vector3 targetUp = Vector3.zero;

        foreach (var p in samplePoints)
        {
            if (Physics.Raycast(transform.position + transform.rotation * p, Vector3.down, out RaycastHit hit, checkDistance, LayerManager.GroundLayer,  QueryTriggerInteraction.Ignore))
            {
                targetUp += hit.normal;
                groundedHits++;
            }
        }

        targetUp /= groundedHits;

        // Any missed ray falls back to the parent's up, so the averaged normal is used only when
        // all points hit.
        if (groundedHits != samplePoints.Length)
        {
            targetUp = parent.up;
        }

        // Forward is the parent's forward flattened onto the ground plane, so heading follows the
        // parent and tilt follows the ground.
        var targetRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(parent.forward, targetUp).normalized, targetUp);
        
        // With speed 5 at 60 frames per second, each frame closes about 8% of the remaining angle.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, speed * Time.deltaTime);    
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        
        foreach (var p in samplePoints)
        {
            // Draws each raycast origin and its length, so the sample points can be placed in the
            // editor.
            Gizmos.DrawWireSphere(transform.position + transform.rotation * p, 0.3f);
            Gizmos.DrawRay(transform.position + transform.rotation * p, Vector3.down * checkDistance);
        }
    }
}
