/*
 * Drives a networked character's third-person visuals from synchronized snapshots. SetData turns
 * each new PlayerSyncData into facing-relative movement values, starts the jump when the character
 * leaves the ground and swaps the held item model. Interpolate then blends between the previous
 * and current snapshot every frame to feed the Animators, body rotation, aim target and rig
 * weights. Initialize must run first, since both rely on the config, owner and item table it sets.
 * Action methods only raise or lower rig weight targets, and EnableTotalRig refuses while a push,
 * emote, drag or instrument flag is set, so each path must clear its flag before re-enabling.
 */
using System;
using UnityEngine;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Facing-relative movement snapshot produced by SetData; lastData and currentData hold two of
/// these so Interpolate can blend between them.
/// </summary>
public readonly struct AnimationData
{
    public readonly float forwardDot; //Between 1 and -1, if 1 moving forward
    public readonly float rightDot; //Between 1 and -1, if 1 moving right
    public readonly bool isGrounded; //Means falling if false
    /// <summary>
    /// Null when nothing is held; SetData compares it against the incoming item to detect equips,
    /// switches and drops.
    /// </summary>
    public readonly ItemData? itemData;

    public AnimationData(float forwardDot, float rightDot, bool isGrounded, ItemData? itemData)
    {
        this.forwardDot = forwardDot;
        this.rightDot = rightDot;
        this.isGrounded = isGrounded;
        this.itemData = itemData;
    }
}

public class PlayerAnimator : MonoBehaviour
{
    /// <summary>
    /// Every Animator here receives the same parameters, speed and cross-fades, so their
    /// controllers need matching parameter names, states and layers.
    /// </summary>
    public Animator[] anims;

    [SerializeField] private Transform modelTransform;
    [SerializeField] private Transform aimTransform;

    [SerializeField] private BlendConstraint crouchConstraint;
    [SerializeField] private TwoBoneIKConstraint itemConstraint;
    [SerializeField] private RigBuilder rigBuilder;

    [SerializeField] private Transform itemsParent;
    [SerializeField] private Transform itemsLeftHandParent;

    [SerializeField] private AnimationCurve locomotionAnimationCurve;

    [SerializeField] private Transform accordionTarget;
    [SerializeField] private Transform accordionBone;
    /// <summary>
    /// Number of leading rigBuilder.layers whose weight Interpolate drives from the total IK
    /// weight; the builder must have at least this many layers.
    /// </summary>
    [SerializeField] private int totalRigAmount = 4;
    
    public Transform viewTransform;
    [Space]
    [SerializeField] private SkinnedMeshRenderer characterRenderer;

    [SerializeField] private MeshRenderer[] gasMaskRenderer;
    [SerializeField] private Material ritualMaterial;
    [SerializeField] private Material normalMaterial;
    [SerializeField] private Material normalGasMaskMaterial;
    [SerializeField] private MassActivation ritualActivation;

    #region Animator Settings
    /// <summary>
    /// Hashes are computed once so per-frame SetFloat and cross-fade calls skip string lookups; the
    /// strings must match names in every controller.
    /// </summary>
    private static readonly int HASH_PARAM_X = Animator.StringToHash("x");
    private static readonly int HASH_PARAM_Z = Animator.StringToHash("z");
    private static readonly int HASH_PARAM_CROUCH = Animator.StringToHash("crouch");

    private static readonly int HASH_ANIM_LOCOMOTION = Animator.StringToHash("StandardLocomotion");
    private static readonly int HASH_ANIM_JUMP = Animator.StringToHash("Jump");
    private static readonly int HASH_ANIM_PUSH = Animator.StringToHash("Push");
    private static readonly int HASH_ANIM_VENT = Animator.StringToHash("Vent");
    private static readonly int HASH_ANIM_SHORYUKEN = Animator.StringToHash("Shoryuken");
    private static readonly int HASH_ANIM_SHORYUKEN_AIM = Animator.StringToHash("ShoryukenAim");
    /// <summary>
    /// Indexed directly by StartEmoting's emoteIndex, so valid indices are 0 to 3.
    /// </summary>
    public static readonly int[] HASH_ANIM_EMOTES = new int[]
    {
        Animator.StringToHash("OlmeKarabas"),
        Animator.StringToHash("Twerk"),
        Animator.StringToHash("Sype"),
        Animator.StringToHash("Osman"),
    };

