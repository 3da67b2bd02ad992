/*
 * Measures how directly the player looks at Dexter and whether Dexter is approaching, and
 * publishes each change through static events and the in-game UI. Initialize must set dexter
 * before the loop's first pass. Every 0.5 seconds, presence becomes 0 while Dexter approaches,
 * waits or attacks, or when ground blocks the line from the view origin to Dexter's eye.
 * Otherwise, presence is the cosine between the view direction and the direction to Dexter,
 * floored at 0. Dexter's state events drive the coming flag.
 */
using System;
using System.Collections;
using UnityEngine;

public class DexterVision : MonoBehaviour
{    
    Dexter dexter;
    PlayerController ply;

    public static event Action<bool> OnDexterComingStateChange;
    public static event Action<float> OnDexterPresenceWeightChange;

    float lastWeight = 0;    
    bool lastDexterComingState = false;

    public void Initialize(Dexter dexter)
    {
        this.dexter = dexter;
        this.ply = GetComponent<PlayerController>();

        dexter.OnStateChanged += Dexter_OnStateChanged;
    }

    void Dexter_OnStateChanged(Dexter.DexterState state)
    {
        SetDexterComing(state == Dexter.DexterState.SlowlyMovingToPlayer);
    }

    void Start()
    {
        var waiter = new WaitForSeconds(0.5f);
        StartCoroutine(Loop());

        IEnumerator Loop()
        {
            while (true)
            {
                switch (dexter.data.state)
                {
                    case Dexter.DexterState.SlowlyMovingToPlayer:
                    case Dexter.DexterState.WaitingToLoseSight:
                    case Dexter.DexterState.Attacking:
                        SetPresence(0);
                        break;
                    default:
                        var ray = ply.GetRay();
                        var dirToDexter = dexter.EyePosition - ray.origin;
                        var magn = dirToDexter.magnitude;

                        if (Physics.Raycast(ray.origin, dirToDexter, magn, LayerManager.GroundLayer, QueryTriggerInteraction.Ignore))
                        {
                            SetPresence(0);
                            break;
                        }

                        // Looking straight at Dexter gives 1, looking 60 degrees away gives 0.5,
                        // and 90 degrees or more gives 0.
                        SetPresence(Mathf.Max(Vector3.Dot(ray.direction, dirToDexter.normalized), 0));
                        break;
                }

                yield return waiter;
            }
        }
    }

    void OnDestroy()
    {
        // Resets both values on destroy so that listeners and the UI receive a final 0 and false
        // if they held other values.
        SetPresence(0);
        SetDexterComing(false);
        TryUtils.Try(() => dexter.OnStateChanged -= Dexter_OnStateChanged);
    }

    void SetDexterComing(bool state)
    {
        // Only changes are forwarded, so repeated states fire no events or UI updates.
        if (state == lastDexterComingState)
        {
            return;
        }
        OnDexterComingStateChange?.Invoke(state);
        lastDexterComingState = state;
        TryUtils.Try(() => StaticInstance<InGameUI>.Instance.DexterComingState(state));
    }

    void SetPresence(float weight)
    {
        // An exact float comparison: any change in the dot product is forwarded.
        if (lastWeight == weight)
        {
            return;
        }
        
        OnDexterPresenceWeightChange?.Invoke(weight);
        lastWeight = weight;
        TryUtils.Try(() => StaticInstance<InGameUI>.Instance.SetDexterPresenceWeight(weight));
    }
}
