/*
 * Networked balloon that patrols between its spawn point and a target, and pops once when damaged
 * or popped directly. The server's Pop raises an RPC that, on every client, plays the fall
 * animation, fireworks and sound, removes the balloon and collider, notifies the manager and stops
 * patrolling. 11 s later the server destroys the object and may pay out money. Clients start the
 * same patrol from the target received in the initial state.
 */
using Mirror;
using UnityEngine;

public class ZoomieBalloon : NetworkBehaviour, IDamagable {
    public static readonly int HASH_ANIM_FALL = Animator.StringToHash("BalloonHit");

    [SerializeField] private Animator zoomieAnimator;
    [SerializeField] private GameObject balloon;
    [SerializeField] private ParticleSystem fireworks;

    private Vector3 targetPosition;
    private Vector3 spawnPos;

    public int Health => 0;

    bool IDamagable.TakeDamageOnServer(in DamageContext context) => TakeDamageOnServer(in context);

    public bool IsDead { get; private set; }
    
    public void Initialize(in Vector3 targetPosition) {
        spawnPos = transform.position;
        this.targetPosition = targetPosition;

        StartCoroutine(Move());
    }

    public bool TakeDamageOnServer(in DamageContext context) {
        // Any damage pops it; only Stumped damage counts as not popped by a player.
        return Pop(context.damageType != DamageType.Stumped);
    }

    public bool Pop(bool playerPoppedIt) {
        // IsDead makes popping one-time: only the first call sends the RPC and returns true.
        if (IsDead)
            return false;

        IsDead = true;
        OnHitRpc(playerPoppedIt);
        return true;
    }


    [ClientRpc]
    private void OnHitRpc(bool playerPoppedIt) {
        zoomieAnimator.CrossFadeInFixedTime(HASH_ANIM_FALL, 0.2f);
        fireworks.Play();
        Destroy(balloon);
        Destroy(GetComponent<BoxCollider>());

        AudioPooling.UseVfx().PlaySound(transform.position, YozgatThink.ZoomieManager.fireworksClips.GetClip(), 1f, Random.Range(0.9f, 1.1f), 82f, true);
        YozgatThink.ZoomieManager.OnBalloonPopped(this, playerPoppedIt);
        StopAllCoroutines();
        if (NetworkServer.active) {
            this.InvokeIn(11f, () => {
                NetworkServer.Destroy(gameObject);

                if (playerPoppedIt)
                    GiveMoney();
            });
        }
    }

    static void GiveMoney() {
        // Half the time this adds 2 to 7 money, since the integer Random.Range excludes its
        // maximum.
        if (Random.value > 0.5f) {
            StaticInstanceNetworked<WorldServer>.Instance.Money += Random.Range(2, 8);
        }
    }

    private System.Collections.IEnumerator Move() {
        // going starts false, so the first arrival at targetPosition turns back toward spawnPos,
        // and the balloon then shuttles between the two.
        Vector3 currentTarget = targetPosition;
        bool going = false;
        while (true) {
            while ((transform.position - currentTarget).sqrMagnitude <= 0.0001f) {
                going = !going;
                currentTarget = going ? spawnPos : targetPosition;
                yield return null;
            }

            transform.GetPositionAndRotation(out Vector3 currentPos, out Quaternion currentRot);

            // Moves at 3 units per second and turns at 30 degrees per second to face the
            // horizontal direction of travel.
            transform.SetPositionAndRotation(Vector3.MoveTowards(currentPos, currentTarget, 3f * Time.deltaTime), Quaternion.RotateTowards(currentRot, Quaternion.LookRotation((currentTarget - transform.position).WithoutYAxis()), 30f * Time.deltaTime));
            yield return null;
        }
    }

    public override void OnSerialize(NetworkWriter writer, bool initialState) {
        if (initialState) {
            writer.WriteVector3(targetPosition);
        }

        base.OnSerialize(writer, initialState);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        // On the client, Initialize takes the object's position at this moment as its spawnPos.
        if (initialState) {
            var target = reader.ReadVector3();
            Initialize(in target);
        }

        base.OnDeserialize(reader, initialState);
    }

    public override bool Weaved() {

        return true;
    }
}
