/*
 * Parameterless hooks that play death, head-explode and punch-explode particle effects.
 */
using DG.Tweening;
using UnityEngine;

public class ZoomieAnimationEvents : MonoBehaviour {
    [SerializeField] private Transform moveDownWhenDied;
    [SerializeField] private ParticleSystem deathParticle;
    [SerializeField] private ParticleSystem headExplodeParticle;
    [SerializeField] private ParticleSystem punchExplodeParticle;

    public void Liquidify() {
        // DOTween moves the object 2.4 units down in local space over 2 seconds while the death
        // particles play.
        moveDownWhenDied.DOLocalMove(new Vector3(0f, -2.4f, 0f), 2f);

        deathParticle.Play();
    }

    public void HeadExplode() {
        headExplodeParticle.Play();
    }

    public void PunchExplode() {
        punchExplodeParticle.Play();
    }
}
