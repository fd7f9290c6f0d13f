using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Central stat system: STR, VIT, SPD, DEX, INT, PER, DEF, EVA, FAVOR.
/// Permanent stats persist between runs (PlayerPrefs).
/// Run stats reset when a new run starts.
/// Total = Permanent + Run (+ perk stone points), capped at MAX_STAT_POINTS.
///
/// Stat XP System:
///   Each stat earns XP through play. When a stat's XP bar fills, that stat
///   gains +1 permanent level, capped at PER_STAT_BASE_CAP.
/// </summary>
public class PlayerStats : MonoBehaviour {
    /// <summary>
    /// Single instance per scene: Awake keeps the first PlayerStats and destroys any later
    /// GameObject that carries another, and OnDestroy clears this only when it still points at the
    /// destroyed one.
    /// </summary>
    public static PlayerStats Instance { get; private set; }

    // ── Permanent Stats (persist between runs) ──
    private int _permanentSTR = 0;
    private int _permanentVIT = 0;
    private int _permanentSPD = 0;
    private int _permanentDEX = 0;
    private int _permanentINT = 0;
    private int _permanentPER = 0;
    private int _permanentDEF = 0;
    private int _permanentEVA = 0;
    private int _permanentFAVOR = 0;  // FAVOR stat
    private int _unspentStatPoints = 0;
    private int _permanentAttackSlots = 3;
    private int _permanentPerkSlots = 2;
    private int _totalLevelsEverReached = 0; // high-water mark of credited levels

    // Public accessors for save system
    public int permanentSTR => _permanentSTR;
    public int permanentVIT => _permanentVIT;
    public int permanentSPD => _permanentSPD;
    public int permanentDEX => _permanentDEX;
    public int permanentINT => _permanentINT;
    public int permanentPER => _permanentPER;
    public int permanentDEF => _permanentDEF;
    public int permanentEVA => _permanentEVA;
    public int permanentFAVOR => _permanentFAVOR;
    public int unspentStatPoints => _unspentStatPoints;
    public int totalLevelsEverReached => _totalLevelsEverReached;

    // ── Run Stats (reset on new run) ──
    private int _runLevel = 1;
    private int _runSTR = 0;
    private int _runVIT = 0;
    private int _runSPD = 0;
    private int _runDEX = 0;
    private int _runINT = 0;
    private int _runPER = 0;
    private int _runDEF = 0;
    private int _runEVA = 0;
    private int _runFAVOR = 0;  // FAVOR stat

    public int permanentAttackSlots => _permanentAttackSlots;
    public int permanentPerkSlots   => _permanentPerkSlots;
    public int runLevel => _runLevel;
    public int runSTR => _runSTR;
    public int runVIT => _runVIT;
    public int runSPD => _runSPD;
    public int runDEX => _runDEX;
    public int runINT => _runINT;
    public int runPER => _runPER;
    public int runDEF => _runDEF;
    public int runEVA => _runEVA;
    public int runFAVOR => _runFAVOR;

    // ── Stat Names ──
    public static readonly string[] StatNames = { "STR", "VIT", "SPD", "DEX", "INT", "DEF", "EVA", "FAV" };

    // ── Stat XP System ──
    private float[] _statXP = new float[8];                // XP toward next permanent level
    private int[] _statXPLevel = new int[8];              // Permanent levels from stat XP
    public float[] statXP => _statXP;
    public int[] statXPLevel => _statXPLevel;

    // ── Playstyle activity, fractional carry and manual allocation ──
    private float[] playstyleActivity = new float[8];
    /// <summary>
    /// Holds the fraction of a point each stat has earned but not yet turned into a level. It
    /// persists across sessions, so small shares add up over several playstyle bonuses.
    /// </summary>
    private float[] statFractionalBuffer = new float[8]; // per-stat fractional carry into next point
    private int[] pendingStats = new int[8];
    private int[] manuallyAllocated = new int[8];
    /// <summary>
    /// PER is tracked apart from manuallyAllocated because it is spent through SpendPERPoint, not
    /// through the pending pool.
    /// </summary>
    private int manuallyAllocatedPER;

    public int GetPendingStat(StatType stat) => pendingStats[(int)stat];
    /// <summary>
    /// PER is absent here because it has no StatType slot in the 8-stat arrays, so it falls to the
    /// default and returns 0.
    /// </summary>
    public int GetPermanentStat(StatType stat) {
        switch (stat) {
            case StatType.STR: return _permanentSTR;
            case StatType.VIT: return _permanentVIT;
            case StatType.SPD: return _permanentSPD;
            case StatType.DEX: return _permanentDEX;
            case StatType.INT: return _permanentINT;
            case StatType.DEF: return _permanentDEF;
            case StatType.EVA: return _permanentEVA;
            case StatType.FAVOR: return _permanentFAVOR;
            default: return 0;
        }
    }

    public void ResetPending() {
        for (int i = 0; i < 8; i++) pendingStats[i] = 0;
        _pendingPointsUsed = 0;
    }

