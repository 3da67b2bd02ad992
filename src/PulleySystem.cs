/*
 * Simulates a rope between a start transform and objectA with Verlet integration in each
 * LateUpdate and draws it through a LineRenderer. Each frame, the rest length is reset to the
 * straight distance between the ends. Inner points are integrated under gravity, plus depth-scaled
 * buoyancy below seaLevel. Distance constraints are then relaxed several times, and inner points
 * are pulled toward the start when the path is longer than the allowed maximum.
 */
using System.Collections.Generic;
using UnityEngine;

public class PulleySystem : MonoBehaviour
{
    public float NormalizedRopeLength { get; set; } = 1f;

    [SerializeField] private Transform startTransform;
    [SerializeField] private Transform objectA;
    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private float seaLevel;

    /// <summary>
    /// Counts points, not segments: the rope has segmentCount - 1 segments and two pinned ends.
    /// </summary>
    [SerializeField] private int segmentCount = 10;
    [SerializeField] private int simulationIterations = 5;
    [SerializeField] private float gravity = -9.81f;
    [SerializeField] private float buoyancyFactor = 2f;
    [SerializeField] private float maxRopeLength = 15f;
    [SerializeField] private float tensionFactor = 0.5f;

    private List<Vector3> ropePositions;
    private List<Vector3> previousPositions;

    private float totalRopeLength;

    void Awake()
    {
        lineRenderer.positionCount = segmentCount;

        ropePositions = new List<Vector3>(segmentCount);
        previousPositions = new List<Vector3>(segmentCount);

        InitializeRope();
    }

    void LateUpdate()
    {
        CalculateRopeLength();

        SimulateRope();
        ApplyMaximumLengthConstraint();

        UpdateLineRenderer();
    }

    void InitializeRope()
    {
        Vector3 toA = objectA.position - startTransform.position;

        float length = toA.magnitude;
        Vector3 dir = toA / length;

        Vector3 pos = startTransform.position;

        Vector3 step = dir * (length / segmentCount);

        // Previous positions equal the current ones, so the rope starts straight with zero
        // velocity.
        for (int i = 0; i < segmentCount; ++i)
        {
            ropePositions.Add(pos);
            previousPositions.Add(pos);
            pos += step;
        }
        CalculateRopeLength();
    }

    void CalculateRopeLength()
    {
        totalRopeLength = Vector3.Distance(startTransform.position, objectA.position);
    }

    void SimulateRope()
    {
        float deltaTime = Time.deltaTime;
        // Example: ends 9 apart with 10 points give a rest length of 1 per segment.
        float segmentLength = (float)totalRopeLength / (segmentCount - 1);
        // Forces are pre-scaled by dt squared because Verlet adds displacements, not velocities.
        Vector3 gravityForce = gravity * deltaTime * deltaTime * Vector3.up;
        Vector3 buoyancyForce = buoyancyFactor * deltaTime * deltaTime * Vector3.up;

        // Endpoints are skipped here because ApplyConstraints pins them.
        for (int i = 1; i < segmentCount - 1; ++i)
        {
            Vector3 currentPosition = ropePositions[i];
            Vector3 previousPosition = previousPositions[i];
            Vector3 velocity = currentPosition - previousPosition;
            Vector3 newPosition = currentPosition + velocity;

            newPosition += gravityForce;

            // Buoyancy grows with depth below seaLevel: a point 2 under gets twice the upward push
            // of a point 1 under.
            if (newPosition.y < seaLevel)
            {
                Vector3 buoyancyAdjustment = (seaLevel - newPosition.y) * buoyancyForce;
                newPosition += buoyancyAdjustment;
            }

            previousPositions[i] = currentPosition;
            ropePositions[i] = newPosition;
        }

        for (int iteration = 0; iteration < simulationIterations; iteration++)
        {
            ApplyConstraints(segmentLength);
        }
    }

    void ApplyConstraints(float segmentLength)
    {
        ropePositions[0] = startTransform.position;
        ropePositions[segmentCount - 1] = objectA.position;

        for (int i = 0; i < segmentCount - 1; ++i)
        {
            Vector3 point1 = ropePositions[i];
            Vector3 point2 = ropePositions[i + 1];

            float distance = Vector3.Distance(point1, point2);
            float difference = distance - segmentLength;

            // Each pair closes half its length error from each side; the end points never move, so
            // their neighbours take only their own half.
            Vector3 moveAmount = (point2 - point1).normalized * (difference * 0.5f);

            if (i != 0)
                ropePositions[i] += moveAmount;

            if (i != segmentCount - 2)
                ropePositions[i + 1] -= moveAmount;
        }
    }

    void ApplyMaximumLengthConstraint()
    {
        float currentLength = 0f;
        for (int i = 0; i < segmentCount - 1; ++i)
        {
            currentLength += Vector3.Distance(ropePositions[i], ropePositions[i + 1]);
        }

        var maxRope = NormalizedRopeLength * maxRopeLength;

        // Example: an 18-unit path with a limit of 15 and 10 points moves each of the 8 inner
        // points 3/8 × 0.5 = 0.1875 toward the start.
        if (currentLength > maxRope)
        {
            float excessLength = currentLength - maxRope;

            for (int i = 1; i < segmentCount - 1; ++i)
            {
                Vector3 segmentDirection = (ropePositions[i] - startTransform.position).normalized;
                ropePositions[i] -= segmentDirection * (excessLength / (segmentCount - 2)) * tensionFactor;
            }
        }
    }

    void UpdateLineRenderer()
    {
        lineRenderer.SetPositions(ropePositions.ToArray());
    }
}
