/// <summary>Anything attacks can hurt: enemies, portals, plants, doors.</summary>
public interface IDamageable
{
    bool IsAlive { get; }
    void TakeDamage(float damage);
}