    public bool AddPendingPoint(StatType stat) {
        // The pool check counts points already placed in pending, so the total placed can never
        // exceed _unspentStatPoints. With 3 unspent and 3 pending, the next call returns false.
        if (_unspentStatPoints - _pendingPointsUsed <= 0) return false;
        pendingStats[(int)stat]++;
        _pendingPointsUsed++;
        return true;
    }

    public bool RemovePendingPoint(StatType stat) {
        // The per-stat check keeps a stat from going negative and returning a point that was never
        // placed.
        if (pendingStats[(int)stat] <= 0) return false;
        pendingStats[(int)stat]--;
        _pendingPointsUsed--;
        return true;
    }

    public void ApplyPendingStats() {
        int cap = PER_STAT_BASE_CAP;
        // Points beyond the cap stay in the unspent pool: with a cap of 125, a stat at 124 with 3
        // pending ends at 125, and only 1 point is spent and recorded in manuallyAllocated.
        for (int i = 0; i < 8; i++) {
            int over = pendingStats[i] - Mathf.Max(0, cap - GetPermanentStat((StatType)i));
            if (over > 0) { pendingStats[i] -= over; _pendingPointsUsed -= over; }
        }
        _permanentSTR = Mathf.Min(_permanentSTR + pendingStats[0], cap);
        _permanentVIT = Mathf.Min(_permanentVIT + pendingStats[1], cap);
        _permanentSPD = Mathf.Min(_permanentSPD + pendingStats[2], cap);
        _permanentDEX = Mathf.Min(_permanentDEX + pendingStats[3], cap);
        _permanentINT = Mathf.Min(_permanentINT + pendingStats[4], cap);
        _permanentDEF = Mathf.Min(_permanentDEF + pendingStats[5], cap);
        _permanentEVA = Mathf.Min(_permanentEVA + pendingStats[6], cap);
        _permanentFAVOR = Mathf.Min(_permanentFAVOR + pendingStats[7], cap);
        for (int i = 0; i < 8; i++) manuallyAllocated[i] += pendingStats[i];
        _unspentStatPoints -= _pendingPointsUsed;
        // ResetPending must come after the pool is reduced, since it zeroes _pendingPointsUsed.
        ResetPending();
        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }

    // PER is spent directly, not through the pending pool
    public bool SpendPERPoint() {
        if (_unspentStatPoints <= 0) return false;
        _permanentPER++;
        manuallyAllocatedPER++;
        _unspentStatPoints--;
        SavePermanentStats();
        OnStatsChanged?.Invoke();
        return true;
    }

    public void StartNewRun() {
        // The snapshot is taken before run stats reset, so run-end screens can compare permanent
        // levels and XP bars against their values at the start of the run.
        CapturePreRunSnapshot();
        _runLevel = 1;
        _runSTR = 0; _runVIT = 0; _runSPD = 0; _runDEX = 0;
        _runINT = 0; _runPER = 0; _runDEF = 0; _runEVA = 0; _runFAVOR = 0;
        ResetPending();
        // Slots are recomputed at each run start, so slot counts follow the current credited level
        // and not a value left over from an earlier run.
        SyncSlotsFromProgression();
        OnStatsChanged?.Invoke();
    }

    /// <summary>Award unspent stat points.</summary>
    public void AwardStatPoints(int points) {
        if (points <= 0) return;
        _unspentStatPoints += points;
        SavePermanentStats();
    }

    /// <summary>Apply stat gem reset: zeroes the eight allocated stats, sets PER and the unspent pool.</summary>
    public void ApplyStatGemReset(int newPer, int newUnspent) {
        _permanentSTR = _permanentVIT = _permanentSPD = _permanentDEX = 0;
        _permanentINT = _permanentDEF = _permanentEVA = _permanentFAVOR = 0;
        for (int i = 0; i < 8; i++) manuallyAllocated[i] = 0;
        manuallyAllocatedPER = 0;
        _permanentPER       = Mathf.Clamp(newPer,     0, PER_STAT_BASE_CAP);
        _unspentStatPoints  = Mathf.Max(0, newUnspent);
        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }

    /// <summary>Restore permanent stats from save data, overriding local PlayerPrefs.</summary>
    public void RestoreFromSaveData(int str, int vit, int spd, int dex, int intStat,
                                     int per, int def, int eva, int favor, int unspent) {
        int cap = PER_STAT_BASE_CAP;
        _permanentSTR      = Mathf.Clamp(str,      0, cap);
        _permanentVIT      = Mathf.Clamp(vit,       0, cap);
        _permanentSPD      = Mathf.Clamp(spd,       0, cap);
        _permanentDEX      = Mathf.Clamp(dex,       0, cap);
        _permanentINT      = Mathf.Clamp(intStat,   0, cap);
        _permanentPER      = Mathf.Clamp(per,       0, cap);
        _permanentDEF      = Mathf.Clamp(def,       0, cap);
        _permanentEVA      = Mathf.Clamp(eva,       0, cap);
        _permanentFAVOR    = Mathf.Clamp(favor,     0, cap);
        _unspentStatPoints = Mathf.Max(0, unspent);
        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }

    /// <summary>
    /// Restores stat XP bars and stat XP levels from the server,
    /// then saves and fires an event so any open UI refreshes.
    /// </summary>
    public void RestoreStatXPFromServer(float[] xp, int[] xpLevels) {
        // Short or null arrays are ignored as a whole, so a partial server payload never
        // overwrites only some of the bars.
        if (xp == null || xp.Length < 8 || xpLevels == null || xpLevels.Length < 8) return;
        for (int i = 0; i < 8; i++) {
            _statXP[i]      = Mathf.Max(0f, xp[i]);
            // Restored XP levels do not update the _permanent fields, which also hold allocated
            // and bonus points.
            _statXPLevel[i] = Mathf.Clamp(xpLevels[i], 0, MAX_STAT_LEVEL);
        }

        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }

    /// <summary>
    /// Snapshot current bar state so SaveManager can include it in saveProgress.
    /// </summary>
    public void SnapshotStatXP(out float[] xp, out int[] levels) {
        // The caller gets fresh copies, so changing the returned arrays never touches live state.
        xp     = new float[8];
        levels = new int[8];
        for (int i = 0; i < 8; i++) { xp[i] = _statXP[i]; levels[i] = _statXPLevel[i]; }
    }


    // ── Stat caps ──

    /// <summary>Max permanent level per stat (from GameBalanceConfig).</summary>
    public static int MAX_STAT_LEVEL => GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.maxStatLevel : 125;
    /// <summary>Max per-stat base cap (from GameBalanceConfig).</summary>
    public static int PER_STAT_BASE_CAP => GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.perStatBaseCap : 125;

    /// <summary>Max total stat points (from GameBalanceConfig).</summary>
    public static int MAX_STAT_POINTS => GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.maxStatPoints : 150;

    // ── StatXP Thresholds ──
    public float GetStatXPRequired(int statIndex) {
        var cfg = GameBalanceConfig.Instance;
        int nextLevel = _statXPLevel[statIndex] + 1;
        // Cost grows as a power of the next level. With multiplier 10 and power 2, level 3 to 4
        // costs 10 × 4² = 160 XP. This reads GameBalanceConfig.Instance without a null check.
        return cfg.statXPMultiplier * Mathf.Pow(nextLevel, cfg.statXPPower);
    }

    public float GetStatXPPercent(int statIndex) {
        float req = GetStatXPRequired(statIndex);
        // A requirement of zero or less gives 0, which avoids dividing by zero. Overfilled bars
        // show as 100%.
        return req > 0f ? Mathf.Clamp01(_statXP[statIndex] / req) : 0f;
    }

    /// Permanent level of a stat at the moment of run start.
    /// statIndex: 0=STR, 1=VIT, 2=SPD, 3=DEX, 4=INT, 5=DEF, 6=EVA, 7=FAVOR.
    private readonly int[] _preRunPermanentLevel = new int[8];
    private readonly float[] _preRunPermanentXPPercent = new float[8];

    public int GetPreRunPermanentLevel(int statIndex) {
        if (statIndex < 0 || statIndex >= 8) return 0;
        return _preRunPermanentLevel[statIndex];
    }

    public float GetPreRunPermanentXPPercent(int statIndex) {
        if (statIndex < 0 || statIndex >= 8) return 0f;
        return _preRunPermanentXPPercent[statIndex];
    }

    private void CapturePreRunSnapshot() {
        _preRunPermanentLevel[0] = _permanentSTR;
        _preRunPermanentLevel[1] = _permanentVIT;
        _preRunPermanentLevel[2] = _permanentSPD;
        _preRunPermanentLevel[3] = _permanentDEX;
        _preRunPermanentLevel[4] = _permanentINT;
        _preRunPermanentLevel[5] = _permanentDEF;
        _preRunPermanentLevel[6] = _permanentEVA;
        _preRunPermanentLevel[7] = _permanentFAVOR;
        for (int i = 0; i < 8; i++) _preRunPermanentXPPercent[i] = GetStatXPPercent(i);
    }

    /// <summary>Add XP to a stat. Returns true if a level-up occurred.</summary>
    public bool AddStatXP(int statIndex, float amount) {
        // XP gained while paused is dropped, not queued.
        if (PauseManager.Instance != null && PauseManager.Instance.IsPaused) return false;
        if (statIndex < 0 || statIndex >= 8) return false;

        // Stop adding XP if already at cap
        if (_statXPLevel[statIndex] >= MAX_STAT_LEVEL) return false;

        // Apply perk XP multipliers
        if (PerkManager.Instance != null) {
            // Only EVA and FAVOR XP are scaled by perks. Both the bar and playstyle activity
            // receive the scaled amount.
            if (statIndex == (int)StatType.EVA) amount *= PerkManager.Instance.GetEVAXPMultiplier();
            else if (statIndex == (int)StatType.FAVOR) amount *= PerkManager.Instance.GetFavorMultiplier();
        }

        _statXP[statIndex] += amount;
        // Activity builds up alongside XP and is used later by ApplyPlaystyleBonus to share out
        // permanent points.
        playstyleActivity[statIndex] += amount;

        float reqXP = GetStatXPRequired(statIndex);
        // At most one level is gained per call. Leftover XP stays in the bar even when it covers
        // the next level too, and it waits for the next call.
        if (_statXP[statIndex] >= reqXP) {
            _statXP[statIndex] -= reqXP;
            // The XP level and the permanent stat rise by one together, but the permanent stat is
            // also capped at PER_STAT_BASE_CAP, so the two can drift apart if the caps differ.
            _statXPLevel[statIndex] = Mathf.Min(_statXPLevel[statIndex] + 1, MAX_STAT_LEVEL);
            ApplyStatXPLevelUp(statIndex);
            SavePermanentStats();
            OnStatsChanged?.Invoke();

            string statLabel = _statXPLevel[statIndex] >= MAX_STAT_LEVEL
                ? StatNames[statIndex] + " MAX" : StatNames[statIndex] + " UP↑";
            ShowStatUpText(statLabel, statIndex);
            SFXManager.Instance?.Play(SFXType.StatLevelUp, 0.25f);
            return true;
        }
        return false;
    }