    private static readonly int HASH_ANIM_GRABDAMAGE = Animator.StringToHash("GrabDamage");
    private static readonly int HASH_ANIM_GRAB = Animator.StringToHash("GetGrabbed");
    private static readonly int HASH_ANIM_GRABSTRUGGLE = Animator.StringToHash("DragStruggle");
    public static readonly int HASH_ANIM_EMPTY = Animator.StringToHash("Empty");
    private static readonly int HASH_ANIM_POINT = Animator.StringToHash("Point");
    private static readonly int HASH_ANIM_RITUAL = Animator.StringToHash("Ritual");
    
    #endregion

    public Transform ModelTransform { get => modelTransform; }
    public Transform RightHandTransform { get => itemsParent; }
    /// <summary>
    /// When set, Interpolate turns the model toward this yaw at 150 degrees per second instead of
    /// following the synced yaw.
    /// </summary>
    [field: SerializeField] public float? ForceRotation { get; set; }
    public bool IsEmoting { get; set; } = false;
    public Vector3 EmoteStartPoint { get; set; }
    public bool OnSnow { get; set; }

    AnimationData lastData, currentData;

    HandItem[] items;

    MoveConfig config;

    ITelvivanCharacter owner;

    /// <summary>
    /// Item models are looked up by casting an item index to int, so child order under both item
    /// parents must follow AllItems, whose values must run from 0 to this count minus one.
    /// </summary>
    private static readonly int ITEMS_LENGTH = Enum.GetNames(typeof(AllItems)).Length;

    #region Rig Weights
    /// <summary>
    /// target weights are what action methods set, last weights hold the targets from the previous
    /// SetData, and the smoothed weights are what Interpolate actually writes to the rigs.
    /// </summary>
    private float targetIKTotalWeight = 1f;
    private float IKWeightTotalSmoothed = 1f;
    private float targetIKItemWeight = 1f;
    private float IKWeightItemSmoothed = 1f;

    private bool hasInstrumenInHand = false;

    /// <summary>
    /// Set while the shoryuken aim is held so leaving the ground does not replace it with the jump.
    /// </summary>
    private bool canNotPlayJumpAnimation = false;
    #endregion
    #region Rig Lerp
    private float lastIKTotalWeight = 0f;
    private float ikWeighTotalSmoothVel;
    private float lastIKItemWeight = 0f;
    private float ikWeighItemtSmoothVel;
    #endregion

    #region Animation Addons
    /// <summary>
    /// Both block EnableTotalRig; isBeingDragged also blocks the jump, and only PlayIdleAnimation
    /// clears it.
    /// </summary>
    private bool isPushing;
    private bool isBeingDragged;

    #endregion

    #region CLIENT SIDE

    /// <summary>
    /// Must run before SetData or Interpolate. The item rig target starts at 0 while its smoothed
    /// weight starts at 1, so it fades out over the first Interpolate calls; each item child starts
    /// hidden and receives this animator.
    /// </summary>
    public void Initialize(ITelvivanCharacter owner, MoveConfig config)
    {
        this.config = config;
        this.owner = owner;

        //Client dependent
        DisableItemRig();
        EnableTotalRig();

        //Initialize items
        for (int i = 0; i < ITEMS_LENGTH; i++)
        {
            itemsParent.GetChild(i).gameObject.SetActive(false);
            itemsParent.GetChild(i).GetComponent<HandItem>().InitializeBasic(this);
            itemsLeftHandParent.GetChild(i).gameObject.SetActive(false);
        }

        // Cached so SetData can reach a HandItem by index without a GetComponent call on each
        // switch.
        items = new HandItem[ITEMS_LENGTH];
        for (int i = 0; i < ITEMS_LENGTH; i++)
        {
            items[i] = itemsParent.GetChild(i).GetComponent<HandItem>();
        }
    }

    private AudioSource groundAngelSourceEffect;

