/*
 * Caches the player's guild state on the client and wraps each guild action in a call to the
 * server. RefreshFromServerAsync fetches the contract list and the progression record at the same
 * time. ApplyContractBook then rebuilds the quest table, the contract lists, the samples, the shop
 * and the stat gem timer. The licence and the proving result are applied after that. Each contract
 * action calls the server, patches ActiveContracts and then refreshes everything. The proving
 * quest state is saved in PlayerPrefs, and its trials count only after ResetCurrentRunProgress
 * marks a run as tracked; Update and a WaveManager boss event then advance them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Client cache of the player's guild state (licence, rank, proving quest, contracts, CC balance,
/// samples, shop stock, boss rewards), synced from the server, and the guild actions.
/// </summary>
public class QuestSystem : MonoBehaviour
{
    /// <summary>
    /// The integer values are stored in PlayerPrefs under PROVING_STATE_KEY, so reordering these
    /// members changes what a saved value means.
    /// </summary>
    public enum ProvingQuestState
    {
        NotAccepted,
        Active,
        Complete
    }

    /// <summary>
    /// reason is filled only when ok is false; on success autoCompleted copies the server's
    /// auto_completed flag.
    /// </summary>
    public struct TakeOutcome
    {
        public bool ok;
        public string reason;
        public bool autoCompleted;
    }

    /// <summary>
    /// rewardCredited is the net payout in whole CC, truncated toward zero.
    /// </summary>
    public struct TurnInOutcome
    {
        public bool ok;
        public string reason;
        public int rewardCredited;
    }

    public struct AbandonOutcome
    {
        public bool ok;
        public string reason;
    }

    /// <summary>A contract the player has taken.</summary>
    public class ActiveContract
    {
        public string questId;
        public long contractId;
    }

    /// <summary>The proving quest's trials in the current run.</summary>
    public struct RunProgress
    {
        public int bossKills;
        public bool treeHealed;
        public bool levelReached;
    }

    // The proving quest's three trials, all in one run.
    private const int PROVING_BOSS_KILLS = 5;
    /// <summary>
    /// Reached when ExperienceSystem reports CurrentLevel of 30 or more during a tracked run.
    /// </summary>
    private const int PROVING_LEVEL = 30;
    private const string PROVING_STATE_KEY = "guild_proving_state";
    /// <summary>
    /// All server money is in dust. Converting to CC truncates for balances and rewards; only the
    /// accept fee rounds up.
    /// </summary>
    private const long DUST_PER_CC = 1_000_000;
    /// <summary>
    /// Returned as the reason whenever a server call yields null.
    /// </summary>
    private const string UNREACHABLE = "Couldn't reach the Guild server.";

    public static QuestSystem Instance { get; private set; }

    /// <summary>
    /// Static and replaced as a whole on each successful refresh. Awake resets it, so it stays
    /// empty until the first refresh succeeds.
    /// </summary>
    public static QuestDef[] QUEST_DEFS = new QuestDef[0];

    public event Action<int> OnLocalCCChanged;

    public bool HasGLicense { get; private set; }
    public GuildRank CurrentRank { get; private set; }
    public ProvingQuestState ProvingState { get; private set; }
    public bool ProvingNotAccepted => ProvingState == ProvingQuestState.NotAccepted;
    /// <summary>
    /// True only for a player who finished the proving quest but has no licence yet, which is the
    /// state where SignUpAsync can succeed.
    /// </summary>
    public bool IsSignUpEligible => !HasGLicense && ProvingState == ProvingQuestState.Complete;

    public int LocalCCBalance { get; private set; }
    /// <summary>CC balance in dust (1,000,000 dust = 1 CC).</summary>
    public long LocalCCBalanceDust { get; private set; }

    /// <summary>
    /// Set after the first successful refresh and never cleared.
    /// </summary>
    public bool EverRefreshed { get; private set; }
    public RunProgress CurrentRunProgress { get; private set; }

    public List<ActiveContract> ActiveContracts { get; } = new List<ActiveContract>();
    public int ActiveCount => ActiveContracts.Count;
    public List<SupabaseClient.BossKillRewardRow> BossKillRewards { get; } = new List<SupabaseClient.BossKillRewardRow>();
    public List<SupabaseClient.RecentCompletedContractRow> RecentCompleted { get; } = new List<SupabaseClient.RecentCompletedContractRow>();

    /// <summary>
    /// Rebuilt from the server on each refresh; rows whose item id maps to Empty are skipped.
    /// </summary>
    private readonly Dictionary<QuestSampleType, int> serverSamples = new Dictionary<QuestSampleType, int>();
    private SupabaseClient.ShopStockCounts shopStock;
    /// <summary>
    /// DateTime.MinValue means no restock time came from the server.
    /// </summary>
    private DateTime shopRestockAtUtc = DateTime.MinValue;
    private DateTime statGemReadyAtUtc = DateTime.MinValue;
    /// <summary>
    /// Guild payout tax in basis points, where 10000 means 100 percent. It is read from the
    /// contract book before templates are converted.
    /// </summary>
    private int payoutTaxBps;
    /// <summary>
    /// Keyed by contract key and written for each active template on refresh.
    /// </summary>
    private readonly Dictionary<string, float> sampleDropChance = new Dictionary<string, float>();

    // Whether the trials count: set when a run starts, cleared by a death or by accepting the quest.
    private bool trackingRun;
    /// <summary>
    /// Kept so the OnBossKilled handler can be removed when the WaveManager changes or this object
    /// is destroyed.
    /// </summary>
    private WaveManager bossSource;

    private void Awake()
    {
        // No duplicate check is made: a later instance's Awake replaces the reference.
        Instance = this;
        QUEST_DEFS = new QuestDef[0];
        // Restores the saved proving state, which defaults to NotAccepted when no key exists.
        ProvingState = (ProvingQuestState)PlayerPrefs.GetInt(PROVING_STATE_KEY, (int)ProvingQuestState.NotAccepted);
        if (WalletManager.Instance != null)
        {
            WalletManager.Instance.OnCcoreBalanceChanged += SetLocalBalance;
            // Seeds the balance only when the wallet already holds a fresh one; otherwise it waits
            // for the change event.
            if (WalletManager.Instance.HasFreshCcoreBalance) SetLocalBalance(WalletManager.Instance.CachedCcoreDust);
        }
    }

    private void OnDestroy()
    {
        // Clears the singleton only if it still points here, so a newer instance is not dropped.
        if (Instance == this) Instance = null;
        if (WalletManager.Instance != null) WalletManager.Instance.OnCcoreBalanceChanged -= SetLocalBalance;
        if (bossSource != null) bossSource.OnBossKilled -= HandleBossKilled;
    }

    /// <summary>The live instance, created if there is none.</summary>
    public static QuestSystem Ensure()
    {
        // AddComponent runs Awake at once on a new active object, which sets Instance before the
        // return.
        if (Instance == null) new GameObject("QuestSystem").AddComponent<QuestSystem>();
        return Instance;
    }

    public static QuestDef? GetQuestDef(string key)
    {
        foreach (QuestDef def in QUEST_DEFS)
        {
            if (def.questId == key) return def;
        }
        return null;
    }

    private void Update()
    {
        // Polls each frame, but only while the quest is Active and the current run is tracked.
        if (ProvingState != ProvingQuestState.Active || !trackingRun) return;

        RunProgress progress = CurrentRunProgress;
        if (ExperienceSystem.Instance != null && ExperienceSystem.Instance.CurrentLevel >= PROVING_LEVEL)
            progress.levelReached = true;
        // The tree counts as healed once it is alive and full (its cap is the 500 HP of the trial).
        TreeHealth tree = TreeHealth.Instance;
        if (tree != null && tree.IsAlive() && !tree.CanAcceptHealing())
            progress.treeHealed = true;
        CurrentRunProgress = progress;

        // Once all three trials are met, SetProvingState saves Complete; later frames then return
        // early because the state is no longer Active.
        if (progress.bossKills >= PROVING_BOSS_KILLS && progress.treeHealed && progress.levelReached)
            SetProvingState(ProvingQuestState.Complete);
    }

    /// <summary>
    /// Pulls the contract book and the licence from the server into the cache, then the CC balance
    /// from the wallet. False when the server could not be reached.
    /// </summary>
    public async Task<bool> RefreshFromServerAsync()
    {
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) return false;

        // Starts the progression request before awaiting the list, so the two requests run at the
        // same time.
        Task<SupabaseClient.ProgressionResult> progressionCall = SupabaseClient.GetProgressionAsync();
        SupabaseClient.ListContractsResult list = await SupabaseClient.ListContractsAsync();
        SupabaseClient.ProgressionResult progression = await progressionCall;
        // A failed progression request is tolerated, and only a failed list aborts. On abort the
        // cache is left as it was.
        if (list == null || !list.ok) return false;

        ApplyContractBook(list);
        SupabaseClient.PlayerGuildState player = list.player;
        // Progression values win; the player row from the list is the fallback. With no
        // progression record and a null player row, the player counts as unlicensed and the rank
        // falls back to G.
        bool licensed = progression != null ? progression.has_g_license : player != null && player.has_g_license;
        string rank = progression != null ? progression.license_rank : player?.license_rank;
        bool provingComplete = (progression != null && progression.proving_quest_complete)
            || (player != null && player.proving_quest_complete);
        ApplyLicence(licensed, rank);
        // A refresh can move the proving state to Complete but never back.
        if (provingComplete) SetProvingState(ProvingQuestState.Complete);
        EverRefreshed = true;

        // The balance lands through OnCcoreBalanceChanged.
        await WalletManager.Instance.RefreshCcoreBalanceAsync(true);
        return true;
    }

    private void ApplyContractBook(SupabaseClient.ListContractsResult list)
    {
        // Must be set before ToQuestDef runs, because each reward is computed net of this tax.
        payoutTaxBps = list.guild_config != null ? list.guild_config.payout_tax_bps : 0;

        var defs = new List<QuestDef>();
        if (list.contracts != null)
        {
            foreach (SupabaseClient.ContractTemplateRow row in list.contracts)
            {
                // Inactive templates are left out of QUEST_DEFS and get no drop chance.
                if (!row.is_active) continue;
                defs.Add(ToQuestDef(row));
                sampleDropChance[row.contract_key] = row.sample_drop_chance;
            }
        }
        QUEST_DEFS = defs.ToArray();

        // The server's list replaces any local entries, including those added by
        // AcceptContractAsync.
        ActiveContracts.Clear();
        if (list.player_contracts != null)
        {
            foreach (SupabaseClient.PlayerContractRow row in list.player_contracts)
                ActiveContracts.Add(new ActiveContract { questId = row.contract_key, contractId = row.id });
        }

        RecentCompleted.Clear();
        if (list.recent_completed != null) RecentCompleted.AddRange(list.recent_completed);
        BossKillRewards.Clear();
        if (list.boss_kill_rewards != null) BossKillRewards.AddRange(list.boss_kill_rewards);

        serverSamples.Clear();
        if (list.sample_inventory != null)
        {
            foreach (SupabaseClient.SampleInventoryRow row in list.sample_inventory)
            {
                QuestSampleType type = InventoryKeys.QuestSampleFromServerKey(row.item_id);
                if (type != QuestSampleType.Empty) serverSamples[type] = row.count;
            }
        }

        shopStock = list.shop_state?.stock;
        shopRestockAtUtc = ParseUtc(list.shop_state?.restock_at);

        // The cooldown is measured on the server's clock, then carried onto the local one.
        statGemReadyAtUtc = DateTime.MinValue;
        SupabaseClient.StatGemState gem = list.stat_gem;
        DateTime lastReset = ParseUtc(gem?.last_reset_at);
        DateTime serverNow = ParseUtc(gem?.server_now);
        // Example: last reset at 10:00, cooldown 3600 s and server now 10:30 leave 30 minutes. The
        // gem is then ready 30 minutes after the local UtcNow, whatever skew the local clock has.
        if (lastReset != DateTime.MinValue && serverNow != DateTime.MinValue)
            statGemReadyAtUtc = DateTime.UtcNow + (lastReset.AddSeconds(gem.cooldown_seconds) - serverNow);
    }

    /// <summary>The best chance an active contract gives an enemy to drop a sample of this type; 0 when none asks for it.</summary>
    public float GetSampleDropChance(QuestSampleType type)
    {
        // Takes the highest chance among active contracts wanting this type; it stays 0 if no
        // active contract matches.
        float best = 0f;
        foreach (ActiveContract contract in ActiveContracts)
        {
            QuestDef? def = GetQuestDef(contract.questId);
            if (def.HasValue && def.Value.sampleType == type && sampleDropChance.TryGetValue(contract.questId, out float chance))
                best = Mathf.Max(best, chance);
        }
        return best;
    }

    private QuestDef ToQuestDef(SupabaseClient.ContractTemplateRow row)
    {
        QuestSampleType sample = InventoryKeys.QuestSampleFromServerKey(row.subject_art_key);
        // Example: 5,500,000 dust at 1000 bps gives a tax of 550,000 and a net of 4,950,000, so
        // rewardCC is 4 after truncation. An accept fee of 1,200,000 rounds up to costCC 2, and a
        // fee of 0 gives 0.
        long netDust = row.payout_dust - row.payout_dust * payoutTaxBps / 10000;
        return new QuestDef
        {
            questId = row.contract_key,
            displayName = row.display_name,
            loreBlurb = row.lore_blurb,
            subjectArtKey = row.subject_art_key,
            sampleType = sample,
            requiredCount = row.required_count,
            rewardCC = (int)(netDust / DUST_PER_CC),
            costCC = (int)((row.accept_fee_dust + DUST_PER_CC - 1) / DUST_PER_CC),
            displayColor = SampleColor(sample),
            requiredRank = ParseRank(row.required_rank),
            isLocked = row.is_locked
        };
    }

    private static Color SampleColor(QuestSampleType type)
    {
        // A missing config, SporekinSample and Empty all fall back to white.
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return Color.white;
        switch (type)
        {
            case QuestSampleType.SlimeSample: return cfg.questHudSlimeColor;
            case QuestSampleType.SplitterSample: return cfg.questHudSplitterColor;
            case QuestSampleType.BossSlimeSample: return cfg.questHudBossColor;
            case QuestSampleType.DragonScale: return cfg.questHudDragonColor;
            default: return Color.white;
        }
    }

    private static GuildRank ParseRank(string letter)
    {
        // Null or unparseable text falls back to rank G.
        return Enum.TryParse(letter, out GuildRank rank) ? rank : GuildRank.G;
    }

    private static DateTime ParseUtc(string iso)
    {
        if (string.IsNullOrEmpty(iso)) return DateTime.MinValue;
        // A string without an offset is taken as UTC; a string with an offset is converted to UTC.
        return DateTime.TryParse(iso, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime t) ? t : DateTime.MinValue;
    }

    private void ApplyLicence(bool licensed, string rank)
    {
        HasGLicense = licensed;
        CurrentRank = ParseRank(rank);
        // A licence implies the proving quest is complete; losing the licence does not reset that
        // state.
        if (licensed) SetProvingState(ProvingQuestState.Complete);
    }

    private void SetProvingState(ProvingQuestState state)
    {
        // Returns early when the state is unchanged; otherwise every change is saved to
        // PlayerPrefs at once.
        if (ProvingState == state) return;
        ProvingState = state;
        PlayerPrefs.SetInt(PROVING_STATE_KEY, (int)state);
        PlayerPrefs.Save();
    }

    private void SetLocalBalance(long dust)
    {
        LocalCCBalanceDust = dust;
        // Example: 2,750,000 dust gives 2 CC. The event fires on every call, even when the
        // whole-CC value is unchanged.
        LocalCCBalance = (int)(dust / DUST_PER_CC);
        OnLocalCCChanged?.Invoke(LocalCCBalance);
    }

    /// <summary>Accepting is local; the trials then count from the next run on.</summary>
    public void AcceptProvingQuest()
    {
        // Only moves from NotAccepted. trackingRun is cleared so the run already under way does
        // not count; the next ResetCurrentRunProgress starts counting.
        if (ProvingState != ProvingQuestState.NotAccepted) return;
        CurrentRunProgress = default;
        trackingRun = false;
        SetProvingState(ProvingQuestState.Active);
    }

    /// <summary>Claims the G License; the server grants it once the proving quest is complete.</summary>
    public async Task<bool> SignUpAsync()
    {
        SupabaseClient.ClaimGLicenseResult result = await SupabaseClient.ClaimGLicenseAsync();
        if (result == null || !result.ok) return false;
        // The licence is applied before the refresh, so it holds even if the refresh fails; the
        // refresh result is ignored.
        ApplyLicence(true, result.license_rank);
        await RefreshFromServerAsync();
        return true;
    }

    public bool HasActiveContract(string questId) => FindActive(questId) != null;

    private ActiveContract FindActive(string questId)
    {
        foreach (ActiveContract c in ActiveContracts)
        {
            if (c.questId == questId) return c;
        }
        return null;
    }

    /// <summary>Samples the server holds toward the contract, capped at its count.</summary>
    public (int cur, int req, bool done) GetProgress(string questId)
    {
        QuestDef? def = GetQuestDef(questId);
        if (!def.HasValue) return (0, 0, false);
        int req = def.Value.requiredCount;
        // Counts only samples the server holds and caps them at the requirement. Samples kept
        // locally, which GetTotalSampleCount adds, are left out.
        int cur = Mathf.Min(GetServerSampleCount(def.Value.sampleType), req);
        return (cur, req, cur >= req);
    }

    /// <summary>The guild's cut of a gross reward whose net is rewardCC (net = gross - tax).</summary>
    public int ComputeGuildTaxCC(int rewardCC)
    {
        // Returns 0 when there is no tax or the tax is 100 percent or more, which also avoids
        // dividing by zero.
        if (payoutTaxBps <= 0 || payoutTaxBps >= 10000) return 0;
        // Reverses the net computation. Example: a net of 9 CC at 1000 bps gives a gross of
        // 90000/9000 = 10 and a tax of 1. A net of 4 gives 40000/9000 = 4, so the tax is 0 after
        // truncation.
        long gross = (long)rewardCC * 10000 / (10000 - payoutTaxBps);
        return (int)(gross - rewardCC);
    }

    public async Task<TakeOutcome> AcceptContractAsync(string questId)
    {
        SupabaseClient.AcceptContractResult result = await SupabaseClient.AcceptContractAsync(questId);
        if (result == null) return new TakeOutcome { ok = false, reason = UNREACHABLE };
        if (!result.ok) return new TakeOutcome { ok = false, reason = TakeReasonText(result) };

        // Guarded against duplicates; the refresh that follows rebuilds the list from the server
        // anyway.
        if (!HasActiveContract(questId))
            ActiveContracts.Add(new ActiveContract { questId = questId, contractId = result.contract_id });
        await RefreshFromServerAsync();
        return new TakeOutcome { ok = true, autoCompleted = result.auto_completed };
    }

    public async Task<TurnInOutcome> TurnInContractAsync(string questId)
    {
        ActiveContract contract = FindActive(questId);
        // The server call needs the contractId, which is known only from a local ActiveContracts
        // entry.
        if (contract == null) return new TurnInOutcome { ok = false, reason = "That contract is not active." };

        SupabaseClient.TurnInContractV3Result result = await SupabaseClient.TurnInContractV3Async(contract.contractId);
        if (result == null) return new TurnInOutcome { ok = false, reason = UNREACHABLE };
        if (!result.ok) return new TurnInOutcome { ok = false, reason = TurnInReasonText(result.reason_code) };

        ActiveContracts.Remove(contract);
        await RefreshFromServerAsync();
        // Example: a payout of 3,000,000 with 300,000 tax credits 2 CC, since 2.7 truncates to 2.
        return new TurnInOutcome { ok = true, rewardCredited = (int)((result.payout_dust - result.tax_dust) / DUST_PER_CC) };
    }

    public async Task<AbandonOutcome> AbandonContractAsync(string questId)
    {
        ActiveContract contract = FindActive(questId);
        if (contract == null) return new AbandonOutcome { ok = false, reason = "That contract is not active." };

        SupabaseClient.AbandonContractV3Result result = await SupabaseClient.AbandonContractV3Async(contract.contractId);
        if (result == null) return new AbandonOutcome { ok = false, reason = UNREACHABLE };
        if (!result.ok) return new AbandonOutcome { ok = false, reason = AbandonReasonText(result.reason_code) };

        ActiveContracts.Remove(contract);
        await RefreshFromServerAsync();
        return new AbandonOutcome { ok = true };
    }

    /// <summary>
    /// Unrecognised codes go to FailedText; rank_too_low fills in the rank the server reports as
    /// needed.
    /// </summary>
    private static string TakeReasonText(SupabaseClient.AcceptContractResult result) => result.reason_code switch
    {
        "contract_locked" => "This contract is locked.",
        "no_license" => "You need a G License to take contracts.",
        "rank_too_low" => $"Requires a {result.need_rank} License.",
        "already_active" => "Already active. See ACTIVE CONTRACTS below.",
        "max_active_contracts" => "Max contracts (5/5). Turn one in or abandon.",
        "weekly_cap_reached" => "This contract's weekly limit is reached.",
        "insufficient_cc" => "Not enough CC for the Guild tax.",
        "unknown_contract" => "That contract is no longer on the board.",
        _ => FailedText(result.reason_code),
    };

    private static string TurnInReasonText(string code) => code switch
    {
        "insufficient-samples" => "Not enough samples to turn in yet.",
        "contract-not-accepted" => "That contract is not active.",
        _ => FailedText(code),
    };

    private static string AbandonReasonText(string code) => code switch
    {
        "already-abandoned" => "That contract was already abandoned.",
        "not-accepted" => "That contract is not active.",
        "not-found" => "That contract was not found.",
        _ => FailedText(code),
    };

    /// <summary>
    /// A null or empty code gives the generic message.
    /// </summary>
    private static string FailedText(string code) => string.IsNullOrEmpty(code) ? "Unknown error." : $"Failed: {code}";

    /// <summary>Samples the server holds plus those kept locally and not yet carried to it.</summary>
    public int GetTotalSampleCount(QuestSampleType type)
    {
        // Local samples count as 0 when there is no InventoryManager.
        int local = InventoryManager.Instance != null ? InventoryManager.Instance.GetQuestSampleCount(type) : 0;
        return GetServerSampleCount(type) + local;
    }

    public int GetServerSampleCount(QuestSampleType type)
    {
        return serverSamples.TryGetValue(type, out int count) ? count : 0;
    }

    public int GetShopStockOrFallback(string key, int fallback)
    {
        // Until a refresh brings shop stock, every key returns the caller's fallback; keys not
        // listed here always do.
        if (shopStock == null) return fallback;
        switch (key)
        {
            case "health_potion": return shopStock.health_potion;
            case "hi_potion": return shopStock.hi_potion;
            case "super_potion": return shopStock.super_potion;
            case "mana_magnet": return shopStock.mana_magnet;
            case "pure_water": return shopStock.pure_water;
            case "pickaxe": return shopStock.pickaxe;
            case "orby": return shopStock.orby;
            default: return fallback;
        }
    }

    /// <summary>UTC time of the next shop restock; DateTime.MinValue when none is pending.</summary>
    public DateTime GetServerShopRestockAt() => shopRestockAtUtc;

    public float GetStatGemCooldownRemainingSec()
    {
        // No cooldown data means 0, and a ready time in the past is clamped to 0.
        if (statGemReadyAtUtc == DateTime.MinValue) return 0f;
        return Mathf.Max(0f, (float)(statGemReadyAtUtc - DateTime.UtcNow).TotalSeconds);
    }

    /// <summary>A run starts: the proving quest's trials count from zero in it.</summary>
    public void ResetCurrentRunProgress()
    {
        CurrentRunProgress = default;
        trackingRun = true;
        // Moves the subscription to a new WaveManager only when the instance has changed. If none
        // exists, the old subscription is kept.
        if (WaveManager.Instance != null && bossSource != WaveManager.Instance)
        {
            if (bossSource != null) bossSource.OnBossKilled -= HandleBossKilled;
            bossSource = WaveManager.Instance;
            bossSource.OnBossKilled += HandleBossKilled;
        }
    }

    private void HandleBossKilled(int wave)
    {
        // Boss kills are ignored unless the quest is Active and the run is tracked.
        if (ProvingState != ProvingQuestState.Active || !trackingRun) return;
        RunProgress progress = CurrentRunProgress;
        progress.bossKills++;
        CurrentRunProgress = progress;
    }

    /// <summary>A death ends the run's attempt at the trials.</summary>
    public void OnPlayerDeath()
    {
        // Stops Update and boss counting until the next ResetCurrentRunProgress; progress is
        // cleared only while the quest is Active.
        trackingRun = false;
        if (ProvingState == ProvingQuestState.Active) CurrentRunProgress = default;
    }
}
