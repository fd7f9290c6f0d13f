/*
 * Holds the between-run account state in public fields mirrored to PlayerPrefs under meta_ keys,
 * loaded in Awake and written by Save, which most update methods end with. Server snapshots and
 * results overwrite or add to these values, while ProcessExtraction and ProcessDeath settle a run
 * locally through CreditRun, which raises creditedLevel and fires OnCreditedLevelChanged.
 * Checkpoint, point and stack rules read GameBalanceConfig.Instance and fall back to defaults when
 * it is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Account progression kept between runs: banked MC, credited level, checkpoints, caps, stat-gem
/// state and owned skins, reconciled from the server. Kept in PlayerPrefs.
/// </summary>
public class MetaProgression : MonoBehaviour
{
    public static MetaProgression Instance { get; private set; }

    /// <summary>
    /// Raised by SetCreditedLevel, with the new level, only when the level actually changes.
    /// </summary>
    public event Action<int> OnCreditedLevelChanged;

    /// <summary>Banked MC. Only the server's answers change it (runs, spends, conversions).</summary>
    public long permanentCores;
    /// <summary>
    /// Highest build level already credited; CreditRun counts only levels above it as new.
    /// </summary>
    public int creditedLevel;
    /// <summary>
    /// TrySaveCheckpoint and OverrideFromServer only raise this, and only to checkpoint waves.
    /// </summary>
    public int highestCheckpointWave;
    public int highestWaveReached;
    public int lifetimeEnemiesKilled;

    public long mcPendingBalance;
    public long mcCreditedToday;
    public long mcDailyCap;
    public long ccCreditedTodayDust;
    /// <summary>
    /// Dust is CC in millionths: ApplyConversion turns 0.25 CC into 250000 here.
    /// </summary>
    public long ccDailyCapDust;

    public int statGemFreeResetsRemaining;
    public long statGemNextCostMc;

    /// <summary>
    /// Saved as one comma-joined string, so skin ids must not contain commas.
    /// </summary>
    private readonly List<string> ownedSkins = new List<string>();

    private const string Prefix = "meta_";

    private void Awake()
    {
        // A later instance takes over Instance rather than being destroyed, and reloads from
        // PlayerPrefs.
        Instance = this;
        Load();
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>Takes the server's values. A checkpoint saved locally (a continue is never sent) is kept.</summary>
    public void OverrideFromServer(SupabaseClient.ProgressionResult snapshot)
    {
        if (snapshot == null) return;
        permanentCores = snapshot.total_mc_balance;
        // Floored to a checkpoint first: with interval 10 a server 27 becomes 20, and a local 30
        // is kept by Max.
        highestCheckpointWave = Mathf.Max(highestCheckpointWave, FloorToCheckpoint(snapshot.highest_checkpoint_wave));
        mcPendingBalance = snapshot.mc_pending_balance;
        mcCreditedToday = snapshot.mc_credited_today;
        ccCreditedTodayDust = snapshot.cc_credited_today_dust;
        ccDailyCapDust = snapshot.cc_daily_cap_dust;
        statGemFreeResetsRemaining = snapshot.stat_gem_free_resets_remaining;
        statGemNextCostMc = snapshot.stat_gem_next_cost_mc;
        // Replaced wholesale, so a local unlock the server doesn't list is dropped.
        ownedSkins.Clear();
        if (snapshot.owned_skins != null) ownedSkins.AddRange(snapshot.owned_skins);
        // Set last, so OnCreditedLevelChanged listeners already see the other server values.
        SetCreditedLevel(snapshot.credited_level);
        Save();
    }

    /// <summary>Banks what the server credited for a delivered run.</summary>
    public void ApplyExtractResult(SupabaseClient.SubmitExtractResult result)
    {
        if (result == null) return;
        // The balance grows by the kept total, today's count only by the direct part; pending is
        // replaced.
        permanentCores += result.mc_total_kept;
        mcCreditedToday += result.mc_direct;
        mcPendingBalance = result.mc_pending_balance_after;
        // A zero or negative cap keeps the last known one.
        if (result.daily_cap > 0) mcDailyCap = result.daily_cap;
        ccCreditedTodayDust = result.credited_today;
        Save();
    }

    public void ApplyConversion(long mcDebited, float ccAmount, long newMcBalance)
    {
        permanentCores = newMcBalance;
        // Rounded in double, so 0.1234567 CC adds 123457 dust; the MC balance is replaced, not
        // reduced.
        ccCreditedTodayDust += (long)Math.Round(ccAmount * 1_000_000.0);
        Save();
    }

    public void ApplyMcSpend(long mcDebited, long newMcBalance)
    {
        permanentCores = newMcBalance;
        Save();
    }

    /// <summary>An extracted run keeps all its cores and credits its new levels in full.</summary>
    public RunEndResult ProcessExtraction(int cores, int buildLevel)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Default 1: each new level gives one point, rounded to nearest.
        float pointPercent = cfg != null ? cfg.extractPointPercent : 1f;
        RunEndResult result = CreditRun(buildLevel, pointPercent, false);
        result.wasExtraction = true;
        result.coresKept = Mathf.Max(0, cores);
        result.coresLost = 0;
        return result;
    }

    /// <summary>A run lost keeps a share of its cores (rounded up) and awards fewer stat points.</summary>
    public RunEndResult ProcessDeath(int cores, int buildLevel)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Defaults: half the cores kept and 0.2 points per new level.
        float corePercent = cfg != null ? cfg.deathCoreCreditPercent : 0.5f;
        float pointPercent = cfg != null ? cfg.deathPointPercent : 0.2f;
        // Death floors points: 3 new levels at 0.2 give 0.6, so 0; RoundToInt would give 1.
        RunEndResult result = CreditRun(buildLevel, pointPercent, true);
        int total = Mathf.Max(0, cores);
        // Example: 25 cores at 0.5 keeps 13 and loses 12.
        int kept = Mathf.Min(total, Mathf.CeilToInt(total * corePercent));
        result.wasExtraction = false;
        result.coresKept = kept;
        result.coresLost = total - kept;
        return result;
    }

    // The account level rises to the run's level either way (as the server credits it); the stat
    // points for the new levels depend on how the run ended.
    private RunEndResult CreditRun(int buildLevel, float pointPercent, bool roundDown)
    {
        // Example: credited 5, run level 8 gives 3 new levels; a run at or below 5 gives 0.
        int newLevels = Mathf.Max(0, buildLevel - creditedLevel);
        float points = newLevels * pointPercent;
        var result = new RunEndResult
        {
            newLevelsReached = newLevels,
            levelsCredited = newLevels,
            pointsAwarded = roundDown ? Mathf.FloorToInt(points) : Mathf.RoundToInt(points),
        };
        // Set only when the run went higher, so creditedLevel never drops here; Save runs either
        // way.
        if (newLevels > 0) SetCreditedLevel(buildLevel);
        Save();
        return result;
    }

    public void RecordRunEnd(int kills, int wave)
    {
        lifetimeEnemiesKilled += Mathf.Max(0, kills);
        highestWaveReached = Mathf.Max(highestWaveReached, wave);
        Save();
    }

    /// <summary>Every checkpointWaveInterval-th wave is a checkpoint.</summary>
    public bool IsCheckpointWave(int wave)
    {
        int interval = CheckpointInterval();
        // Wave 0, negative waves and a non-positive interval never qualify; with 10, waves 10, 20,
        // 30 do.
        return wave > 0 && interval > 0 && wave % interval == 0;
    }

    public void TrySaveCheckpoint(int wave)
    {
        // An earlier checkpoint reached again leaves the higher saved one.
        if (!IsCheckpointWave(wave) || wave <= highestCheckpointWave) return;
        highestCheckpointWave = wave;
        Save();
    }

    public bool IsSkinOwned(string skinId)
    {
        return !string.IsNullOrEmpty(skinId) && ownedSkins.Contains(skinId);
    }

    public void ApplyLocalSkinUnlock(string skinId)
    {
        // Duplicates and empty ids are ignored without a Save.
        if (string.IsNullOrEmpty(skinId) || ownedSkins.Contains(skinId)) return;
        ownedSkins.Add(skinId);
        Save();
    }

    /// <summary>How many consumables one bag slot holds: one, plus one per credited-level threshold crossed.</summary>
    public int GetConsumableMaxStack()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        int stack = 1;
        // No config or curve gives a stack of 1.
        if (cfg == null || cfg.consumableStackCurveLevels == null) return stack;
        foreach (int level in cfg.consumableStackCurveLevels)
        {
            // Thresholds count independently: levels {5, 10, 20} at credited level 12 meet two, so
            // the stack is 3.
            if (creditedLevel >= level) stack++;
        }
        return stack;
    }

    private void SetCreditedLevel(int level)
    {
        if (level == creditedLevel) return;
        creditedLevel = level;
        OnCreditedLevelChanged?.Invoke(creditedLevel);
    }

    private static int CheckpointInterval()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        return cfg != null ? cfg.checkpointWaveInterval : 10;
    }

    private static int FloorToCheckpoint(int wave)
    {
        int interval = CheckpointInterval();
        // Integer division floors: 27 / 10 * 10 = 20; non-positive waves or intervals give 0.
        return interval > 0 && wave > 0 ? wave / interval * interval : 0;
    }

    public void Save()
    {
        // Longs go in as strings since PlayerPrefs.SetInt holds only 32-bit ints; LoadLong reads
        // them back.
        PlayerPrefs.SetString(Prefix + "permanentCores", permanentCores.ToString());
        PlayerPrefs.SetInt(Prefix + "creditedLevel", creditedLevel);
        PlayerPrefs.SetInt(Prefix + "highestCheckpointWave", highestCheckpointWave);
        PlayerPrefs.SetInt(Prefix + "highestWaveReached", highestWaveReached);
        PlayerPrefs.SetInt(Prefix + "lifetimeEnemiesKilled", lifetimeEnemiesKilled);
        PlayerPrefs.SetString(Prefix + "mcPendingBalance", mcPendingBalance.ToString());
        PlayerPrefs.SetString(Prefix + "mcCreditedToday", mcCreditedToday.ToString());
        PlayerPrefs.SetString(Prefix + "mcDailyCap", mcDailyCap.ToString());
        PlayerPrefs.SetString(Prefix + "ccCreditedTodayDust", ccCreditedTodayDust.ToString());
        PlayerPrefs.SetString(Prefix + "ccDailyCapDust", ccDailyCapDust.ToString());
        PlayerPrefs.SetInt(Prefix + "statGemFreeResetsRemaining", statGemFreeResetsRemaining);
        PlayerPrefs.SetString(Prefix + "statGemNextCostMc", statGemNextCostMc.ToString());
        PlayerPrefs.SetString(Prefix + "ownedSkins", string.Join(",", ownedSkins));
        PlayerPrefs.Save();
    }

    private void Load()
    {
        permanentCores = LoadLong("permanentCores");
        creditedLevel = PlayerPrefs.GetInt(Prefix + "creditedLevel", 0);
        highestCheckpointWave = PlayerPrefs.GetInt(Prefix + "highestCheckpointWave", 0);
        highestWaveReached = PlayerPrefs.GetInt(Prefix + "highestWaveReached", 0);
        lifetimeEnemiesKilled = PlayerPrefs.GetInt(Prefix + "lifetimeEnemiesKilled", 0);
        mcPendingBalance = LoadLong("mcPendingBalance");
        mcCreditedToday = LoadLong("mcCreditedToday");
        mcDailyCap = LoadLong("mcDailyCap");
        ccCreditedTodayDust = LoadLong("ccCreditedTodayDust");
        ccDailyCapDust = LoadLong("ccDailyCapDust");
        statGemFreeResetsRemaining = PlayerPrefs.GetInt(Prefix + "statGemFreeResetsRemaining", 0);
        statGemNextCostMc = LoadLong("statGemNextCostMc");
        ownedSkins.Clear();
        // An empty stored string splits to one empty id, which the length check drops.
        foreach (string id in PlayerPrefs.GetString(Prefix + "ownedSkins", "").Split(','))
        {
            if (id.Length > 0) ownedSkins.Add(id);
        }
    }

    private static long LoadLong(string key)
    {
        // A missing or unparsable value reads as 0.
        return long.TryParse(PlayerPrefs.GetString(Prefix + key, "0"), out long v) ? v : 0L;
    }
}
