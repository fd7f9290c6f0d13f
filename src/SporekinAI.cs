using UnityEngine;

/// <summary>Mushroom enemy; its body and animator come from the Sporekin prefab or WaveManager's runtime fallback.</summary>
public class SporekinAI : BaseEnemyAI
{
    protected override void UpdateAI() { }
}
