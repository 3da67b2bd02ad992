/*
 * Runs a boss whose two leg targets make it limp and then fall for getupTime seconds before it
 * stands back up, while three jewel hits win the fight. A leg hit hides its target locally on
 * every peer. Only the server records the hit, chooses between limping and falling, and drives the
 * shared animations and fallen-state objects through client RPCs. The fall timer is a server
 * coroutine that clears both leg flags and shows both targets again.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.Playables;

public class AminakuBoss : NetworkBehaviour
{
    public enum AminakuBossState
    {
        Normal,
        Attacking,
        Limping,
        FallOnBelly
    }

    static readonly int HASH_ANIM_FALLONBELLY = Animator.StringToHash("FallOnBelly");
    static readonly int HASH_ANIM_FALLONBELLY_RIGHT = Animator.StringToHash("FallOnBellyRight");
    static readonly int HASH_ANIM_LIMPING = Animator.StringToHash("Limping");
    static readonly int HASH_ANIM_LIMPING_RIGHT = Animator.StringToHash("LimpingRight");
    static readonly int HASH_ANIM_GETUP = Animator.StringToHash("GetUp");
    static readonly int HASH_ANIM_JUMP = Animator.StringToHash("Jump");

    [SerializeField]
    Animator anim;
    [SerializeField]
    AminakuBossState state;
    [SerializeField, Space]
    MassActivation activateWhenFallen;
    [SerializeField]
    ActivateByHit leftLegHittable;
    [SerializeField]
    ActivateByHit rightLegHittable;
    [SerializeField, Space]
    float getupTime;

    int hitJewelTimes;

    bool leftLegHit;
    bool rightLegHit;

    IEnumerator currentRoutine;

    void Start()
    {
        activateWhenFallen.SetActive(false);
    }

    public void StartBossFight()
    {

    }

    public void HitJewel()
    {
        // The increment happens before the comparison, so the third call wins; later calls compare
        // against 4, 5 and so on and never call WinBossFight again.
        if (++hitJewelTimes == 3)
        {
            WinBossFight();
        }
    }

    void WinBossFight()
    {
        SeagateThink.ST.Story.beatenAminakuBoss = true;
    }

    public void OnLeftLegHit()
    {
        leftLegHittable.gameObject.SetActive(false);
        if (!NetworkServer.active)
        {
            return;
        }

        leftLegHit = true;
        CheckFall(false);
    }

    public void OnRightLegHit()
    {
        rightLegHittable.gameObject.SetActive(false);
        if (!NetworkServer.active)
        {
            return;
        }

        rightLegHit = true;
        CheckFall(true);
    }

    bool CheckFall(bool lastHitLegWasRight)
    {
        // With only one leg hit so far, the boss limps on the side of the leg just struck; for
        // example, hitting the right leg first plays LimpingRight.
        if (!leftLegHit || !rightLegHit)
        {
            PlayAnimationRpc(lastHitLegWasRight ? HASH_ANIM_LIMPING_RIGHT : HASH_ANIM_LIMPING);
            return false;
        }

        // Reached only when both flags are set. They stay set until GetUp clears them after
        // getupTime seconds.
        FallRpc(lastHitLegWasRight);
        currentRoutine = FallenDown();
        StartCoroutine(currentRoutine);
        return true;
    }

    void GetUp()
    {
        // Both flags are cleared first, so the next leg hit after getting up leads to limping
        // again rather than an immediate fall.
        leftLegHit = false;
        rightLegHit = false;
        leftLegHittable.gameObject.SetActive(true);
        rightLegHittable.gameObject.SetActive(true);
        GetUpRpc();
    }

    void Jump()
    {
        PlayAnimationRpc(HASH_ANIM_JUMP);
    }

    IEnumerator FallenDown()
    {
        yield return new WaitForSeconds(getupTime);
        GetUp();
        currentRoutine = null;
    }

    [ClientRpc]
    void PlayAnimationRpc(int hash)
    {
        PlayAnimationFunction(hash);
    }

    void PlayAnimationFunction(int hash)
    {
        // Crossfades on layer 0 over a fixed 0.2 seconds of real time, whatever the clip length.
        anim.CrossFadeInFixedTime(hash, 0.2f, 0);
    }

    [ClientRpc]
    void FallRpc(bool lastHitLegWasRight)
    {
        PlayAnimationFunction(lastHitLegWasRight ? HASH_ANIM_FALLONBELLY_RIGHT : HASH_ANIM_FALLONBELLY);
        // The fallen-only objects turn on for each client together with the fall animation, and
        // GetUpRpc turns them off again.
        activateWhenFallen.SetActive(true);
    }

    [ClientRpc]
    void GetUpRpc()
    {
        PlayAnimationFunction(HASH_ANIM_GETUP);
        activateWhenFallen.SetActive(false);
        leftLegHittable.gameObject.SetActive(true);
        rightLegHittable.gameObject.SetActive(true);
    }
}
