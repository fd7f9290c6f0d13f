/*
 * Runs the main menu shop's purchases and holds the shop-related UI state and tables. TryBuyItem
 * checks an item against local rules: index, stock, Stat Gem cooldown, owned cap and MC balance.
 * It then asks SupabaseClient to spend MC or CC under a fresh idempotency key, and only after the
 * server reports success does it add the item to the inventory and call FinalizeShopPurchase.
 * OnPipiPurchaseClicked follows the same server-first pattern for a CC-paid skin. Each purchase
 * path sets its own in-flight flag before awaiting and clears it in a finally block, so a second
 * tap during a pending request is ignored. The rest of the file holds the item catalog, the
 * how-to-play tab text, colour constants and fixed-size arrays of UI references.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Solana.Unity.SDK;
using Solana.Unity.Wallet;

public partial class MainMenuUI : MonoBehaviour
{
    private static readonly Color UNLOCKS_BG_COLOR     = new Color(0.08f, 0.10f, 0.14f, 0.92f);
    private static readonly Color UNLOCKS_LIT_COLOR    = new Color(0.20f, 0.55f, 0.30f, 0.95f);
    private static readonly Color UNLOCKS_LOCKED_COLOR = new Color(0.18f, 0.18f, 0.22f, 0.85f);
    private static readonly Color UNLOCKS_BORDER_GOLD  = new Color(1.00f, 0.85f, 0.35f, 0.95f);
    private static readonly Color UNLOCKS_BORDER_DIM   = new Color(0.40f, 0.45f, 0.55f, 0.85f);

    /// <summary>
    /// Converts an MC price to a CC price when the catalog is built, e.g. 500 MC * 0.0008 = 0.4 CC.
    /// shopInventory is an instance initializer, so each ccPrice keeps the value this field had
    /// when the menu object was created.
    /// </summary>
    static float CC_PER_MC = 0.0008f;

    private ShopItemType storedBagPopupTier = ShopItemType.Empty;

    /// <summary>
    /// Both maps share the same int key, so a cell image and its label are looked up together.
    /// </summary>
    private readonly Dictionary<int, Image> unlocksBossCells = new Dictionary<int, Image>();
    private readonly Dictionary<int, Text>  unlocksBossLabels = new Dictionary<int, Text>();

    private List<Button> guildButtons = new List<Button>();
    private List<Button> guildHistoryButtons = new List<Button>();
    private List<Button> guildBankButtons = new List<Button>();
    private List<Button> guildQuestsButtons = new List<Button>();
    private List<GameObject> guildPayoutRowObjects = new List<GameObject>();
    private float statGemHoldStart = -1f;
    private float statGemActivationStart = -1f;

    [Header("Character Preview Camera")]
    private Vector3 previewCamOffset = new Vector3(0f, 0f, -2.4f);
    private Vector3 previewCamRotation = Vector3.zero;

    /// <summary>
    /// Eight parallel per-stat slots: the same index picks a stat's name, level, bar background,
    /// fill, pending fill and +/- buttons. statBarColors below also has eight entries, one per
    /// slot.
    /// </summary>
    private UnityEngine.UI.Text[]  charStatNameTexts = new UnityEngine.UI.Text[8];
    private UnityEngine.UI.Text[]  charStatLevelTexts = new UnityEngine.UI.Text[8];
    private UnityEngine.UI.Image[] charStatBarBgs = new UnityEngine.UI.Image[8];
    private UnityEngine.UI.Image[] charStatBarFills = new UnityEngine.UI.Image[8];
    private UnityEngine.UI.Image[] charStatPendingFills = new UnityEngine.UI.Image[8];
    private UnityEngine.UI.Button[] charStatPlusButtons = new UnityEngine.UI.Button[8];
    private UnityEngine.UI.Button[] charStatMinusButtons = new UnityEngine.UI.Button[8];

    private List<Button> inventoryButtons = new List<Button>();
    private List<Button> checkpointButtons = new List<Button>();
    private float warningShowTime = -999f;
    private List<Button> bossPromptButtons = new List<Button>();
    /// <summary>
    /// Nine card slots, one per shopInventory entry including the trailing Empty one. A card's
    /// index here is the index passed to TryBuyItem and GetEffectivePrice.
    /// </summary>
    private Button[] itemBuyButtons = new Button[9];
    private Button[] itemBuyCcButtons = new Button[9];
    private Text[] itemNameTexts = new Text[9];
    private Text[] itemPriceTexts = new Text[9];
    private Text[] itemPriceCcTexts = new Text[9];
    private Text[] itemDescTexts = new Text[9];
    private Image[] itemIconBackgrounds = new Image[9];
    private Outline[] itemCardOutlines = new Outline[9];

    /// <summary>
    /// Catalog order defines the card index. A maxStock of -1 skips the stock check, because
    /// TryBuyItem tests stock only when maxStock &gt; 0. The Stat Gem has price 0 because it never
    /// reaches a spend call, and the Empty entry is rejected by TryBuyItem before anything else.
    /// </summary>
    private ShopItem[] shopInventory = new ShopItem[]
    {
        new ShopItem { name = "Health Potion", description = "Restores 50 HP during a run.", price = 500, ccPrice = 500f * CC_PER_MC, maxOwned = -1, type = ShopItemType.HealthPotion, maxStock = 2 },
        new ShopItem { name = "Hi-Potion", description = "Restores 100 HP during a run.", price = 1500, ccPrice = 1500f * CC_PER_MC, maxOwned = -1, type = ShopItemType.HiPotion, maxStock = 5 },
        new ShopItem { name = "Super Potion", description = "Fully restores HP during a run.", price = 5000, ccPrice = 5000f * CC_PER_MC, maxOwned = -1, type = ShopItemType.SuperPotion, maxStock = 5 },
        new ShopItem { name = "Stat Gem", description = "Resets all spent stat points. 5 min cooldown.", price = 0, ccPrice = 0f, maxOwned = -1, type = ShopItemType.StatGem, maxStock = -1 },
        new ShopItem { name = "Mana Magnet", description = "Pulls all XP and Cores from the entire map instantly.", price = 5000, ccPrice = 5000f * CC_PER_MC, maxOwned = -1, type = ShopItemType.ManasMagnet, maxStock = 3 },
        new ShopItem { name = "Pure Water", description = "Restores 200 HP to the Great Tree.", price = 8000, ccPrice = 8000f * CC_PER_MC, maxOwned = -1, type = ShopItemType.PureWater, maxStock = 2 },
        new ShopItem { name = "Pickaxe", description = "Break open Mana Nodes to collect elemental stones.", price = 1000, ccPrice = 1000f * CC_PER_MC, maxOwned = -1, type = ShopItemType.Pickaxe, maxStock = 3 },
        new ShopItem { name = "Orby", description = "A loyal pet that fights for you. Scales with STR. VERY RARE.", price = 6_250_000, ccPrice = 6_250_000f * CC_PER_MC, maxOwned = 1, type = ShopItemType.Orby, maxStock = 1 },
        new ShopItem { name = "", description = "", price = 0, ccPrice = 0f, maxOwned = 0, type = ShopItemType.Empty, maxStock = 0 },
    };

    /// <summary>
    /// Buys the card at index with MC by default, or with CC when useCc is true. Any failed local
    /// check returns silently or plays an error sound, and nothing is charged or added until the
    /// server confirms the spend.
    /// </summary>
    private async void TryBuyItem(int index, bool useCc = false)
    {
        if (index < 0 || index >= shopInventory.Length) return;
        // The flag is set further down before the first await, so a repeated click while a
        // purchase is pending returns here.
        if (shopPurchaseInProgress) return;

        ShopItem item = shopInventory[index];
        if (item.type == ShopItemType.Empty) return;
        if (MetaProgression.Instance == null) return;

        // The effective price drives the local MC balance check and FinalizeShopPurchase. The CC
        // path uses the catalog ccPrice instead.
        int effectivePrice = GetEffectivePrice(index);

        // Stock comes from QuestSystem when it exists, with the catalog maxStock as fallback. For
        // example, a Health Potion with no QuestSystem gets 2, so this check passes.
        if (item.maxStock > 0)
        {
            string skinInvKey = MapShopItemToServerKey(item.type);
            int skinStock = QuestSystem.Instance != null
                ? QuestSystem.Instance.GetShopStockOrFallback(skinInvKey, item.maxStock)
                : item.maxStock;
            if (skinStock <= 0)
                return;
        }

        // The Stat Gem is never bought through the server. It opens its overlay unless the
        // cooldown is still running.
        if (item.type == ShopItemType.StatGem)
        {
            if (GetStatGemCooldownRemaining() > 0f)
                return;
            OpenStatGemOverlay();
            return;
        }

        // Enforces the per-item owned cap from remote config key "item_max_count_" + server key,
        // which defaults to 1. An Orby equipped in the pet slot counts as owned: 0 in the bag plus
        // 1 equipped reaches a cap of 1 and blocks the purchase.
        if (item.type != ShopItemType.StatGem && InventoryManager.Instance != null)
        {
            string invKey = MapShopItemToServerKey(item.type);
            if (!string.IsNullOrEmpty(invKey))
            {
                int currentCount = InventoryManager.Instance.GetInventoryCount(item.type);
                int localMaxStock = RemoteStrings.GetInt("item_max_count_" + invKey, 1);
                if (item.type == ShopItemType.Orby && InventoryManager.Instance.GetPetSlot() == ShopItemType.Orby)
                    currentCount++;
                if (currentCount >= localMaxStock)
                    return;
            }
        }

        // Only MC is checked locally, and a price of 0 skips the check. A CC purchase is left for
        // the server to accept or refuse.
        if (!useCc && effectivePrice > 0 && MetaProgression.Instance.permanentCores < effectivePrice)
        {
            SFXManager.Instance?.Play(SFXType.UIError, 0.5f);
            return;
        }

        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) return;

        string serverKey = MapShopItemToServerKey(item.type);
        // Items without a server key cannot be purchased, so the method stops before setting the
        // in-flight flag.
        if (string.IsNullOrEmpty(serverKey)) return;

        // Set before the CC confirmation dialog so a second purchase cannot start while it is
        // open. A cancel has to clear it by hand because the finally block has not been entered
        // yet.
        shopPurchaseInProgress = true;
        // A new GUID per purchase attempt, passed to whichever spend call runs.
        string idempotencyKey = System.Guid.NewGuid().ToString();
        // Only CC purchases with a positive price ask for confirmation.
        if (useCc && item.ccPrice > 0f)
        {
            bool confirmed = await ConfirmCcPurchaseAsync(item);
            if (!confirmed)
            {
                shopPurchaseInProgress = false;
                return;
            }
        }
        bool purchaseOk = false;
        try
        {
            if (useCc)
            {
                txBar?.Begin();
                SupabaseClient.SpendCcResult ccResult = null;
                // A thrown exception leaves ccResult null, which is reported as "server
                // unavailable".
                try
                {
                    ccResult = await SupabaseClient.SpendCcAsync(serverKey, idempotencyKey);
                }
                catch (System.Exception) { }
                if (ccResult == null || !ccResult.ok)
                {
                    string reason = ccResult == null ? "server unavailable" : SpendCcReasonToText(ccResult.reason_code);
                    txBar?.Fail(reason);
                    SFXManager.Instance?.Play(SFXType.UIError, 0.5f);
                    return;
                }
                // Called without await, so the transaction bar completes without waiting for the
                // balance refresh.
                RefreshCcBalanceAfterSpendAsync();
                txBar?.Complete($"Bought {item.name}", ccResult.explorer_url);
                purchaseOk = true;
            }
            else
            {
                SupabaseClient.SpendMcResult spendResult = null;
                try
                {
                    // As on the CC path, an exception leaves the result null and is shown as
                    // "server unavailable".
                    spendResult = await SupabaseClient.SpendMcAsync(serverKey, idempotencyKey);
                }
                catch (System.Exception) { }
                if (spendResult == null || !spendResult.ok)
                {
                    string reason = spendResult == null ? "server unavailable" : SpendMcReasonToText(spendResult.reason_code);
                    ShowInventoryMessage(reason, new Color(0.9f, 0.5f, 0.5f));
                    SFXManager.Instance?.Play(SFXType.UIError, 0.5f);
                    return;
                }
                // The local MC balance is set from the server-reported debit and new balance
                // rather than computed locally.
                if (effectivePrice > 0)
                    MetaProgression.Instance.ApplyMcSpend(spendResult.mc_debited, spendResult.new_mc_balance);
                purchaseOk = true;
            }
        }
        finally
        {
            // Runs on every exit from the try, including the early failure returns, so the flag
            // cannot stay stuck after a failed spend.
            shopPurchaseInProgress = false;
        }
        if (!purchaseOk) return;

        if (InventoryManager.Instance != null)
        {
            // The inventory changes only after the server accepted the spend. The tender count
            // records which currency paid.
            InventoryManager.Instance.AddItem(item.type);
            // Tender telemetry — captures whether the buyer paid CC or MC.
            InventoryManager.Instance.AdjustTenderCount(item.type, useCc ? "cc" : "mc", 1);
        }
        // The MC effective price is passed even when the item was paid in CC.
        FinalizeShopPurchase(index, effectivePrice);
    }

    /// <summary>
    /// One catalog entry. price is in MC and ccPrice in CC. A maxStock of -1 means no stock limit
    /// in TryBuyItem.
    /// </summary>
    private class ShopItem
    {
        public string name;
        public string description;
        public int price;
        public float ccPrice;
        public int maxOwned;
        public ShopItemType type;
        public int maxStock;
    }

    /// <summary>
    /// Tab labels are parallel by index to htpTabContent, seven entries each.
    /// </summary>
    private static string[] htpTabNames = { "CONTROLS", "THE GUARDIAN", "COMBAT", "LEVEL UP", "BOSSES", "EXTRACT SMART", "ECONOMY" };

    private static string[] htpTabContent = new string[]
    {
        // CONTROLS
        "CONTROLLER\n" +
        "------------------------------\n" +
        "Left Stick         Move\n" +
        "X / Square         Manual Attack\n" +
        "Y / Triangle       Use Item (hold 1s)\n" +
        "LB / RB            Cycle Items\n" +
        "D-pad Left/Right   Cycle Items\n" +
        "D-pad Down         Use Item (hold 1s)\n" +
        "A / Cross          Advance Dialogue\n" +
        "\nKEYBOARD\n" +
        "------------------------------\n" +
        "WASD               Move\n" +
        "Space              Manual Attack\n" +
        "F                  Use Item\n" +
        "Q / E              Cycle Items\n" +
        "\nTOUCH / MOUSE\n" +
        "------------------------------\n" +
        "Left-half Touch    Move (joystick)\n" +
        "Right-half Tap     Manual Attack\n" +
        "Tap Item Slot      Cycle Items\n" +
        "Hold Item Slot     Use Item (1s)\n" +
        "Mouse Click        Manual Attack\n" +
        "\nDURING DIALOGUE\n" +
        "------------------------------\n" +
        "Manual attacks are disabled.\n" +
        "Attack button advances text.\n" +
        "Auto-attacks stay active.",

        // THE GUARDIAN
        "You are the last Guardian of the Great Tree.\n\n" +
        "Waves of corrupted creatures are attacking — protect the tree and survive as long as you can.\n\n" +
        "If you fall or the tree falls, the run ends.",

        // COMBAT
        "Your attacks auto-fire when enemies are in range.\n\n" +
        "Slot 0 is your physical weapon — press Space (keyboard) or X (controller) to fire it manually. Use it to break boxes for bonus loot.\n\n" +
        "Level up to unlock more attack slots. You can equip up to 5 attacks at once.\n\n" +
        "Potions drop from enemies and boxes. They go into your bag slot automatically. Hold Y (controller) or press F (keyboard) to use them.",

        // LEVEL UP
        "Defeat enemies to earn XP. Each level lets you pick a new attack, perk, or weapon.\n\n" +
        "Your run level resets to 1 every run. The first time you reach a new level, you earn a permanent skill point to spend on stats.\n\n" +
        "Example: You reach level 8 on your first run — that's 8 permanent points. Next run you reach level 12 — you only earn 4 new points (for levels 9-12).\n\n" +
        "Your stats also grow permanently from actions — STR from hitting, DEF from blocking, SPD from moving, and more. Stat XP survives death.",

        // BOSSES
        "A boss appears every 5 waves.\n\n" +
        "After defeating a boss, choose Extract or Continue.\n\n" +
        "Checkpoints save every 10 waves (10, 20, 30...).\n\n" +
        "Non-checkpoint bosses (5, 15, 25...) do NOT save your wave — if you extract or die, you'll restart from your last checkpoint.",

        // EXTRACT SMART
        "Extract to apply stat points, visit the Guild, and bank your Monster Cores.\n\n" +
        "Extract on a wave 5 boss if you need to apply skills and get stronger before pushing forward. Extract on wave 10 bosses to gain a checkpoint and lock in your progress.\n\n" +
        "XP orbs and cores stay on the ground when you extract at a checkpoint. Collect them when you return to level up and get new attacks and perks.\n\n" +
        "Death keeps your permanent stat XP but you lose 80% of new levels and half your cores. Extract when it counts.",

        // ECONOMY
        "MONSTER CORES (MC) are what you earn on a run. They're banked server-side when you extract and spend at the Shop.\n\n" +
        "CRYSTAL CORES (CC) are on-chain Token-2022 coins. You receive CC only by converting MC at the GUILD BANK (1 CC = 1,250 MC after the 20% guild tax).\n\n" +
        "DAILY CAP: Up to 250,000 MC per day is credited straight to your balance. Anything over spills into the GUILD VAULT, where up to 7 days of overflow is held and released automatically. Overflow beyond that is mostly taxed away — don't sit on huge runs.\n\n" +
        "RESET: Daily counters reset at 05:00 UTC every day.\n\n" +
        "WALLET: Devnet alpha uses Mobile Wallet Adapter (MWA) on Android and browser wallet popups on PC. A disclosure modal is shown before the first connect and on every new signing session — accepting it confirms you've read the devnet risk warning."
    };

    /// <summary>
    /// Background colours for the selected and unselected how-to-play tabs.
    /// </summary>
    private static Color htpTabActiveColor = new Color(0.25f, 0.40f, 0.45f, 1f);
    private static Color htpTabInactiveColor = new Color(0.12f, 0.18f, 0.20f, 1f);
    private static Color GUILD_CC_COLOR = new Color(0.45f, 0.95f, 0.85f);

    private static Color QUEST_MODAL_BG    = new Color(0.08f, 0.06f, 0.12f, 0.98f);
    private static Color QUEST_MODAL_DIM   = new Color(0f, 0f, 0f, 0.78f);
    private static Color QUEST_BG_COLOR    = new Color(0.08f, 0.10f, 0.14f, 0.92f);
    private static Color QUEST_GREEN       = new Color(0.45f, 1.00f, 0.55f, 0.95f);
    private static Color QUEST_BLUE        = new Color(0.45f, 0.85f, 1.00f, 0.95f);
    private static Color QUEST_LABEL_COLOR = new Color(0.85f, 0.95f, 1.00f);
    private static Color QUEST_DIM_COLOR   = new Color(0.55f, 0.55f, 0.65f);
    private static Color QUEST_ACCENT_GOLD = new Color(0.85f, 0.65f, 1.00f);
    private static Color QUEST_LORE_COLOR  = new Color(0.75f, 0.70f, 0.90f);
    private static Color QUEST_BAR_TAKE    = new Color(0.20f, 0.40f, 0.55f);
    private static Color QUEST_BAR_ACTIVE  = new Color(0.20f, 0.55f, 0.30f);
    private static Color QUEST_BAR_LOCKED  = new Color(0.30f, 0.30f, 0.34f);
    private static Color QUEST_BAR_UNAFFORD = new Color(0.55f, 0.25f, 0.25f);

    private readonly List<GameObject> questCardObjects = new List<GameObject>();
    /// <summary>
    /// The three dictionaries share a string key, so one key finds a quest card's button, take bar
    /// and take label.
    /// </summary>
    private readonly Dictionary<string, Button> questCardButtons = new Dictionary<string, Button>();
    private readonly Dictionary<string, Image>  questCardTakeBars = new Dictionary<string, Image>();
    private readonly Dictionary<string, Text>   questCardTakeLabels = new Dictionary<string, Text>();
    private readonly List<GameObject> contractRowObjects = new List<GameObject>();
    private readonly List<GameObject> recentCompletedRows = new List<GameObject>();

    private Image[] htpTabBgs = new Image[HTP_TAB_COUNT];

    /// <summary>
    /// Four labels aligned by index with the three four-element arrays below.
    /// </summary>
    private static string[] StoreSectionLabels = { "ITEMS", "PETS & SKINS", "PASSES", "COIN PACKS" };
    private GameObject[] storeSectionContents = new GameObject[4];
    private Button[] storeSectionTabs = new Button[4];
    private GameObject[] storeSectionUnderlines = new GameObject[4];
    /// <summary>
    /// Starts on index 2, which is "PASSES" in StoreSectionLabels.
    /// </summary>
    private int currentStoreSection = 2;

    private Color[] statBarColors = new Color[]
    {
        new Color(1f, 0.3f, 0.3f),
        new Color(0.3f, 1f, 0.4f),
        new Color(0.3f, 0.8f, 1f),
        new Color(1f, 0.8f, 0.2f),
        new Color(0.6f, 0.4f, 1f),
        new Color(0.7f, 0.5f, 0.3f),
        new Color(0.5f, 0.5f, 0.5f),
        new Color(1f, 0.85f, 0.1f)
    };

    private List<Button> hubButtons = new List<Button>();
    private List<Button> checkpointNavButtons = new List<Button>();
    private List<Button> shopNavButtons = new List<Button>();
    private List<Button> confirmButtons = new List<Button>();
    private List<Button> howToPlayButtons = new List<Button>();

    /// <summary>
    /// Buys the skin StorePreviewSkinId with CC through the server. On success, or when the server
    /// says it is already owned, the skin is marked owned locally and equipped.
    /// </summary>
    private async void OnPipiPurchaseClicked()
    {
        // Set only after the local checks, and cleared in finally, so repeat clicks during the
        // request are ignored.
        if (_pipiPurchaseInFlight) return;
        long localBalanceDust = 0;
        // The cast makes the comparison use UnityEngine.Object's equality, so a destroyed
        // QuestSystem counts as null and the balance stays 0.
        if ((UnityEngine.Object)QuestSystem.Instance != (UnityEngine.Object)null)
            localBalanceDust = QuestSystem.Instance.LocalCCBalanceDust;
        // Dust is converted at 1,000,000 per CC, e.g. 150,000,000 dust is 150 CC. At least 100 CC
        // is required before any request is made.
        float localBalanceCc = localBalanceDust / 1_000_000f;
        if (localBalanceCc < 100f)
        {
            ShowStoreToast("NOT ENOUGH CC");
            return;
        }
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated)
        {
            ShowStoreToast("SIGN IN FIRST");
            return;
        }
        _pipiPurchaseInFlight = true;
        try
        {
            // "D" gives the hyphenated 32-digit GUID form. A new key is made per click.
            string idempotencyKey = System.Guid.NewGuid().ToString("D");
            txBar?.Begin();
            var result = await SupabaseClient.PurchaseSkinAsync(
                StorePreviewSkinId,
                idempotencyKey);
            // A null result is treated as a network failure.
            if (result == null)
            {
                txBar?.Fail("Network error — try again.");
                ShowStoreToast("NETWORK ERROR");
                return;
            }
            if (!result.ok)
            {
                switch (result.reason_code)
                {
                    // An already owned skin is treated as a success locally: it is marked owned
                    // and equipped, but no balance refresh or section rebuild follows.
                    case "already_owned":
                        MarkSkinOwnedLocally(StorePreviewSkinId);
                        if ((UnityEngine.Object)CharacterSkinManager.Instance != (UnityEngine.Object)null)
                            CharacterSkinManager.Instance.EquipSkinById(StorePreviewSkinId);
                        ShowStoreToast("YBOT ALREADY OWNED");
                        break;
                    case "cc_transfer_failed": ShowStoreToast("CC TRANSFER FAILED"); break;
                    case "in_flight":          ShowStoreToast("PURCHASE IN FLIGHT"); break;
                    case "prior_attempt_failed": ShowStoreToast("RETRY — PREVIOUS FAILED"); break;
                    case "skin_invalid":       ShowStoreToast("PURCHASE FAILED"); break;
                    case "price_zero":         ShowStoreToast("PURCHASE FAILED"); break;
                    default:                   ShowStoreToast("PURCHASE FAILED"); break;
                }
                // The already owned case closes the transaction bar instead of showing a failure.
                if (result.reason_code == "already_owned")
                    txBar?.HideImmediate();
                else
                    txBar?.Fail("Purchase failed — try again.");
                return;
            }
            // Success path: mark the skin owned and equip it, show the transaction link, then
            // refresh CC displays and rebuild the pets and skins section so it shows the new
            // ownership.
            MarkSkinOwnedLocally(StorePreviewSkinId);
            if ((UnityEngine.Object)CharacterSkinManager.Instance != (UnityEngine.Object)null)
                CharacterSkinManager.Instance.EquipSkinById(StorePreviewSkinId);
            txBar?.Complete("YBot unlocked", result.explorer_url);
            RefreshAllCcDisplays();
            RebuildPetsSkinsSection();
            ShowStoreToast("YBOT UNLOCKED");
        }
        finally
        {
            _pipiPurchaseInFlight = false;
        }
    }
}
