using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Client cache of the player's guild state (licence, rank, proving quest, contracts, CC balance,
/// samples, shop stock, boss rewards), synced from the server, and the guild actions.
/// </summary>
public class QuestSystem : MonoBehaviour
{
    public enum ProvingQuestState
    {
        NotAccepted,
        Active,
        Complete
    }

    public struct TakeOutcome
    {
        public bool ok;
        public string reason;
        public bool autoCompleted;
    }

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
    }

    /// <summary>The proving quest's trials in the current run.</summary>
    public struct RunProgress
    {
        public int bossKills;
        public bool treeHealed;
        public bool levelReached;
    }

    public static QuestSystem Instance { get; private set; }

    public static QuestDef[] QUEST_DEFS = new QuestDef[0];

    public event Action<int> OnLocalCCChanged;

    public bool HasGLicense { get; private set; }
    public GuildRank CurrentRank { get; private set; }
    public ProvingQuestState ProvingState { get; private set; }
    public bool ProvingNotAccepted => ProvingState == ProvingQuestState.NotAccepted;
    public bool IsSignUpEligible { get; private set; }

    public int LocalCCBalance { get; private set; }
    /// <summary>CC balance in dust (1,000,000 dust = 1 CC).</summary>
    public long LocalCCBalanceDust { get; private set; }

    public bool EverRefreshed { get; private set; }
    public RunProgress CurrentRunProgress { get; private set; }

    public List<ActiveContract> ActiveContracts { get; } = new List<ActiveContract>();
    public int ActiveCount => ActiveContracts.Count;
    public List<SupabaseClient.BossKillRewardRow> BossKillRewards { get; } = new List<SupabaseClient.BossKillRewardRow>();
    public List<SupabaseClient.RecentCompletedContractRow> RecentCompleted { get; } = new List<SupabaseClient.RecentCompletedContractRow>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>The live instance, created if there is none.</summary>
    public static QuestSystem Ensure()
    {
        if (Instance == null) new GameObject("QuestSystem").AddComponent<QuestSystem>();
        return Instance;
    }

    public static QuestDef? GetQuestDef(string key) => null;

    public Task<bool> RefreshFromServerAsync() => Task.FromResult(false);

    public void AcceptProvingQuest() { }

    public Task<bool> SignUpAsync() => Task.FromResult(false);

    public bool HasActiveContract(string questId) => false;

    public (int cur, int req, bool done) GetProgress(string questId) => (0, 0, false);

    public int ComputeGuildTaxCC(int rewardCC) => 0;

    public Task<TakeOutcome> AcceptContractAsync(string questId) => Task.FromResult(default(TakeOutcome));

    public Task<TurnInOutcome> TurnInContractAsync(string questId) => Task.FromResult(default(TurnInOutcome));

    public Task<AbandonOutcome> AbandonContractAsync(string questId) => Task.FromResult(default(AbandonOutcome));

    public int GetTotalSampleCount(QuestSampleType type) => 0;

    public int GetServerSampleCount(QuestSampleType type) => 0;

    public int GetShopStockOrFallback(string key, int fallback) => fallback;

    /// <summary>UTC time of the next shop restock; DateTime.MinValue when none is pending.</summary>
    public DateTime GetServerShopRestockAt() => DateTime.MinValue;

    public float GetStatGemCooldownRemainingSec() => 0f;

    public void ResetCurrentRunProgress() { }

    public void OnPlayerDeath() { }
}
