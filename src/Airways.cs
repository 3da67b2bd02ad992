/*
 * Pulls targettable characters along a chain of points for a limited time after activation.
 * Activate starts a coroutine, or restarts it if one is running. Every 0.2 seconds the coroutine
 * captures characters within range of a point. Each frame it drags every captured character toward
 * its current point, and moves it on to the next point once it is within one unit.
 * OnAirwaysStarted fires on capture, and OnAirwaysFinished fires when a character passes the last
 * point or when the window runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Airways : MonoBehaviour, IActivatable
{
    [SerializeField] private Transform parent;

    [SerializeField] private float stayActiveFor = 20;

    [SerializeField] private float range = 8;
    [SerializeField] private float speed = 15f;

    private Transform[] points;

    private void Awake()
    {
        // The active children, in the order returned, become the travel path; a captured
        // character's dictionary value is an index into this array.
        points = parent.ChildrenActive().ToArray();
    }

    private Coroutine currentRoutine;
    public void Activate()
    {
        if (currentRoutine != null)
        {
            StopCoroutine(currentRoutine);
        }
        // A restart begins a fresh window whose target dictionary starts empty.
        currentRoutine = StartCoroutine(AfterLive());
    }

    public event Action<ITelvivanCharacter> OnAirwaysFinished;
    public event Action<ITelvivanCharacter> OnAirwaysStarted;

    IEnumerator AfterLive()
    {
        Dictionary<ITelvivanCharacter, int> activeTargets = new Dictionary<ITelvivanCharacter, int>();
        HashSet<ITelvivanCharacter> pointsIncrease = new HashSet<ITelvivanCharacter>();
        float checkPlayerTimer = 0f;

        float timePased = 0;

        int pL = points.Length;

        while (timePased < stayActiveFor)
        {
            float deltaTime = Time.deltaTime;
            checkPlayerTimer += deltaTime;
            timePased += deltaTime;

            // Subtracting rather than zeroing keeps the scan on a 0.2 s cadence; e.g. a 0.25 s
            // frame leaves 0.05 toward the next scan.
            if (checkPlayerTimer >= 0.2f)
            {
                checkPlayerTimer -= 0.2f;

                for (int i = 0; i < pL; i++)
                {
                    Vector3 pos = points[i].position;
                    // Except is re-evaluated for each point, so a character is captured once, at
                    // the lowest-index point in range, and travels on from there rather than from
                    // point 0.
                    foreach (var target in EntityUtils.TargettableCharacters().Except(activeTargets.Keys))
                    {
                        if ((target.Position - pos).sqrMagnitude < range * range)
                        {
                            activeTargets.Add(target, i);
                            OnAirwaysStarted?.Invoke(target);
                        }
                    }
                }
            }

            foreach (var kvp in activeTargets)
            {
                if (EntityUtils.IsTargettableCharacter(kvp.Key) && kvp.Value < pL)
                {
                    Vector3 dif = points[kvp.Value].position - kvp.Key.Position;

                    float magnitude = dif.magnitude;
                    dif /= magnitude;

                    kvp.Key.XZVelocity = Vector3.zero;
                    kvp.Key.YVelocity = 0;

                    kvp.Key.ForceMove(speed * deltaTime * dif);//same speed regardless of dt

                    if (magnitude < 1)
                    {
                        // Index increments wait for the loop below because changing dictionary
                        // values while enumerating the dictionary throws.
                        pointsIncrease.Add(kvp.Key);
                    }
                }
            }

            foreach (var target in pointsIncrease) 
            { 
                activeTargets[target]++;
                // Fires once per character, because after reaching pL its index fails the
                // kvp.Value < pL check above and it is never moved again.
                if (activeTargets[target] == pL)
                {
                    OnAirwaysFinished?.Invoke(target);
                }
            }
            pointsIncrease.Clear();

            yield return null;
        }

        // Characters still travelling when the window ends are finished too.
        foreach (var kvp in activeTargets)
        {
            if (kvp.Value < pL)
            {
                OnAirwaysFinished?.Invoke(kvp.Key);
            }
        }
    }
}