    /// <summary>Add DEX XP: cooldown duration × XP/sec rate.</summary>
    public bool AddDexXP(float cooldownDuration) {
        float xp = GameBalanceConfig.Instance.dexXPPerSecond * cooldownDuration;
        return AddStatXP((int)StatType.DEX, xp);
    }

    /// <summary>Add FAVOR XP on extraction: base + waves² × scale.</summary>
    public bool AddFavorXP(int wavesCompleted) {
        var cfg = GameBalanceConfig.Instance;
        float xp = cfg.favorXPExtractionBase
                 + wavesCompleted * wavesCompleted * cfg.favorXPExtractionWaveScale;
        return AddStatXP((int)StatType.FAVOR, xp);
    }

    /// <summary>Grants favorXPFromCore as FAVOR XP.</summary>
    public void AddFavorXPFromCore() {
        AddStatXP((int)StatType.FAVOR, GameBalanceConfig.Instance.favorXPFromCore);
    }

    /// <summary>Grants favorXPFromCardSelection as FAVOR XP.</summary>
    public void AddFavorXPFromCardSelection() {
        AddStatXP((int)StatType.FAVOR, GameBalanceConfig.Instance.favorXPFromCardSelection);
    }

    // ── Visual Feedback ──
    private void ShowStatUpText(string label, int statIndex) {
        if (transform == null) return;
        // The eight stats spread out sideways, centred on the player. Index 0 sits 1.4 units to
        // the left and index 7 sits 1.4 units to the right.
        DamageNumbers.SpawnStatUp(transform.position + Vector3.up * 3f + Vector3.right * (statIndex - 3.5f) * 0.4f, label);
    }

    // ── Apply StatXP Level-Up ──
    private void ApplyStatXPLevelUp(int statIndex) {
        switch (statIndex) {
            // Playstyle bonuses also call this, so permanent stats can rise without _statXPLevel
            // changing.
            case 0: _permanentSTR = Mathf.Min(_permanentSTR + 1, PER_STAT_BASE_CAP); break;
            case 1: _permanentVIT = Mathf.Min(_permanentVIT + 1, PER_STAT_BASE_CAP); break;
            case 2: _permanentSPD = Mathf.Min(_permanentSPD + 1, PER_STAT_BASE_CAP); break;
            case 3: _permanentDEX = Mathf.Min(_permanentDEX + 1, PER_STAT_BASE_CAP); break;
            case 4: _permanentINT = Mathf.Min(_permanentINT + 1, PER_STAT_BASE_CAP); break;
            case 5: _permanentDEF = Mathf.Min(_permanentDEF + 1, PER_STAT_BASE_CAP); break;
            case 6: _permanentEVA = Mathf.Min(_permanentEVA + 1, PER_STAT_BASE_CAP); break;
            case 7: _permanentFAVOR = Mathf.Min(_permanentFAVOR + 1, PER_STAT_BASE_CAP); break;
        }
    }

    /// <summary>
    /// On load, permanent stats come from the pSTR to pFAVOR keys, which also hold points from
    /// pending allocation and playstyle bonuses; a stat with no saved key starts at its XP level.
    /// </summary>
    private void SyncPermanentFromXPLevels() {
        _permanentSTR = PlayerPrefs.GetInt("pSTR", _statXPLevel[0]);
        _permanentVIT = PlayerPrefs.GetInt("pVIT", _statXPLevel[1]);
        _permanentSPD = PlayerPrefs.GetInt("pSPD", _statXPLevel[2]);
        _permanentDEX = PlayerPrefs.GetInt("pDEX", _statXPLevel[3]);
        _permanentINT = PlayerPrefs.GetInt("pINT", _statXPLevel[4]);
        _permanentDEF = PlayerPrefs.GetInt("pDEF", _statXPLevel[5]);
        _permanentEVA = PlayerPrefs.GetInt("pEVA", _statXPLevel[6]);
        _permanentFAVOR = PlayerPrefs.GetInt("pFAVOR", _statXPLevel[7]);
    }

