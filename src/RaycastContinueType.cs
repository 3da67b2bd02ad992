/// <summary>
/// Three outcomes for a raycast step: return true, return false, or continue.
/// </summary>
public enum RaycastContinueType
{
    ReturnTrue,
    ReturnFalse,
    Continue
}