    #region Animation/State Events
    /// <summary>
    /// Call once per received snapshot, before the Interpolate calls that blend toward it. It
    /// shifts current data to last, derives the new movement values, then handles items in order:
    /// rig toggle on presence change, disequip of the old item, equip of the new.
    /// </summary>
    public void SetData(in PlayerSyncData currentSyncData)
    {
        lastData = currentData;

        //Get last Ik rig values
        lastIKTotalWeight = targetIKTotalWeight;
        lastIKItemWeight = targetIKItemWeight;

        //Calculate new data normal values
        Vector3 forward = Quaternion.Euler(0, currentSyncData.yaw, 0) * Vector3.forward;
        Vector3 right = Quaternion.Euler(0, currentSyncData.yaw, 0) * Vector3.right;
        // Normalizes so base move speed maps to 1: with baseMoveSpeed 5, moving 5 units/s forward
        // at yaw 0 gives forwardDot 1, and a small player at 0.5 units/s also gives 1.
        float velocityMultiplier = 1f / (config.baseMoveSpeed * (currentSyncData.isSmall ? 0.1f : 1f));
        float newForwardDot = Vector3.Dot(forward, currentSyncData.velocityXZ * velocityMultiplier);
        float newRightDot = Vector3.Dot(right, currentSyncData.velocityXZ * velocityMultiplier);
        currentData = new AnimationData(newForwardDot, newRightDot, currentSyncData.isGrounded, currentSyncData.itemInHand);

        // Only the grounded-to-airborne edge plays the jump, so staying airborne across snapshots
        // does not restart it.
        if (lastData.isGrounded && !currentData.isGrounded)
        {
            PlayJumpAnimation();
        }

        // Runs only when an item appears or disappears; on a drop every model is hidden and the
        // item rig target goes to 0.
        if ((currentSyncData.itemInHand != null) != (lastData.itemData != null))
        {
            if (currentSyncData.itemInHand != null)
            {
                if (GameData.FindItem(currentSyncData.itemInHand.Value.itemIndex).disableItemRig)
                {
                    DisableItemRig();
                }
                else
                {
                    EnableItemRig();
                }
            }
            else
            {
                for (int i = 0; i < ITEMS_LENGTH; i++)
                {
                    itemsParent.GetChild(i).gameObject.SetActive(false);
                    itemsLeftHandParent.GetChild(i).gameObject.SetActive(false);
                }

                DisableItemRig();
            }
        }

        // The previous item is disequipped when the hand empties or the index changes; keeping the
        // same index skips this.
        if (lastData.itemData is not null)
        {
            if (currentSyncData.itemInHand is null || currentSyncData.itemInHand.Value.itemIndex != lastData.itemData.Value.itemIndex)
            {
                items[((int)lastData.itemData.Value.itemIndex)].DisequipTPS();
            }
        }

        if (currentSyncData.itemInHand is not null)
        {
            // Equals compares the whole ItemData, so new data under the same index also runs the
            // switch below, reapplying the data and EquipTPS.
            if (lastData.itemData is null || !currentSyncData.itemInHand.Value.Equals(lastData.itemData.Value))
            {
                //ITEM SWITCH
                for (int i = 0; i < ITEMS_LENGTH; i++)
                {
                    itemsParent.GetChild(i).gameObject.SetActive(false);
                    itemsLeftHandParent.GetChild(i).gameObject.SetActive(false);
                }

                itemsLeftHandParent.GetChild((int)currentSyncData.itemInHand.Value.itemIndex).gameObject.SetActive(true);
                
                HandItem item = items[(int)currentSyncData.itemInHand.Value.itemIndex];

                item.gameObject.SetActive(true);
                item.OnDataChanged(currentSyncData.itemInHand.Value.data);
                item.EquipTPS();

                if (GameData.FindItem(currentSyncData.itemInHand.Value.itemIndex).disableItemRig)
                {
                    DisableItemRig();
                }
                else
                {
                    EnableItemRig();
                }
            }
        }
    }

