/*
 * Asset holding a mesh, its materials and a local position, rotation and scale, which
 * Object3DPreview.SetMesh applies to a renderer.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Telvivan/Items/New 3D Object Visualization")]
public class Object3DDetailsScriptable : ScriptableObject
{
    public Mesh mesh;
    public List<Material> mats;
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale = Vector3.one;
    public float spiderScaleMultiplier = 1f;
}
