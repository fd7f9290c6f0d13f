/// <summary>Enemy kind of a wave roster row and of a portal spawn slot.</summary>
public enum EnemySlotKind
{
    Hunter,
    Attacker,
    Splitter,
    Sporekin
}
