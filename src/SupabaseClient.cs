using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Static API client for all Supabase edge function calls.
/// Provides async methods for upsert, auth, stats, and run management.
/// </summary>
public static class SupabaseClient
{
    // ── JSON Response Types ──

    [Serializable]
    public class AuthVerifyResponse
    {
        public string token;
        /// <summary>
        /// The expiry is returned alongside the token but is not read by anything in this file.
        /// </summary>
        public long expires_at;
    }

    [Serializable]
    private class AuthVerifyRequest
    {
        public string wallet;
        public string signature;
        public string message;
    }

    [Serializable]
    public class ProgressionResult
    {
        public string wallet_address;
        public long total_cores_earned;
        public float total_ccore_paid;
        public float total_ccore_spent;
        public int credited_level;
        public int highest_checkpoint_wave;
        public bool flagged;
        public int flag_count;
        public bool banned;

        // ── Persistent stat growth (cross-run account progression) ──
        // Each is a non-negative integer. Defaults to 0 server-side.
        public int permanent_str;
        public int permanent_vit;
        public int permanent_spd;
        public int permanent_dex;
        public int permanent_int;
        public int permanent_per;
        // Three new permanent stats. Earned the same way as the
        // original seven — wave-gated and rate-limited.
        public int permanent_def;
        public int permanent_eva;
        public int permanent_favor;

        // Stat points earned from waves that haven't been allocated yet.
        // Server enforces clamp: unspent + Σ permanent_X <= floor(credited_level / 3).
        public int unspent_points;

        /// <summary>
        /// Running MC balance (NOT decayed). Sourced
        /// from get-progression; client mirrors it through every MC delta so the
        /// reset-stats modal has a live source for its cost label.
        /// </summary>
        public long total_mc_balance;

        // Persistent count of MC currency and inventory.
        // Sourced from get-progression and pushed to McLocalStore on login.
        public long total_mc_earned;
        public long total_mc_spent;
        public long total_mc_converted;

        // Display values only, NEVER authoritative. The
        // gate in ConvertMcToCc reads from server-side tables on every call.
        public long mc_pending_balance;
        public long mc_credited_today;
        public string mc_credited_today_date;
        public string mc_last_release_at;
        // CC equivalent of mc_credited_today for the
        // current UTC day, plus the per-player daily cap. Sourced from
        // get-progression on login/refresh. The pill computes
        //   remaining = (cc_daily_cap_dust - cc_credited_today_dust) / 1_000_000
        // where cc_daily_cap_dust is server-authoritative (today's config cap,
        // not the player's lifetime cap). This is what makes the CC pill snap
        // to the freshly-fetched winnings amount on every login instead of
        // sitting on the locally-replayed value.
        public long cc_credited_today_dust;
        public string cc_credited_today_date;
        /// <summary>
        /// Worked example for the pill formula above: a cap of 5,000,000 dust with 3,000,000
        /// credited leaves 2,000,000 dust, which is 2 CC at 1,000,000 dust per CC.
        /// </summary>
        public long cc_daily_cap_dust;

        // Inventory persistence (dropped and purchased items that persist
        // across runs). Server stores as item_id: qty map; client mirrors
        // it in McLocalStore.GameInventory for offline-first reads.
        public InventoryEntry[] inventory;

        // Stat Gem. Free=unlimited, Destroyed=prompts, Purchase=MC.
        public int stat_gem_free_resets_remaining;
        public long stat_gem_next_cost_mc;

        // Per-stat progression layer. Resets to 0 on Stat Gem use.
        public long stat_xp_str;
        public long stat_xp_vit;
        public long stat_xp_spd;
        public long stat_xp_dex;
        public long stat_xp_int;
        public long stat_xp_per;
        public long stat_xp_def;
        public long stat_xp_eva;
        public long stat_xp_favor;
        // Derived. Local upgrade check uses this for the +1 tick / upgrade banner.
        public int stat_xp_level_str;
        public int stat_xp_level_vit;
        public int stat_xp_level_spd;
        public int stat_xp_level_dex;
        public int stat_xp_level_int;
        public int stat_xp_level_per;
        public int stat_xp_level_def;
        public int stat_xp_level_eva;
        public int stat_xp_level_favor;

        // Pet slot.
        // NULL or empty == slot is empty. No other resident today; future
        // pets fit hardware-agnostically by adding new string keys only.
        public string pet_slot_item;

        // Cosmetic skin ownership + equipped state.
        // Server stores skin ownership in player_inventory (item_type
        // 'skin_<id>') and player_cosmetics (equipped_skin column). Client
        // reads both fields to populate local skin ownership state and
        // restore the equipped skin on login.
        public string[] owned_skins;

        // Compatibility flag for pre-migration responses. New clients ignore
        // this once has_g_license / license_rank are present.
        public bool proving_quest_complete;

        // G License v1. Source of truth is authenticated get-progression.
        // Rank progression remains deferred; the literal value is 'G'.
        public bool has_g_license;
        public string license_rank;
    }

    [Serializable]
    public class InventoryEntry
    {
        public string item;   // one of the normalized inventory keys (e.g. health_potion, super_potion)
        public string tender; // 'MC' / 'CC' when sellable
        public int count;
    }

    [Serializable]
    public class RunHistoryRow
    {
        public string run_id;
        public int wave_reached;
        public int cores_claimed;
        public int cores_awarded;
        public int total_kills;
        public bool extracted;
        public string validation_status;
        public string rejection_reason;
        public string utc_end_time;
        public string utc_submit_time;
        // Client-side run timer, recorded at run_start, computed at run_end.
        // Server forwards into submit-extract's rawPayload so the value flows
        // through to runs.client_run_seconds on insert. Diagnostic only.
        public float client_run_seconds;
    }

    // One conversion event as returned by
    // get-run-history. Surfaced in the post-run summary so a player who
    // converted mid-session sees the converted MC/CC.
    [Serializable]
    public class ConversionRow
    {
        public string id;
        public long mc_amount;
        public float cc_amount;
        public int rate_used;
        public string status;
        public string tx_signature;
        public string utc_time;
    }

    [Serializable]
    public class RunHistoryResponse
    {
        public string wallet_address;
        public RunHistoryRow[] runs;
        public ConversionRow[] conversions;
    }

    [Serializable]
    public class PayoutRow
    {
        public string id;
        public string run_id;
        public int wave_reached;
        public float ccore_amount;
        public string status;
        public string security_mode;
        public string tx_signature;
        public string created_at;
        public string processed_at;
        public string failure_reason;
        public string explorer_url;
    }

    [Serializable]
    public class PayoutsResponse
    {
        public string wallet_address;
        public PayoutRow[] payouts;
    }

    [Serializable]
    public class SubmitExtractResult
    {
        // Validity result: "valid" or "invalid".
        public string status;
        public int cores_awarded;
        public float ccore_amount;
        public string reason_code;
        public string[] flags;
        public string run_id;

        // Payout fields — populated server-side for valid runs.
        public string security_mode;   // INTERNAL_ONLY | EXTERNAL_ONLY | HYBRID
        public string payout_status;   // submitted | confirmed | failed | skipped | null
        public string tx_signature;    // Solana tx (nullable if failed or skipped)
        public string explorer_url;    // pre-built Solana Explorer URL (nullable)
        public string payout_error;    // failure reason (nullable)

