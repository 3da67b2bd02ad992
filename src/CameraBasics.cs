/*
 * Tracks a single active camera and passes camera shakes to every registered EZCameraShake shaker.
 * Assigning Current turns off the old camera and its AudioListener, then turns on the new pair, so
 * only one listener is live. Each shaker is stored with its own weight. Every shake method returns
 * early when camera effects are off in the current save or no camera is set, then multiplies its
 * strength by each weight.
 */
using System.Collections;
using System.Collections.Generic;
using EZCameraShake;
using UnityEngine;

/// Helper class to provide easy access to the Camera
public static class CameraBasics
{
    private static Camera current;
    public static Camera Current
    {
        get
        {
            return current;
        }
        set
        {
            // Assigning the same camera again returns here, so its components are not toggled off
            // and back on.
            if (current == value)
                return;

            if (current != null)
            {
                current.enabled = false;
                current.GetComponent<AudioListener>().enabled = false;
            }
            
            current = value;
            if (current != null)
            {
                try
                {
                    // The black fallback camera is switched off whenever a real camera takes over;
                    // the empty catch lets the assignment go on if that camera cannot be reached.
                    StaticInstance<InitUI>.Instance.blackSeeingCamera.enabled = false;
                    StaticInstance<InitUI>.Instance.blackSeeingCamera.GetComponent<AudioListener>().enabled = false;
                }
                catch { }
                // set the current camera to this one
                current.enabled = true;
                current.GetComponent<AudioListener>().enabled = true;
            }
        }
    }

    private static readonly Dictionary<CameraShaker, float> shakers = new Dictionary<CameraShaker, float>();

    public static void AddShaker(CameraShaker shaker, float multiplier = 1f)
    {
        // Dictionary.Add throws if the same shaker is added twice, so remove it first to change
        // its weight.
        shakers.Add(shaker, multiplier);
    }
    public static void RemoveShaker(CameraShaker shaker)
    {
        shakers.Remove(shaker);
    }

    public static void ShakeOnce(Vector3 position, float distanceMultiplier = 1f, float shakeMultiplier = 1f)
    {
        // I hate this but it gets the job done without problem.
        ShakeOnceCustom(position, 24f * distanceMultiplier, 3f * shakeMultiplier);
    }

    public static void ShakeOnceCustom(Vector3 position, float distance = 24f, float shakeMultiplier = 3f)
    {
        if (!SaveSocket.CurrentSave.settings.cameraEffects)
            return;

        if (current == null)
            return;
        // Strength falls linearly from 1 at the camera to 0 at the given distance. With the
        // defaults, a source 6 units away gives 1 - 6/24 = 0.75, times 3 = 2.25, before the shaker
        // weight is applied.
        float multiplier = Mathf.Clamp01(1f - (position - current.transform.position).magnitude / distance);
        foreach (KeyValuePair<CameraShaker, float> pair in shakers)
        {
            pair.Key.ShakeOnce((multiplier * shakeMultiplier) * pair.Value, 4f, 0.1f, 1f);
        }
    }

    public static void ShakeFor(float magnitude, float deltaTime, float time)
    {
        StaticInstance<InitUI>.Instance.StartCoroutine(ShakerCoroutine());
        
        IEnumerator ShakerCoroutine()
        {
            float timePassed = 0f;
            WaitForSeconds waiter = new WaitForSeconds(deltaTime);
            // Time is added before each wait, so time 1 with deltaTime 0.25 gives four shakes, at
            // 0, 0.25, 0.5 and 0.75 seconds.
            while (timePassed < time)
            {
                timePassed += deltaTime;
                ShakeOnce(magnitude);
                yield return waiter;
            }
        }
    }

    public static void ShakeOnce(float magnitude)
    {
        if (!SaveSocket.CurrentSave.settings.cameraEffects)
            return;

        if (current == null)
            return;

        foreach (KeyValuePair<CameraShaker, float> pair in shakers)
        {
            pair.Key.ShakeOnce(magnitude * 10f * pair.Value, 5f, 0.2f, 1f);
        }
    }
}
