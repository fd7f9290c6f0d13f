/// <summary>Adds its share to a wave's budget; registered with <see cref="WaveContributorRegistry"/>.</summary>
public interface IWaveContributor
{
    void ContributeBudget(int wave, ref WaveBudget budget);
}
