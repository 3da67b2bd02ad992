/*
 * Builds a triangular rack of skittles and scores one round each time a bowling ball enters the
 * lane trigger. The first ball starts BowlingRoutine. The routine waits until power is on and the
 * skittles have had time to settle. It then counts the fallen skittles and raises OnBowlingReset.
 * After that it returns balls lying in the lane box to the respawn point, clears the round state
 * and re-racks the skittles. timerStarted keeps a single round running at a time. Registering with
 * ZortageneLight.PowerCutoffs lets SetPowerState pause a round at its start.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Bowling : MonoBehaviour, IPowerCutoffable
{
    [SerializeField] private int skittleRowCount = 5;
    [SerializeField] private float skittleStandingWaitTime = 5f;
    [SerializeField] private float skittleResetTime = 2f;
    [SerializeField] private float ballRespawnVelocity = 2.5f;

    [SerializeField] private Rigidbody skittlePrefab;
    [SerializeField] private Transform skittleParent;
    [SerializeField] private Transform ballRespawnPoint;
    [SerializeField] private BoxCollider col;
    [SerializeField][Space] private float skittleOffsetX;
    [SerializeField] private float skittleOffsetZ;

    private bool timerStarted;
    private bool powerState = true;
    private readonly HashSet<DroppedItem> ballsInsideTrigger = new();
    private readonly HashSet<Rigidbody> skittles = new();
    /// <summary>
    /// The overlap query writes into this buffer, so hits beyond 42 colliders are dropped.
    /// </summary>
    private readonly Collider[] overlapAlloc = new Collider[42];

    /// <summary>
    /// Arguments are this lane, the fallen skittle count, the number of distinct balls that
    /// entered, and the total skittle count.
    /// </summary>
    public static event Action<Bowling, int, int, int> OnBowlingReset;

    private void Awake()
    {
        ZortageneLight.PowerCutoffs.Add(this);
        SpawnSkittles();
    }

    private void OnDestroy()
    {
        ZortageneLight.PowerCutoffs.Remove(this);
    }

    private void SpawnSkittles()
    {
        // Old skittles are destroyed before rebuilding, so a reset never leaves two racks.
        foreach (var skittle in skittles)
            Destroy(skittle.gameObject);

        skittles.Clear();

        for (int i = 0; i < skittleRowCount; i++)
        {
            // 2nd row, skittleRowCount = 5, i = 1 -> 5 - 1 = 4
            int skittleCountInRow = skittleRowCount - i; // 5, 4, 3, 2, 1

            // Centres each row around x = 0: with 5 skittles and an offset of 1, startX is -2,
            // giving x = -2, -1, 0, 1, 2.
            float startX = -(skittleOffsetX * (skittleCountInRow - 1)) / 2f;

            for (int j = 0; j < skittleCountInRow; j++)
            {
                var skittle = Instantiate(skittlePrefab, skittleParent);
                skittles.Add(skittle);
                skittle.transform.localPosition = new(startX + skittleOffsetX * j, 0, skittleOffsetZ * i);
            }
        }
    }

    private IEnumerator BowlingRoutine()
    {
        // If power is cut, the round holds here before its settle timer even begins.
        yield return new WaitUntil(() => powerState);

        yield return new WaitForSeconds(skittleStandingWaitTime);

        int fallenCount = skittles.Count(x => IsSkittleFallen(x.transform));
        Debug.Log(string.Format("{0} TANE DEVIRDIN, {1} atista!!!!", fallenCount, ballsInsideTrigger.Count));
        OnBowlingReset?.Invoke(this, fallenCount, ballsInsideTrigger.Count, skittles.Count);

        yield return new WaitForSeconds(skittleResetTime);

        // The box matches col in world space, with its centre transformed and its half extents
        // scaled by lossyScale, and it checks only GroundLayer colliders, ignoring triggers.
        int hits = Physics.OverlapBoxNonAlloc(col.transform.TransformPoint(col.center), Vector3.Scale(col.size, col.transform.lossyScale) * 0.5f, overlapAlloc, col.transform.rotation, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore);

        for (int i = 0; i < hits; i++)
        {
            // BowlingBall is looked up on the collider's parent, so colliders without a parent are
            // skipped.
            if (overlapAlloc[i] == null || overlapAlloc[i].transform.parent == null)
                continue;

            if (overlapAlloc[i].transform.parent.TryGetComponent(out BowlingBall ball))
            {
                // Each ball waits 0.7 seconds before moving, so balls respawn one after another,
                // and a ball may be destroyed meanwhile, hence the null check.
                yield return new WaitForSeconds(.7f);

                if (ball == null)
                    continue;

                AudioPooling.UseVfx().PlaySound(ballRespawnPoint.position, TelvivanSoundManager.SM.GetNetworkedClip(AudioNetworkedClips.BowlingBallRegen), 1, 1, 24);
                ball.transform.position = ballRespawnPoint.position;

                var rb = ball.GetComponent<Rigidbody>();
                // Setting both transform and rigidbody position moves the ball immediately rather
                // than at the next physics step.
                rb.position = ballRespawnPoint.position;
                rb.velocity = ballRespawnPoint.forward * ballRespawnVelocity;
            }
        }

        ballsInsideTrigger.Clear();

        SpawnSkittles();
        // Clearing the flag only at the end lets the next ball entry start a fresh round.
        timerStarted = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Searching parents lets a child collider of a ball count, and the HashSet counts each
        // ball once per round.
        var parent = other.GetComponentInParent<DroppedItem>();
        if (parent == null)
            return;

        if (!parent.Is(AllItems.BowlingBall))
            return;

        ballsInsideTrigger.Add(parent);

        if (!timerStarted)
            StartCoroutine(BowlingRoutine());

        timerStarted = true;
    }

    private void OnDrawGizmos()
    {
        foreach (var skittle in skittles)
        {
            Gizmos.color = IsSkittleFallen(skittle.transform) ? Color.red : Color.green;
            Gizmos.DrawRay(skittle.transform.position, Vector3.up * 1.5f);
        }
    }

    /// <summary>
    /// Skittle cant go that far that we need sqrt function!
    /// Skittle has to be facing at upwards at all times, this way we can say that its not fallen!
    /// </summary>
    /// <param name="t">Transform of the skittle</param>
    private bool IsSkittleFallen(Transform t)
    {
        // 0.7 for up.y is roughly a 45 degree tilt; a skittle counts as fallen if it tilts past
        // that or ends more than 2.5 units from the rack origin.
        return (t.position - skittleParent.position).sqrMagnitude > 2.5f * 2.5f || t.up.y < .7f;
    }

    public void SetPowerState(bool powerOn)
    {
        this.powerState = powerOn;
    }
}
