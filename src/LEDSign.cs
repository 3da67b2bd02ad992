/*
 * Makes a renderer's emission pulse between white and black, using a coroutine Start that loops
 * for the object's lifetime.
 */
using System.Collections;
using UnityEngine;

public class LEDSign : MonoBehaviour
{
    private const float tickRate = .02f;

    private const float speed = 10f;

    private IEnumerator Start()
    {
        // One WaitForSeconds is reused, so the loop updates about every 0.02 seconds.
        var waiter = new WaitForSeconds(tickRate);

        var renderer = GetComponent<MeshRenderer>();

        var block = new MaterialPropertyBlock();

        var whiteColor = Color.white;

        var blackColor = Color.black;

        while (true)
        {
            // The sine is mapped to 0 to 1; at Time.time ≈ 0.157 it is 1, giving black.
            var value = (Mathf.Sin(Time.time * speed) + 1f) * 0.5f;

            block.SetColor(ZortageneLight.HASH_EMISSION, Color.Lerp(whiteColor, blackColor, value));

            renderer.SetPropertyBlock(block);

            yield return waiter;
        }
    }
}
