/*
 * Specializes the spline drill with three named complications and an elevator transition. When the
 * first spline ends, it closes the factory elevator, plays the door sound, waits two seconds and
 * places the cart just inside the next spline. OnComplicationSet handles each reached
 * complication: completing an objective, checking whether the planks puzzle is already done, or
 * starting the metal door sequence. That sequence drills for a fixed time, driving a screen fill,
 * drill-head spin, audio and sparks from an acceleration curve, then resolves the active
 * complication and makes noise on the server.
 */
using Mirror;
using System.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

public class ZortageneDrill : Drill
{
    /// <summary>
    /// Seconds of drilling needed to get through the metal door.
    /// </summary>
    public const float TIME_REQUIRED_TO_BREAK = 40;

    [SerializeField]
    private float drillHeadRotAccel = 5;
    [SerializeField]
    private float drillHeadRotMaxSpeed = 60f;
    [SerializeField]
    private PuzzleAnimationPlayer planksPuzzle;

    [Space, SerializeField]
    private Animator elevatorFactoryAnimator;
    [SerializeField]
    private Animator elevatorMainAnimator;

    [Space, SerializeField]
    private ParticleSystem[] particles;
    [SerializeField]
    private ParticleSystem generalRotationParticle;
    [SerializeField]
    private Transform drillHead;
    [SerializeField]
    private AudioClip drillHeadCompleteClip;
    [SerializeField]
    private AnimationCurve drillHeadAccelerationCurve;
    [SerializeField]
    private AudioSource drillHeadSource;
    [SerializeField]
    private VolumeMultiplier drillHeadMultiplier;

    [SerializeField]
    private AudioClip elevatorCloseClip;
    [SerializeField]
    private AudioClipMultiple sparkClips;

    /// <summary>
    /// Most recent complication passed to OnComplicationSet; the planks callback and the metal door
    /// routine resolve this one.
    /// </summary>
    private Drill.DrillComplication activeComplication;

    [Space, SerializeField]
    private MeshRenderer drillScreenRenderer;
    private MaterialPropertyBlock dillScreenBlock;
    private static readonly int HASH_FILL = Shader.PropertyToID("_fill");

    private AudioSource      activeElevatorSourceValvitorAMK;
    private AudioVfx         activeElevatorSourceValvitorAMK2;

    private const string COMPLICATION_FOUNDZORTY = "foundzorty";
    private const string COMPLICATION_PLANKS = "planks";
    private const string COMPLICATION_METALDOOR = "metaldoor";

    private void Start()
    {
        planksPuzzle.OnAnimationEnded.AddListener(OnPlanksAnimEnded);
        FloorManager.OnFloorChanged += FloorManager_OnFloorChanged;
        generalRotationParticle.gameObject.SetActive(false);
        dillScreenBlock = new MaterialPropertyBlock();
    }

    private void OnDestroy()
    {
        FloorManager.OnFloorChanged -= FloorManager_OnFloorChanged;
        planksPuzzle.OnAnimationEnded.RemoveListener(OnPlanksAnimEnded);
    }

    private void OnPlanksAnimEnded()
    {
        // The planks puzzle ending only counts while the planks complication is the active one; an
        // earlier finish is picked up in OnComplicationSet.
        if (activeComplication == null || activeComplication.name != COMPLICATION_PLANKS)
            return;

        activeComplication.resolved = true;
        activeComplication.OnComplicationResolved.Invoke();
    }

    protected override IEnumerator _OnSplineEnded(int splineIndex)
    {
        // Only the transition out of the first spline has work here; other spline ends resume at
        // once.
        if (splineIndex == 0)
        {
            elevatorFactoryAnimator.enabled = true;
            elevatorFactoryAnimator.CrossFadeInFixedTime("DoorClose", 0);
            elevatorMainAnimator.enabled = true;

            // The pooled effect and its source are kept so a floor change can stop and return
            // them.
            activeElevatorSourceValvitorAMK2 = AudioPooling.UseVfx();
            activeElevatorSourceValvitorAMK = activeElevatorSourceValvitorAMK2.PlaySound(Vector3.zero, elevatorCloseClip, 1, 1, 24, false);

            ZortageneThink.ZT.WeAreDoneWithFactoryFloor();

            yield return new WaitForSeconds(2f);

            // After the two-second wait the cart is placed slightly past the new spline's start,
            // with interpolation collapsed so it appears there directly.
            splinePosition = 0.03f;
            SplineUtility.Evaluate(currentSpline, splinePosition, out float3 pos, out float3 forward, out _);

            interpLerp  = 0f;
            targetPos   = pos;
            lastPos     = targetPos;
            targetRot   = Quaternion.LookRotation(forward);
            lastRot     = targetRot;

            cart.SetPositionAndRotation(targetPos, targetRot);
        }
    }

