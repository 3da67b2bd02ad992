/// <summary>
/// Kinds of physics body, with Ragdoll as the zero default.
/// </summary>
public enum PhysicsBodyType
{
    Ragdoll,
    Skittle,
    Basketball,
    Hoop,
    Fence,
    Boomerang
}