    /// <summary>Reset all manually-allocated stat points back to the unspent pool.</summary>
    public void ResetAllocatedStats() {
        // Every manual point goes back to the pool.
        int totalPoints = 0;
        for (int i = 0; i < 8; i++) {
            totalPoints += manuallyAllocated[i];
            // Subtract the manual allocations from permanent stats too
            switch (i) {
                case 0: _permanentSTR -= manuallyAllocated[i]; break;
                case 1: _permanentVIT -= manuallyAllocated[i]; break;
                case 2: _permanentSPD -= manuallyAllocated[i]; break;
                case 3: _permanentDEX -= manuallyAllocated[i]; break;
                case 4: _permanentINT -= manuallyAllocated[i]; break;
                case 5: _permanentDEF -= manuallyAllocated[i]; break;
                case 6: _permanentEVA -= manuallyAllocated[i]; break;
                case 7: _permanentFAVOR -= manuallyAllocated[i]; break;
            }
            manuallyAllocated[i] = 0;
        }
        totalPoints += manuallyAllocatedPER;
        _permanentPER -= manuallyAllocatedPER;
        manuallyAllocatedPER = 0;
        _unspentStatPoints += totalPoints;
        // Clearing pending here stops points placed before the refund from being applied a second
        // time on top of the refunded pool.
        ResetPending();
        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }



    // ── Stat totals (permanent + run + perk stone points) ──
    // All totals are capped at MAX_STAT_POINTS before use in gameplay calculations.

    // Perk stone bonus accessors — return 0 when PerkManager is absent
    private int PerkSTR => PerkManager.Instance != null ? PerkManager.Instance.GetGravityStonePoints() : 0;
    private int PerkVIT => PerkManager.Instance != null ? PerkManager.Instance.GetVitalityStonePoints() : 0;
    private int PerkSPD => PerkManager.Instance != null ? PerkManager.Instance.GetQuickStonePoints() : 0;
    private int PerkINT => PerkManager.Instance != null ? PerkManager.Instance.GetOmniStonePoints() : 0;
    private int PerkDEF => PerkManager.Instance != null ? PerkManager.Instance.GetEarthStonePoints() : 0;

    public int TotalSTR => Mathf.Min(_permanentSTR + _runSTR + PerkSTR, MAX_STAT_POINTS);
    public int TotalVIT => Mathf.Min(_permanentVIT + _runVIT + PerkVIT, MAX_STAT_POINTS);
    public int TotalSPD => Mathf.Min(_permanentSPD + _runSPD + PerkSPD, MAX_STAT_POINTS);
    public int TotalDEX => Mathf.Min(_permanentDEX + _runDEX, MAX_STAT_POINTS);
    public int TotalINT => Mathf.Min(_permanentINT + _runINT + PerkINT, MAX_STAT_POINTS);
    public int TotalPER => Mathf.Min(_permanentPER + _runPER, MAX_STAT_POINTS);
    public int TotalDEF => Mathf.Min(_permanentDEF + _runDEF + PerkDEF, MAX_STAT_POINTS);
    public int TotalEVA => Mathf.Min(_permanentEVA + _runEVA, MAX_STAT_POINTS);
    public int TotalFAVOR => Mathf.Min(_permanentFAVOR + _runFAVOR, MAX_STAT_POINTS);

    // ── Computed Stat Bonuses (driven by GameBalanceConfig) ──
    public float GetBaseDamage() {
        var cfg = GameBalanceConfig.Instance;
        return cfg.baseDamageFlat + TotalSTR * cfg.baseDamagePerSTR;
    }

    public float GetMaxHealth() {
        var cfg = GameBalanceConfig.Instance;
        return cfg.baseHealthFlat + TotalVIT * cfg.healthPerVIT;
    }

    public float GetMoveSpeed() {
        var cfg = GameBalanceConfig.Instance;
        float levelBonus = GetLevelSpeedBonus();
        // Speed grows with the square root of the SPD share of maxStatPoints. At 150 max, 37 SPD
        // gives about 0.5 × spdSpeedMultiplier. The divisor reads the config directly, not
        // MAX_STAT_POINTS.
        float spdComponent = cfg.spdSpeedMultiplier * Mathf.Sqrt((float)TotalSPD / cfg.maxStatPoints);
        return cfg.baseSpeed + levelBonus + spdComponent;
    }

    /// <summary>
    /// Level-based speed bonus, concave up to speedBonusCapLevel:
    ///   bonus = maxLevelSpeedBonus × sqrt((level - 1) / (speedBonusCapLevel - 1))
    ///   Level 1 → 0 bonus (base speed).
    /// </summary>
    public float GetLevelSpeedBonus() {
        var cfg = GameBalanceConfig.Instance;
        int cappedLevel = Mathf.Min(_runLevel, cfg.speedBonusCapLevel);
        if (cappedLevel <= 1) return 0f;
        // Example: with a cap level of 21 and run level 6, the fraction is 5/20 = 0.25, giving
        // half of maxLevelSpeedBonus.
        float fraction = (cappedLevel - 1f) / (cfg.speedBonusCapLevel - 1f);
        return cfg.maxLevelSpeedBonus * Mathf.Sqrt(fraction);
    }

    public float GetAttackSpeedMult() {
        var cfg = GameBalanceConfig.Instance;
        // DEX and INT add together, so each point in either stat raises attack speed by the same
        // amount.
        return 1f + (TotalDEX + TotalINT) * cfg.attackSpeedPerPoint;
    }

    public float GetManaDamageMult() {
        var cfg = GameBalanceConfig.Instance;
        return 1f + TotalINT * cfg.manaDamagePerINT;
    }

