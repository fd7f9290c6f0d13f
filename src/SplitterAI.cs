using UnityEngine;

/// <summary>Slime that breaks into smaller slimes when it dies; the king splitter spawns from a wave portal.</summary>
public class SplitterAI : BaseEnemyAI
{
    private SplitterTier tier;

    public void InitializeAsSplitter(int wave, SplitterTier splitterTier)
    {
        waveNumber = wave;
        tier = splitterTier;
    }

    protected override void UpdateAI() { }
}