    /// <summary>
    /// Expects lerp from 0 at lastSyncData to 1 at currentSyncData, with SetData having already
    /// stored the matching AnimationData pair. A crouch toggle blends from 0 to 1, giving 0.5
    /// halfway.
    /// </summary>
    public void Interpolate(in PlayerSyncData lastSyncData, in PlayerSyncData currentSyncData, float lerp)
    {
        float rightDot = Mathf.Lerp(lastData.rightDot, currentData.rightDot, lerp);
        float forwardDot = Mathf.Lerp(lastData.forwardDot, currentData.forwardDot, lerp);
        float isCrouching = Mathf.Lerp(lastSyncData.isCrouching ? 1f : 0f, currentSyncData.isCrouching ? 1f : 0f, lerp);

        //Forced rotation
        if (ForceRotation != null)
        {
            modelTransform.rotation = Quaternion.RotateTowards(modelTransform.rotation, Quaternion.Euler(0, ForceRotation.Value, 0), Time.deltaTime * 150f);
        }
        else if (!IsEmoting)
        {
            modelTransform.rotation = Quaternion.Slerp(Quaternion.Euler(0, lastSyncData.yaw, 0), Quaternion.Euler(0, currentSyncData.yaw, 0), lerp);
        }

        Vector3 viewPosition = viewTransform.position;
        // Places the aim target 5 units ahead of the view point along the blended pitch and yaw.
        aimTransform.position = viewPosition + Quaternion.Slerp(Quaternion.Euler(lastSyncData.pitch, lastSyncData.yaw, 0), Quaternion.Euler(currentSyncData.pitch, currentSyncData.yaw, 0), lerp) * Vector3.forward * 5;

        crouchConstraint.data.positionWeight = isCrouching;

        for (global::System.Int32 i = 0; i < anims.Length; i++)
        {
            Animator anim = anims[i];

            // The curve is applied to the magnitude and the sign restored, so rightDot -0.5 yields
            // -curve(0.5); a zero dot gives 0.
            anim.SetFloat(HASH_PARAM_X, locomotionAnimationCurve.Evaluate(Mathf.Abs(rightDot)) * Math.Sign(rightDot));
            anim.SetFloat(HASH_PARAM_Z, locomotionAnimationCurve.Evaluate(Mathf.Abs(forwardDot)) * Math.Sign(forwardDot));
            anim.SetFloat(HASH_PARAM_CROUCH, isCrouching);
        }

        // This blend runs from the previous snapshot's target to the current one, and SmoothDamp
        // with 0.1 s then eases the step when a target flips between 0 and 1.
        float ikTotalWeight = Mathf.Lerp(lastIKTotalWeight, targetIKTotalWeight, lerp);
        float ikItemWeight = Mathf.Lerp(lastIKItemWeight, targetIKItemWeight, lerp);

        IKWeightTotalSmoothed = Mathf.SmoothDamp(IKWeightTotalSmoothed, ikTotalWeight, ref ikWeighTotalSmoothVel, 0.1f);
        IKWeightItemSmoothed = Mathf.SmoothDamp(IKWeightItemSmoothed, ikItemWeight, ref ikWeighItemtSmoothVel, 0.1f);

        itemConstraint.weight = IKWeightItemSmoothed;

        for (int i = 0; i < totalRigAmount; i++)
        {
            rigBuilder.layers[i].rig.weight = IKWeightTotalSmoothed;
        }
    }

    #region Utils
    /// <summary>
    /// Runs after the frame's animation update, so the bone ends the frame at the target's world
    /// position and rotation.
    /// </summary>
    private void LateUpdate()
    {
        //Accordion IK constraints not work because of 2 bone IK CONSTRAINTS

        accordionTarget.GetPositionAndRotation(out var position, out var rotation);
        accordionBone.SetPositionAndRotation(position, rotation);
    }
    #endregion
    #endregion
    #endregion

    #region ANIMATOR
    /// <summary>
    /// Overrides speed on every Animator, including the freeze StartEmoting can apply.
    /// </summary>
    public void SetSpeed(float speed)
    {
        for (global::System.Int32 i = 0; i < anims.Length; i++)
        {
            Animator anim = anims[i];
            anim.speed = speed;
        }
    }

    public void SetAnimations(bool state)
    {
        foreach (var anim in anims)
        {
            anim.enabled = state;
        }
    }

    public void SetRig(bool state)
    {
        rigBuilder.enabled = state;
    }

    public void PlayPushAnimation()
    {
        // isPushing blocks EnableTotalRig until the delayed callback clears it, or at once when
        // inactive. That callback is scheduled only while the object is active.
        isPushing = true;

        DisableTotalRig();
        // Plays on layer 1, whereas the other single-state plays here use layer 0.
        PlayAnimation(HASH_ANIM_PUSH, 0f, 1);

        if (this.gameObject.activeSelf)
        {
            this.InvokeIn(0.5f, () =>
            {
                isPushing = false;
                EnableTotalRig();
            });
        }
        else
        {
            isPushing = false;
            EnableTotalRig();
        }
    }

