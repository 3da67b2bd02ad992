/*
 * Turns a spawned object into a rolling, thrown bowling ball. Initialize adds the audio, the
 * physics body and the colliders. It also sets a launch velocity and spin from the player's motion
 * and the charge force. FixedUpdate then scales the rolling loop volume with speed and enables a
 * child trigger box only at high speed. It also returns the ball to its starting point if it falls
 * below y = -50. Initialize must run before the first physics step, because rb, vm and boxCol are
 * created there.
 */
using UnityEngine;

public class BowlingBall : MonoBehaviour
{
    private const float DEFAULT_FORCE = 15f;
    private const float DEFAULT_SPIN_FORCE = 11f;

    private Rigidbody rb;
    private AudioSource aSource;
    private VolumeMultiple vm;
    private Vector3 startPos;
    private BoxCollider boxCol;

    public void Initialize(Vector3 playerVelocity, Vector3 playerForward, float force)
    {
        startPos = transform.position;
        aSource = gameObject.AddComponent<AudioSource>();
        aSource.outputAudioMixerGroup = GameData.MasterGroup;
        aSource.priority = 120;
        aSource.spatialBlend = 1;
        aSource.dopplerLevel = 0;
        aSource.minDistance = 2f;
        aSource.maxDistance = 24f;
        aSource.rolloffMode = AudioRolloffMode.Linear;
        aSource.playOnAwake = false;
        aSource.loop = true;

        vm = gameObject.AddComponent<VolumeMultiple>();
        vm.RegisterVolumeSetter(1f);
        vm.UpdateSpeed = 1f;
        aSource.clip = TelvivanSoundManager.SM.GetNetworkedClip(AudioNetworkedClips.BowlingRollLoop);
        aSource.Play();
        aSource.PlayOneShot(TelvivanSoundManager.SM.GetNetworkedClip(AudioNetworkedClips.BowlingThrow));

        Destroy(GetComponentInChildren<MeshCollider>());

        // Rotating the player's forward by 90 degrees about Y gives a sideways axis; only the
        // player's velocity along it carries into the throw.
        Vector3 normalizedForward = Quaternion.Euler(0, 90, 0) * playerForward;
        float paralelVelocity = Vector3.Dot(playerVelocity, normalizedForward);

        rb = gameObject.AddComponent<Rigidbody>();

        gameObject.AddComponent<TrambolinableRigidbody>();
        gameObject.AddComponent<ExplodabaleRigidbody>();
        // Mass reuses the force constant, so the ball weighs 15.
        rb.mass = DEFAULT_FORCE;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        // Removing the angular velocity cap lets the spin set below take effect.
        rb.maxAngularVelocity = Mathf.Infinity;
        // Forward speed is (force + 0.5) * 15: force 0 launches at 7.5 and force 0.5 at 15, plus
        // the carried sideways velocity.
        rb.velocity = normalizedForward * paralelVelocity + (force + .5f) * DEFAULT_FORCE * transform.forward;
        rb.angularVelocity = (force + .5f) * DEFAULT_SPIN_FORCE * transform.right;

        var col = transform.GetChild(0).gameObject.AddComponent<SphereCollider>();
        col.radius = 0.009750291f;
        col.excludeLayers = LayerMask.GetMask("Player", "Enemy");
        col.includeLayers = LayerMask.GetMask("Trigger", "PlayerClip");

        //some isolated stuff for wind sound playing trigger
        var go = new GameObject();
        go.transform.SetParent(transform);
        go.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        go.transform.localScale = Vector3.one;
        boxCol = go.AddComponent<BoxCollider>();
        boxCol.isTrigger = true;
    }

    private void FixedUpdate()
    {
        float sqrMag = rb.velocity.sqrMagnitude;
        // Ratio reaches 1 at speed about 7.07, where sqrMagnitude is 50; speed 5 gives 25 / 50 =
        // 0.5 volume.
        float ratio = sqrMag / 50;
        vm.SetVolume(0, ratio);
        // The trigger box is only active above that same speed.
        boxCol.enabled = sqrMag > 50;

        if (transform.position.y < -50)
            transform.position = startPos;
    }
}
