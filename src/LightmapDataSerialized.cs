using System;
using UnityEngine;

/// <summary>
/// Serialized version of Lightmap 
/// </summary>
[Serializable]
public class LightmapDataSerialized
{
    /// <summary>
    /// Holds the pair of lightmap textures.
    /// </summary>
    public Texture2D lightMap;
    public Texture2D directionMap;
}