    public void PlayVentAnimation()
    {
        DisableTotalRig();
        PlayAnimation(HASH_ANIM_VENT, 0f, 0);
    }

    /// <summary>
    /// Keeps the total rig off until PlayIdleAnimation clears isBeingDragged, which also suppresses
    /// jumps meanwhile.
    /// </summary>
    public void PlayGrabDamageAnimation()
    {
        StopEmoting();
        isBeingDragged = true;
        DisableTotalRig();
        PlayAnimation(HASH_ANIM_GRABDAMAGE, 0f, 0);
    }

    public void PlayGrabAnimation()
    {
        PlayAnimation(HASH_ANIM_GRAB, 0.1f, 0);
    }

    public void PlayGrabStruggleAnimation()
    {
        PlayAnimation(HASH_ANIM_GRABSTRUGGLE, 0.1f, 0);
    }

    public void PlayIdleAnimation()
    {
        // The flag is cleared before EnableTotalRig, whose guard would otherwise return without
        // raising the weight.
        isBeingDragged = false;
        EnableTotalRig();
        PlayAnimation(HASH_ANIM_LOCOMOTION, 0f, 0);
    }

    /// <summary>
    /// A looping sound left from an earlier emote is stopped first. For emote index 2 the Animators
    /// freeze at speed 0 unless OnSnow; on snow one loop sound starts, tied to the first Animator
    /// so only one source plays. Setting IsEmoting also stops Interpolate from turning the model.
    /// </summary>
    public void StartEmoting(int emoteIndex)
    {
        if(groundAngelSourceEffect != null)
        {
            groundAngelSourceEffect.Stop();
            groundAngelSourceEffect.gameObject.SetActive(false);
            groundAngelSourceEffect = null;
        }

        int i = 0;
        foreach (var anim in anims)
        {
            if (emoteIndex == 2 && !OnSnow)
            {
                anim.speed = 0;
            }
            else
            {
                anim.speed = 1;

                if (emoteIndex == 2 && i == 0)
                {
                    groundAngelSourceEffect = AudioPooling.UseVfx().PlaySoundLoop(transform.position, TelvivanSoundManager.SM.GetNetworkedClip(AudioNetworkedClips.SnowRollLoop), 0.2f, .9f, 24f, true);
                }
            }

            anim.CrossFadeInFixedTime(HASH_ANIM_EMOTES[emoteIndex], 0f, 0);
            i++;
        }

        DisableTotalRig();
        IsEmoting = true;
        EmoteStartPoint = transform.position;
    }

    /// <summary>
    /// Returns early when not emoting, so PlayGrabDamageAnimation can call it unconditionally;
    /// IsEmoting is cleared before EnableTotalRig for the guard's sake.
    /// </summary>
    public void StopEmoting()
    {
        if (!IsEmoting) return;

        if (groundAngelSourceEffect != null)
        {
            groundAngelSourceEffect.Stop();
            groundAngelSourceEffect.gameObject.SetActive(false);
            groundAngelSourceEffect = null;
        }

        foreach (var anim in anims)
        {
            anim.speed = 1;
        }

        IsEmoting = false;
        EnableTotalRig();
        PlayAnimation(HASH_ANIM_LOCOMOTION, 0f, 0);
    }

    /// <summary>
    /// Any one of the four flags leaves the target unchanged; DisableTotalRig has no such guard.
    /// </summary>
    public void EnableTotalRig()
    {
        if (isPushing || IsEmoting || isBeingDragged || hasInstrumenInHand) return;

        targetIKTotalWeight = 1f;
    }

    public void DisableTotalRig()
    {
        targetIKTotalWeight = 0f;
    }

    private void EnableItemRig()
    {
        targetIKItemWeight = 1f;
    }

    private void DisableItemRig()
    {
        targetIKItemWeight = 0f;
    }

    /// <summary>
    /// Cross-fades to the state named by instrumental on layers 2 and 3 over 0.2 s, or instantly
    /// when the name contains Accordion, and keeps the total rig off until
    /// StopInstrumentalAnimation.
    /// </summary>
    public void PlayInstrumentalAnimation(string instrumental)
    {
        hasInstrumenInHand = true;
        var crossFade = 0.2f;

        if (instrumental.Contains("Accordion"))
        {
            crossFade = 0f;
        }

        foreach (var anim in anims)
        {
            anim.CrossFadeInFixedTime(instrumental, crossFade, 2);
            anim.CrossFadeInFixedTime(instrumental, crossFade, 3);
        }

        DisableTotalRig();
    }

