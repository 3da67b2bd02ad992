/*
 * Shows an Object3DDetailsScriptable asset on a MeshFilter and MeshRenderer pair. Preview(details)
 * stores the asset and reapplies it. The static SetMesh copies the mesh, materials and local
 * transform onto the renderer, or clears the mesh and hides the renderer when no asset is given.
 */
using UnityEngine;

public class Object3DPreview : MonoBehaviour
{
    [SerializeField] private MeshFilter mFilter;
    [SerializeField] private MeshRenderer mRenderer;
    [SerializeField] private Object3DDetailsScriptable details;

    public MeshRenderer MeshRenderer => mRenderer;

    public void Preview(Object3DDetailsScriptable details)
    {
        this.details = details;
        Preview();
    }

    public void Preview() => SetMesh(mFilter, mRenderer, details);

    public static void SetMesh(MeshFilter filter, MeshRenderer renderer, Object3DDetailsScriptable details)
    {
        if (details == null)
        {
            filter.mesh = null;
            renderer.enabled = false;
            return;
        }

        filter.mesh = details.mesh;
        renderer.SetSharedMaterials(details.mats);
        // Scale, position and rotation go on the renderer's transform; the filter's transform is
        // left untouched.
        renderer.transform.localScale = details.scale;
        renderer.transform.SetLocalPositionAndRotation(details.position, details.rotation);
        renderer.enabled = true;
    }
}