    public float GetDamageReduction() {
        var cfg = GameBalanceConfig.Instance;
        // This is linear with no upper clamp, so config values decide whether the reduction can
        // reach 1 or more.
        return TotalDEF * cfg.defReductionPerPoint;
    }

    /// <summary>
    /// Evasion chance using sqrt scaling (diminishing returns, distinct curve from DEF).
    /// This is dodge chance, not damage reduction.
    /// </summary>
    public float GetEvasionChance() {
        var cfg = GameBalanceConfig.Instance;
        if (TotalEVA <= 0) return 0f;
        // Square-root scaling: a quarter of maxStatPoints in EVA already gives half of
        // maxEvasionPercent.
        return cfg.maxEvasionPercent * Mathf.Sqrt((float)TotalEVA / cfg.maxStatPoints);
    }

    /// <summary>
    /// Health regeneration in HP/sec, based on VIT investment.
    /// 0 below regenUnlockVIT; two-segment curve up to maxStatPoints.
    /// </summary>
    public float GetRegenPerSec() {
        var cfg = GameBalanceConfig.Instance;
        int vit = TotalVIT;
        if (vit < cfg.regenUnlockVIT) return 0f;
        float maxHP = GetMaxHealth();
        float pct;
        if (vit <= cfg.regenMidVIT) {
            // The first segment runs from 0% at regenUnlockVIT to regenMidPercent at regenMidVIT.
            // It divides by zero if those two config values are equal.
            float t = (float)(vit - cfg.regenUnlockVIT) / (cfg.regenMidVIT - cfg.regenUnlockVIT);
            pct = Mathf.Lerp(0f, cfg.regenMidPercent, t);
        } else {
            // The second segment runs from regenMidPercent to regenMaxPercent at maxStatPoints.
            // Because totals are capped at that value, t never exceeds 1.
            float t = (float)(vit - cfg.regenMidVIT) / (cfg.maxStatPoints - cfg.regenMidVIT);
            pct = Mathf.Lerp(cfg.regenMidPercent, cfg.regenMaxPercent, t);
        }
        // Regen is a share of max health, so VIT raises it twice: once through the percent and
        // once through max health.
        return maxHP * pct;
    }

    /// <summary>FAVOR value: 2 per FAVOR point.</summary>
    public float GetFavorValue() => TotalFAVOR * 2f;

    /// <summary>Raw total PER.</summary>
    public int GetPerceptionLevel() => TotalPER;

    /// <summary>
    /// Returns the per-stat playstyle activity accumulated since the last playstyle bonus.
    /// </summary>
    public float GetPlaystyleActivity(int statIndex) {
        if (statIndex < 0 || statIndex >= playstyleActivity.Length) return 0f;
        return playstyleActivity[statIndex];
    }

    /// <summary>
    /// Max attack card slots from the permanent attack slot counter, clamped to 3…10.
    /// </summary>
    public int GetMaxAttackSlots() {
        return Mathf.Clamp(_permanentAttackSlots, 3, 10);
    }

    /// <summary>
    /// Max perk slots from the permanent perk slot counter, clamped to 2…10.
    /// </summary>
    public int GetMaxPerkSlots() {
        return Mathf.Clamp(_permanentPerkSlots, 2, 10);
    }

    // ── Events ──
    public event System.Action<int> OnRunLevelUp;
    public event System.Action OnStatsChanged;

    /// <summary>
    /// Fired when the attack slot count increases; the payload is the new total slot count.
    /// </summary>
    public event System.Action<int> OnAttackSlotUnlocked;

    /// <summary>
    /// Fired when the perk slot count increases; the payload is the new total slot count.
    /// </summary>
    public event System.Action<int> OnPerkSlotUnlocked;

    // ── Lifecycle ──
    void Awake() {
        if (Instance == null) {
            Instance = this;
            // Saved stats are loaded in Awake, so they are in place before other scripts read them
            // in their Start.
            LoadPermanentStats();
        } else {
            Destroy(gameObject);
        }
    }

    void OnDestroy() {
        // Handlers are removed only if the other singletons still exist, since they may be
        // destroyed first when the scene unloads.
        if (ExperienceSystem.Instance != null)
            ExperienceSystem.Instance.OnLevelUp -= HandleLevelUp;
        if (MetaProgression.Instance != null)
            MetaProgression.Instance.OnCreditedLevelChanged -= OnCreditedLevelChanged;
        if (Instance == this) Instance = null;
    }

    void Start() {
        if (ExperienceSystem.Instance != null)
            ExperienceSystem.Instance.OnLevelUp += HandleLevelUp;
        if (MetaProgression.Instance != null)
            MetaProgression.Instance.OnCreditedLevelChanged += OnCreditedLevelChanged;
        // This fires once at start so UI already listening gets its first values.
        OnStatsChanged?.Invoke();
    }

    void OnCreditedLevelChanged(int newCreditedLevel) {
        // Credited level changed — re-evaluate slot counts.
        SyncSlotsFromProgression();
    }