    private void FloorManager_OnFloorChanged(int arg1, int arg2)
    {
        // Releases the elevator sound if it is still held, then clears both references so this
        // runs once per sound.
        if (activeElevatorSourceValvitorAMK2 != null)
        {
            activeElevatorSourceValvitorAMK.Stop();
            activeElevatorSourceValvitorAMK2.StopUsing();

            activeElevatorSourceValvitorAMK = null;
            activeElevatorSourceValvitorAMK2 = null;
        }
    }

    #region Complications
    /// <summary>
    /// Matches the reach event's signature and receives the complication that was just reached.
    /// Unknown names do nothing but still become the active complication.
    /// </summary>
    public void OnComplicationSet(DrillComplication complication)
    {
        switch(complication.name)
        {
            case COMPLICATION_FOUNDZORTY:
                {
                    StaticInstance<ObjectiveManager>.Instance.CompleteObjective("zortagene_findzorty");
                    break;
                }
            case COMPLICATION_PLANKS:
                {
                    // If the puzzle already finished, the complication is resolved here and the
                    // base drill keeps moving on the same step.
                    complication.resolved = planksPuzzle.AnimationEnded;
                    if (!complication.resolved)
                        break;

                    complication.OnComplicationResolved.Invoke();
                    break;
                }
            case COMPLICATION_METALDOOR:
                {
                    // The routine runs until its first yield before activeComplication is assigned
                    // below, but reads that field only after the drilling loop.
                    StartCoroutine(MetalDoorRoutine());
                    break;
                }
        }

        activeComplication = complication;
    }

    private IEnumerator MetalDoorRoutine()
    {
        drillScreenRenderer.gameObject.SetActive(true);

        float timePassed = 0f;

        // Starts from the drill head's current roll so the spin continues without a jump.
        float drillHeadRot = drillHead.localEulerAngles.z;
        float drillHeadRotSpeed = 0f;

        // The drilling animation is set before locking, since the setter ignores all changes once
        // cantChangeAnimation is true.
        currentAnimation = HASH_DRILLING;
        cantChangeAnimation = true;
        float lastPlayedParticleAt = 0f;

        drillHeadSource.Play();
        generalRotationParticle.gameObject.SetActive(true);

        generalRotationParticle.Play(true);

        dillScreenBlock.SetFloat(HASH_FILL, 0f);
        drillScreenRenderer.SetPropertyBlock(dillScreenBlock);

        while (timePassed < TIME_REQUIRED_TO_BREAK)
        {
            timePassed += Time.deltaTime;

            // Progress runs 0 to 1, e.g. 10 s in gives 0.25, and drives both the screen fill and
            // the curve lookup.
            float p = timePassed / TIME_REQUIRED_TO_BREAK;
            dillScreenBlock.SetFloat(HASH_FILL, p);
            drillScreenRenderer.SetPropertyBlock(dillScreenBlock);

            float curveVal = drillHeadAccelerationCurve.Evaluate(p);

            drillHeadMultiplier.Volume = curveVal;
            drillHeadSource.pitch = curveVal;
            // Spin speed approaches the curve's share of the maximum speed, changing by at most
            // drillHeadRotAccel degrees per second each second.
            drillHeadRotSpeed = Mathf.MoveTowards(drillHeadRotSpeed, curveVal * drillHeadRotMaxSpeed, Time.deltaTime * drillHeadRotAccel);
            drillHeadRot += drillHeadRotSpeed * Time.deltaTime;
            // Wrapping keeps the angle within 360 degrees so it does not grow without limit.
            drillHeadRot %= 360f;
            drillHead.localRotation = Quaternion.Euler(0f, 0f, drillHeadRot);

            // Sparks play more often as the curve rises: at 1 about one per second, at 0.5 one per
            // two seconds, and none while it is 0.
            if((timePassed - lastPlayedParticleAt) * curveVal >= 1f)
            {
                lastPlayedParticleAt = timePassed;
                AudioPooling.UseVfx().PlaySound(drillHead.position, sparkClips.GetClip(), 0.38f, Random.Range(0.9f, 1.1f));
                particles[Random.Range(0, particles.Length)].Play();
            }

            yield return null;
        }

        // Unlocking comes first so the switch to idle is not ignored.
        cantChangeAnimation = false;
        currentAnimation = HASH_IDLE;

        drillHeadSource.Stop();

        AudioPooling.UseVfx().PlaySound(drillHead.position, drillHeadCompleteClip);

        // Resolving lets the base drill move past the complication on its next fixed step.
        activeComplication.resolved = true;
        activeComplication.OnComplicationResolved.Invoke();
        drillScreenRenderer.gameObject.SetActive(false);

        if(NetworkServer.active)
        {
            EnemyHearableSoundData noise = new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, this.transform.position, Vector3.up, 1.3f, 2.5f);
            WorldServer.IMadeSoundOnServer(in noise);
        }
    }
    #endregion
}
