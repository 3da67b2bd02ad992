/*
 * Drives one radio tower's scripted sequence, while RadioTowerManager holds the progress shared
 * between towers. SyncComputers and Activate show that progress on the computer row.
 * OnAirlockLocked runs a timed chain of door, particle, collider and ambience changes.
 * OnDoorOpened starts the net countdown and unlocks the lever. OnLeverActivated then sends a spark
 * along a spline so that it arrives as the net drops, netTime seconds after the door opened.
 */
using System.Collections;
using DG.Tweening;
using Mirror;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Splines;
using static YozgatThink;

public class YozgatRadioTower : MonoBehaviour, IActivatable, IActivator
{
    public DelayUnityEvent alarm;
    public GameObject alarmRotator;
    public InteractOnce lever;
    public PlayableDirector mudurCinematic;
    public GameObject takeReactorCollider;
    public GameObject antiEnterInCinematic;
    public Light targetLight;
    public Animator netAnimator;
    public PlaySoundClientSided netSound;
    public Transform heartSpawnTransform;

    public SkinnedMeshRenderer mudurRenderer;
    public JumpscareKiller mudurJumpscare;

    public Transform noteMoveTransform;
    
    [SerializeField, Space] private float airlockEffectBurstTime;
    [SerializeField] private float airlockSecondDoorOpenTime;
    [SerializeField] private ParticleSystem airlockOutDoorParticle;
    [SerializeField] private Cabinet airlockFirstDoor;
    [SerializeField] private Cabinet airlockSecondDoor;
    [SerializeField] private ParticleSystem[] airlockBurstParticles;
    [SerializeField] private AudioClip airlockBurstClip;
    [SerializeField] private float airlockAmbienceStartTime;
    [SerializeField] private string houseAmbienceName;

    [SerializeField, Space] private Transform computerTransform;
    [SerializeField] private GameObject[] computerCompleteStateOffs;
    [SerializeField] private GameObject[] computerCompleteStateOns;
    [SerializeField] private Animator[] computerCompleteStateAnimators;
    [SerializeField] private AudioClip computerFirstClip;

    [SerializeField, Space] private MassActivation instantActivationLockedIn;
    [SerializeField] private MassActivation instantActivationLockedInOut;
    [SerializeField] private GameObject instantCollisionIn;
    [SerializeField] private GameObject instantCollisionOut;

    [SerializeField, Space] private SplineContainer sparkSpline;
    [SerializeField] private ParticleSystem sparkFollower;
    [SerializeField] private AnimationCurve sparkCurve;
    [SerializeField] private AudioClip sparkClip;

    public bool IsActivated => isActivated;
    public event System.Action OnActivate;

    private bool isActivated;
    private float mudurStartTime;

    private void Awake()
    {
        instantActivationLockedIn.SetActive(false);
        instantActivationLockedInOut.SetActive(false);
    }

    /// <summary>
    /// Slot i shows its completed state when i is below the manager's activated count: with 2
    /// towers done and 4 slots, slots 0 and 1 are on and slots 2 and 3 are off. Animators are
    /// disabled so the toggled objects show without animation.
    /// </summary>
    public void SyncComputers()
    {
        int activeComputer = RadioTowerManager.TowersActivated;
        for (int i = 0, length = computerCompleteStateOffs.Length; i < length; i++)
        {
            computerCompleteStateAnimators[i].enabled = false;
            var state = i >= activeComputer;
            computerCompleteStateOffs[i].SetActive(state);
            computerCompleteStateOns[i].SetActive(!state);
        }

        // The first computer clip plays only while this tower is not yet activated.
        if (!isActivated)
        {
            AudioPooling.UseVfx().PlaySound(computerTransform.position, computerFirstClip, 1f,1f,24f,true);
        }
    }
    
    public void Activate()
    {
        // Returns without change when the manager refuses or this tower was already activated; the
        // manager is consulted in both cases.
        if (RadioTowerManager.OnRadioTowerActivated(this) == false || isActivated) return;
        isActivated = true;
        OnActivate?.Invoke();
        // This tower's slot is the activated count minus one, read after the manager accepted, so
        // the third accepted tower uses slot 2.
        var targetState = RadioTowerManager.TowersActivated-1;
        computerCompleteStateAnimators[targetState].enabled = true;
        computerCompleteStateAnimators[targetState].CrossFadeInFixedTime("RedToGreen",0f);
    }

