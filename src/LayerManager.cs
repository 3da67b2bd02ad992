using UnityEngine;

/// <summary>
/// The layer masks of the physics queries, by the project's layer names.
/// </summary>
public static class LayerManager
{
    /// <summary>Level geometry, outside and inside buildings: what stands, blocks and hides.</summary>
    public static readonly LayerMask GroundLayer = LayerMask.GetMask("Default", "Interior");

    /// <summary>What a player stands on and bumps into: the ground plus the player-only clip walls.</summary>
    public static readonly LayerMask PlayerGroundLayer = LayerMask.GetMask("Default", "Interior", "PlayerClip");

    /// <summary>The walls and floors that block players only.</summary>
    public static readonly LayerMask PlayerClipLayer = LayerMask.GetMask("PlayerClip");

    public static readonly LayerMask PlayerLayer = LayerMask.GetMask("Player");

    /// <summary>
    /// What rays for looking, interacting and shooting hit: the level, players and enemies; not
    /// the Trigger layer, whose volumes would hide everything inside them.
    /// </summary>
    public static readonly LayerMask HitLayer = LayerMask.GetMask("Default", "Interior", "Player", "Enemy");

    /// <summary>The open ground a giant steps on; it walks over the interiors.</summary>
    public static readonly LayerMask GiantGroundLayer = LayerMask.GetMask("Default");
}
