/// <summary>Enemy category recorded in the run ledger's kill log.</summary>
public enum EnemyType
{
    Unknown,
    Hunter,
    Attacker,
    Splitter,
    Sporekin,
    Boss
}
