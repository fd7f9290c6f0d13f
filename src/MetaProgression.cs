using System;
using UnityEngine;

/// <summary>
/// Account progression kept between runs: banked MC, credited level, checkpoints, caps, stat-gem
/// state and owned skins, reconciled from the server.
/// </summary>
public class MetaProgression : MonoBehaviour
{
    public static MetaProgression Instance { get; private set; }

    public event Action<int> OnCreditedLevelChanged;

    public long permanentCores;
    public int creditedLevel;
    public int highestCheckpointWave;
    public int highestWaveReached;
    public int lifetimeEnemiesKilled;

    public long mcPendingBalance;
    public long mcCreditedToday;
    public long mcDailyCap;
    public long ccCreditedTodayDust;
    public long ccDailyCapDust;

    public int statGemFreeResetsRemaining;
    public long statGemNextCostMc;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void OverrideFromServer(SupabaseClient.ProgressionResult snapshot) { }

    public void ApplyExtractResult(SupabaseClient.SubmitExtractResult result) { }

    public void ApplyConversion(long mcDebited, float ccAmount, long newMcBalance) { }

    public void ApplyMcSpend(long mcDebited, long newMcBalance) { }

    public RunEndResult ProcessExtraction(int cores, int buildLevel) => default;

    public RunEndResult ProcessDeath(int cores, int buildLevel) => default;

    public void RecordRunEnd(int kills, int wave) { }

    public bool IsCheckpointWave(int wave) => false;

    public void TrySaveCheckpoint(int wave) { }

    public bool IsSkinOwned(string skinId) => false;

    public void ApplyLocalSkinUnlock(string skinId) { }

    /// <summary>How many consumables one bag slot holds.</summary>
    public int GetConsumableMaxStack() => 1;
}