    void HandleLevelUp(int newLevel) {
        _runLevel = newLevel;

        int bonusInterval = GameBalanceConfig.Instance.runStatBonusInterval;
        // Every runStatBonusInterval levels, all nine run stats rise by one together. With an
        // interval of 5, levels 5, 10, 15 and so on each add +1. This divides by zero if the
        // interval is 0.
        if (_runLevel % bonusInterval == 0) {
            _runSTR++; _runVIT++; _runSPD++; _runDEX++;
            _runINT++; _runPER++; _runDEF++; _runEVA++; _runFAVOR++;
        }

        OnRunLevelUp?.Invoke(_runLevel);
        OnStatsChanged?.Invoke();
    }

    /// <summary>
    /// Re-evaluate slot counts from MetaProgression's credited level.
    /// </summary>
    public void SyncSlotsFromProgression() {
        int credited = 0;
        if (MetaProgression.Instance != null)
            credited = MetaProgression.Instance.creditedLevel;

        var cfg = GameBalanceConfig.Instance;

        // Attack slots: baseAttackSlots + 1 slot per attackSlotInterval credited levels.
        int newSlots = cfg.baseAttackSlots
                     + Mathf.Max(0, credited / cfg.attackSlotInterval);
        newSlots = Mathf.Clamp(newSlots, cfg.baseAttackSlots, cfg.maxSlots);

        // Perk slots: basePerkSlots, +1 at firstPerkSlotLevel, then +1 per perkSlotInterval.
        int newPerkSlots = cfg.basePerkSlots;
        if (credited >= cfg.firstPerkSlotLevel) {
            newPerkSlots += 1 + Mathf.Max(0,
                (credited - cfg.firstPerkSlotLevel) / cfg.perkSlotInterval);
        }
        newPerkSlots = Mathf.Clamp(newPerkSlots, cfg.basePerkSlots, cfg.maxSlots);

        bool attackSlotsGained = newSlots     > _permanentAttackSlots;
        bool perkSlotsGained   = newPerkSlots > _permanentPerkSlots;
        // Slots are overwritten, not raised, so a lower credited level can reduce them. Events
        // fire only on gains.
        _permanentAttackSlots = newSlots;
        _permanentPerkSlots   = newPerkSlots;

        if (attackSlotsGained) OnAttackSlotUnlocked?.Invoke(_permanentAttackSlots);
        if (perkSlotsGained)   OnPerkSlotUnlocked?.Invoke(_permanentPerkSlots);

        SavePermanentStats();
    }

    // ── Pre-run Stat Allocation ──

    /// <summary>
    /// Pending points used so far (set to 0 via ResetPending).
    /// </summary>
    private int _pendingPointsUsed = 0;
    public int pendingPointsUsed => _pendingPointsUsed;

    /// <summary>
    /// Distributes permanent points in proportion to playstyle activity: the most-used stat
    /// gains a full point's worth, the others a fraction that carries over until it reaches 1.
    /// Clears the activity afterwards.
    /// </summary>
    public void ApplyPlaystyleBonus() {
        float maxActivity = 0f;
        for (int i = 0; i < 8; i++) {
            if (playstyleActivity[i] > maxActivity) maxActivity = playstyleActivity[i];
        }
        if (maxActivity <= 0f) return;

        // Each stat gets its share of the top activity: the busiest gets 1.0 and one with half the
        // activity gets 0.5, which carries over.
        for (int i = 0; i < 8; i++) statFractionalBuffer[i] += playstyleActivity[i] / maxActivity;

        for (int i = 0; i < 8; i++) {
            // The loop drains whole points, so a buffer that reaches 2.3 grants two levels and
            // keeps 0.3.
            while (statFractionalBuffer[i] >= 1f) {
                statFractionalBuffer[i]--;
                ApplyStatXPLevelUp(i);
            }
        }

        for (int i = 0; i < 8; i++) playstyleActivity[i] = 0f;
        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }

    public void OnCreditedLevelUp(int newLevel) {
        // Only a new high-water level gives a bonus, so credited levels that repeat or drop never
        // grant points twice.
        if (newLevel <= _totalLevelsEverReached) return;
        _totalLevelsEverReached = newLevel;
        ApplyPlaystyleBonus();
        SavePermanentStats();
    }

    public void SavePermanentStats() {
        PlayerPrefs.SetInt("pSTR", _permanentSTR);
        PlayerPrefs.SetInt("pVIT", _permanentVIT);
        PlayerPrefs.SetInt("pSPD", _permanentSPD);
        PlayerPrefs.SetInt("pDEX", _permanentDEX);
        PlayerPrefs.SetInt("pINT", _permanentINT);
        PlayerPrefs.SetInt("pPER", _permanentPER);
        PlayerPrefs.SetInt("pDEF", _permanentDEF);
        PlayerPrefs.SetInt("pEVA", _permanentEVA);
        PlayerPrefs.SetInt("pFAVOR", _permanentFAVOR);
        PlayerPrefs.SetInt("pUnspent", _unspentStatPoints);
        PlayerPrefs.SetInt("pTotalLevels", _totalLevelsEverReached);
        PlayerPrefs.SetInt("pAtkSlots", _permanentAttackSlots);
        PlayerPrefs.SetInt("pPerkSlots", _permanentPerkSlots);

        for (int i = 0; i < 8; i++) {
            PlayerPrefs.SetFloat($"statXP_{i}", _statXP[i]);
            PlayerPrefs.SetInt($"statXPLv_{i}", _statXPLevel[i]);
        }

        for (int i = 0; i < 8; i++) {
            PlayerPrefs.SetFloat($"pActivity_{i}", playstyleActivity[i]);
            PlayerPrefs.SetFloat($"pFracBuf_{i}", statFractionalBuffer[i]);
        }

        for (int i = 0; i < 8; i++) PlayerPrefs.SetInt($"pManual_{i}", manuallyAllocated[i]);
        PlayerPrefs.SetInt("pManualPER", manuallyAllocatedPER);
        // Every change writes all keys and flushes to disk, so each mutator here pays a full
        // PlayerPrefs write.
        PlayerPrefs.Save();
    }

