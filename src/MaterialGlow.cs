/*
 * Makes every listed material asset pulse its "_EmissiveIntensity" between 0 and 1 every frame.
 */
using UnityEngine;

public class MaterialGlow : MonoBehaviour
{
    private static readonly int hash = Shader.PropertyToID("_EmissiveIntensity");

    [SerializeField] private float speed = 2f;

    [SerializeField] private Material[] materials;

    private void Update()
    {
        var value = (Mathf.Cos(Time.time * speed) + 1f) * 0.5f;

        for (var i = 0; i < materials.Length; i++)
        {
            // These are shared materials, so every renderer that uses them pulses as well.
            materials[i].SetFloat(hash, value);
        }
    }
}
