/*
 * Hand-cranked gramophone. While players hold interact, the start and stop RPCs set targetVelocity
 * to maxSpeed or zero, and Update eases the real velocity toward it each frame. The velocity
 * setter ties audio to speed, and above half speed the server periodically emits enemy-audible
 * noise. The gramophone also registers itself as a sanity source while it exists on the client.
 */
using Mirror;
using UnityEngine;

public class Gramophone : HoldInteraction, ISanityAdder
{
    private const float SANITY_GRAMOPHONE_RECOVERY_THRESHOLD = 100f;
    private const float SANITY_REGAIN_IF_IN_RANGE = 2.1f;
    public override Vector3? ShowAt => transform.position;

    [SerializeField] private Transform handle;
    [SerializeField] private Transform disc;

    [SerializeField] private AnimationCurve volumeOverVelocityNormalized;
    [Space]
    
    [SerializeField] private AudioSource source;

    [SerializeField] private Vector3 handleRotationAxis = new Vector3(0, 0, -1);
    [SerializeField] private Vector3 discRotationAxis = new Vector3(0, 1, 0);
    [SerializeField] private float maxSpeed = 50;
    [SerializeField] private float acceleration = 2;

    /// <summary>
    /// Below 0.1 the source is paused, and rising from below 0.1 unpauses it. Above 0.1, volume
    /// comes from the curve at value/maxSpeed, and pitch is that ratio plus the sine wobble, e.g.
    /// 25 of 50 gives 0.5 ± pitchMaxDeviation.
    /// </summary>
    private float rotationVelocity
    {
        get => _rotationVelocity;
        set
        {
            if (value < 0.1f || _rotationVelocity < 0.1f)
            {
                if (value < 0.1f) source.Pause();
                else source.UnPause();
            }
            _rotationVelocity = value;
            if (value <= 0.1f) return;
            var normalizedStrength = value / maxSpeed;
            if (!source.isPlaying)
                source.Play();
            source.volume = volumeOverVelocityNormalized.Evaluate(normalizedStrength);
            source.pitch = normalizedStrength + pitchAddition;
        }
    }
    
    [Space]
    [SerializeField] private float _rotationVelocity;
    [SerializeField] private float targetVelocity;
    [SerializeField] private float pitchAddition;
    [SerializeField] private float pitchMaxDeviation = 0.1f;
    [SerializeField] private float pitchChangeSpeed = 0.1f;

    [SerializeField] private float makeSoundInEvery = 0.5f;
    private float madeSoundTimer;


    public float SanityReachThreshold => SANITY_GRAMOPHONE_RECOVERY_THRESHOLD;

    public Vector3 Position
    {
        get { return transform.position; }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Playing then pausing leaves a paused clip, so the setter's UnPause resumes it.
        source.Play();
        source.Pause();
        GameData.SanityAdders.Add(this);
    }

    [ClientRpc]
    protected override void OnInteractionStartRpc()
    {
        targetVelocity = maxSpeed;
    }

    [ClientRpc]
    protected override void OnInteractionStoppedRpc()
    {
        targetVelocity = 0;
    }

    private void OnDestroy()
    {
        GameData.SanityAdders.Remove(this);
    }

    private void Update()
    {
        pitchAddition = Mathf.Sin(Time.time * pitchChangeSpeed) * pitchMaxDeviation;
        // Exponential ease: with target 50, velocity 0, acceleration 2 and a 0.02 s frame,
        // velocity rises by 2, and the steps shrink as the gap closes.
        rotationVelocity += Time.deltaTime * (targetVelocity - rotationVelocity) * acceleration;
        handle.Rotate(rotationVelocity * Time.deltaTime * handleRotationAxis, Space.Self);
        // The disc turns at a fifth of the handle's speed.
        disc.Rotate(rotationVelocity * Time.deltaTime * discRotationAxis * 0.2f, Space.Self);

        if (isServer && rotationVelocity > maxSpeed * 0.5f)
        {
            madeSoundTimer += Time.deltaTime;
            if (madeSoundTimer >= makeSoundInEvery)
            {
                // Subtracting 1.1 to 1.5 intervals pushes the timer below zero, so with a 0.5 s
                // interval the next sound comes about 0.55 to 0.75 s later.
                madeSoundTimer -= makeSoundInEvery * Random.Range(1.1f, 1.5f);
                EnemyHearableSoundData data = new EnemyHearableSoundData(NoiseSource.ENVIRONMENT, transform.position,Vector3.up, 0.8f, Random.Range(1f,2f));
                WorldServer.IMadeSoundOnServer(in data);
            }
        }
    }

    public bool ShouldAddSanity(PlayerController player, out float add)
    {
        // Depends only on whether someone is cranking, not on the current spin speed.
        if (targetVelocity == 0)
        {
            add = 0f;
            return false;
        }

        add = SANITY_REGAIN_IF_IN_RANGE;
        return true;
    }
}