        // Visibility fields. Server returns these so
        // the End-Run Screen can show what was credited vs. held and so the
        // pill can be re-synced against the server's authoritative booked-for-
        // today total. Distinct from mc_pending_balance (withhold ledger,
        // released by login cron) — pending here is the on-vs-off-chain split.
        public long mc_direct;            // MC kinds paid on-chain
        public long mc_pending;           // MC accrued under pending_cc_adjust (off-chain)
        public long mc_penalty_kept;      // 10% of pending kept under penalty rule, NOT on-chain
        public long mc_to_treasury;       // undisbursed pending routed to treasury
        public long mc_total_kept;
        public long mc_pending_balance_after;  // running withhold ledger after this run
        public long daily_cap;            // per-player daily cap (config-driven)
        /// <summary>
        /// Example: with daily_cap 1,000,000 dust and vault_max_days 3, vault_cap is 3,000,000
        /// dust.
        /// </summary>
        public long vault_cap;            // vault cap = daily_cap × vault_max_days
        public long credited_today;       // post-update cc_credited_today_dust
    }

    // Response of POST /functions/v1/run-start.
    // run_id is server-minted; the seed is retained server-side (sha256 commitment
    // is logged but the plaintext value never leaves this response).
    // reason_code values: rate_limited | suspended | validation_enabled_unavailable |
    // concurrent_run | no_run_available | network_error (client-side synthetic).
    [Serializable]
    public class RunStartResult
    {
        public bool   ok;                 // true on success, false on soft failure
        public string run_id;             // server mints this (free-run path only)
        public string run_seed_hex;       // 32 lowercase hex chars (free-run path only)
        public string reason_code;        // populated on non-200 / validation_enabled mode
    }

    // Response of POST /functions/v1/convert-mc-to-cc.
    // The server is the gatekeeper: rate-gate check, NFT SFT verify, balance
    // check, MC tax deduct, CC transfer via ccore-payout.ts, ledger inserts —
    // all atomic per the transaction-safety rule. ok=false carries a
    // reason_code (mc_insufficient, nft_required, rate_cap_per_call,
    // daily_cap_reached, transfer_failed, ...) for the modal to branch on.
    [Serializable]
    public class ConvertMcResult
    {
        public bool   ok;
        public bool   idempotent;          // true iff the success row already existed
        public long   mc_debited;          // gross MC taken from balance
        public long   mc_tax;              // tax portion (kept on success per launch policy)
        /// <summary>
        /// Example: debiting 1,000 MC with a 100 MC tax converts 900 MC.
        /// </summary>
        public long   mc_to_convert;       // = mc_debited - mc_tax
        public float  cc_amount;           // CC actually transferred to wallet
        public string tx_signature;        // nullable when not ok
        public string explorer_url;        // nullable when not ok
        public string reason_code;         // populated on failure
        public long   new_mc_balance;      // post-convert MC balance after debit
        public long   cc_credited_today_dust;  // running CC credited today (dust)
        public long   cc_daily_cap_dust;       // per-player daily cap (dust). Authoritative.
        /// <summary>
        /// Example: a cap of 5,000,000 with 6,000,000 credited clamps to 0, not -1,000,000.
        /// </summary>
        public long   cc_remaining_today_dust; // = cap - credited_today clamped at 0. Convenience for the pill / modal.
    }

    // Response of POST /functions/v1/reset-stats.
    // Server performs an atomic Bible §2 redistribution: drains Σ all 10 stats
    // + unspent_points into a refund pool and redistributes preserving the
    // formula's remainder-first-wins rule. ok=false carries reason_code =
    // identical_layout when the redistribution lands on the same layout
    // (simulated below before any DB write).
    [Serializable]
    public class ResetStatsResult
    {
        public bool ok;
        public bool idempotent;            // true iff the reference_id was already processed
        public int  permanent_str;
        public int  permanent_vit;
        public int  permanent_spd;
        public int  permanent_dex;
        public int  permanent_int;
        public int  permanent_per;
        public int  permanent_def;
        public int  permanent_eva;
        public int  permanent_favor;
        public int  unspent_points;
        public long new_mc_balance;        // absolute running balance
        public string reset_at;            // for tab 8 Active Stat Gems card subtitle
        public int  reset_number;          // long-running total
        /// <summary>Free resets still available today after this call (server-computed).</summary>
        public int  free_resets_remaining;
        /// <summary>MC cost of the next reset if free pool is exhausted.</summary>
        public long next_cost_mc;
        /// <summary>Seconds until next free reset unlocks. Only set on 429 cooldown_active. 0 otherwise.</summary>
        public int retry_after_seconds;
        public string reason_code;         // populated on ok=false
    }

    // Response of POST /functions/v1/spend-stat-points.
    // ok=false carries reason_code = "insufficient_unspent" | "flagged_method_ignored" |
    //   "rate_limit_exceeded" (5+/sec burst — retry shortly) |
    //   "burst_rate_limit_per_second" (>5 POSTs/sec from same identity — cap formation snapshot, rate_limit_hits row) |
    //   "stats_corrupted" (game_config.permanent_stats_v1 missing / stats exceed ceiling).
    // Server enforces sum(stats) <= 3× credited_level per BibleMath.MaxStatsForLevel.
    [Serializable]
    public class SpendStatPointsResult
    {
        public bool ok;
        public SpendStatPointsStats permanent_stats;
        public string[] flags;
        public string error;
        public string reason_code;
    }

    [Serializable]
    public class SpendStatPointsStats
    {
        public int str;
        public int vit;
        public int spd;
        public int dex;
        /// <summary>
        /// The @ prefix lets the C# keyword int be used as a field name, so JsonUtility maps the
        /// JSON key "int" onto it.
        /// </summary>
        public int @int;
        public int per;
        public int def;
        public int eva;
        public int favor;
        public int unspent;
    }

    // Response of POST /functions/v1/spend-mc.
    // ok=false carries reason_code (insufficient_mc | unknown_item_type | ...).
    // The client mirrors server count instantly via McLocalStore.AddQty; this
    // doc is just the server's confirmation + new MC balance.
    [Serializable]
    public class SpendMcResult
    {
        public bool   ok;
        public string item_type;
        public long   mc_debited;
        public long   new_mc_balance;
        public string reason_code;
    }

    // Response of POST /functions/v1/spend-cc.
    // ok=false carries reason_code (insufficient_cc | item_not_unlocked |
    // item_not_sellable | transfer_failed | daily_spend_cap_reached | ...).
    // Mirrors SpendMcResult shape — the sell flow handles either tender via a
    // shared post-spend callback in WeaponShopModal.
    [Serializable]
    public class SpendCcResult
    {
        public bool   ok;
        public string item_type;
        public float  cc_debited;        // CC burned (positive)
        public string tx_signature;      // Solana signature (null when ok=false)
        public string explorer_url;      // pre-built Solana Explorer URL (null when ok=false)
        public string reason_code;
    }

    [Serializable]
    public class PurchaseSkinResult
    {
        public bool ok;
        public bool idempotent;
        public string skin_id;
        public float cc_debited;
        public string tx_signature;
        public string explorer_url;
        public string reason_code;
        /// <summary>True when the server returned 202 — tx exists in another row but is absent on this Solana cluster (e.g. devnet wiped). Nothing was debited; safe to retry.</summary>
        public bool pending_reconciliation;
    }

    /// <summary>
    /// Response of POST /functions/v1/sell-item.
    /// Single endpoint, dual tender:
    ///   - tender="MC": consume qty from local MC store + credit MC balance
    ///     (or pending if cap reached) + decrement qty in player_inventory.
    ///   - tender="CC": debit master via ccore-payout.ts (3 sig.land attempts),
    ///     transfer CC to wallet, decrement qty + credit cc_credited_today_dust.
    /// On CC tx failure, we return 502/422 + tx_signature (dropped
    /// pending recovery — failed tx means tokens already returned).
    /// ok=false carries reason_code (wiki_pristine | item_not_owned |
    /// item_not_sellable | daily_spend_cap_reached | daily_receive_cap_reached |
    /// transfer_failed | treasury_unconfigured | ...).
    /// </summary>
    [Serializable]
    public class SellItemResult
    {
        public bool   ok;
        public bool   idempotent;       // true iff a 'success' row already existed for reference_id
        public string reason_code;      // populated on ok=false

