/// <summary>Totals for one wave, summed over every registered <see cref="IWaveContributor"/>.</summary>
public struct WaveBudget
{
    public int totalEnemies;
    public int totalHP;
    public int totalXP;
    public int totalCores;
}
