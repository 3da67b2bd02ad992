/*
 * Animates a networked joint between a closed and an open pose, either rotating openAngle degrees
 * about axis or, in Translate mode, sliding openAngle units along it. The server changes IsOpen,
 * which emits a world noise and sends ChangeStateRpc; each client then records the state, raises
 * OnToggled and runs StateRoutine with its sound. Every pose is an offset from the closed pose
 * captured in Awake, and the Teleport and MoveToState methods set poses directly with no sound,
 * event or RPC.
 */
using Mirror;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Cabinet : NetworkBehaviour, ITogglable, IActivatable
{
    [SerializeField]
    private float openTime = .5f;
    [SerializeField]
    private Transform cabinetJoint;
    [SerializeField]
    private CabinetOpenType openType;
    [SerializeField]
    private float openAngle;
    [SerializeField]
    private AnimationCurve openCurve;
    [SerializeField]
    private AudioClip openClip;
    [SerializeField]
    private AudioClip closeClip;
    [SerializeField]
    private Vector3 axis = Vector3.up;
    [Space]
    public UnityEvent<bool> OnToggled;

    private bool _isOpen;
    private Vector3 closedPos;
    private Quaternion closedRot;
    private IEnumerator currentRoutine;

    public CabinetOpenType OpenType => openType;

    public Vector3? ShowAt => transform.position;

    /// <summary>
    /// The setter acts only on the server and only on a real change; clients get the value through
    /// ChangeStateRpc, which also writes _isOpen.
    /// </summary>
    public bool IsOpen { get => _isOpen;
        set
        {
            if (NetworkServer.active && _isOpen != value)
            {
                WorldServer.IMadeSoundOnServer(new(NoiseSource.ENVIRONMENT, transform.position, Vector3.up, 1.05f, 1.3f));
                _isOpen = value;
                ChangeStateRpc(value);
            }
        }
    }

    private void Awake()
    {
        cabinetJoint.GetLocalPositionAndRotation(out closedPos, out closedRot);
    }

    public void Activate()
    {
        ((ITogglable)this).Toggle();
    }

    /// <summary>
    /// Any running animation is stopped first; the new one starts from the fully closed or fully
    /// open end, not from the interrupted pose.
    /// </summary>
    [ClientRpc]
    private void ChangeStateRpc(bool state)
    {
        _isOpen = state;
        OnToggled.Invoke(state);
        if (currentRoutine != null)
            StopCoroutine(currentRoutine);
        currentRoutine = StateRoutine(_isOpen);
        StartCoroutine(currentRoutine);
    }

    /// <summary>
    /// Progress runs 0 to 1 when opening and 1 to 0 when closing, stepping by deltaTime / openTime,
    /// so the default 0.5 takes about half a second; openCurve shapes each step.
    /// </summary>
    private IEnumerator StateRoutine(bool state)
    {
        float start = state ? 0 : 1;
        float timePassed = start;

        if (state && openClip != null)
        {
            AudioPooling.UseVfx().PlaySound(transform.position, openClip, sourceBlend: 24);
        }
        else if (!state && closeClip != null)
        {
            AudioPooling.UseVfx().PlaySound(transform.position, closeClip, sourceBlend: 24);
        }

        switch (openType)
        {
            case CabinetOpenType.Translate:
                while (state ? timePassed < 1 : timePassed > 0)
                {
                    timePassed += (state ? Time.deltaTime : -Time.deltaTime) / openTime;
                    cabinetJoint.localPosition = closedPos + (openAngle * openCurve.Evaluate(timePassed) * axis);
                    yield return null;
                }
                // The loop can overshoot, so the joint is snapped to exactly 1 (opening) or 0
                // (closing) times openAngle.
                cabinetJoint.localPosition = closedPos + ((1 - start) * openAngle * axis);
                break;
            default:
                while (state ? timePassed < 1 : timePassed > 0)
                {
                    timePassed += (state ? Time.deltaTime : -Time.deltaTime) / openTime;
                    cabinetJoint.localRotation = closedRot * Quaternion.Euler(openAngle * openCurve.Evaluate(timePassed) * axis);
                    yield return null;
                }
                cabinetJoint.localRotation = closedRot * Quaternion.Euler((1 - start) * openAngle * axis);
                break;
        }
    }

    public void TeleportToStateSilent(float openNormalized)
    {
        if (openType == CabinetOpenType.Translate)
        {
            cabinetJoint.localPosition = closedPos + (openNormalized * openAngle * axis);
        }
        else
        {
            cabinetJoint.localRotation = closedRot * Quaternion.Euler(openNormalized * openAngle * axis);
        }
    }

    /// <summary>
    /// Blends two normalized states: 0 to 1 with t = 0.25 puts the joint at a quarter of openAngle;
    /// _isOpen is left unchanged.
    /// </summary>
    public void MoveToState(float oldOpenNormalized, float openNormalized, float t)
    {
        if (openType == CabinetOpenType.Translate)
        {
            cabinetJoint.localPosition = closedPos + (Mathf.Lerp(oldOpenNormalized, openNormalized, t) * openAngle * axis);
        }
        else
        {
            cabinetJoint.localRotation = closedRot * Quaternion.Euler(Mathf.Lerp(oldOpenNormalized, openNormalized, t) * openAngle * axis);
        }
    }

    public void TeleportToStateSilent(bool newState)
    {
        _isOpen = newState;
        TeleportToStateSilent(newState ? 1 : 0);
    }

    /// <summary>
    /// Rebases the closed pose so the joint's current pose becomes the halfway point; later
    /// normalized values are measured from the new closed pose.
    /// </summary>
    public void SetThisAsHalfState()
    {
        if (openType == CabinetOpenType.Translate)
        {
            closedPos = cabinetJoint.localPosition - (.5f * openAngle * axis);
        }
        else
        {
            closedRot = cabinetJoint.localRotation * Quaternion.Euler(-.5f * openAngle * axis);
        }
    }
}