        // Common
        public string item_type;        // canonical item_type that was sold

        // MC outcome (tender='MC')
        public long   mc_credited;          // immediately added to balance
        public long   mc_pending_added;     // routed to mc_pending_adjustments (cap reached)
        public long   mc_forfeited;         // dropped entirely (both caps reached)
        public long   new_mc_balance;       // post-credit balance

        // CC outcome (tender='CC')
        public float  cc_credited;          // CC transferred to wallet (positive)
        public string tx_signature;         // Solana signature (null when ok=false or MC tender)
        public string explorer_url;         // pre-built Solana Explorer URL (null when ok=false or MC tender)
        public long   cc_credited_today_dust;
        public long   cc_daily_cap_dust;
        public long   cc_remaining_today_dust;
    }

    [Serializable]
    private class VersionRejectBody
    {
        public string error;
        public string reason_code;
        public string min_version;
        public string client_download_url;
    }

    [Serializable]
    public class QuestRow
    {
        public string quest_id;
        public string state;
        public int last_progress;
        public string taken_at;
    }

    [Serializable]
    public class ForfeitContractsResult
    {
        public bool ok;
        public int forfeited_count;
        public long total_forfeited_dust;
    }

    [Serializable]
    public class ContractTemplateRow
    {
        public string contract_key;
        public string display_name;
        public string subject_art_key;
        public int difficulty_lv;
        public string required_rank;
        public int required_count;
        public long payout_dust;
        public long accept_fee_dust;        // CC charged at accept (= accept_cost_pct% of required_count*sample_drop_chance*target_price, ceil'd)
        public float sample_drop_chance;    // fraction of boss tiers' ccore_drop_pct that drop this sample (0..1)
        public int weekly_cap;              // max accepts per ISO week (default 5)
        public bool is_locked;
        public bool is_active;
        public string lore_blurb;
        public string issued_by;             // ← surfaced on card for design review
    }

    [Serializable]
    public class PlayerContractRow
    {
        public long id;
        public string contract_key;
        public string state;
        public int required_count;
        public long payout_dust;
        public long reserved_gross_dust;
        public long reserved_tax_dust;
        public string accepted_on_utc_date;
        public string accepted_at;
        public string completed_at;
    }

    [Serializable]
    public class WeeklyAcceptRow
    {
        public string contract_key;  // ← which template this combined row is for
        public int accept_count;     // aggregated within current ISO week
    }

    [Serializable]
    public class GuildConfigSnapshot
    {
        public long daily_cap_cc;             // per-player daily cap (dust)
        public long cc_committed_today;       // per-player committed total today (dust)
        public int payout_tax_bps;
        public string utc_date;
        public string week_start_utc;         // ISO date string
        public long cc_daily_cap_per_player;
        public long cc_daily_cap_global;
        public int cc_vault_max_days;
        public int cc_overcap_efficiency_pct;
        public long cc_global_committed_today;
    }

    [Serializable]
    public class PlayerGuildState
    {
        public bool has_g_license;
        public string license_rank;
        public bool g_license_grant_paid;
        public bool proving_quest_reward_paid;
        public bool proving_quest_complete;
        public long cc_credited_today_dust;   // out-ante total for today (dust)
        public long cc_pending_balance_dust;  // legacy separate per-player balance; accrues under cc_daily_cap_exceeded (dust)
    }

    // Boss-Drop Reward (concept: CCBossDropReward.md). One per successful
    // boss tier kill in the player's recent run history. paid_at populated
    // only when the on-chain CC transfer landed; tx_signature carries the
    // explorer-locatable signature. Used by the contract modal to surface
    // the Boss-Drop Reward section without a separate query.
    [Serializable]
    public class BossKillRewardRow
    {
        public int wave;                      // tier wave (3, 6, 9, ...)
        public long ccore_amount_dust;        // CC paid (dust); 0 if reward skipped/failed
        public string status;                 // pending | paid | failed | unrewarded
        public string paid_at;                // ISO; null until tx lands
        public string tx_signature;           // populated post-landing; null until then
        public string run_id;                 // for dedup against the cashout-claim flow
    }

    // Completed-player_contract row, surfaced for the contract modal's
    // recent-completed panel. Falls out of the main player_contracts query
    // (state='completed', ORDER BY completed_at DESC, LIMIT 10) so it's
    // free vs. the prior shape. payout_outcome lets UI distinguish
    // 'paid' rows (which got cc_credited credit + actual on-chain CC) vs.
    // 'not_paid' rows (refunded, no on-chain credit).
    [Serializable]
    public class RecentCompletedContractRow
    {
        public long id;
        public string contract_key;
        public string state;
        public long payout_dust;
        public long reserved_tax_dust;
        public long accept_fee_paid_dust;
        public string payout_outcome;
        public string accepted_on_utc_date;
        public string accepted_at;
        public string completed_at;
        public string turned_in_at;
    }

    [Serializable]
    public class ListContractsResult
    {
        public bool ok;
        public ContractTemplateRow[] contracts;
        public PlayerContractRow[] player_contracts;
        public RecentCompletedContractRow[] recent_completed;
        public BossKillRewardRow[] boss_kill_rewards;       // empty unless show_extras=true
        public WeeklyAcceptRow[] weekly_accepts;
        public GuildConfigSnapshot guild_config;
        public PlayerGuildState player;
        public SampleInventoryRow[] sample_inventory;
        public StatGemState stat_gem;
        public ShopStateBlock shop_state;
        public string error;
    }

    [Serializable] public class StatGemState {
        public string last_reset_at;
        public int cooldown_seconds;
        public string server_now;
    }
    [Serializable] public class SampleInventoryRow {
        public string item_id;
        public int count;
    }
    [Serializable] public class ShopStateBlock {
        public ShopStockCounts stock;
        public string restock_at;
    }
    [Serializable] public class ShopStockCounts {
        public int health_potion;
        public int hi_potion;
        public int super_potion;
        public int mana_magnet;
        public int pure_water;
        public int pickaxe;
        public int orby;
    }

    [Serializable]
    public class AcceptContractResult
    {
        public bool ok;
        public string reason_code;
        public long contract_id;             // player_contracts.id created
        public long reserved_gross_dust;     // gross payout the accept posted to cc_pending_balance (dust)
        public long reserved_tax_dust;        // tax slice held (dust)
        public long accept_fee_dust;          // CC paid at accept = ceil(accept_cost_pct% * required_count * sample_drop_chance * target_price). 0 if on-chain transfer failed (transfer_failed / on_chain_pending).
        public long payout_dust;               // = reserved_gross_dust (mirror)
        public long new_balance_dust;          // post-accept CC balance (dust) — null if fee not transferred
        public string need_rank;
        public long balance_dust;              // current CC balance for caps-failure case
        public long committed_today;           // current committed total today (dust)
        public long daily_cap;                 // per-player daily cap (dust) — used by the credit-cap failure path
        public string tx_signature;            // populated on transfer_failed / on_chain_pending
        public string explorer_url;            // populated on transfer_failed / on_chain_pending
        public bool on_chain_pending;          // true = on-chain transfer failed after reconcile_queue retries; user re-clicks
        public bool reconciliation_queued;     // true = transfer landed, ledger writes failed (signature_unknown); refund DEFERRED to recover-pending-ccore-payouts
        public long refunded_dust;             // sum of booked rows currently undisbursed under this source (always 0 for now — refund fires only on caps-failure case)
        public string state;                    // booked | handed_in (auto-completed)
        public bool auto_completed;             // compat alias used by the client while handed_in is first rolled out
    }

