/*
 * Plays a jumpscare for players and restores the scene afterwards. The two entry points hand a
 * PlayerController to GetJumpscared with this component. Other character types are ignored.
 * JumpscareAndGoBackToNormal shows the jumpscare object and uses two timers: one removes its audio
 * listeners after killTime, and the other restores the scene after jumpscareDuration.
 */
using Mirror;
using UnityEngine;

public class JumpscareKiller : NetworkBehaviour
{
    [SerializeField]
    private Transform copyTransformOf;
    [SerializeField]
    private GameObject disableWhen;
    [SerializeField]
    private GameObject jumpscareObject;
    [SerializeField]
    private float rotationOffset;
    [SerializeField]
    private float killTime = 3f;
    [SerializeField]
    private float jumpscareDuration = 12f;
    [SerializeField]
    private float moveUp = 0.4f;
    [SerializeField]
    private AudioSource tempSource;

    public float JumpscareDuration
    {
        get
        {
            return jumpscareDuration;
        }
    }

    public float KillTime
    {
        get
        {
            return killTime;
        }
    }

    public void JumpscareAsSpeedAdjuster(IMoveSpeedAdjustable character)
    {
        if (character is PlayerController playerController)
        {
            playerController.GetJumpscared(this);
        }
    }

    public void Jumpscare(ITelvivanCharacter character)
    {
        if (character is PlayerController playerController)
        {
            playerController.GetJumpscared(this);
        }
    }

    public void JumpscareAndGoBackToNormal()
    {
        // Every ambience layer is turned off, and the restore timer does not turn them back on.
        StaticInstance<AmbienceManager>.Instance.DeactivateAllLayers();
        TryUtils.Try(() => disableWhen.SetActive(false));

        if (copyTransformOf != null)
        {
            copyTransformOf.GetPositionAndRotation(out var position, out var rotation);
            // The object is placed on the reference transform, raised by moveUp and turned by
            // rotationOffset degrees about world up.
            jumpscareObject.transform.SetPositionAndRotation(position + Vector3.up * moveUp, rotation * Quaternion.Euler(0, rotationOffset, 0));
        }
        tempSource.mute = true;
        jumpscareObject.SetActive(true);
        // With the defaults, the listeners are destroyed at 3 s and the scene is restored at 12 s.
        // Inactive children are included in the search.
        TryUtils.InvokeIn(this, killTime, delegate ()
        {
            foreach (AudioListener comp in jumpscareObject.GetComponentsInChildren<AudioListener>(true))
            {
                Destroy(comp);
            }
        });

        TryUtils.InvokeIn(this, jumpscareDuration, delegate ()
        {
            tempSource.mute = false;
            TryUtils.Try(() => disableWhen.SetActive(true));
            jumpscareObject.SetActive(false);
        });
    }
}
