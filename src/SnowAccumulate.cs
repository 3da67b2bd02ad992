/*
 * Accumulates snow on the GPU by running a compute kernel each physics step over two ping-pong
 * render textures sized like the input texture. Enabling clears the buffers with a separate kernel
 * and binds the input. Each FixedUpdate reads one buffer, writes the other, hands the result to
 * the snow material and then swaps them.
 */
using UnityEngine;

public class SnowAccumulate : MonoBehaviour
{
    [SerializeField]
    private ComputeShader accumulateCompute;
    [SerializeField]
    private Material snowMaterial;
    [SerializeField]
    private RenderTexture renderTexture;

    [SerializeField]
    [Range(0f, 0.001f)]
    private float snowDissolve = 0.000202f;

    /// <summary>
    /// The two buffers swap roles each step, and _textureIndex picks the one being written.
    /// </summary>
    private RenderTexture[] outputs = new RenderTexture[2];
    private int _textureIndex;
    private int _accumulateKernel;
    private float _pixelWorldSize;

    [SerializeField]
    private Transform player;

    private RenderTexture _currentFrame => outputs[_textureIndex];
    private RenderTexture _previousFrame => outputs[(_textureIndex + 1) % 2];

    private static readonly int SNOW_CAM_POS_PROP = Shader.PropertyToID("_SnowCameraPosition");
    private static readonly int SNOW_CAM_ORTHO_PROP = Shader.PropertyToID("_SnowCameraOrthoSize");

    private Camera __snowCamera;
    /// <summary>
    /// The camera is fetched from this object on first use and cached afterwards.
    /// </summary>
    private Camera _snowCam
    {
        get
        {
            if (__snowCamera == null)
                __snowCamera = this.GetComponent<Camera>();
            return __snowCamera;
        }
    }

    private void Awake()
    {
        if (outputs[0] != null)
        {
            ReleaseRTs();
        }

        CreateRTs();
        _accumulateKernel = accumulateCompute.FindKernel("AccumulateSnow");

        int clearKernel = accumulateCompute.FindKernel("ClearInput");
        accumulateCompute.SetFloat("_Width", renderTexture.width);
        accumulateCompute.SetFloat("_Height", renderTexture.height);
        accumulateCompute.SetTexture(clearKernel, "_Input", renderTexture);
        accumulateCompute.SetTexture(clearKernel, "_PreviousFrame", _currentFrame);
        accumulateCompute.SetTexture(clearKernel, "_CurrentFrame", _previousFrame);
        // The group counts use integer division, so a width of 1000 pixels gives 125 groups.
        accumulateCompute.Dispatch(clearKernel, renderTexture.width / 8, renderTexture.height / 8, 1);

        accumulateCompute.SetTexture(_accumulateKernel, "_Input", renderTexture);
        ValidateProps();
    }

    private float CalculatePx(float x, float pixelWorldSize)
    {
        // A zero cell size would divide by zero, so the value passes through unsnapped.
        if (pixelWorldSize == 0) return x;
        // Snaps x to the centre of its cell; for example, x = 0.1 with a size of 0.0390625 gives
        // floor(2.56) = 2, and 2.5 × 0.0390625 = 0.09765625.
        return (Mathf.Floor(x / pixelWorldSize) + 0.5f) * pixelWorldSize;
    }

    private Vector3 SnapToPixelWorldSize(Vector2 playerXZ)
    {
        const float PIXEL_WORLD_SIZE = 0.0390625f;
        var x = CalculatePx(playerXZ.x, PIXEL_WORLD_SIZE);
        var z = CalculatePx(playerXZ.y, PIXEL_WORLD_SIZE);
        var snapped = new Vector2(x, z);

        return new Vector3(snapped.x, -0.6f, snapped.y);
    }

    private void FixedUpdate()
    {
        accumulateCompute.SetTexture(_accumulateKernel, "_PreviousFrame", _previousFrame);
        accumulateCompute.SetTexture(_accumulateKernel, "_CurrentFrame", _currentFrame);

        // Dispatch our compute shader
        accumulateCompute.Dispatch(_accumulateKernel, renderTexture.width / 8, renderTexture.height / 8, 1);

        // Update the shader material with the updated render texture
        snowMaterial.SetTexture("_DepthRenderTexture", _currentFrame);

        // Flipping the index after the dispatch makes this step's output the next step's previous
        // frame: at index 0, outputs[0] is written from outputs[1], and then the index becomes 1.
        _textureIndex = (_textureIndex + 1) % 2;
    }

    private void OnValidate()
    {
        // Inspector edits can arrive before a compute shader is assigned, and ValidateProps needs
        // one.
        if (accumulateCompute == null)
        {
            return;
        }

        ValidateProps();
    }

    private void ValidateProps()
    {
        accumulateCompute.SetFloat("_SnowDissolve", snowDissolve);

        // shader props
        Shader.SetGlobalVector(SNOW_CAM_POS_PROP, _snowCam.transform.position);
        Shader.SetGlobalFloat(SNOW_CAM_ORTHO_PROP, _snowCam.orthographicSize);
    }

    private void OnEnable()
    {
        // Unity runs Awake before the first OnEnable, so setup runs twice at that point; CreateRTs
        // skips slots that are already filled, so no extra textures are made.
        this.Awake();
    }

    private void OnDisable()
    {
        // Destroyed textures compare equal to null under Unity's equality, so the next enable
        // rebuilds them.
        DestroyRTs();
    }

    private void CreateRTs()
    {
        for (int i = 0; i < outputs.Length; i++)
        {
            if (outputs[i] != null)
            {
                continue;
            }

            outputs[i] = CreateRT();
        }
    }

    private void ReleaseRTs()
    {
        for (int i = 0; i < outputs.Length; i++)
        {
            outputs[i]?.Release();
        }
    }

    private void DestroyRTs()
    {
        for (int i = 0; i < outputs.Length; i++)
        {
            DestroyImmediate(outputs[i]);
        }
    }

    private RenderTexture CreateRT()
    {
        RenderTexture rt = new RenderTexture(renderTexture.width, renderTexture.height, 24);
        rt.format = RenderTextureFormat.R16;
        rt.filterMode = FilterMode.Point;
        rt.wrapMode = TextureWrapMode.Clamp;
        // Random write access lets the compute kernel write into the texture.
        rt.enableRandomWrite = true;
        rt.Create();
        return rt;
    }
}
