/// <summary>
/// Names four stages, Idle through Done, of a stat gem reset.
/// </summary>
public enum StatGemResetPhase
{
    Idle,
    Confirming,
    Activating,
    Done
}
