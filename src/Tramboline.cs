/*
 * Bounces whatever enters it. It sets an upward speed of at least min, then either a fixed
 * horizontal velocity or a scaled and clamped copy of the body's own horizontal velocity.
 * Characters also get a jump animation and a short override on forced acceleration.
 */
using UnityEngine;

public class Tramboline : MonoBehaviour
{
    [SerializeField] float min = 50f;
    [SerializeField] Vector3 xzVelocity = new Vector3(50, 0, 50);
    [SerializeField] AudioClipMultiple trambolineClips;
    [Space(10)]
    [SerializeField] Optional<float> playerXZVelocityMultiplier;
    [SerializeField] float playerXZVelocityMin, playerXZVelocityMax;

    public void OnTrambolinableEntered(ITrambolinable trambolinable)
    {
        if (trambolineClips.clips.Length > 0)
        {
            AudioPooling.UseVfx().PlaySound(transform.position, trambolineClips.GetClip(), speedMod: Random.Range(0.8f, 1.2f));
        }

        // The absolute value turns a fall into a rise. With min 50, a speed of -60 becomes 60 and
        // -20 becomes 50.
        trambolinable.YVelocity = Mathf.Max(min, Mathf.Abs(trambolinable.YVelocity));        
        if (trambolinable is ITelvivanCharacter telvivan)
        {
            telvivan.Anims.PlayJumpAnimation();
            telvivan.Data.isGrounded = false;
            // forcedAcceleration is held at 0 for half a second, then cleared back to null.
            telvivan.Data.forcedAcceleration = 0;
            StaticInstance<InitUI>.Instance.InvokeIn(0.5f, () =>
            {
                telvivan.Data.forcedAcceleration = null;
            });
        }

        // Any nonzero xzVelocity, including the default, takes priority over the multiplier.
        if (xzVelocity != Vector3.zero)
        {
            trambolinable.XZVelocity = xzVelocity;
        }
        else if (playerXZVelocityMultiplier.Enabled)
        {
            // Only horizontal speeds above 0.5 are scaled. For example, speed 4 with multiplier 2
            // gives 8, which is then clamped between playerXZVelocityMin and playerXZVelocityMax.
            if (trambolinable.XZVelocity.sqrMagnitude > 0.25f)
            {
                trambolinable.XZVelocity = MathUtils.ClampMagnitude(trambolinable.XZVelocity * playerXZVelocityMultiplier.Value, playerXZVelocityMin, playerXZVelocityMax);
            }
        }
    }
}