    public void LoadPermanentStats() {
        for (int i = 0; i < 8; i++) {
            _statXP[i] = PlayerPrefs.GetFloat($"statXP_{i}", 0f);
            _statXPLevel[i] = PlayerPrefs.GetInt($"statXPLv_{i}", 0);
        }

        // Migrate legacy keys
        if (!PlayerPrefs.HasKey("pFAVOR") && PlayerPrefs.HasKey("pLUCK")) {
            PlayerPrefs.SetInt("pFAVOR", PlayerPrefs.GetInt("pLUCK", 0));
            PlayerPrefs.DeleteKey("pLUCK");
        }
        if (!PlayerPrefs.HasKey("pEVA") && PlayerPrefs.HasKey("pDODGE")) {
            PlayerPrefs.SetInt("pEVA", PlayerPrefs.GetInt("pDODGE", 0));
            PlayerPrefs.DeleteKey("pDODGE");
        }
        SyncPermanentFromXPLevels();

        for (int i = 0; i < 8; i++) {
            playstyleActivity[i] = PlayerPrefs.GetFloat($"pActivity_{i}", 0f);
            statFractionalBuffer[i] = PlayerPrefs.GetFloat($"pFracBuf_{i}", 0f);
        }

        for (int i = 0; i < 8; i++) manuallyAllocated[i] = PlayerPrefs.GetInt($"pManual_{i}", 0);
        manuallyAllocatedPER = PlayerPrefs.GetInt("pManualPER", 0);

        // PER has no XP level to fall back on, so it reads 0 when its key is missing.
        _permanentPER = PlayerPrefs.GetInt("pPER", 0);
        _unspentStatPoints = PlayerPrefs.GetInt("pUnspent", 0);
        _totalLevelsEverReached = PlayerPrefs.GetInt("pTotalLevels", 0);
        // Defaults of 3 and 2 match the field initialisers and the lower bounds used in
        // GetMaxAttackSlots and GetMaxPerkSlots.
        _permanentAttackSlots = PlayerPrefs.GetInt("pAtkSlots", 3);
        _permanentPerkSlots = PlayerPrefs.GetInt("pPerkSlots", 2);
    }

    // ── Debug ──
    [ContextMenu("Debug: Reset All Progress")]
    public void ResetAllProgress() {
        // Reset ALL persistent stats — permanent, unspent, total levels, attack slots, perk slots
        _permanentSTR = 0;
        _permanentVIT = 0;
        _permanentSPD = 0;
        _permanentDEX = 0;
        _permanentINT = 0;
        _permanentPER = 0;
        _permanentDEF = 0;
        _permanentEVA = 0;
        _permanentFAVOR = 0;
        _unspentStatPoints = 0;
        _totalLevelsEverReached = 0;
        _permanentAttackSlots = 3;
        _permanentPerkSlots = 2;

        // Reset StatXP bars
        for (int i = 0; i < 8; i++) {
            _statXP[i]      = 0;
            _statXPLevel[i] = 0;
        }
        // Clear playstyle activity and fractional buffers
        for (int i = 0; i < 8; i++) { playstyleActivity[i] = 0f; statFractionalBuffer[i] = 0f; };

        for (int i = 0; i < 8; i++) manuallyAllocated[i] = 0;
        manuallyAllocatedPER = 0;

        // Legacy keys are deleted so they are not migrated into the reset save on the next load.
        PlayerPrefs.DeleteKey("pLUCK");
        PlayerPrefs.DeleteKey("pDODGE");
        SavePermanentStats();
        // StartNewRun clears run stats and recomputes slots from the credited level, so the reset
        // slot counts here may be raised right away.
        StartNewRun();
    }

    [ContextMenu("Debug: Max All Stats")]
    void DebugMaxAllStats() {
        int cap = PER_STAT_BASE_CAP;
        // Only permanent fields are set. XP levels stay as they were.
        _permanentSTR = _permanentVIT = _permanentSPD = _permanentDEX = cap;
        _permanentINT = _permanentPER = _permanentDEF = _permanentEVA = _permanentFAVOR = cap;
        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }

    [ContextMenu("Debug: Add 50 Stat Points")]
    void DebugAdd50Points() {
        _unspentStatPoints += 50;
        SavePermanentStats();
        OnStatsChanged?.Invoke();
    }

    [ContextMenu("Debug: Print All Stats")]
    void DebugPrintStats() {
    }
}