    /// <summary>
    /// Response of POST /functions/v1/turn-in-contract.
    /// Trust-but-verify per concept §6: client submits a chain-verifiable score
    /// claim, server credits to cc_pending_balance + ledger + sample consumption
    /// + player_contracts state transition, falls back to pending on caps-fail,
    /// fires on-chain CC payout via ccore-payout.ts (try/catch — refund rows still
    /// commit even if the on-chain transfer fails). v3 returns (HTTP 200) for known
    /// caps-fail reasons too; the client reads `.ok` + `.reason_code`, not HTTP.
    /// </summary>
    [Serializable]
    public class TurnInContractV3Result
    {
        public bool ok;
        public string reason_code;          // shape-invalid | count-puzzle | difficulty-below-contract | source-mismatch | endpoint-tampered | contract-not-accepted | current-run-active | already-submitted | claim-freshness | continuity-mismatch | insufficient-samples | overcap-capable | credited
        public long contract_id;            // player_contracts.id processed (or NULL if rejected pre-match)
        public string contract_key;
        public long payout_dust;             // gross
        public long tax_dust;                // tax (kept + routed to treasury_sink)
        public string tx_signature;
        public string explorer_url;
        public bool on_chain_pending;        // true → user re-clicks; server fired but tx didn't land
        public bool reconciliation_queued;   // true → tx landed but ledger write errored; chain row is source of truth until backfill
        public string payout_outcome;        // paid | not_paid
        public long refund_dust;             // amount refunded (positive only on caps-fail)
        public long attempted_payout_dust;   // populated on caps-fail / pending paths
        public long cap_dust;                // populated on caps-fail / pending paths
        public long credited_today_dust;     // populated on caps-fail / pending paths
    }

    [Serializable]
    public class BossPaidOutcome
    {
        public int wave;                  // boss wave that paid
        /// <summary>
        /// Example: 2,500,000 dust is 2.5 CC.
        /// </summary>
        public long amount_dust;          // CC paid in dust units (1 dust = 1e-6 CC)
        public string tx_signature;       // populated only when a real CC transfer landed
    }

    [Serializable]
    public class BossSkippedOutcome
    {
        public int wave;
        public string reason_code;        // no_source_or_payout | already_paid | treasury_unconfigured | run_payout_not_confirmed
    }

    [Serializable]
    public class ClaimBossRewardsResult
    {
        public bool ok;
        public string reason_code;        // populated on hard-error paths (boss_rewards_not_carried_yet, run_in_progress, run_not_active_or_extracted, run_has_no_bosses, treasury_unconfigured, ...)
        public string error;              // human-readable error text when reason_code is carried
        public string run_id;             // echo
        public BossPaidOutcome[] paid;     // array per boss wave that paid
        public BossSkippedOutcome[] skipped; // array per wave skipped with reason
        public BossFailedOutcome[] failed; // array per wave where validation passed but on-chain transfer or ledger insert failed
        public BossSummary summary;       // populated on success path
    }

    /// <summary>Per-wave failure outcome — validation passed but on-chain transfer or ledger insert failed.</summary>
    [Serializable]
    public class BossFailedOutcome
    {
        public int wave;                  // boss wave that failed
        public string error;              // useful diagnostic str from the orchestrator (e.g. "ccore-payout: <reason_code>")
        public long payout_dust;          // reward amount that was about to be paid (consistent with paid[].amount_dust, useful to show "we tried to pay X")
    }

    [Serializable]
    public class BossSummary
    {
        public int paid_count;
        public int skipped_count;
        public int failed_count;
        public long total_paid_dust;
    }

    [Serializable]
    public class AbandonContractV3Result
    {
        public bool ok;
        public string reason_code;           // abandoned | already-abandoned | not-accepted | not-found
        public long contract_id;
        public string abandon_kind;          // gross_refund | fee_only_gross | forfeit_full
        public long refunded_dust;            // gross refunded (gross_refund / fee_only_gross); 0 on forfeit
        public long forfeited_dust;            // positive on forfeit_full; 0 on refund cases
    }

    /// <summary>G License v1 claim response.</summary>
    [Serializable]
    public class ClaimGLicenseResult
    {
        public bool ok;
        public string reason_code;      // success, already_claimed, wallet_required, etc.
        public long grant_dust;
        public bool g_license;
        public string license_rank;
        public string tx_signature;
        public string explorer_url;
        public bool on_chain_pending;
        public bool retry_safe;
    }

    // ── Client ──

    private const string ClientVersionHeader = "x-client-version";

    /// <summary>Set after wallet auth. Sent as Bearer token on all requests.</summary>
    private static string authToken;

    /// <summary>Set the auth JWT for authenticated edge function calls.</summary>
    public static void SetAuthToken(string token)
    {
        // This replaces any earlier token. Passing null signs the client out of authenticated
        // calls, and later calls fall back to the anon key.
        authToken = token;
    }

    /// <summary>True if an auth token is currently set (player authenticated).</summary>
    public static bool HasAuthToken => !string.IsNullOrEmpty(authToken);

    /// <summary>
    /// Raised when the server reports that this session was superseded by
    /// another device. The local auth token is cleared before the event fires.
    /// </summary>
    public static event Action OnSessionSuperseded;

    /// <summary>
    /// A null or empty body can never be a takeover response.
    /// </summary>
    private static bool IsSessionSupersededResponse(string body) {
        if (string.IsNullOrEmpty(body)) return false;
        // This is an ordinal substring match against compact JSON. The server must write the pair
        // with no whitespace around the colon, or the takeover is read as a plain expired JWT and
        // a reauth follows.
        return body.IndexOf("\"reason_code\":\"session_superseded\"", StringComparison.Ordinal) >= 0;
    }

    /// <summary>Returns true if the caller may continue with reauth (not superseded).</summary>
    private static bool Handle401IfSuperseded(EdgeFunctionResponse result) {
        // Any 401 that is not a takeover returns true, so the caller goes on to its
        // reauth-and-retry path.
        if (result.statusCode != 401) return true;
        if (!IsSessionSupersededResponse(result.body)) return true;
        // The token is cleared before subscribers run, so a handler that checks HasAuthToken
        // already sees the signed-out state.
        authToken = null;
        // Subscriber exceptions are swallowed so the calling request can still return null
        // cleanly.
        try { OnSessionSuperseded?.Invoke(); } catch (Exception) { }
        return false;
    }

