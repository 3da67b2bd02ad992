/*
 * Laser tripwires are built from pairs of child transforms. The server raycasts along each pair
 * every physics step. On a hit against a living damageable, it raises paranoia for players and
 * tells all clients through an RPC. It then raises OnTripwireTriggered and pauses checks for 3 s.
 * Clients hide all beams, play a sound and animate the tripped emitters, then show the beams again
 * after a delay.
 */
using Mirror;
using System.Numerics;
using UnityEngine;
using UnityEngine.Events;
using Vector3 = UnityEngine.Vector3;

public class LaserTripwireFamily : NetworkBehaviour
{
    public readonly struct LaserData
    {
        public readonly Vector3 position;
        public readonly Vector3 direction;
        public readonly float distance;
        public readonly LineRenderer lineRenderer;
        public readonly Transform laser1;
        public readonly Transform laser2;

        public LaserData(Vector3 position, Vector3 direction, float distance, LineRenderer lineRenderer, Transform laser1, Transform laser2)
        {
            this.position = position;
            this.direction = direction;
            this.distance = distance;
            this.lineRenderer = lineRenderer;
            this.laser1 = laser1;
            this.laser2 = laser2;
        }
    }

    [SerializeField] private Transform lasersParent;
    [SerializeField] private LineRenderer linePrefab;
    [SerializeField] private AudioClip detectedClip;
    public UnityEvent<Transform> OnTripwireTriggered;

    private Cooldown dontCheckCooldown;
    private LaserData[] laserChecks;
    private bool first;

    /// <summary>
    /// Children are read in consecutive pairs (0,1), (2,3) and so on. Each pair gets a line
    /// renderer and a ray from the first point to the second. The stored length is the ray's
    /// maximum distance.
    /// </summary>
    private void Awake()
    {
        int laserCount = lasersParent.childCount / 2;
        laserChecks = new LaserData[laserCount];
        for (int i = 0, laserIndex = 0, childCount = lasersParent.childCount; i < childCount;)
        {
            Transform child1 = lasersParent.GetChild(i++);
            Transform child2 = lasersParent.GetChild(i++);
            Vector3 point1 = child1.position;
            Vector3 point2 = child2.position;
            LineRenderer line = Instantiate(linePrefab, transform);
            line.gameObject.SetActive(true);
            line.SetPositions(new[] { point1, point2 });
            Vector3 dif = point2 - point1;
            laserChecks[laserIndex++] = new(point1, dif, dif.magnitude, line, child1, child2);
        }

        // After setup only the first pair's line stays visible.
        for (int i = 1; i < laserCount; i++)
            laserChecks[i].lineRenderer.gameObject.SetActive(false);
    }

    public void ActivateAllLaserMeshes(bool state)
    {
        for (int i = 0, l = laserChecks.Length; i < l; i++)
        {
            laserChecks[i].lineRenderer.gameObject.SetActive(state);
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Only the server creates the cooldown, so FixedUpdate returns at once on pure clients.
        dontCheckCooldown = new();
    }

    private void FixedUpdate()
    {
        if (dontCheckCooldown is null || dontCheckCooldown.InCooldown())
            return;

        for (int i = 0, l = laserChecks.Length; i < l; i++)
        {
            LaserData laserCheck = laserChecks[i];
            if (Physics.Raycast(laserCheck.position, laserCheck.direction, out RaycastHit hit, laserCheck.distance, (int)LayerManager.HitLayer))
            {
                if (hit.transform.TryGetComponent(out IDamagable damagable) && !damagable.IsDead)
                {
                    if (damagable is PlayerController playerController)
                        playerController.Syncer.SetParanoidnessRpc(10f);

                    OnTrippedRpc(i);

                    dontCheckCooldown.SetCooldown(3f);
                    OnTripwireTriggered.Invoke(hit.transform);
                    // At most one tripwire fires per physics step.
                    break;
                }
            }
        }
    }

    [ClientRpc]
    private void OnTrippedRpc(int tripwireIndex)
    {
        LaserTripped(tripwireIndex);
    }

    public void LaserTripped(int tripwireIndex)
    {
        ActivateAllLaserMeshes(false);
        AudioPooling.UseVfx().PlaySound(laserChecks[tripwireIndex].laser1.position, detectedClip, 1F, UnityEngine.Random.Range(0.8f, 1.2f), 24f, true);

        // The first trip handled by this component waits 22 s before showing the beams again, and
        // every later trip waits 3 s.
        float time;
        if (first)
            time = 3f;
        else
        {
            time = 22f;
            first = true;
        }
        TryUtils.InvokeIn(this, time, delegate
        {
            ActivateAllLaserMeshes(true);

        });
        laserChecks[tripwireIndex].laser1.GetComponentInChildren<Animator>().CrossFadeInFixedTime(InGameUI.HASH_ANIM_IN, 0f);
        laserChecks[tripwireIndex].laser2.GetComponentInChildren<Animator>().CrossFadeInFixedTime(InGameUI.HASH_ANIM_IN, 0f);
    }
}
