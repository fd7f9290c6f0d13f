// Part of the stand-in for the game's server: the per-wallet state and the server's own data (prices, contracts).
using System;
using System.Collections.Generic;

namespace GameServer
{
    /// <summary>
    /// Everything the server knows about one wallet. Every wallet starts with nothing; the
    /// endpoints change it, and a test may read or set any public field directly (only while no
    /// request is in flight). CC amounts are in dust: 1,000,000 dust = 1 CC.
    /// </summary>
    public sealed class PlayerState
    {
        public PlayerState(string wallet)
        {
            Wallet = wallet;
        }

        public readonly string Wallet;

        // MC, whole units. Earned from submitted runs and MC sells; spent in the shop; converted to CC.
        public long McBalance;
        public long McEarned;
        public long McSpent;
        public long McConverted;
        public long CoresEarned;

        // CC paid to the wallet and taken back from it, in dust. The wallet's token balance is the difference.
        public long CcPaidDust;
        public long CcTakenDust;
        public long CcBalanceDust => CcPaidDust - CcTakenDust;

        // Account level credited from submitted runs; it earns a stat point every 3 levels.
        public int CreditedLevel;
        public int HighestCheckpointWave;

        // Permanent stats and the points not yet allocated.
        public int Str, Vit, Spd, Dex, Int, Per, Def, Eva, Favor;
        public int UnspentPoints;
        public DateTime LastStatResetUtc = DateTime.MinValue;
        public int StatResetCount;

        // Shop items owned, by item key ("health_potion", ...), per tender the item was paid with.
        public readonly Dictionary<string, int> McItems = new Dictionary<string, int>(StringComparer.Ordinal);
        public readonly Dictionary<string, int> CcItems = new Dictionary<string, int>(StringComparer.Ordinal);
        public string PetSlotItem;
        public readonly List<string> OwnedSkins = new List<string>();

        // Guild: licence, rank, quest samples carried out of runs ("slime_sample", ...).
        public bool ProvingQuestComplete;
        public bool HasGLicense;
        public bool GLicenseGrantPaid;
        public string LicenseRank;
        public readonly Dictionary<string, int> Samples = new Dictionary<string, int>(StringComparer.Ordinal);

        // Shop stock left today, by item key; refilled when the UTC date changes.
        public readonly Dictionary<string, int> ShopStock = new Dictionary<string, int>(StringComparer.Ordinal);
        public string ShopStockDate;

        // Credits booked on the current UTC day (display only; no cap is enforced).
        public string TodayUtc;
        public long McCreditedToday;
        public long CcCreditedTodayDust;

        // The wallet's token account for the CC mint, made on first use.
        public string TokenAccount;

        public readonly Dictionary<string, StartedRun> StartedRuns = new Dictionary<string, StartedRun>(StringComparer.Ordinal);
        public readonly List<RunRow> Runs = new List<RunRow>();
        public readonly List<ConversionRow> Conversions = new List<ConversionRow>();
        public readonly List<ContractRow> Contracts = new List<ContractRow>();
        public readonly List<BossRewardRow> BossRewards = new List<BossRewardRow>();
        public readonly List<AcceptEntry> AcceptLog = new List<AcceptEntry>();

        // Successful replies by "function:reference_id", replayed for a repeated reference_id.
        internal readonly Dictionary<string, string> Replies = new Dictionary<string, string>(StringComparer.Ordinal);

        public int ItemCount(string item)
        {
            McItems.TryGetValue(item, out int mc);
            CcItems.TryGetValue(item, out int cc);
            return mc + cc;
        }

        public int SampleCount(string sampleId)
        {
            return Samples.TryGetValue(sampleId, out int n) ? n : 0;
        }

        public void PayCc(long dust)
        {
            CcPaidDust += dust;
            CcCreditedTodayDust += dust;
        }

        public void CreditMc(long mc)
        {
            McBalance += mc;
            McEarned += mc;
            McCreditedToday += mc;
        }

