/// <summary>
/// Three sprite choices for interactions, with Normal as the zero default.
/// </summary>
public enum InteractionSprite
{
    Normal,
    Hold,
    Kick
}
