/*
 * Shows one cell of a texture laid out as a panelCountX by panelCountY grid by writing an offset
 * into the "_AdOffset" shader vector through a MaterialPropertyBlock. Because of ExecuteAlways,
 * Start also applies it in the editor, and SetAdIndexAndUpdate reapplies it at runtime.
 */
using UnityEngine;

[ExecuteAlways]
public class AdPanel : MonoBehaviour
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
        // The renderer and block are fetched lazily, so SetAdIndexAndUpdate works even if it runs
        // before Start.
        if (rndr == null)
        {
            rndr = GetComponent<MeshRenderer>();
        }

        if (block == null)
        {
            block = new MaterialPropertyBlock();
        }

        var textureScale = new Vector2(1 / (float)panelCountX, 1 / (float)panelCountY);

        // Cells run left to right, then down; a panelCountX of 0 throws here on the integer
        // modulo.
        var panelXIndex = adIndex % panelCountX;
        var panelYIndex = adIndex / panelCountX;

        // For a 3x3 grid with adIndex 4: column 1, row 1, giving an offset of (1/3, 2/3).
        var textureOffset = new Vector2(panelXIndex * textureScale.x, (panelCountY - panelYIndex) * textureScale.y);

        // The first two components are fixed at 1, so only the offset changes with adIndex.
        block.SetVector(@"_AdOffset", new Vector4(1f, 1f, textureOffset.x, textureOffset.y));

        rndr.SetPropertyBlock(block);
    }

    private void Start()
    {
        UpdateRenderer();
    }
}