        // Starts a new UTC day: resets the daily counters and refills the shop stock.
        internal void RollDay(DateTime now)
        {
            string today = now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            if (TodayUtc != today)
            {
                TodayUtc = today;
                McCreditedToday = 0;
                CcCreditedTodayDust = 0;
            }
            if (ShopStockDate != today)
            {
                ShopStockDate = today;
                foreach (var kv in Catalogue.ShopStockPerDay) ShopStock[kv.Key] = kv.Value;
            }
        }
    }

    /// <summary>A run this server started (run-start), submitted or not.</summary>
    public sealed class StartedRun
    {
        public string RunId;
        public string SeedHex;
        public DateTime StartedAt;
        public bool Submitted;
    }

    public sealed class AcceptEntry
    {
        public string ContractKey;
        public DateTime At;
    }

    // The rows below are written to the client as they are, so their fields carry the wire names.

    public sealed class RunRow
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
        public float client_run_seconds;
    }

    public sealed class ConversionRow
    {
        public string id;
        public long mc_amount;
        public float cc_amount;
        public int rate_used;
        public string status;
        public string tx_signature;
        public string utc_time;
    }

    /// <summary>A contract the player accepted; state is booked, completed or abandoned.</summary>
    public sealed class ContractRow
    {
        public long id;
        public string contract_key;
        public string state;
        public int required_count;
        public long payout_dust;
        public long reserved_gross_dust;
        public long reserved_tax_dust;
        public long accept_fee_paid_dust;
        public string payout_outcome;
        public string accepted_on_utc_date;
        public string accepted_at;
        public string completed_at;
        public string turned_in_at;
    }

    public sealed class BossRewardRow
    {
        public int wave;
        public long ccore_amount_dust;
        public string status;
        public string paid_at;
        public string tx_signature;
        public string run_id;
    }

    /// <summary>A contract on the guild board. sample_item_id names the sample to hand in.</summary>
    public sealed class ContractTemplate
    {
        public string contract_key;
        public string display_name;
        public string subject_art_key;
        public string sample_item_id;
        public int difficulty_lv;
        public string required_rank;
        public int required_count;
        public long payout_dust;
        public long accept_fee_dust;
        public float sample_drop_chance;
        public int weekly_cap;
        public bool is_locked;
        public bool is_active;
        public string lore_blurb;
        public string issued_by;
    }

    /// <summary>The server's own numbers. Prices mirror the client's shop and store.</summary>
    public static class Catalogue
    {
        public const long DustPerCc = 1_000_000;

        // Guild bank: MC converts in batches of 1,250; 20% of the MC is kept as tax; 1,000 MC of the rest make 1 CC.
        public const long ConvertBatchMc = 1250;
        public const int ConvertTaxPct = 20;
        public const int McPerCc = 1000;
        public const int CcDiscountPct = 20;

        // Shop CC price per MC of list price: (1 / 1000) * (1 - 20%) = 0.0008 CC = 800 dust.
        public const long CcDustPerMcPrice = DustPerCc / McPerCc * (100 - CcDiscountPct) / 100;

        // Selling one item gives 200 MC (the client's sell row price), or its CC equivalent.
        public const long SellPriceMc = 200;
        public const long SellPriceDust = SellPriceMc * CcDustPerMcPrice;

        public static readonly Dictionary<string, long> ShopPricesMc = new Dictionary<string, long>(StringComparer.Ordinal)
        {
            { "health_potion", 500 },
            { "hi_potion", 1500 },
            { "super_potion", 5000 },
            { "mana_magnet", 5000 },
            { "pure_water", 8000 },
            { "pickaxe", 1000 },
            { "orby", 6_250_000 },
        };

        public static readonly Dictionary<string, int> ShopStockPerDay = new Dictionary<string, int>(StringComparer.Ordinal)
        {
            { "health_potion", 2 },
            { "hi_potion", 5 },
            { "super_potion", 5 },
            { "mana_magnet", 3 },
            { "pure_water", 2 },
            { "pickaxe", 3 },
            { "orby", 1 },
        };

        // Most a wallet may own of an item (the pet slot counts); items not listed have no cap.
        public static readonly Dictionary<string, int> ItemCaps = new Dictionary<string, int>(StringComparer.Ordinal)
        {
            { "orby", 1 },
        };

        // Items the shop buys back.
        public static readonly HashSet<string> Sellable = new HashSet<string>(StringComparer.Ordinal)
        {
            "health_potion", "hi_potion", "super_potion", "mana_magnet", "pure_water", "pickaxe", "orby",
        };

        public static readonly Dictionary<string, long> SkinPricesDust = new Dictionary<string, long>(StringComparer.Ordinal)
        {
            { "ybot", 100 * DustPerCc },
        };

        public static readonly string[] SampleIds =
        {
            "slime_sample", "splitter_sample", "sporekin_sample", "boss_slime_sample", "dragon_scale",
        };

        // Guild ranks, lowest first.
        public static readonly string[] Ranks = { "G", "F", "E", "D", "C", "B", "A", "S" };

        public const int MaxActiveContracts = 5;
        public const int ContractWeeklyCap = 5;

        public static readonly ContractTemplate[] Contracts =
        {
            Contract("g_slime_samples", "Slime samples", "slime_sample", 1, "G", 5, 2 * DustPerCc, 200_000, 0.30f),
            Contract("g_splitter_samples", "Splitter samples", "splitter_sample", 2, "G", 5, 3 * DustPerCc, 300_000, 0.20f),
            Contract("g_sporekin_caps", "Sporekin samples", "sporekin_sample", 3, "G", 3, 4 * DustPerCc, 400_000, 0.15f),
            Contract("f_boss_slime_samples", "Boss slime samples", "boss_slime_sample", 4, "F", 2, 8 * DustPerCc, 800_000, 0.50f),
            Contract("e_dragon_scale", "Dragon scale", "dragon_scale", 5, "E", 1, 15 * DustPerCc, 1_500_000, 0.05f),
        };

        // Boss rewards: a boss wave is every 5th wave; each pays 0.1 CC per wave number (wave 10 pays 1 CC).
        public const int BossWaveEvery = 5;
        public const long BossRewardDustPerWave = 100_000;

        public const long GLicenseGrantDust = 1 * DustPerCc;

        // A run that ends without an extract keeps this share of its cores (the client's deathCoreCreditPercent).
        public const double DeathCreditPercent = 0.5;

        // Stat points per new level: an extract's and a death's share (the client's extractPointPercent, deathPointPercent).
        public const float ExtractPointPercent = 1f;
        public const float DeathPointPercent = 0.2f;

        // The stat gem reset is free, with a cooldown.
        public const int StatGemCooldownSeconds = 300;
        public const int StatGemFreeResets = 100;

        public const int TokenLifetimeSeconds = 3600;
        public const int ChallengeMaxSkewSeconds = 300;

        // The SPL mint whose balance the client reads (WalletManager).
        public const string CcMint = "BKA9fTnMf62XwPzQV6W7rwD5pyxCjDRvV2wzQLJ99SWg";
        public const int CcDecimals = 6;

        // game-config values: the keys the client reads (RemoteStrings).
        public static readonly Dictionary<string, string> GameConfig = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "core_to_ccore_rate", "1000" },
            { "cc_discount_vs_mc_pct", "20" },
        };

        public static ContractTemplate FindContract(string key)
        {
            foreach (var c in Contracts) if (c.contract_key == key) return c;
            return null;
        }

        public static int RankIndex(string rank)
        {
            return rank == null ? -1 : Array.IndexOf(Ranks, rank);
        }

        private static ContractTemplate Contract(string key, string name, string sample, int level, string rank, int count,
            long payoutDust, long feeDust, float dropChance)
        {
            return new ContractTemplate
            {
                contract_key = key,
                display_name = name,
                subject_art_key = sample,
                sample_item_id = sample,
                difficulty_lv = level,
                required_rank = rank,
                required_count = count,
                payout_dust = payoutDust,
                accept_fee_dust = feeDust,
                sample_drop_chance = dropChance,
                weekly_cap = ContractWeeklyCap,
                is_locked = false,
                is_active = true,
                lore_blurb = "",
                issued_by = "Guildmaster",
            };
        }
    }
}