    public void StopInstrumentalAnimation()
    {
        foreach (var anim in anims)
        {
            anim.CrossFadeInFixedTime(HASH_ANIM_EMPTY, 0.2f, 2);
            anim.CrossFadeInFixedTime(HASH_ANIM_EMPTY, 0.2f, 3);
        }

        hasInstrumenInHand = false;
        EnableTotalRig();
    }

    /// <summary>
    /// When chosenOne is this character it plays the ritual pose with normal materials and
    /// ritualActivation off. Otherwise, when chosenOne.IsMine is true, this character points and
    /// switches to ritualMaterial with ritualActivation on. In any other case nothing changes.
    /// </summary>
    public void StartRitual(ITelvivanCharacter chosenOne)
    {
        if (chosenOne == owner)
        {
            PlayAnimation(HASH_ANIM_RITUAL, 0.2f, 0);

            characterRenderer.sharedMaterial = normalMaterial;
            foreach (var item in gasMaskRenderer)
            {
                item.sharedMaterial = normalGasMaskMaterial;
            }
            
            ritualActivation.SetActive(false);
        }
        else if (chosenOne.IsMine)
        {
            PlayPointAnimation();

            characterRenderer.sharedMaterial = ritualMaterial;
            foreach (var item in gasMaskRenderer)
            {
                item.sharedMaterial = ritualMaterial;
            }

            ritualActivation.SetActive(true);
        }
    }

    /// <summary>
    /// Restores the same visuals as the chosen-one branch of StartRitual without changing the
    /// animation.
    /// </summary>
    public void StopRitual()
    {
        characterRenderer.sharedMaterial = normalMaterial;
        foreach (var item in gasMaskRenderer)
        {
            item.sharedMaterial = normalGasMaskMaterial;
        }

        ritualActivation.SetActive(false);
    }

    public void PlayPointAnimation()
    {
        PlayAnimation(HASH_ANIM_POINT, 0.2f, 0);
    }

    /// <summary>
    /// Zeroing the smoothed weight drops the rig at once instead of easing it out. After 0.5 s the
    /// callback scheduled through InvokeIn re-enables the rig, subject to EnableTotalRig's guard,
    /// and lifts the jump block set by PlayShoryukenAimAnimation.
    /// </summary>
    public void PlayShoryukenAnimation()
    {
        DisableTotalRig();
        IKWeightTotalSmoothed = 0f;

        PlayAnimation(HASH_ANIM_SHORYUKEN, 0.2f, 0);
        this.InvokeIn(0.5f, () =>
        {
            EnableTotalRig();
            canNotPlayJumpAnimation = false;
        });
    }

    public void PlayShoryukenAimAnimation()
    {
        canNotPlayJumpAnimation = true;

        PlayAnimation(HASH_ANIM_SHORYUKEN_AIM, 0.2f, 0);
    }

    /// <summary>
    /// Clears the jump block and returns to locomotion without waiting for the delayed callback.
    /// </summary>
    public void CancelShoryukenAnimation()
    {
        canNotPlayJumpAnimation = false;
        EnableTotalRig();

        PlayAnimation(HASH_ANIM_LOCOMOTION, 0.2f, 0);
    }

    /// <summary>
    /// SetData calls this on leaving the ground, so these guards keep a shoryuken aim or a drag
    /// from being replaced by the jump.
    /// </summary>
    public void PlayJumpAnimation()
    {
        if (canNotPlayJumpAnimation) return;
        if (isBeingDragged) return;

        PlayAnimation(HASH_ANIM_JUMP, 0.2f, 0);
    }

    /// <summary>
    /// transition is in seconds because CrossFadeInFixedTime is used; layer defaults to base layer
    /// 0.
    /// </summary>
    public void PlayAnimation(int hash, float transition, int layer = 0)
    {
        for (global::System.Int32 i = 0; i < anims.Length; i++)
        {
            Animator anim = anims[i];
            anim.CrossFadeInFixedTime(hash, transition, layer);
        }
    }
    #endregion
}
