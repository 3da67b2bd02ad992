/*
 * Wraps Physics raycasts with caller-supplied filters: a single-hit check, an ordered walk over
 * all hits where a rule decides to skip, accept or stop, a walk that skips listed objects, and a
 * component search built on the walk. The multi-hit calls share one static 16-slot buffer and sort
 * its filled part by distance, so the nearest colliders are judged first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FlagsCustomExtensions
{
    /// <summary>
    /// True only when every bit of typeToCompare is set, so a combined mask needs all of its flags.
    /// </summary>
    public static bool HasFlagCustom(this RaycastUtils.FindObjectType userType, RaycastUtils.FindObjectType typeToCompare)
    => (userType & typeToCompare) == typeToCompare;
}

public static class RaycastUtils
{
    /// <summary>
    /// A miss returns false without calling Rule. On a hit, Rule alone decides the result, while
    /// hit still holds the ray result.
    /// </summary>
    public static bool RaycastWithRules(
        Vector3 start,
        Vector3 forward,
        out RaycastHit hit,
        float maxDistance,
        int layerMask,
        Func<RaycastHit, bool> Rule,
        QueryTriggerInteraction interaction = QueryTriggerInteraction.UseGlobal
    )
    {
        if (!Physics.Raycast(start, forward, out hit, maxDistance, layerMask, interaction))
        {
            return false;
        }
        return Rule(hit);
    }

    /// <summary>
    /// Shared by RaycastAllWithRules and RaycastExcept. Each call overwrites it, and hits beyond
    /// sixteen are not reported.
    /// </summary>
    static readonly RaycastHit[] hitResults = new RaycastHit[16];
    public class RaycastDistanceComparer : IComparer<RaycastHit>
    {
        public int Compare(RaycastHit x, RaycastHit y)
        {
            return x.distance.CompareTo(y.distance);
        }
    }
    static readonly RaycastDistanceComparer distanceComparer = new RaycastDistanceComparer();

    // Gelen degere gore Continue ederse yoluna devam et, true/false donerse return et
    // eger Rule her zaman Continue ederse, butun noktalari gezecek.
    // Butun degerler Continue olursa false donuyor. defaultu ilk noktanin donmesi icin.
    // continue ederse bir sonraki objeye gonderiyor, return true/false ederse sonu noktayi donuyor.
    public static bool RaycastAllWithRules(
        Vector3 start,
        Vector3 forward,
        out RaycastHit hit,
        float maxDistance,
        int layerMask,
        Func<RaycastHit, RaycastContinueType> Rule,
        QueryTriggerInteraction interaction = QueryTriggerInteraction.UseGlobal
    )
    {
        int amountHit = Physics.RaycastNonAlloc(
            start,
            forward,
            hitResults,
            maxDistance,
            layerMask,
            interaction
        );
        if (amountHit == 0)
        {
            // Out parameters must be assigned, so hit takes whatever element 0 holds; only the
            // false return carries meaning here.
            hit = hitResults[0];
            return false;
        }
        // RaycastNonAlloc returns hits in no set order, so only the filled part is sorted nearest
        // first.
        Array.Sort(hitResults, 0, amountHit, distanceComparer);
        for (int i = 0; i < amountHit; i++)
        {
            switch (Rule(hitResults[i]))
            {
                case RaycastContinueType.Continue:
                    break;
                case RaycastContinueType.ReturnTrue:
                    hit = hitResults[i];
                    return true;
                case RaycastContinueType.ReturnFalse:
                    hit = hitResults[i];
                    return false;
            }
        }
        // When every hit was continued, hit is the nearest one and the result is false.
        hit = hitResults[0];
        return false;
    }

    public static bool RaycastExcept(
        Vector3 start,
        Vector3 forward,
        out RaycastHit hit,
        float maxDistance,
        int layerMask,
        QueryTriggerInteraction interaction = QueryTriggerInteraction.UseGlobal,
        params GameObject[] exceptions
    )
    {
        int amountHit = Physics.RaycastNonAlloc(
            start,
            forward,
            hitResults,
            maxDistance,
            layerMask,
            interaction
        );
        if (amountHit == 0)
        {
            hit = hitResults[0];
            return false;
        }
        Array.Sort(hitResults, 0, amountHit, distanceComparer);
        for (int i = 0; i < amountHit; i++)
        {
            bool b = false;
            for (int j = 0; j < exceptions.Length; j++)
            {
                // hit.transform is the rigidbody's transform when the collider has one, so the
                // exceptions are matched against that object.
                if (exceptions[j] == hitResults[i].transform.gameObject)
                {
                    b = true;
                    break;
                }
            }
            if (!b)
            {
                hit = hitResults[i];
                return true;
            }
        }
        hit = hitResults[0];
        return false;
    }

    [Flags]
    public enum FindObjectType
    {
        InObject = 1 << 0,
        InChildrens = 1 << 1,
        InParents = 1 << 2,
    }

    public static bool RaycastFindObject<T>(
        Vector3 start,
        Vector3 forward,
        float maxDistance,
        int layerMask,
        out RaycastHit hit,
        out T result,
        Func<T, bool> ExtraRule = null,
        FindObjectType findObject = FindObjectType.InParents,
        QueryTriggerInteraction queryTrigger = QueryTriggerInteraction.UseGlobal,
        params GameObject[] exceptions
    )
    {
        T res = default;
        var b = RaycastAllWithRules(
            start,
            forward,
            out hit,
            maxDistance,
            layerMask,
            // Rule
            (r) =>
            {
                // Skips excepted colliders and stops at the first other hit. The result is true
                // with its component when one is found and ExtraRule accepts it, otherwise false.
                // Example: a bare wall at 2 units and a match at 5 give false with a default
                // result.
                for (int i = 0, j = exceptions.Length; i < j; i++)
                {
                    if (exceptions[i] == r.collider.gameObject)
                    {
                        return RaycastContinueType.Continue;
                    }
                }

                T c = GetComponent<T>(r.collider, findObject);
                if (c != null)
                {
                    if (ExtraRule == null || ExtraRule(c))
                    {
                        res = c;
                        return RaycastContinueType.ReturnTrue;
                    }
                }

                return RaycastContinueType.ReturnFalse;
            },
            queryTrigger
        );
        result = res;
        return b;
    }

    /// <summary>
    /// Checks children, then parents, then the collider's own object. In Unity the first two
    /// lookups already include that object, and the last call runs when no flagged lookup finds a
    /// match.
    /// </summary>
    public static T GetComponent<T>(Collider col, FindObjectType type)
    {
        T val;
        if (type.HasFlagCustom(FindObjectType.InChildrens))
        {
            val = col.GetComponentInChildren<T>();
            if (val != null)
                return val;
        }

        if (type.HasFlagCustom(FindObjectType.InParents))
        {
            val = col.GetComponentInParent<T>();
            if (val != null)
                return val;
        }

        val = col.GetComponent<T>();
        return val;
    }
}
