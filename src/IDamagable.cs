/// <summary>
/// Health, death state, and a server damage call taking DamageContext by readonly reference.
/// </summary>
public interface IDamagable
{
    int Health { get; }

    bool IsDead { get; }

    bool TakeDamageOnServer(in DamageContext context);
}
