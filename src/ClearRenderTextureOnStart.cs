/*
 * Releases the assigned RenderTexture each time this component is enabled, or on demand through
 * ForceRelease.
 */
using UnityEngine;

public class ClearRenderTextureOnStart : MonoBehaviour
{
    [SerializeField] RenderTexture rt;

    void OnEnable()
    {
        ForceRelease();
    }

    public void ForceRelease()
    {
        rt.Release();
    }
}