    /// <summary>
    /// Every delay counts from this call, except the burst stop, which follows the burst by three
    /// seconds; the lever stays locked until OnDoorOpened unlocks it.
    /// </summary>
    public void OnAirlockLocked()
    {
        airlockFirstDoor.Activate();
        lever.IsActivatable = false;

        instantActivationLockedIn.SetActive(true);
        instantActivationLockedInOut.SetActive(true);
        
        TryUtils.InvokeIn(this, 1, () =>
        {
            airlockOutDoorParticle.Play();
            Destroy(airlockOutDoorParticle.gameObject, 5f);
        });
        
        TryUtils.InvokeIn(this, airlockEffectBurstTime, () =>
        {
            foreach (var t in airlockBurstParticles)
            {
                t.Play();
            }
            
            InitUI.PlayUISFX(airlockBurstClip);
            
            TryUtils.InvokeIn(this, 3f, () =>
            {
                foreach (var t in airlockBurstParticles)
                {
                    t.Stop();
                    Destroy(t.gameObject, 5f);
                }
            });

        });
        
        // Opening the second door also removes the inner blocking collider.
        TryUtils.InvokeIn(this, airlockSecondDoorOpenTime, () =>
        {
            Destroy(instantCollisionIn);
            airlockSecondDoor.Activate();
        });
        
        TryUtils.InvokeIn(this, airlockAmbienceStartTime, () =>
        {
            StaticInstance<AmbienceManager>.Instance.ActivateLayer(houseAmbienceName);
        });
        
        instantCollisionOut.SetActive(true);
        RadioTowerManager.OnAirlockLocked(this);
    }

    public void OnDoorOpened()
    {
        instantActivationLockedInOut.SetActive(false);
        // When the manager accepts, the local player is pushed along the tower's negative right
        // axis after 0.4 seconds, the countdown starts and the alarm runs. Otherwise the broken
        // wall and its particle are removed.
        if (RadioTowerManager.OnDoorOpened(this))
        {
            if (PlayerController.PlayerClient.Enabled)
            {
                TryUtils.InvokeIn(this, 0.4f, () =>
                {
                    PlayerController.PlayerClient.Value.GetPushedByForceOnClient(-transform.right * 13.42f);
                });
            }
                
            mudurStartTime = Time.time;
            lever.IsActivatable = true;
            alarm.Activate();
        }
        else
        {
            Destroy(wallBreakParticle.gameObject);
            Destroy(wallBroken);
        }
    }

    public void OnLeverActivated()
    {
        // The lever is ignored until the manager reports the encounter has happened.
        if (RadioTowerManager.EncounteredMudur == false) return;
        RadioTowerManager.OnNetDropped();
        // Time left until the net drops: door opened at 100 and lever pulled at 105 gives 100 +
        // 12.633 - 105 = 7.633 seconds for both the spark and ActivateNet.
        var remainingSparkActivationTime = mudurStartTime + netTime - Time.time;
        PlayWireSpark(remainingSparkActivationTime);
        TryUtils.InvokeIn(this, remainingSparkActivationTime, ActivateNet);
        // Stopping the alarm's coroutines and hiding its rotator ends the warning once the lever
        // is pulled.
        alarm.StopAllCoroutines();
        alarmRotator.SetActive(false);
        RadioTowerManager.OnNetDropped();
    }

    private void ActivateNet()
    {
        netSound.Activate();
        netAnimator.enabled = true;
    }

    public void SpawnHeartReactor()
    {
        RadioTowerManager.OnHeartSpawned();
        // Every caller informs the manager, but only the server spawns the dropped item at the
        // spawn transform.
        if (NetworkServer.active == false) return;
        var pos = heartSpawnTransform.position;
        var rot = heartSpawnTransform.rotation;
        SpawnManager.SpawnDroppedItem(in pos, in rot, new ItemData(20, 64),
            int.MaxValue);
    }
    
    public void MudurLosePower()
    {
        // The property block sets black emission and turns off the emissive map on this renderer
        // only, leaving the shared material unchanged.
        var mpb = new MaterialPropertyBlock();
        mpb.SetColor(ZortageneLight.HASH_EMISSION, Color.black);
        mpb.SetInteger("_UseEmissiveMap", 0);
        mudurRenderer.SetPropertyBlock(mpb);
    }

    private void PlayWireSpark(float sparkTime)
    {
        // The spark and its pooled sound follow the spline over sparkTime seconds, with sparkCurve
        // mapping normalized time to a spline position.
        StartCoroutine(Internal());
        IEnumerator Internal()
        {

            sparkFollower.Play();
            var sound = AudioPooling.UseVfx().PlaySound(Vector3.zero, sparkClip, 1f, 1f, 24f, true);
            var timePassed = 0f;
            while (timePassed < 1f)
            {
                // With sparkTime zero or below, the spark jumps straight to the end. The sound
                // starts at the origin and then follows the spark.
                timePassed += sparkTime > 0f ? Time.deltaTime / sparkTime : 1f;
                sparkSpline.Evaluate(sparkCurve.Evaluate(timePassed),out var pos, out var forward, out _);
                sparkFollower.transform.position = pos;
                sparkFollower.transform.forward = forward;
                sound.transform.position = pos;
                yield return null;
            }
            
            sparkFollower.Stop();
        }
    }

    [Space] public GameObject wallNormal;
    public GameObject wallBroken;
    public ParticleSystem wallBreakParticle;
    public void BreakWall()
    {
        // The intact wall is destroyed outright and the broken one is shown; the particle object
        // is removed four seconds after it starts playing.
        Destroy(wallNormal);
        wallBroken.SetActive(true);
        wallBreakParticle.Play();
        Destroy(wallBreakParticle.gameObject,4);
    }

    /// <summary>
    /// Seconds from the door opening to the net dropping.
    /// </summary>
    private const float netTime = 12.632999f;
}