    /// <summary>
    /// Upsert player record on login. Fire-and-forget.
    /// </summary>
    public static async Task<bool> UpsertPlayerAsync(string walletAddress)
    {
        if (!SupabaseConfig.IsConfigured) return false;
        if (string.IsNullOrEmpty(walletAddress)) return false;
        // Without a JWT the row write is skipped entirely. The comment below shows the anon key
        // cannot satisfy the row policy.
        if (string.IsNullOrEmpty(authToken)) return false; // No JWT = not authenticated; skip

        string url = SupabaseConfig.SUPABASE_URL + "/rest/v1/players";
        string now = TimeUtil.NowIsoUtc();

        string body =
            "{\"wallet_address\":\"" + EscapeJson(walletAddress) + "\"," +
            "\"last_login\":\"" + now + "\"}";

        byte[] bodyBytes = Encoding.UTF8.GetBytes(body);

        using UnityWebRequest req = new UnityWebRequest(url, "POST");
        req.uploadHandler = new UploadHandlerRaw(bodyBytes);
        req.downloadHandler = new DownloadHandlerBuffer();
        req.SetRequestHeader("Content-Type", "application/json");
        req.SetRequestHeader("apikey", SupabaseConfig.SUPABASE_ANON_KEY);
        req.SetRequestHeader(ClientVersionHeader, Application.version ?? "0.0.0");
        // Must use JWT, not anon key, to satisfy RLS policy (author = wallet_address)
        req.SetRequestHeader("Authorization", "Bearer " + authToken);
        // merge-duplicates turns the insert into an upsert keyed on the conflicting row.
        // return=minimal means the 2xx reply has no body, so only the status is checked.
        req.SetRequestHeader("Prefer", "resolution=merge-duplicates,return=minimal");

        try
        {
            // Activity Network Indicator: signal main thread that this request
            // is in-flight BEFORE the await so the indicator goes lime during
            // the actual network roundtrip. Pulse again on completion to drive success/failure color.
            NetworkIndicator.PulseUpload();
            UnityWebRequestAsyncOperation op = req.SendWebRequest();
            var tcs = new TaskCompletionSource<bool>();
            op.completed += _ => tcs.TrySetResult(true);
            await tcs.Task;
            NetworkIndicator.PulseDownload();
            // responseCode == 0 with a non-Success result means DNS/no-network — mark offline.
            NetworkIndicator.SetOffline(req.responseCode == 0);
            // Both conditions are needed. Result.Success alone would still accept a reply the
            // server rejected at the HTTP level, and the status range alone would not catch
            // transport-level failures.
            if (req.result == UnityWebRequest.Result.Success && req.responseCode >= 200 && req.responseCode < 300)
            {
                return true;
            }
            return false;
        }
        catch (Exception)
        {
            // A thrown exception is treated as no network, the same as responseCode 0.
            NetworkIndicator.SetOffline(true);
            return false;
        }
    }

    /// <summary>
    /// Authenticate wallet ownership by verifying an ed25519 signature.
    /// Returns a JWT token if valid, null on failure.
    /// </summary>
    public static async Task<AuthVerifyResponse> AuthVerifyAsync(string walletAddress, string signatureBase64, string message)
    {
        var payload = new AuthVerifyRequest { wallet = walletAddress, signature = signatureBase64, message = message };
        string payloadJson = JsonUtility.ToJson(payload);

        // useAuth is false because this call is what produces the JWT. The anon key is sent as the
        // bearer instead.
        string responseBody = await CallEdgeFunctionAsync("auth-verify", payloadJson, useAuth: false);
        if (string.IsNullOrEmpty(responseBody))
            return null;

        AuthVerifyResponse response;
        try
        {
            response = JsonUtility.FromJson<AuthVerifyResponse>(responseBody);
        }
        catch (Exception)
        {
            return null;
        }

        // A parsed reply with no token counts as failure, so the caller never stores an empty JWT.
        if (response == null || string.IsNullOrEmpty(response.token))
            return null;

        return response;
    }

    /// <summary>
    /// Get progression from Supabase. Requires auth token (JWT).
    /// The edge function resolves wallet from JWT context (app.wallet).
    /// Returns null if not configured, no token, or request failed.
    /// </summary>
    public static async Task<ProgressionResult> GetProgressionAsync()
    {
        var result = await CallEdgeFunctionDetailedAsync("get-progression", "{}");

        // A plain 401 is treated as an expired JWT. The wallet is re-signed and the same request
        // is sent exactly once more.
        if (result.statusCode == 401)
        {
            // Session superseded — never re-authenticate; the takeover device owns the account.
            if (!Handle401IfSuperseded(result)) return null;
            // JWT expired — re-authenticate via wallet and retry once
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("get-progression", "{}");
            }
        }

