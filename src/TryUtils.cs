using System;
using System.Collections;
using UnityEngine;

public static class TryUtils
{
    /// <summary>Runs the action; an exception is logged as a warning and goes no further.</summary>
    public static void Try(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// Runs the action after delay seconds, in a coroutine on the owner, so it stops only with
    /// the owner.
    /// </summary>
    public static Coroutine InvokeIn(this MonoBehaviour owner, float delay, Action action)
    {
        return owner.StartCoroutine(InvokeInRoutine(delay, action));
    }

    /// <summary>
    /// As InvokeIn, keeping the routine in the caller's field so it can be stopped with
    /// StopCoroutine.
    /// </summary>
    public static Coroutine InvokeIn(MonoBehaviour owner, float delay, Action action, ref IEnumerator routine)
    {
        routine = InvokeInRoutine(delay, action);
        return owner.StartCoroutine(routine);
    }

    /// <summary>Runs the action on the owner after the given number of frames.</summary>
    public static Coroutine InvokeInFrames(MonoBehaviour owner, int frames, Action action)
    {
        return owner.StartCoroutine(InvokeInFramesRoutine(frames, action));
    }

    private static IEnumerator InvokeInRoutine(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    private static IEnumerator InvokeInFramesRoutine(int frames, Action action)
    {
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }
        action();
    }
}
