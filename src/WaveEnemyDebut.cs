using System;

/// <summary>
/// One roster row: the enemy joins at debutWave with debutCount slots, gains rampPerWave each wave
/// after, up to countCap. Zero intro fields fall back to the planner's defaults.
/// </summary>
[Serializable]
public class WaveEnemyDebut
{
    public EnemySlotKind kind;
    public int debutWave;
    public int debutCount;
    public int rampPerWave;
    public int countCap;
    public WaveManager.BossKind bossKind;
    public int introRampDurationWaves;
    public int introDominancePct;
}