        // After a reauth that failed or was skipped, result still holds the 401, and this returns
        // null.
        if (result.statusCode != 200 || string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            ProgressionResult progression = JsonUtility.FromJson<ProgressionResult>(result.body);
            // An empty wallet_address is treated as a malformed reply. JsonUtility fills missing
            // fields with defaults instead of failing, so this field is the check that a real row
            // came back.
            if (progression == null || string.IsNullOrEmpty(progression.wallet_address))
                return null;
            return progression;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Fetch the runtime tunable map.
    /// Returns null on any error; the caller should fall back to
    /// GameConfigStore.SeedDefaults() so a network blip can't strand the client
    /// without a vocabulary. Empty body or shape mismatch also returns null.
    /// </summary>
    public static async Task<System.Collections.Generic.Dictionary<string, string>> GetGameConfigAsync()
    {
        // useAuth=false: matches the Edge Function's `verifyJWT: false` posture.
        var result = await CallEdgeFunctionDetailedAsync("game-config", "{}", useAuth: false);
        // Any non-200 or empty body returns null, which is the signal for the caller to fall back
        // to defaults.
        if (result.statusCode != 200 || string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            // The edge function nests our key/value pairs under a `values` object,
            // matching the local on-disk shape so Unity's JsonUtility can round-trip it.
            // Reaching for the inner object via naive string parsing avoids needing
            // a Dictionary<string,string>-shaped Wrapper class to feed JsonUtility.
            var values = new System.Collections.Generic.Dictionary<string, string>();
            // "values" is located by plain text search, so its first occurrence anywhere in the
            // body wins.
            int valuesIdx = result.body.IndexOf("\"values\"");
            // When there is no "values" key, the result is an empty map, not null. A 200 with an
            // unexpected shape then yields zero overrides rather than the null that triggers the
            // caller's fallback.
            if (valuesIdx < 0) return values;
            int open = result.body.IndexOf('{', valuesIdx);
            int close = FindMatchingBrace(result.body, open);
            // close is -1 when no brace follows or the braces never balance. The check close <=
            // open covers both cases.
            if (open < 0 || close <= open) return values;
            // Only the text between the braces is kept. For {"values":{"a":"1"}} inner is "a":"1".
            string inner = result.body.Substring(open + 1, close - open - 1);
            // Quoted-key + quoted-string pairs only — values are always strings
            // in our schema, so we can defer JSON parsing of the value itself.
            var pairPattern = new System.Text.RegularExpressions.Regex("\"([^\"\\\\]+)\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            foreach (System.Text.RegularExpressions.Match match in pairPattern.Matches(inner))
            {
                string key = match.Groups[1].Value;
                // Only \" and \\ are turned back into characters. Any other escape such as \n
                // stays as two literal characters. Example: a raw value of a\"b becomes a"b.
                string value = match.Groups[2].Value.Replace("\\\"", "\"").Replace("\\\\", "\\");
                // On a duplicate key the last pair seen wins.
                values[key] = value;
            }
            return values;
        }
        catch (Exception)
        {
            // Null here, too, sends the caller to its defaults. This differs from the empty map
            // returned when "values" is absent.
            return null;
        }
    }

    /// <summary>
    /// This returns the index of the '}' that closes the '{' at openIdx, or -1 if openIdx is not a
    /// '{' or the text ends before depth returns to zero.
    /// </summary>
    private static int FindMatchingBrace(string s, int openIdx)
    {
        if (openIdx < 0 || openIdx >= s.Length || s[openIdx] != '{') return -1;
        int depth = 0;
        bool inString = false;
        // The scan starts on the opening brace itself, so depth becomes 1 on the first step and a
        // match needs depth to fall back to 0.
        for (int i = openIdx; i < s.Length; i++)
        {
            char c = s[i];
            // Inside a string literal, braces are ignored. The character after a backslash is
            // skipped, so \" does not end the string. For {"a":"}"} the match is the final brace,
            // not the quoted one.
            if (inString)
            {
                if (c == '\\' && i + 1 < s.Length) { i++; continue; }
                if (c == '"') inString = false;
                continue;
            }
            if (c == '"') inString = true;
            else if (c == '{') depth++;
            else if (c == '}') { depth--; if (depth == 0) return i; }
        }
        return -1;
    }

    /// <summary>
    /// Fetch the player's run history and conversion events.
    /// Returns null on transport failure; the caller should treat null as "show
    /// the empty state with offline copy."
    /// </summary>
    public static async Task<RunHistoryResponse> GetRunHistoryAsync()
    {
        var result = await CallEdgeFunctionDetailedAsync("get-run-history", "{}");
        if (result.statusCode == 401)
        {
            // Session superseded — never re-authenticate; the takeover device owns the account.
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("get-run-history", "{}");
            }
        }
        if (result.statusCode != 200 || string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            var history = JsonUtility.FromJson<RunHistoryResponse>(result.body);
            if (history == null) return null;
            // Missing arrays become empty arrays so callers can loop without null checks.
            // JsonUtility leaves an absent array field null.
            if (history.runs == null) history.runs = Array.Empty<RunHistoryRow>();
            if (history.conversions == null) history.conversions = Array.Empty<ConversionRow>();
            return history;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Fetch payout status history for the authenticated player.
    /// Returns null on transport failure or non-200 so the caller can
    /// show an empty state / offline message.
    /// </summary>
    public static async Task<PayoutsResponse> GetPayoutsAsync()
    {
        var result = await CallEdgeFunctionDetailedAsync("get-payouts", "{}");
        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("get-payouts", "{}");
            }
        }

        if (result.statusCode != 200 || string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            var payouts = JsonUtility.FromJson<PayoutsResponse>(result.body);
            if (payouts == null) return null;
            // Same as run history: an absent payouts array becomes empty, so "no payouts" and
            // "field missing" look alike to the UI.
            if (payouts.payouts == null) payouts.payouts = Array.Empty<PayoutRow>();
            return payouts;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Register a run with the server via the run-start edge function.
    /// Returns null on an empty run id, transport failure, non-200 or
    /// malformed body.
    /// </summary>
    public static async Task<RunStartResult> RunStartAsync(string runId)
    {
        // An empty id returns null without contacting the server.
        if (string.IsNullOrEmpty(runId)) return null;
        string json = "{\"run_id\":\"" + runId + "\"}";
        var result = await CallEdgeFunctionDetailedAsync("run-start", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("run-start", json);
            }
        }

        // Unlike the spend and convert calls, a non-200 here is not parsed. A soft failure sent
        // with 4xx reaches the caller as null, with no reason_code.
        if (result.statusCode != 200 || string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            // JsonUtility returns defaults for missing fields, so callers must check ok rather
            // than rely on run_id being set.
            return JsonUtility.FromJson<RunStartResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Submit a run for validation and CC payout. Requires auth JWT.
    /// Server output contract:
    /// <c>{ status: "valid"|"invalid", cores_awarded: N, ccore_amount: N, reason_code: "..." }</c>.
    /// </summary>
    public static async Task<SubmitExtractResult> SubmitExtractAsync(string submitJson)
    {
        // submitJson is sent as is. The caller must supply valid JSON that matches the server
        // contract.
        var result = await CallEdgeFunctionDetailedAsync("submit-extract", submitJson);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("submit-extract", submitJson);
            }
        }

        // 422 is the server's HTTP signal for "valid: false" (run did not
        // validate — banned, run-code mismatch, soft-floor reject). The body
        // still carries the structured denial payload (status:"invalid",
        // reason_code, flags, ban line) that the End-Run Screen renders.
        // Treat it as a parseable response, not a network failure.
        if ((result.statusCode != 200 && result.statusCode != 422) || string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            SubmitExtractResult parsed = JsonUtility.FromJson<SubmitExtractResult>(result.body);
            // status field is REQUIRED for callers to make sense of the response.
            // Guard against silent-default-to-zero on malformed server output.
            if (string.IsNullOrEmpty(parsed?.status))
                return null;
            return parsed;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// POST to the convert-mc-to-cc edge function.
    /// The server is the gatekeeper: rate-gate check, NFT SFT verify, MC
    /// balance check, atomic tax deduct, CC transfer via ccore-payout.ts,
    /// and ledger inserts. reference_id is preserved on idempotent retry:
    /// a 'success' row with that ref already exists → server returns the
    /// prior tx_signature without calling ccore-payout.ts a second time.
    ///
    /// Returns null on transport / parse failure. ok=false on rate-gate
    /// rejection or transfer failure (per Magic_Cells.md launch policy,
    /// undisbursed pending CC stays on the player's account under a
    /// cc_credited_today_dust booking — refunds are forward-only).
    /// </summary>
    public static async Task<ConvertMcResult> ConvertMcToCcAsync(long mcAmount, string referenceId)
    {
        // mcAmount is a long, so it is written as a bare JSON number with no quotes.
        string json = "{\"mc_amount\":" + mcAmount + ",\"reference_id\":\"" + referenceId + "\"}";
        var result = await CallEdgeFunctionDetailedAsync("convert-mc-to-cc", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("convert-mc-to-cc", json);
            }
        }

        // The convert edge function may return 4xx with a structured ok=false
        // body for soft failures (rate_cap, nft_required, etc.). Do not bail on
        // non-200 — parse the body regardless and let the caller branch.
        if (string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            return JsonUtility.FromJson<ConvertMcResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// POST to the reset-stats edge function.
    /// Server performs atomic Bible §2 redistribution: drains Σ+unspent into
    /// a refund pool and redistributes preserving the formula's remainder-first-wins
    /// rule (matches the game client exactly). Runs identity-match simulation
    /// BEFORE any DB write — if the redistribution would land on the same layout
    /// the call aborts with reason_code = identical_layout.
    /// referenceId lets callers retry safely; null gets server-side idempotency off.
    ///
    /// Returns null on transport / parse failure. ok=false on identical-layout
    /// rejection or insert failure — caller branches on reason_code.
    /// </summary>
    public static async Task<ResetStatsResult> ResetStatsAsync(string referenceId = null)
    {
        // When no reference is given, an empty object is sent, so the server does no idempotency
        // check for this call.
        string json = string.IsNullOrEmpty(referenceId)
            ? "{}"
            : "{\"reference_id\":\"" + EscapeJson(referenceId) + "\"}";
        var result = await CallEdgeFunctionDetailedAsync("reset-stats", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("reset-stats", json);
            }
        }

        // The reset-stats edge function may return 4xx with a structured ok=false
        // body for soft failures (identical_layout, bucket_drained,
        // cooldown_active). Parse the body regardless and let the caller branch.
        if (string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            return JsonUtility.FromJson<ResetStatsResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// POST to the spend-stat-points edge function.
    /// Sends the requested permanent stat layout plus unspent points.
    /// Returns null on transport / parse failure — caller must treat null or
    /// ok=false as "do NOT touch the local model". ok=true contains the
    /// authoritative post-write permanent_stats + unspent_points.
    /// </summary>
    public static async Task<SpendStatPointsResult> SpendStatPointsAsync(
        int str, int vit, int spd, int dex, int intVal, int per,
        int def, int eva, int favor,
        int unspent, string referenceId)
    {
        string json =
            "{\"reference_id\":\"" + referenceId + "\","
          + "\"permanent_stats\":{"
          +   "\"str\":" + str + ","
          +   "\"vit\":" + vit + ","
          +   "\"spd\":" + spd + ","
          +   "\"dex\":" + dex + ","
          +   "\"int\":" + intVal + ","
          +   "\"per\":" + per + ","
          +   "\"def\":" + def + ","
          +   "\"eva\":" + eva + ","
          +   "\"favor\":" + favor + ","
          +   "\"unspent\":" + unspent
          + "}}";

        var result = await CallEdgeFunctionDetailedAsync("spend-stat-points", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("spend-stat-points", json);
            }
        }

        // As with the other spend calls, any status with a body is parsed. The caller must check
        // ok, and must not touch local stats on null or false.
        if (string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            return JsonUtility.FromJson<SpendStatPointsResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Spend-mc edge function. The server is authoritative: it atomically
    /// debits player_mc and returns the new balance. Client mirrors instantly,
    /// so failure here means the MC is lost from local but never granted in
    /// the store — the client should refund via McLocalStore.Refund(item, mc).
    /// reference_id lets us retry safely if needed; pass null for fire-and-forget.
    /// </summary>
    public static async Task<SpendMcResult> SpendMcAsync(string itemType, string referenceId = null)
    {
        // reference_id is left out of the JSON entirely when it is null or empty, rather than sent
        // as an empty string.
        string json = "{\"item_type\":\"" + EscapeJson(itemType) + "\"" +
                      (string.IsNullOrEmpty(referenceId) ? "" : ",\"reference_id\":\"" + EscapeJson(referenceId) + "\"") +
                      "}";
        var result = await CallEdgeFunctionDetailedAsync("spend-mc", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("spend-mc", json);
            }
        }

        if (string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            return JsonUtility.FromJson<SpendMcResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Spend-cc edge function. Sibling of SpendMcAsync. Server is authoritative:
    /// it debits the player's CC and returns tx_signature. Same call shape as
    /// SpendMcAsync — client grants locally, server confirms.
    /// </summary>
    public static async Task<SpendCcResult> SpendCcAsync(string itemType, string referenceId = null)
    {
        string json = "{\"item_type\":\"" + EscapeJson(itemType) + "\"" +
                      (string.IsNullOrEmpty(referenceId) ? "" : ",\"reference_id\":\"" + EscapeJson(referenceId) + "\"") +
                      "}";
        var result = await CallEdgeFunctionDetailedAsync("spend-cc", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("spend-cc", json);
            }
        }

        if (string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            return JsonUtility.FromJson<SpendCcResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Direct CC cosmetic purchase — server debits the user's CC wallet via the
    /// pool delegation, credits the treasury ATA, and grants ownership in
    /// player_inventory atomically. One client round trip replaces the
    /// cc_transfer + record_cosmetic_purchase pair.
    /// </summary>
    public static async Task<PurchaseSkinResult> PurchaseSkinAsync(string skinId, string referenceId)
    {
        // A purchase without a reference id is refused locally and returns null. The id is
        // required so a retried purchase can be matched to the first attempt.
        if (string.IsNullOrEmpty(referenceId))
            return null;
        string json =
            "{\"skin_id\":\"" + EscapeJson(skinId) + "\"," +
            "\"reference_id\":\"" + EscapeJson(referenceId) + "\"}";
        var result = await CallEdgeFunctionDetailedAsync("purchase-skin", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("purchase-skin", json);
            }
        }

        if (string.IsNullOrEmpty(result.body)) return null;

        try
        {
            return JsonUtility.FromJson<PurchaseSkinResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Sell an item. Single endpoint, dual tender:
    ///   tender = "MC" — consume qty from MC store, credit MC balance
    ///                    (or pending if cap), decrement inventory.
    ///   tender = "CC" — debit master via ccore-payout.ts, transfer CC to wallet,
    ///                    decrement inventory, credit cc_credited_today_dust.
    /// referenceId is required (dedup ledger key).
    /// ok=false carries reason_code (wiki_pristine, item_not_owned, ...).
    /// </summary>
    public static async Task<SellItemResult> SellItemAsync(string itemType, string tender, string referenceId)
    {
        // All three values go through EscapeJson, so each one must be non-null.
        string json = "{\"item_type\":\"" + EscapeJson(itemType) + "\"," +
                      "\"tender\":\"" + EscapeJson(tender) + "\"," +
                      "\"reference_id\":\"" + EscapeJson(referenceId) + "\"" +
                      "}";
        var result = await CallEdgeFunctionDetailedAsync("sell-item", json);

        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync("sell-item", json);
            }
        }

        if (string.IsNullOrEmpty(result.body))
            return null;

        try
        {
            return JsonUtility.FromJson<SellItemResult>(result.body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Detailed transport: returns HTTP status + body for callers that need to branch
    /// on 4xx (e.g. spend-mc INSUFFICIENT_MC). statusCode 0 means no server contact.
    /// </summary>
    public struct EdgeFunctionResponse
    {
        /// <summary>
        /// statusCode 0 means no HTTP reply. Any other value is the server's real status, whatever
        /// the body holds.
        /// </summary>
        public long statusCode;
        public string body;
    }

    public static async Task<EdgeFunctionResponse> CallEdgeFunctionDetailedAsync(string functionName, string jsonBody, bool useAuth = true)
    {
        if (!SupabaseConfig.IsConfigured)
            return new EdgeFunctionResponse { statusCode = 0, body = null };

        string url = SupabaseConfig.SUPABASE_URL + "/functions/v1/" + functionName;
        byte[] bodyBytes = Encoding.UTF8.GetBytes(jsonBody);

        using UnityWebRequest req = new UnityWebRequest(url, "POST");
        req.uploadHandler = new UploadHandlerRaw(bodyBytes);
        req.downloadHandler = new DownloadHandlerBuffer();
        // 15 s wall-clock cap — devnet RPC stalls were pinning Unity on the
        // global loading screen for ~30+ s with no recovery path.
        req.timeout = 15;
        req.SetRequestHeader("Content-Type", "application/json");
        req.SetRequestHeader("apikey", SupabaseConfig.SUPABASE_ANON_KEY);
        req.SetRequestHeader(ClientVersionHeader, Application.version ?? "0.0.0");
        // The JWT is attached only when asked for and when one exists. Otherwise the anon key
        // stands in as the bearer, so an authenticated function called before login gets 401
        // rather than a missing header.
        if (useAuth && !string.IsNullOrEmpty(authToken))
            req.SetRequestHeader("Authorization", "Bearer " + authToken);
        // Unauthenticated callers (or no JWT yet) fall back to the anon key.
        else
            req.SetRequestHeader("Authorization", "Bearer " + SupabaseConfig.SUPABASE_ANON_KEY);

        try
        {
            NetworkIndicator.PulseUpload();
            UnityWebRequestAsyncOperation op = req.SendWebRequest();
            var tcs = new TaskCompletionSource<bool>();
            // UnityWebRequest reports completion through a callback, not a Task, so a
            // TaskCompletionSource bridges the two. TrySetResult rather than SetResult means a
            // second completion signal cannot throw.
            op.completed += _ => tcs.TrySetResult(true);
            await tcs.Task;
            NetworkIndicator.PulseDownload();
            string body = req.downloadHandler?.text;
            // Every edge call refreshes the indicator. Status 0 means the server was never
            // reached, so any HTTP answer, even 4xx or 5xx, marks the client as online.
            NetworkIndicator.SetOffline(req.responseCode == 0);

            // On 426 the force-update gate fires as a side effect, but the response is still
            // returned unchanged. Each caller's own status handling then treats it as a failure.
            if (req.responseCode == 426)
            {
                string minVersion = null;
                string downloadUrl = null;
                try
                {
                    // A null body is parsed as "{}" so the parse cannot fail on it. Parse errors
                    // are swallowed so the gate still fires, with null version and link fields.
                    var rejectBody = JsonUtility.FromJson<VersionRejectBody>(body ?? "{}");
                    minVersion = rejectBody?.min_version;
                    downloadUrl = rejectBody?.client_download_url;
                }
                catch (Exception) { }
                // The gate is triggered on every 426, so concurrent calls may each trigger it.
                ClientVersionGate.TriggerForceUpdate(minVersion, downloadUrl);
            }

            // The body is returned for every status code. Callers that parse 4xx bodies with
            // ok=false rely on this.
            return new EdgeFunctionResponse { statusCode = req.responseCode, body = body };
        }
        catch (Exception)
        {
            NetworkIndicator.SetOffline(true);
            // A thrown exception is reported the same way as "not configured" and "no network":
            // status 0 with a null body. Callers cannot tell these apart.
            return new EdgeFunctionResponse { statusCode = 0, body = null };
        }
    }

    public static async Task<string> CallEdgeFunctionAsync(string functionName, string jsonBody, bool useAuth = true)
    {
        var result = await CallEdgeFunctionDetailedAsync(functionName, jsonBody, useAuth);
        // Only 2xx bodies reach the caller. A structured ok=false body sent with 4xx is lost here
        // and looks the same as a transport failure.
        return result.statusCode >= 200 && result.statusCode < 300 ? result.body : null;
    }

    /// <summary>
    /// Forfeit all active player contracts on page-exit (beforeunload).
    /// Best-effort — relies on browser allowing async fetch on beforeunload.
    /// </summary>
    public static async Task<ForfeitContractsResult> ForfeitActiveContractsAsync()
    {
        // This is sent with the JWT and one reauth retry. A null result covers no body, a
        // superseded session, or an unparseable reply.
        string body = await CallWithReauthAsync("forfeit-active-contracts", "{}");
        if (string.IsNullOrEmpty(body)) return null;
        try { return JsonUtility.FromJson<ForfeitContractsResult>(body); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// List contract book for the authenticated player.
    /// Server reads wallet from JWT (no body params beyond optional show_extras).
    /// Returns contracts + per-player state + global weekly-accept map.
    /// </summary>
    public static async Task<ListContractsResult> ListContractsAsync()
    {
        string body = await CallWithReauthAsync("list-contracts", "{}");

        // A reply with error set still parses. Callers must check ok and error, not only that the
        // result is non-null.
        if (string.IsNullOrEmpty(body)) return null;
        try { return JsonUtility.FromJson<ListContractsResult>(body); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Accept a takeable contract. Server charges the
    /// accept-fee (Concept §5.2.7, deduct-at-accept = positive validation
    /// signal), reserves the gross (atomic cc_credited_today_dust cap check
    /// across the two ledger writes), splits the tax portion (kept + routed
    /// to treasury_sink), and fires the on-chain transfer. contract_key is
    /// the template ID (listed via ListContractsAsync). On on-chain failure
    /// the accept-fee transfer may land but ledger writes are deferred —
    /// caller surfaces an error and the player re-clicks.
    /// </summary>
    public static async Task<AcceptContractResult> AcceptContractAsync(string contractKey)
    {
        string json = "{\"contract_key\":\"" + EscapeJson(contractKey) + "\"}";
        string body = await CallWithReauthAsync("accept-contract", json);
        if (string.IsNullOrEmpty(body)) return null;
        try { return JsonUtility.FromJson<AcceptContractResult>(body); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Turn-in a completed player_contract claim. Server
    /// posts cc_credited_today_dust + ccore_ledger + contract_samples consumption
    /// + state transition + fires the on-chain transfer. On caps-fail the
    /// booked amount folds into cc_pending_balance under the same source, and
    /// ledger rows are posted to keep the books balanced. Client submits a
    /// chain-verifiable score claim server validates; falls back to pending on
    /// caps-fail.
    /// </summary>
    public static async Task<TurnInContractV3Result> TurnInContractV3Async(long contractId)
    {
        string json =
            "{\"contract_id\":" + contractId.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
        string body = await CallWithReauthAsync("turn-in-contract", json);
        if (string.IsNullOrEmpty(body)) return null;
        try { return JsonUtility.FromJson<TurnInContractV3Result>(body); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Boss-Drop Reward (concept: CCBossDropReward.md). Server-side iterates
    /// every (run_id, wave) tier the client submitted, debits the Treasury
    /// for each, credits cc_credited_today_dust + cc_pending_balance according to
    /// daily-cap headroom, fires the on-chain transfer, and writes one
    /// ccore_ledger row per (run_id, wave) so a tier can never be paid
    /// twice. Idempotent: the dedup key lives in ledger.reference_id +
    /// ledger.source, so the same (run, wave) returns reward_already_paid
    /// without a second transfer.
    /// Failed validation (run extracted, heavy flag, weak per-wave
    /// threshold) returns the wave under skipped[] so the UI can show
    /// the actual reason rather than silently dropping it.
    /// </summary>
    public static async Task<ClaimBossRewardsResult> ClaimBossRewardsAsync(string runId, int[] waves)
    {
        // A missing run id or an empty wave list returns null without contacting the server.
        if (string.IsNullOrEmpty(runId) || waves == null || waves.Length == 0) return null;
        var sb = new System.Text.StringBuilder();
        sb.Append("{\"run_id\":\"");
        sb.Append(EscapeJson(runId));
        sb.Append("\",\"waves\":[");
        for (int i = 0; i < waves.Length; i++)
        {
            if (i > 0) sb.Append(',');
            // The waves are written as a JSON array of integers. For {3,6} the body is
            // {"run_id":"…","waves":[3,6]}.
            sb.Append(waves[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        sb.Append("]}");
        string body = await CallWithReauthAsync("claim-boss-rewards", sb.ToString());
        if (string.IsNullOrEmpty(body)) return null;
        try { return JsonUtility.FromJson<ClaimBossRewardsResult>(body); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Shared JWT-refresh + retry-once wrapper used by every pool-authenticated
    /// v3 call. Single retry after wallet auth covers stale-or-missing JWT.
    /// </summary>
    private static async Task<string> CallWithReauthAsync(string functionName, string jsonBody)
    {
        var result = await CallEdgeFunctionDetailedAsync(functionName, jsonBody, useAuth: true);
        // The retry is attempted once at most. If it fails again, its 401 body is passed on as is
        // and no further reauth is tried.
        if (result.statusCode == 401)
        {
            if (!Handle401IfSuperseded(result)) return null;
            if (WalletManager.Instance != null)
            {
                bool reauthed = await WalletManager.Instance.AuthenticateAsync();
                if (reauthed)
                    result = await CallEdgeFunctionDetailedAsync(functionName, jsonBody, useAuth: true);
            }
        }
        // This returns the body whatever the status code, so 4xx soft failures reach the caller's
        // parser. It returns null when the session was superseded, because the token was cleared
        // and no retry is made.
        return result.body;
    }

    public static async Task<AbandonContractV3Result> AbandonContractV3Async(long contractId)
    {
        string json =
            "{\"contract_id\":" + contractId.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
        string body = await CallWithReauthAsync("abandon-contract", json);
        if (string.IsNullOrEmpty(body)) return null;
        try { return JsonUtility.FromJson<AbandonContractV3Result>(body); }
        catch (Exception) { return null; }
    }

    /// <summary>G License v1 claim. Called after wallet connection for the
    /// explicit first-grant doorway.</summary>
    public static async Task<ClaimGLicenseResult> ClaimGLicenseAsync()
    {
        string body = await CallWithReauthAsync("claim-g-license", "{}");
        if (string.IsNullOrEmpty(body)) return null;
        try { return JsonUtility.FromJson<ClaimGLicenseResult>(body); }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// This is for values placed between quotes in hand-built JSON. Backslashes are doubled first,
    /// so the backslashes added for quotes and control characters are not doubled again. Example:
    /// a"b becomes a\"b.
    /// </summary>
    private static string EscapeJson(string s)
    {
        return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t");
    }

    /// <summary>
    /// Keys of 10 or more characters become first4…last4, so a 12-character ABCDEFGHIJKL becomes
    /// ABCD…IJKL. Shorter or null input comes back unchanged.
    /// </summary>
    private static string Shorten(string pubkey)
    {
        if (!string.IsNullOrEmpty(pubkey) && pubkey.Length >= 10)
            return pubkey.Substring(0, 4) + "…" + pubkey.Substring(pubkey.Length - 4);
        return pubkey;
    }
}
