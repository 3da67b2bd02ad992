/*
 * Selects one cell of a panelCountX by panelCountY texture grid for a MeshRenderer, in the editor
 * as well as at runtime. It works like AdPanel, but it also passes the per-cell scale into
 * "_AdOffset".
 */
using UnityEngine;

[ExecuteAlways]
public class AdPanelFullscreen : MonoBehaviour
{
    private MeshRenderer rndr;

    private MaterialPropertyBlock block;

    [SerializeField]
    private int adIndex;

    [SerializeField]
    private int panelCountX = 3;

    [SerializeField]
    private int panelCountY = 3;

    public void SetAdIndexAndUpdate(int adIndex)
    {
        this.adIndex = adIndex;
        UpdateRenderer();
    }

    private void UpdateRenderer()
    {
        if (rndr == null)
        {
            rndr = GetComponent<MeshRenderer>();
        }

        if (block == null)
        {
            block = new MaterialPropertyBlock();
        }

        var textureScale = new Vector2(1 / (float)panelCountX, 1 / (float)panelCountY);

        var panelXIndex = adIndex % panelCountX;
        var panelYIndex = adIndex / panelCountX;

        var textureOffset = new Vector2(panelXIndex * textureScale.x, (panelCountY - panelYIndex) * textureScale.y);

        // The vector packs the scale in xy and the offset in zw; for a 3x3 grid with adIndex 2
        // that gives (1/3, 1/3, 2/3, 1).
        block.SetVector(@"_AdOffset", new Vector4(textureScale.x, textureScale.y, textureOffset.x, textureOffset.y));

        rndr.SetPropertyBlock(block);
    }

    private void Start()
    {
        UpdateRenderer();
    }
}
