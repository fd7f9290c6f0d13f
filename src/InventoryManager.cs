using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton inventory for equipment consumables: pot,quaff, pure water, hormone.
/// Persists globally across runs and upgrades. Separate from shop backpack (1 PU bag).
/// </summary>
public class InventoryManager : MonoBehaviour
{
    public static InventoryManager Instance { get; private set; }

    private PlayerHealth cachedPlayerHealth;

    /// <summary>
    /// In-run pickup overflow held until the player extracts. Accumulates until
    /// it is drained at extract or explicitly cleared.
    /// </summary>
    private readonly Dictionary<ShopItemType, int> pendingOverflow = new Dictionary<ShopItemType, int>();

    public System.Action OnPendingOverflowChanged;

    // Equipment: single-slot pet and bag types.
    private const string PET_KEY = "pet_slot_type";
    private const string BAG_KEY = "bag_slot_type";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            Load();
            // Reconcile after one frame so MetaProgression is available.
            StartCoroutine(DeferredReconcileBags());
            // Retire legacy quest sample counts once.
            if (!PlayerPrefs.HasKey("quest_pp_retired_v1"))
            {
                foreach (QuestSampleType sampleType in System.Enum.GetValues(typeof(QuestSampleType)))
                {
                    if (sampleType == QuestSampleType.Empty) continue;
                    string key = "quest_" + sampleType.ToString();
                    if (PlayerPrefs.HasKey(key)) PlayerPrefs.DeleteKey(key);
                }
                PlayerPrefs.SetInt("quest_pp_retired_v1", 1);
                PlayerPrefs.Save();
            }
        }
        else
        {
            // A second instance destroys itself so the singleton keeps the first one's
            // subscriptions and state.
            Destroy(gameObject);
        }
    }

    /// <summary>One-frame deferred reconcile so MetaProgression.Awake() runs first.
    /// Afterwards subscribes to MetaProgression.OnCreditedLevelChanged so a later
    /// creditedLevel change ratchets the bag tier immediately.</summary>
    private System.Collections.IEnumerator DeferredReconcileBags()
    {
        // Waiting one frame lets other Awake calls run first. Without the wait, MetaProgression
        // could be null and reconcile would assume level 0.
        yield return null;
        ReconcileBagsToProgression();
        if (MetaProgression.Instance != null)
        {
            MetaProgression.Instance.OnCreditedLevelChanged += OnCreditedLevelChanged;
        }
    }

    private void OnCreditedLevelChanged(int newLevel) => ReconcileBagsToProgression();

    private void OnDestroy()
    {
        if (MetaProgression.Instance != null)
        {
            MetaProgression.Instance.OnCreditedLevelChanged -= OnCreditedLevelChanged;
        }
        if (Instance == this) Instance = null;
    }

    // --- PENDING OVERFLOW (First extract stash) ---

    /// <summary>Count of items the player has picked up this run but not extracted yet.</summary>
    public int GetPendingOverflowCount(ShopItemType type)
    {
        if (type == ShopItemType.Empty) return 0;
        int count;
        return pendingOverflow.TryGetValue(type, out count) ? count : 0;
    }

    /// <summary>Snapshot of all pending overflow types (for UI).</summary>
    public Dictionary<ShopItemType, int> GetPendingOverflowSnapshot()
    {
        return new Dictionary<ShopItemType, int>(pendingOverflow);
    }

    /// <summary>Total pending overflow units across all types.</summary>
    public int GetPendingOverflowTotal()
    {
        int sum = 0;
        foreach (var kv in pendingOverflow) sum += kv.Value;
        return sum;
    }

    private void AddPendingOverflow(ShopItemType type, int amount)
    {
        if (type == ShopItemType.Empty || amount <= 0) return;
        int cur;
        pendingOverflow.TryGetValue(type, out cur);
        pendingOverflow[type] = cur + amount;
        OnPendingOverflowChanged?.Invoke();
    }

    /// <summary>Discard pending overflow without draining into inventory
    /// or awarding Core.</summary>
    public void ClearPendingOverflow()
    {
        if (pendingOverflow.Count == 0) return;
        pendingOverflow.Clear();
        OnPendingOverflowChanged?.Invoke();
    }

    /// <summary>Drain pending overflow into inventory (up to per-type cap; excess auto-sells for Core).
    /// Items that don't fit sell for Core at the item sell price.</summary>
    public void DrainOverflowAtExtract()
    {
        if (pendingOverflow.Count == 0) return;

        var cfg = GameBalanceConfig.Instance;
        // Without a balance config, each unsold unit is priced at 200.
        int itemSellPrice = cfg != null ? cfg.potionSellPrice : 200;
        int finalWave = WaveManager.Instance != null ? WaveManager.Instance.CurrentWave : 0;

        int soldCount = 0;
        int drainedCount = 0;
        // The keys are copied before the loop. The dictionary is only read inside it and is
        // emptied in one step afterwards.
        var keys = new List<ShopItemType>(pendingOverflow.Keys);
        foreach (var type in keys)
        {
            // Each unit goes in one at a time, so a partial fit is counted exactly. Example: 5
            // pending, 3 below the cap: 3 drained, 2 sold, and at a sell price of 200 that awards
            // 400 Core.
            int pending = pendingOverflow[type];
            int drained = 0;
            for (int i = 0; i < pending; i++)
            {
                // The loop stops at the first refusal, because once the per-type cap is reached
                // every later unit would be refused as well.
                if (AddToInventory(type, 1)) drained++;
                else break;
            }
            int sold = pending - drained;
            drainedCount += drained;
            soldCount += sold;
            if (sold > 0 && ResourceManager.Instance != null)
            {
                int core = sold * itemSellPrice;
                ResourceManager.Instance.AddCores(core);
                // Bucket extract overflow separately from in-battle token drops
                // in the run ledger.
                if (RunLedger.Instance != null)
                    RunLedger.Instance.LogTokenDrop(finalWave, core, "extract_overflow_sell");
            }
        }
        // This runs even when ResourceManager is missing. In that case the unsold units give no
        // Core and are still removed.
        pendingOverflow.Clear();
        OnPendingOverflowChanged?.Invoke();
    }

    public int GetInventoryCount(ShopItemType type)
    {
        if (type == ShopItemType.Empty) return 0;
        return PlayerPrefs.GetInt("inv_" + type.ToString(), 0);
    }

    /// <summary>Add to global inventory. Returns false if at per-type cap.</summary>
    public bool AddToInventory(ShopItemType type, int amount = 1)
    {
        if (type == ShopItemType.Empty || amount <= 0) return false;

        var config = GameBalanceConfig.Instance;
        // Without a balance config, the cap falls back to 99 per type.
        int cap = config != null ? config.inventoryMaxPerType : 99;

        string key = "inv_" + type.ToString();
        int current = PlayerPrefs.GetInt(key, 0);

        // Allow fine-grain accumulation up to cap
        if (current >= cap) return false;

        // The new count is clamped to the cap, so a partial add still returns true. Example: cap
        // 99, current 97, amount 5: stored as 99, and the extra 3 are lost with no report.
        int newCount = Mathf.Min(current + amount, cap);
        PlayerPrefs.SetInt(key, newCount);
        PlayerPrefs.Save();
        return true;
    }

    /// <summary>Remove from global inventory.</summary>
    public bool RemoveFromInventory(ShopItemType type, int amount = 1)
    {
        if (type == ShopItemType.Empty || amount <= 0) return false;

        string key = "inv_" + type.ToString();
        int current = PlayerPrefs.GetInt(key, 0);
        // Removal is all or nothing: if fewer than amount are held, nothing changes.
        if (current < amount) return false;

        PlayerPrefs.SetInt(key, current - amount);
        PlayerPrefs.Save();
        return true;
    }

    /// <summary>Total owned in inventory + all bag slots.</summary>
    public int GetTotalOwned(ShopItemType type)
    {
        if (type == ShopItemType.Empty) return 0;

        int invCount = GetInventoryCount(type);
        int slotCount = 0;

        // Only the active bag's slots are counted. Items cached in non-equipped bag tiers are not
        // part of this total.
        int maxSlots = GetMaxBagSlots();
        for (int i = 0; i < maxSlots; i++)
        {
            if (GetBagSlotType(i) == type) slotCount += GetBagSlotCount(i);
        }

        return invCount + slotCount;
    }

    public void SyncFromServer(Dictionary<ShopItemType, int> newCounts)
    {
        if (newCounts == null) return;
        // Every non-Empty type is written. Types missing from newCounts become 0, and negative
        // server counts are clamped to 0.
        foreach (ShopItemType type in System.Enum.GetValues(typeof(ShopItemType)))
        {
            if (type == ShopItemType.Empty) continue;
            string key = "inv_" + type.ToString();
            int count = 0;
            if (newCounts.TryGetValue(type, out int serverCount)) count = Mathf.Max(0, serverCount);
            PlayerPrefs.SetInt(key, count);
        }
        PlayerPrefs.Save();
    }

    public void SyncFromServerTender(SupabaseClient.InventoryEntry[] entries)
    {
        // Clear tender-tagged caches first so per-tender zero-fill reflects
        // server state (server elides zero-delta rows from the response).
        foreach (ShopItemType type in System.Enum.GetValues(typeof(ShopItemType)))
        {
            if (type == ShopItemType.Empty) continue;
            PlayerPrefs.SetInt("inv_mc_" + type.ToString(), 0);
            PlayerPrefs.SetInt("inv_cc_" + type.ToString(), 0);
        }
        if (entries != null)
        {
            foreach (var entry in entries)
            {
                if (entry == null || string.IsNullOrEmpty(entry.item)) continue;
                ShopItemType type = InventoryKeys.FromServerKey(entry.item);
                if (type == ShopItemType.Empty) continue;
                int count = Mathf.Max(0, entry.count);
                // Tenders other than "mc" and "cc" are ignored.
                if (entry.tender == "mc") PlayerPrefs.SetInt("inv_mc_" + type.ToString(), count);
                else if (entry.tender == "cc") PlayerPrefs.SetInt("inv_cc_" + type.ToString(), count);
            }
        }
        // Rebuild inventory totals as MC + CC.
        foreach (ShopItemType type in System.Enum.GetValues(typeof(ShopItemType)))
        {
            if (type == ShopItemType.Empty) continue;
            int mc = PlayerPrefs.GetInt("inv_mc_" + type.ToString(), 0);
            int cc = PlayerPrefs.GetInt("inv_cc_" + type.ToString(), 0);
            PlayerPrefs.SetInt("inv_" + type.ToString(), mc + cc);
        }
        PlayerPrefs.Save();
    }

    public int GetTenderCount(ShopItemType type, string tender)
    {
        if (type == ShopItemType.Empty) return 0;
        if (tender != "mc" && tender != "cc") return 0;
        return PlayerPrefs.GetInt("inv_" + tender + "_" + type.ToString(), 0);
    }

    public void AdjustTenderCount(ShopItemType type, string tender, int delta)
    {
        if (type == ShopItemType.Empty) return;
        if (tender != "mc" && tender != "cc") return;
        string key = "inv_" + tender + "_" + type.ToString();
        int current = PlayerPrefs.GetInt(key, 0);
        // The tender count is floored at 0. Example: current 2 and delta -5 store 0.
        int next = System.Math.Max(0, current + delta);
        PlayerPrefs.SetInt(key, next);
        // Maintain playerInventory totals as MC + CC for back-compat with existing
        // extraction overflow logic + Equipment screen display.
        int mc = PlayerPrefs.GetInt("inv_mc_" + type.ToString(), 0);
        int cc = PlayerPrefs.GetInt("inv_cc_" + type.ToString(), 0);
        PlayerPrefs.SetInt("inv_" + type.ToString(), mc + cc);
        PlayerPrefs.Save();
    }

    /// <summary>Snapshot of all owned from inventory + slots.</summary>
    public Dictionary<ShopItemType, int> GetOwnedSnapshot()
    {
        var snap = new Dictionary<ShopItemType, int>();
        foreach (ShopItemType type in System.Enum.GetValues(typeof(ShopItemType)))
        {
            if (type == ShopItemType.Empty) continue;
            int count = GetTotalOwned(type);
            if (count > 0) snap[type] = count;
        }
        return snap;
    }

    // --- QUEST SAMPLE INVENTORY ---
    // Separate PlayerPrefs pool for quest sample tokens.

    public int GetQuestSampleCount(QuestSampleType type)
    {
        if (type == QuestSampleType.Empty) return 0;
        return PlayerPrefs.GetInt("quest_" + type.ToString(), 0);
    }

    /// <summary>
    /// Award quest samples to the local quest pool. Returns the
    /// new absolute count so callers can render without a follow-up read.
    /// </summary>
    public int AddQuestSample(QuestSampleType type, int amount = 1)
    {
        // For ignored input, the current count is still returned so that callers keep the contract
        // of getting the absolute count.
        if (type == QuestSampleType.Empty || amount <= 0) return GetQuestSampleCount(type);
        string key = "quest_" + type.ToString();
        int current = PlayerPrefs.GetInt(key, 0);
        // The add saturates at int.MaxValue rather than wrapping negative.
        int next = amount > int.MaxValue - current ? int.MaxValue : current + amount;
        PlayerPrefs.SetInt(key, next);
        PlayerPrefs.Save();
        return next;
    }

    public bool RemoveQuestSample(QuestSampleType type, int amount = 1)
    {
        if (type == QuestSampleType.Empty || amount <= 0) return false;
        string key = "quest_" + type.ToString();
        int current = PlayerPrefs.GetInt(key, 0);
        if (current < amount) return false;
        PlayerPrefs.SetInt(key, current - amount);
        PlayerPrefs.Save();
        return true;
    }

    public Dictionary<QuestSampleType, int> GetQuestSampleSnapshot()
    {
        var snap = new Dictionary<QuestSampleType, int>();
        foreach (QuestSampleType type in System.Enum.GetValues(typeof(QuestSampleType)))
        {
            if (type == QuestSampleType.Empty) continue;
            int count = GetQuestSampleCount(type);
            if (count > 0) snap[type] = count;
        }
        return snap;
    }

    /// <summary>
    /// Sets the absolute local count for a quest sample type (negative counts
    /// are clamped to zero).
    /// </summary>
    public void SetQuestSampleAbsolute(QuestSampleType type, int count)
    {
        if (type == QuestSampleType.Empty) return;
        if (count < 0) count = 0;
        PlayerPrefs.SetInt("quest_" + type.ToString(), count);
        PlayerPrefs.Save();
    }

    // --- EQUIPMENT SLOTS (Leave Page) ---

    /// <summary>
    /// The Pet equipment slot. Empty when nothing is equipped.
    /// </summary>
    public ShopItemType GetPetSlot()
    {
        string saved = PlayerPrefs.GetString(PET_KEY, ShopItemType.Empty.ToString());
        return System.Enum.TryParse(saved, out ShopItemType t) ? t : ShopItemType.Empty;
    }

    public bool IsPetEquipped()
    {
        return GetPetSlot() != ShopItemType.Empty;
    }

    /// <summary>
    /// The Bag equipment slot. Returns StarterBag if nothing is saved.
    /// </summary>
    public ShopItemType GetBagSlot()
    {
        // If the key is absent or cannot be parsed, the bag slot reads as StarterBag, not Empty.
        // The bag-slot count therefore never drops below 1 through this path.
        string saved = PlayerPrefs.GetString(BAG_KEY, ShopItemType.StarterBag.ToString());
        return System.Enum.TryParse(saved, out ShopItemType t) ? t : ShopItemType.StarterBag;
    }

    public bool IsBag(ShopItemType type)
    {
        return type == ShopItemType.StarterBag ||
               type == ShopItemType.BagTier2 ||
               type == ShopItemType.BagTier3 ||
               type == ShopItemType.BagTier4;
    }

    /// <summary>Internal slot count for any bag type (1, 2, 3, or 4). 0 for non-bag.</summary>
    public int GetBagInternalSlots(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.StarterBag: return 1;
            case ShopItemType.BagTier2:   return 2;
            case ShopItemType.BagTier3:   return 3;
            case ShopItemType.BagTier4:   return 4;
            default: return 0;
        }
    }

    public int GetBagTier(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.StarterBag: return 1;
            case ShopItemType.BagTier2:   return 2;
            case ShopItemType.BagTier3:   return 3;
            case ShopItemType.BagTier4:   return 4;
            default: return 0;
        }
    }

    /// <summary>Highest bag tier reachable at the credited level.
    /// L0-19: StarterBag, L20-39: BagTier2, L40-59: BagTier3, L60+: BagTier4.</summary>
    public ShopItemType GetBagTierForLevel(int creditedLevel)
    {
        if (creditedLevel >= 60) return ShopItemType.BagTier4;
        if (creditedLevel >= 40) return ShopItemType.BagTier3;
        if (creditedLevel >= 20) return ShopItemType.BagTier2;
        return ShopItemType.StarterBag;
    }

    /// <summary>
    /// Returns true if type is a valid bag. If a different bag is already equipped,
    /// it returns to inventory first; equipping the bag you already own is a no-op success.
    /// Also clears the rebuild cache for the new bag's slots.
    /// </summary>
    public bool EquipBag(ShopItemType type)
    {
        if (!IsBag(type)) return false;
        if (GetBagSlot() == type) return true;
        // The new bag must already be in inventory. The bag it replaces goes back to inventory
        // only after this check passes.
        if (GetInventoryCount(type) < 1) return false;

        ShopItemType current = GetBagSlot();
        if (current != ShopItemType.Empty && current != type)
        {
            // Stash currently-active bag's slots into its tier cache before swapping.
            StashActiveSlotsInto(current);
            // If the outgoing bag's per-type cap is full, this add fails and that bag is not
            // returned.
            AddToInventory(current, 1);
        }

        // If this removal fails, the old bag has already been stashed and returned, and BAG_KEY
        // still names it.
        if (!RemoveFromInventory(type, 1)) return false;
        PlayerPrefs.SetString(BAG_KEY, type.ToString());
        // Restore the newly-active bag's slots from its tier cache (or seed empty).
        RestoreSlotsFrom(type);
        PlayerPrefs.Save();
        return true;
    }

    // --- Per-tier bag slot persistence ---
    // Storage shape: "bag_tN_slotI" / "bagCount_tN_slotI" keyed by tier. The flat
    // "bag_I" / "bagCount_I" keys remain as the active-slot cache; EquipBag
    // stash-on-swap and restore-on-equip keep both layers in sync.

    private static string TierKey(ShopItemType bagType, int slot) => $"bag_t{(int)bagType}_{slot}";
    private static string TierCountKey(ShopItemType bagType, int slot) => $"bagCount_t{(int)bagType}_{slot}";

    /// <summary>Read a tier's slot type from per-tier cache. Used by the in-run inventory
    /// panel's stored-items module to show items cached for non-equipped bags.</summary>
    public ShopItemType GetBagTierSlotType(ShopItemType bagType, int slot)
    {
        // The slot is bounded by the bag type's own slot count, not by the equipped bag. A non-bag
        // type has 0 slots, so every read is Empty.
        if (slot < 0 || slot >= GetBagInternalSlots(bagType)) return ShopItemType.Empty;
        string saved = PlayerPrefs.GetString(TierKey(bagType, slot), ShopItemType.Empty.ToString());
        return System.Enum.TryParse(saved, out ShopItemType t) ? t : ShopItemType.Empty;
    }

    public int GetBagTierSlotCount(ShopItemType bagType, int slot)
    {
        if (slot < 0 || slot >= GetBagInternalSlots(bagType)) return 0;
        return PlayerPrefs.GetInt(TierCountKey(bagType, slot), 0);
    }

    /// <summary>Write into a tier's cache slot. Use TakeFromStoredBagSlot / AddToStoredBag for
    /// validated transfers from inventory; this is the raw write path.</summary>
    public void SetBagTierSlot(ShopItemType bagType, int slot, ShopItemType type, int count)
    {
        if (slot < 0 || slot >= GetBagInternalSlots(bagType)) return;
        // A zero or negative count is stored as an empty slot, so a type can never sit alongside a
        // zero count.
        if (type == ShopItemType.Empty || count <= 0)
        {
            PlayerPrefs.SetString(TierKey(bagType, slot), ShopItemType.Empty.ToString());
            PlayerPrefs.SetInt(TierCountKey(bagType, slot), 0);
        }
        else
        {
            PlayerPrefs.SetString(TierKey(bagType, slot), type.ToString());
            PlayerPrefs.SetInt(TierCountKey(bagType, slot), count);
        }
        PlayerPrefs.Save();
    }

    /// <summary>Move one item from global inventory into the given tier's cache, merging
    /// onto the first matching slot or claiming the first empty slot. Refused if the
    /// tier is the currently-equipped bag (use in-run inventory instead).</summary>
    public bool AddToStoredBag(ShopItemType bagType, ShopItemType type)
    {
        if (!IsBag(bagType)) return false;
        // The equipped bag's contents live in the flat active keys, not its tier cache. Writing
        // the tier cache here would be overwritten at the next stash.
        if (GetBagSlot() == bagType) return false;  // active bag goes through in-run transfer
        if (GetInventoryCount(type) < 1) return false;

        int slots = GetBagInternalSlots(bagType);
        int maxStack = GetMaxStackPerSlot();

        // The first pass merges onto an existing stack. Only if no stack has room does the second
        // pass claim an empty slot.
        for (int i = 0; i < slots; i++)
        {
            ShopItemType cached = GetBagTierSlotType(bagType, i);
            int currCount = GetBagTierSlotCount(bagType, i);
            if (cached == type && currCount < maxStack)
            {
                if (!RemoveFromInventory(type, 1)) return false;
                SetBagTierSlot(bagType, i, type, currCount + 1);
                return true;
            }
        }

        for (int i = 0; i < slots; i++)
        {
            if (GetBagTierSlotType(bagType, i) == ShopItemType.Empty)
            {
                if (!RemoveFromInventory(type, 1)) return false;
                SetBagTierSlot(bagType, i, type, 1);
                return true;
            }
        }

        return false;
    }

    /// <summary>Take an item out of a non-active tier's cache back into global inventory.
    /// Returns count returned (0 if source empty or trying to take from the
    /// currently-active bag — use in-run UnequipFromBag for that).</summary>
    public int TakeFromStoredBagSlot(ShopItemType bagType, int slot)
    {
        if (!IsBag(bagType)) return 0;
        if (GetBagSlot() == bagType) return 0;
        ShopItemType type = GetBagTierSlotType(bagType, slot);
        int count = GetBagTierSlotCount(bagType, slot);
        if (type == ShopItemType.Empty || count <= 0) return 0;
        // The add stops at the per-type cap; what it leaves out stays in the slot, and only what
        // moved is returned.
        int before = GetInventoryCount(type);
        AddToInventory(type, count);
        int moved = GetInventoryCount(type) - before;
        SetBagTierSlot(bagType, slot, type, count - moved);
        return moved;
    }

    private void StashActiveSlotsInto(ShopItemType bagType)
    {
        // The loop runs for this bag's slot count. Active slots beyond it, for example the extras
        // filled in test mode, are neither stashed nor cleared.
        int slots = GetBagInternalSlots(bagType);
        for (int i = 0; i < slots; i++)
        {
            string activeTypeKey = $"bag_{i}";
            string activeCountKey = $"bagCount_{i}";
            string savedType = PlayerPrefs.GetString(activeTypeKey, ShopItemType.Empty.ToString());
            int count = PlayerPrefs.GetInt(activeCountKey, 0);
            PlayerPrefs.SetString(TierKey(bagType, i), savedType);
            PlayerPrefs.SetInt(TierCountKey(bagType, i), count);
            // Clear the active layer so the no-longer-active bag starts unseeded next time.
            PlayerPrefs.SetString(activeTypeKey, ShopItemType.Empty.ToString());
            PlayerPrefs.SetInt(activeCountKey, 0);
        }
    }

    /// <summary>Hydrates the active slots (bag_0..bag_(slots-1)) from the equipping
    /// bag's tier cache, then clears that tier cache. If the cache is empty, leaves
    /// the active slots empty.</summary>
    private void RestoreSlotsFrom(ShopItemType bagType)
    {
        int slots = GetBagInternalSlots(bagType);
        for (int i = 0; i < slots; i++)
        {
            ShopItemType type = GetBagTierSlotType(bagType, i);
            int count = GetBagTierSlotCount(bagType, i);
            PlayerPrefs.SetString($"bag_{i}", type == ShopItemType.Empty ? ShopItemType.Empty.ToString() : type.ToString());
            PlayerPrefs.SetInt($"bagCount_{i}", count);
            // The tier cache is emptied after copying, so each item exists in only one layer: the
            // active slots or the tier cache.
            PlayerPrefs.SetString(TierKey(bagType, i), ShopItemType.Empty.ToString());
            PlayerPrefs.SetInt(TierCountKey(bagType, i), 0);
        }
    }

    /// <summary>Bag-ratchet reconcile. Called after startup and on creditedLevel
    /// change. Side effects, in order:
    /// 1. For each bag tier reachable at the current creditedLevel, if the
    ///    player owns 0 of it AND it isn't currently equipped, add 1 to
    ///    inventory.
    /// 2. If a HIGHER tier than the currently-equipped bag is owned,
    ///    auto-equip the highest such tier.
    /// Idempotent. Safe on null/empty save state.</summary>
    public void ReconcileBagsToProgression()
    {
        // With no MetaProgression, level 0 is assumed, which only guarantees StarterBag.
        int credited = MetaProgression.Instance != null ? MetaProgression.Instance.creditedLevel : 0;
        var maxAllowed = GetBagTierForLevel(credited);
        int maxAllowedTier = GetBagTier(maxAllowed);

        // Step 1: cache eligible tiers (additive only, NEVER auto-removes).
        var allTiers = new[] {
            ShopItemType.StarterBag,
            ShopItemType.BagTier2,
            ShopItemType.BagTier3,
            ShopItemType.BagTier4,
        };
        var activeBag = GetBagSlot();
        foreach (var tier in allTiers)
        {
            // allTiers is in ascending tier order, so break is correct once one tier is above the
            // limit.
            if (GetBagTier(tier) > maxAllowedTier) break;
            int owned = GetInventoryCount(tier);
            bool isActive = activeBag == tier;
            // Only tiers held at zero and not equipped are granted, so repeated calls do not stack
            // extra bags.
            if (owned == 0 && !isActive) AddToInventory(tier, 1);
        }

        // Step 2: ratchet — if a higher tier is unequipped and owned, equip it.
        int activeTier = GetBagTier(activeBag);
        // The search runs from the top tier down, so the highest owned tier above the active one
        // wins.
        for (int ti = allTiers.Length - 1; ti >= 0; ti--)
        {
            var tier = allTiers[ti];
            if (GetBagTier(tier) <= activeTier) break;
            if (GetInventoryCount(tier) > 0)
            {
                EquipBag(tier);
                return;
            }
        }
    }

    /// <summary>
    /// Equips any non-empty owned item into the Pet slot. A different Pet
    /// gets returned to global inventory first.
    /// </summary>
    public bool EquipPet(ShopItemType type)
    {
        if (type == ShopItemType.Empty) return false;
        if (GetInventoryCount(type) < 1) return false;

        // The old pet is returned before the new one is taken. If the new pet's removal then
        // fails, the pet slot is left empty.
        if (IsPetEquipped()) UnequipPet();

        if (!RemoveFromInventory(type, 1)) return false;
        PlayerPrefs.SetString(PET_KEY, type.ToString());
        PlayerPrefs.Save();
        return true;
    }

    public bool UnequipPet()
    {
        ShopItemType current = GetPetSlot();
        if (current == ShopItemType.Empty) return false;
        AddToInventory(current, 1);
        PlayerPrefs.SetString(PET_KEY, ShopItemType.Empty.ToString());
        PlayerPrefs.Save();
        return true;
    }

    /// <summary>
    /// Mirror the server's equipped pet into local prefs without touching
    /// inventory counts.
    /// </summary>
    public void SetPetSlotFromServer(ShopItemType type)
    {
        PlayerPrefs.SetString(PET_KEY, type == ShopItemType.Empty ? ShopItemType.Empty.ToString() : type.ToString());
        PlayerPrefs.Save();
    }

    // --- BAG (Leave Page) ---

    public ShopItemType GetBagSlotType(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= GetMaxBagSlots()) return ShopItemType.Empty;
        string saved = PlayerPrefs.GetString("bag_" + slotIndex, ShopItemType.Empty.ToString());
        return System.Enum.TryParse(saved, out ShopItemType t) ? t : ShopItemType.Empty;
    }

    public int GetBagSlotCount(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= GetMaxBagSlots()) return 0;
        if (GetBagSlotType(slotIndex) == ShopItemType.Empty) return 0;
        return PlayerPrefs.GetInt("bagCount_" + slotIndex, 0);
    }

    public int GetMaxBagSlots()
    {
        var cfg = GameBalanceConfig.Instance;
        // Test mode forces 4 slots and a stack of 4 regardless of the equipped bag or progression.
        if (cfg != null && cfg.bagSlotTestMode) return 4;
        ShopItemType bag = GetBagSlot();
        int tierSlots = GetBagInternalSlots(bag);
        // A non-bag value in BAG_KEY still gives one slot.
        return tierSlots > 0 ? tierSlots : 1;
    }

    public int GetMaxStackPerSlot()
    {
        var cfg = GameBalanceConfig.Instance;
        if (cfg != null && cfg.bagSlotTestMode) return 4;
        if (MetaProgression.Instance != null) return MetaProgression.Instance.GetConsumableMaxStack();
        // Without MetaProgression, each slot holds a single item.
        return 1;
    }

    /// <summary>Fill all bag slots to max for drain / UI testing. Max count scales with bag type.</summary>
    public void FillBagsForTesting()
    {
        int maxSlots = GetMaxBagSlots();
        int maxStack = GetMaxStackPerSlot();
        for (int i = 0; i < maxSlots; i++)
        {
            PlayerPrefs.SetString("bag_" + i, ShopItemType.HealthPotion.ToString());
            PlayerPrefs.SetInt("bagCount_" + i, maxStack);
        }
        PlayerPrefs.Save();
    }

    public bool EquipToBag(int slotIndex, ShopItemType type, int count)
    {
        if (type == ShopItemType.Empty || count <= 0) return false;
        if (slotIndex < 0 || slotIndex >= GetMaxBagSlots()) return false;

        int maxStack = GetMaxStackPerSlot();

        ShopItemType currentInSlot = GetBagSlotType(slotIndex);
        if (currentInSlot != ShopItemType.Empty && currentInSlot != type)
            return false;

        int currentCount = (currentInSlot == type) ? GetBagSlotCount(slotIndex) : 0;
        // The stack cap limits how many are moved. Example: stack 4 with 3 in the slot and 5
        // requested moves 1.
        int toAdd = Mathf.Min(count, maxStack - currentCount);
        if (toAdd <= 0) return false;
        if (GetInventoryCount(type) < toAdd) return false;

        RemoveFromInventory(type, toAdd);

        PlayerPrefs.SetString("bag_" + slotIndex, type.ToString());
        PlayerPrefs.SetInt("bagCount_" + slotIndex, currentCount + toAdd);
        PlayerPrefs.Save();
        SFXManager.Instance?.Play(SFXType.Equip, 0.5f);
        return true;
    }

    public bool UnequipFromBag(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= GetMaxBagSlots()) return false;
        ShopItemType type = GetBagSlotType(slotIndex);
        int count = GetBagSlotCount(slotIndex);
        if (type == ShopItemType.Empty || count <= 0) return false;
        // The add stops at the per-type cap; what it leaves out stays in the slot.
        int before = GetInventoryCount(type);
        if (!AddToInventory(type, count)) return false;
        int left = count - (GetInventoryCount(type) - before);
        if (left <= 0) ClearBagSlot(slotIndex);
        else
        {
            PlayerPrefs.SetInt("bagCount_" + slotIndex, left);
            PlayerPrefs.Save();
        }
        SFXManager.Instance?.Play(SFXType.Equip, 0.45f);
        return true;
    }

    public bool UseBagItem(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= GetMaxBagSlots()) return false;
        ShopItemType type = GetBagSlotType(slotIndex);
        int count = GetBagSlotCount(slotIndex);
        if (type == ShopItemType.Empty || count <= 0) return false;

        // The item is consumed only when its effect applied. A missing player or tree, or an
        // unhandled type, leaves the slot unchanged.
        if (!ApplyItemEffect(type)) return false;
        SFXManager.Instance?.Play(SFXType.UseItem, 0.6f);
        count--;
        if (count <= 0) ClearBagSlot(slotIndex);
        else
        {
            PlayerPrefs.SetInt("bagCount_" + slotIndex, count);
            PlayerPrefs.Save();
        }
        return true;
    }

    private bool ApplyItemEffect(ShopItemType type)
    {
        var config = GameBalanceConfig.Instance;

        switch (type)
        {
            case ShopItemType.HealthPotion:
                PlayerHealth playerHealth = GetPlayerHealth();
                if (playerHealth == null) return false;
                float healAmt = config != null ? config.potionHealAmount : 50f;
                playerHealth.Heal(healAmt);
                return true;

            case ShopItemType.PureWater:
                if (TreeHealth.Instance == null) return false;
                if (!TreeHealth.Instance.CanAcceptHealing()) return false;
                // Pure water heals the tree by a fixed 200, not a configured value.
                TreeHealth.Instance.Heal(200f);
                return true;

            default:
                return false;
        }
    }

    private PlayerHealth GetPlayerHealth()
    {
        if (cachedPlayerHealth == null)
        {
            // Use the local player's PlayerHealth.
            cachedPlayerHealth = PlayerHealth.Local;
        }
        return cachedPlayerHealth;
    }

    /// <summary>
    /// Pickup resolution with fallback:
    /// 1. Stack into any same-type bag slot with room → AddedToBag
    /// 2. Else fill any empty bag slot → AddedToBag
    /// 3. Else hold in pendingOverflow → AutoSold (drained or sold at extract)
    /// </summary>
    public PickupResult TryPickupItem(ShopItemType type)
    {
        if (type == ShopItemType.Empty) return PickupResult.Failed;

        int maxStack = GetMaxStackPerSlot();
        int maxSlots = GetMaxBagSlots();

        // Both passes scan from the last slot down, so pickups fill high-index slots first.
        for (int i = maxSlots - 1; i >= 0; i--)
        {
            if (GetBagSlotType(i) == type && GetBagSlotCount(i) < maxStack)
            {
                PlayerPrefs.SetInt("bagCount_" + i, GetBagSlotCount(i) + 1);
                PlayerPrefs.Save();
                return PickupResult.AddedToBag;
            }
        }

        for (int i = maxSlots - 1; i >= 0; i--)
        {
            if (GetBagSlotType(i) == ShopItemType.Empty)
            {
                PlayerPrefs.SetString("bag_" + i, type.ToString());
                PlayerPrefs.SetInt("bagCount_" + i, 1);
                PlayerPrefs.Save();
                return PickupResult.AddedToBag;
            }
        }

        // Return AutoSold only as the pickup status. The unit is held, and at extract it is
        // drained into inventory or sold.
        AddPendingOverflow(type, 1);
        return PickupResult.AutoSold;
    }

    public void ClearAllBagSlots()
    {
        int maxSlots = GetMaxBagSlots();
        for (int i = 0; i < maxSlots; i++) ClearBagSlot(i);
    }

    /// <summary>
    /// This is unbounded by design so that it can also clear slots outside the current bag size.
    /// </summary>
    private void ClearBagSlot(int slotIndex)
    {
        PlayerPrefs.SetString("bag_" + slotIndex, ShopItemType.Empty.ToString());
        PlayerPrefs.SetInt("bagCount_" + slotIndex, 0);
        PlayerPrefs.Save();
    }

    // --- Backwards compatibility (AddItem) ---

    public void AddItem(ShopItemType type)
    {
        AddToInventory(type, 1);
    }

    public int GetCount(ShopItemType type)
    {
        return GetTotalOwned(type);
    }

    public bool UseItem(ShopItemType type)
    {
        if (type == ShopItemType.Empty) return false;
        // StatGem is refused here even when owned.
        if (type == ShopItemType.StatGem) return false; // Legacy Item, manual use disabled
        return RemoveFromInventory(type, 1);
    }

    public void Save()
    {
        PlayerPrefs.Save();
    }

    public void Load()
    {
        // This only reads slots, so it has no effect on stored state.
        int maxSlots = GetMaxBagSlots();

        for (int i = 0; i < maxSlots; i++)
        {
            ShopItemType type = GetBagSlotType(i);
            int count = GetBagSlotCount(i);
        }
    }
}
