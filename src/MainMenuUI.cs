using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

[DisallowMultipleComponent]
public partial class MainMenuUI : MonoBehaviour
{
    // ─── Destroy confirmation popup ───
    private GameObject destroyConfirmOverlay;
    private Text destroyConfirmText;
    private Action destroyConfirmAction;

    // ─── Stored-bag view popup (Scribe → From Bag) ───
    private GameObject storedBagPopupOverlay;
    private GameObject storedBagPopupSlotsContainer;
    private Text storedBagPopupTitle;

    // ─── Top message coroutine tracker ───
    private Coroutine invMessageCoroutine;

    // Mobile font scale: multiply all button/title fonts
    private const float MOBILE_FONT_SCALE = 1.5f;

    // ─── Unlocks View Refs ───
    private GameObject unlocksLicenseBadge;
    private Text unlocksLicenseText;
    private GameObject unlocksBossGrid;
    private GameObject unlocksSkinsRow;
    private Text unlocksBossSummary;

    private GameObject hubPanel;
    private GameObject characterPanel;
    private GameObject guildPanel;
    private GameObject guildHistoryPanel;
    private GameObject guildBankPanel;
    private GameObject guildQuestsPanel;
    private GameObject guildPayoutsContainer;   // inside guildBankPanel — claim buttons live here
    private Text guildEmptyText;

    // Last-minute CC sync screen. Shown when a CC action is attempted while
    // we're too close to the hourly snapshot boundary — buys 30s for the
    // next snapshot to land so the player doesn't act on a balance that's
    // about to be invalidated server-side (which would refund the action).
    private GameObject syncOverlay;
    private Text syncOverlayText;
    private Coroutine syncPollCoroutine;
    private float syncLastPollAt = 0f;
    /// <summary>
    /// The 30 s poll interval matches the wait described above for the next snapshot to land.
    /// </summary>
    private const float SYNC_POLL_INTERVAL = 30f;

    // Bank panel refs (built into BuildShopScreen)
    private Text bankBalanceText;
    private Text bankPendingText;
    private Text bankDailyCapText;
    private Text bankCcDailyCapText;
    private Text bankAmountText;
    private Text bankPreviewText;
    private Text bankStatusText;
    private Button bankConvertButton;

    // Tx-bar refs (mirrors hub panel's).
    private SolanaTxBar txBar;
    private Text bankConvertButtonLabel;

    // Player-facing conversion target in MC. Multiple of 25 (set by inc
    // buttons or when opened). Default = max whole batch under today's cap.
    private long bankSelectedMcAmount;
    private bool bankConvertInProgress;

    // Shop purchase guard. Prevents double-click on a BUY button from firing
    // two purchase RPCs while the first is still running.
    private bool shopPurchaseInProgress;
    private GameObject statGemOverlay;
    private Text     statGemBodyText;
    private GameObject statGemHoldButton;
    private Text     statGemHoldButtonLabel;
    private Image    statGemHoldFill;
    private GameObject statGemCancelButton;
    // Terminal-step activation row (replaces the in-overlay CONFIRM RESET on Resolved).
    private GameObject statGemActivationRow;
    private Image    statGemActivationFill;
    private Text     statGemActivationLabel;
    private GameObject sessionSupersededOverlay;
    // Single source of truth for the reset overlay's element visibility.
    private StatGemResetPhase statGemPhase = StatGemResetPhase.Idle;
    private Task<SupabaseClient.ResetStatsResult> statGemServerTask;
    /// <summary>
    /// A single conversion batch is 1250 MC. The selected amount in the bank panel steps in
    /// multiples of 25.
    /// </summary>
    private const long BANK_BATCH_MC = 1250L;
    private const int BANK_TAX_PCT = 20;

    private GameObject checkpointPanel;
    private GameObject shopPanel;
    private GameObject howToPlayPanel;

    private Text hubTitleText;
    private Text hubResultText;
    private Text hubCoresText;

    // Character Panel refs
    private Text charPendingText;
    private Button charApplyButton;
    private Button charBackButton;

    // Character 3D Model
    private RawImage charModelDisplay;
    private RenderTexture charPreviewRT;
    private Camera previewCamera;
    private GameObject previewModel; // the actual character model
    private GameObject previewRoot;  // root of the preview scene (destroyed with MainMenuUI)
    private float pendingPreviewDragX = 0f;
    private float previewCamFOV = 18f;

    // Character glow pulse
    private Image charGlow;

    // Stat Points discount wrapper
    private Text charPointsText;
    private Text charPointsCountText;

    // Character Panel Identity
    private Text charIdentityText;

    // ── Character Panel Tab State ──
    public const int CHARACTER_TAB_STATS     = 0;
    public const int CHARACTER_TAB_INVENTORY = 1;
    public const int CHARACTER_TAB_UNLOCKS   = 2;
    private int characterActiveTab = CHARACTER_TAB_STATS;
    private GameObject statsViewContainer;
    private GameObject inventoryViewContainer;
    private GameObject unlocksViewContainer;
    private Image statsTabBg;
    private Image inventoryTabBg;
    private Image unlocksTabBg;
    private Text statsTabText;
    private Text inventoryTabText;
    private Text unlocksTabText;
    /// <summary>
    /// This is true only while the inventory tab is active. SwitchCharacterTab keeps it in step
    /// with characterActiveTab.
    /// </summary>
    private bool inventoryTabActive = false; // kept for legacy compat

    // Inventory View
    private GameObject invItemListContainer;
    private GameObject invBagSlotsContainer;
    private Text invBagTitleText;
    private Text invEmptyText;

    // Quantity selector
    private GameObject quantitySelectorOverlay;
    private Text quantityNumberText;
    private int selectedQuantity;
    private int minQuantity;
    private int maxQuantity;
    private ShopItemType pendingEquipType;
    private int pendingEquipSlot;
    private Button quantityMinusBtn;
    private Button quantityPlusBtn;

    // Buttons toggled by GameOverUI
    private GameObject continueBtnObj;
    private GameObject logoutBtnObj;

    private Font uiFont;
    private RunEndResult? lastResult = null;
    private bool isShowing = false;

    // ─── Warning panel (inline, not a modal) ───
    private GameObject warningPanel;
    private Text warningText;
    private Button warningYesButton;
    private Text warningYesText;
    private const float WARNING_COUNTDOWN = 4f;
    private Action pendingWarningAction;

    // ─── Boss checkpoint prompt ───
    private GameObject bossPromptPanel;
    private Text bossPromptTitle;
    private int pendingCheckpointWave;  // 0 if none

    // ─── Shop background image ───
    private RawImage shopBackground;

    // ─── Shopkeeper (visible until first purchase) ───
    private GameObject shopkeeperImage;

    // CC display in shop header
    private Text shopCcText;
    private Text shopCoresText;

    // Live info shown above BUY buttons: "Next restock in HH:MM:SS".
    private Text shopRestockText;

    // Pi-derived CC constants (fetched from server in ShopBridge.FetchAndShow).
    // These are fallback values used when the server fetch hasn't resolved yet.
    private const float CC_PER_MC_FALLBACK = 0.0008f;
    private const int   CC_RATE_FALLBACK = 1000;
    private const int   CC_DISCOUNT_PCT_FALLBACK = 20;

    private GameObject menuCanvas;
    private GameObject selectionArrow;
    private int currentButtonIndex = 0;
    private float lastNavTime = 0f;
    private float lastStatNavTime = 0f; // Added for stat navigation
    /// <summary>
    /// The index covers only the five base stats. The three extra rows are not reachable through
    /// this index range.
    /// </summary>
    private int selectedStatIndex = 0; // 0=STR, 1=VIT, 2=SPD, 3=DEX, 4=INT

    // Cache of the canvas GameObject built this session.
    private GameObject cachedUICanvas;

    // HTP overlay reference
    private Text htpContentText;
    private const int HTP_TAB_COUNT = 7;
    private int htpActiveTab = 0;   // 0=Controls 1=Combat 2=Stats 3=Items 4=Trading 5=PvP 6=Concerns

    // HTP scroll state
    private ScrollRect htpScrollRect;

    private Text guildHubCCText;
    private Text guildHistoryCCText;
    private Text guildBankCCText;
    private GameObject bossRetryBanner;
    private Text bossRetryBannerText;
    private Button bossRetryBannerButton;
    private bool bossRetryInFlight = false;

    // ─── Quest Detail Modal ───
    private GameObject questDetailModal;
    private Image questDetailDimmer;
    private Image questDetailParchmentImg;
    private Text questDetailNameText;
    private Text questDetailLoreText;
    private Text questDetailCostText;
    private Text questDetailRewardText;
    private Text questDetailHintText;
    private Button questDetailAcceptButton;
    private Text questDetailAcceptLabel;
    private string questDetailQuestId;  // currently shown quest; empty = closed

    // ─── Quests View (Guild panel inner screen) ───
    private Text questsHeaderText;
    private Text questsCCBalanceText;
    private GameObject signUpSection;
    private Text signUpLoreText;
    private Button signUpButton;
    private Text signUpButtonLabel;

    private GameObject questBoardSection;

    private GameObject contractsSection;
    private GameObject contractsContainer;
    private Text contractsEmptyText;

    private GameObject recentCompletedSection;
    private GameObject recentCompletedContainer;
    private Text recentCompletedEmptyText;
    private const int RECENT_COMPLETED_VISIBLE = 5;

    private Text questsToastText;
    private float questsToastClearAt;

    // Loud quest event panel — prominent banner above the toast. Shown when
    // a guild, bounty, or raid-boss event fires. Auto-hides after a few
    // seconds. The toast still fires simultaneously as a fallback message.
    private GameObject loudQuestEventPanel;
    private Image      loudQuestEventBorder;
    private Text       loudQuestEventText;
    private float      loudQuestEventClearAt;

    // Pending quest abandon — click [X] then [YES I'M SURE]
    private string pendingAbandonId;
    private float pendingAbandonExpireAt;

    // Quest busy guard — disables the panel while a server call is in flight
    private bool questsServerBusy;

    // ─── Store panel (top-level: PIPI + Valvovan) ───
    private GameObject storePanel;
    private Text storeMcAmountText;   // PIPI balance
    private Text storeCcAmountText;   // CC (Cabal Coins) balance — also shown in Valvovan section
    private bool _pipiPurchaseInFlight;

    // ─── Store preview (3D model render-to-texture) ───
    private RenderTexture storeSkinRT;
    private Camera        storeSkinCam;
    private GameObject    storeSkinPreviewRoot;
    // Latch so a null CharacterSkinManager.Instance early in the panel's life
    // doesn't permanently disable the preview — retry on each Open until success.
    private bool storeSkinPreviewSetupTried;
    private const string StorePreviewSkinId = "ybot";

    // ─── Character tab pieces (built in BuildCharacterScreen helpers) ───
    private List<Button> characterButtons = new List<Button>();

    // ─── Character Screen Layout ────────────────────────────────────────────────
    // Stats on the left, model in the center, slot grids on the right.
    private void BuildCharacterScreen(Transform parent)
    {
        characterPanel = MakePanel("CharacterPanel", parent);

        // ── Left column: combat stats ─────────────────────────────────────────
        var combatTitle = MakeText("CombatTitle", characterPanel.transform,
            0.01f, 0.88f, 0.28f, 0.94f, "COMBAT STATS", 24, TextAnchor.MiddleCenter, Color.white);
        combatTitle.fontStyle = FontStyle.Bold;

        string[] statShortNames = { "STR", "VIT", "SPD", "DEX", "INT", "DEF", "EVA", "FAV" };
        float statsTop = 0.83f, rowH = 0.068f, rowGap = 0.008f;

        // There are 8 rows matching statShortNames. Each row steps down by rowH + rowGap = 0.076.
        // Row 0 has its top at 0.83 and row 7 at 0.83 − 7×0.076 = 0.298, ending at 0.23, just
        // above the pending summary at 0.16–0.22.
        for (int i = 0; i < 8; i++)
        {
            float yTop = statsTop - i * (rowH + rowGap);
            BuildCharStatRow(i, characterPanel.transform, statShortNames[i], yTop, rowH);
        }

        // Pending summary replaces the old stat-points-points label.
        charPendingText = MakeText("PendingSummary", characterPanel.transform,
            0.01f, 0.16f, 0.28f, 0.22f, "", 16, TextAnchor.MiddleCenter,
            new Color(1f, 1f, 0.3f));

        charApplyButton = MakeButton("CharApplyBtn", characterPanel.transform,
            0.01f, 0.09f, 0.28f, 0.15f, "APPLY",
            new Color(0.15f, 0.5f, 0.2f), OnApplyStatsClicked, 20).GetComponent<Button>();
        // The apply and back buttons are collected in characterButtons. This list is separate from
        // the tab and slot controls.
        characterButtons.Add(charApplyButton);

        // ── Center: guardian model ────────────────────────────────────────────
        var guardianTitle = MakeText("GuardianTitle", characterPanel.transform,
            0.31f, 0.88f, 0.67f, 0.94f, "YOUR GUARDIAN", 28, TextAnchor.MiddleCenter,
            new Color(0.3f, 0.9f, 1f));
        guardianTitle.fontStyle = FontStyle.Bold;

        // Glow behind character
        var glowGO = new GameObject("CharGlow");
        glowGO.transform.SetParent(characterPanel.transform, false);
        var glowRT = glowGO.AddComponent<RectTransform>();
        glowRT.anchorMin = new Vector2(0.40f, 0.38f);
        glowRT.anchorMax = new Vector2(0.58f, 0.58f);
        // Zero offsets make the rect follow its anchors exactly, so the size is purely a fraction
        // of the panel.
        glowRT.offsetMin = glowRT.offsetMax = Vector2.zero;
        charGlow = glowGO.AddComponent<Image>();
        charGlow.color = new Color(0.5f, 0.5f, 0.3f, 0.25f);

        var modelGO = new GameObject("CharModelDisplay");
        modelGO.transform.SetParent(characterPanel.transform, false);
        var modelRT = modelGO.AddComponent<RectTransform>();
        modelRT.anchorMin = new Vector2(0.31f, 0.25f);
        modelRT.anchorMax = new Vector2(0.67f, 0.82f);
        modelRT.offsetMin = modelRT.offsetMax = Vector2.zero;
        charModelDisplay = modelGO.AddComponent<RawImage>();
        charModelDisplay.color = Color.white;
        // The drag handler on the display receives the pointer drags that rotate the preview
        // model.
        modelGO.AddComponent<CharacterPreviewDragHandler>();
        var modelOutline = modelGO.AddComponent<Outline>();
        modelOutline.effectColor    = new Color(0.5f, 0.8f, 1f, 0.4f);
        modelOutline.effectDistance = new Vector2(2f, 2f);

        // The preview camera and render texture are set up before subscribing to skin changes, so
        // the first HandlePreviewSkinChanged has somewhere to put the model.
        SetupCharacterPreview();

        // If the skin manager does not exist yet, this panel never subscribes. Later skin changes
        // will not reach the preview.
        if (CharacterSkinManager.Instance != null)
        {
            CharacterSkinManager.Instance.OnSkinChanged += HandlePreviewSkinChanged;
            // The current skin is applied once by hand because OnSkinChanged only fires on later
            // changes.
            if (CharacterSkinManager.Instance.CurrentSkin != null)
                HandlePreviewSkinChanged(CharacterSkinManager.Instance.CurrentSkin);
        }

        charPointsText      = MakeText("PointsLabel", characterPanel.transform,
            0.31f, 0.26f, 0.67f, 0.32f, "STAT POINTS", 20, TextAnchor.MiddleCenter,
            new Color(0.5f, 0.5f, 0.5f));
        charPointsCountText = MakeText("PointsCount", characterPanel.transform,
            0.31f, 0.18f, 0.67f, 0.28f, "0", 36, TextAnchor.MiddleCenter,
            new Color(0.5f, 0.5f, 0.5f));

        charBackButton = MakeButton("CharBackBtn", characterPanel.transform,
            0.35f, 0.09f, 0.63f, 0.15f, "BACK",
            new Color(0.3f, 0.3f, 0.3f), OnBackClicked, 20).GetComponent<Button>();
        characterButtons.Add(charBackButton);

        // ── Right column: perk / slot grid ────────────────────────────────────

        // Attack slots header
        var titleAtkSlots = MakeText("AtkSlotsTitle", characterPanel.transform,
            0.68f, 0.88f, 0.99f, 0.94f, "ATTACK SLOTS", 22, TextAnchor.MiddleCenter, Color.white);
        titleAtkSlots.fontStyle = FontStyle.Bold;

        // Each grid gets its anchor position and slot count, plus callbacks for unlocked state,
        // label and colour per index. The attack and perk grids have 10 slots each.
        BuildSlotGrid(characterPanel.transform, "Atk",
            0.69f, 0.72f, 10,
            (idx) => GetAttackSlotUnlocked(idx),
            (idx) => GetAttackSlotLabel(idx),
            (idx) => GetAttackSlotColor(idx));

        // Below attack grid: perk slots header
        var titlePerkSlots = MakeText("PerkSlotsTitle", characterPanel.transform,
            0.68f, 0.58f, 0.99f, 0.64f, "PERK SLOTS", 22, TextAnchor.MiddleCenter, Color.white);
        titlePerkSlots.fontStyle = FontStyle.Bold;

        BuildSlotGrid(characterPanel.transform, "Perk",
            0.69f, 0.42f, 10,
            (idx) => GetPerkSlotUnlocked(idx),
            (idx) => GetPerkSlotLabel(idx),
            (idx) => GetPerkSlotColor(idx));

        // Below perk grid: item slots header
        var titleItemSlots = MakeText("ItemSlotsTitle", characterPanel.transform,
            0.68f, 0.28f, 0.99f, 0.34f, "ITEM SLOTS", 22, TextAnchor.MiddleCenter, Color.white);
        titleItemSlots.fontStyle = FontStyle.Bold;

        // Item slots are always treated as unlocked. This grid has only 4 slots.
        BuildSlotGrid(characterPanel.transform, "Item",
            0.69f, 0.12f, 4,
            (idx) => true,
            (idx) => GetItemSlotLabel(idx),
            (idx) => GetItemSlotColor(idx));

        // Tab View Identity Strip (bottom)
        charIdentityText = MakeText("IdentityStrip", characterPanel.transform,
            0.05f, 0.02f, 0.95f, 0.07f, "", 20, TextAnchor.MiddleCenter, Color.white);
        
        // Build tabs AFTER all panel children are created (so reparenting works)
        BuildCharacterTabs();
    }

    // ─── Tab system ──────────────────────────────────────────

    private void BuildCharacterTabs()
    {
        // 1. Create the Stats sub-view (reparenting existing children)
        statsViewContainer = new GameObject("StatsView");
        statsViewContainer.transform.SetParent(characterPanel.transform, false);
        RectTransform statsViewRT = statsViewContainer.AddComponent<RectTransform>();
        statsViewRT.anchorMin = Vector2.zero; statsViewRT.anchorMax = Vector2.one;
        statsViewRT.offsetMin = statsViewRT.offsetMax = Vector2.zero;

        // Every child that exists at this point is moved into the stats view, which is why
        // BuildCharacterTabs runs only after the whole stats layout is built. Anything added to
        // characterPanel later stays visible on all three tabs.
        var initialChildren = new List<Transform>();
        for (int i = 0; i < characterPanel.transform.childCount; i++)
        {
            var child = characterPanel.transform.GetChild(i);
            // The container is already a child of the panel, so it is skipped here. Reparenting it
            // under itself would throw.
            if (child.gameObject != statsViewContainer)
                initialChildren.Add(child);
        }
        // Children are collected into a list first because SetParent changes childCount and the
        // sibling indices during the loop.
        foreach (var t in initialChildren)
            t.SetParent(statsViewContainer.transform, false);

        // 2. Create the Inventory sub-view container
        inventoryViewContainer = new GameObject("InventoryView");
        inventoryViewContainer.transform.SetParent(characterPanel.transform, false);
        RectTransform invViewRT = inventoryViewContainer.AddComponent<RectTransform>();
        invViewRT.anchorMin = Vector2.zero; invViewRT.anchorMax = Vector2.one;
        invViewRT.offsetMin = invViewRT.offsetMax = Vector2.zero;
        inventoryViewContainer.SetActive(false);

        // 2b. Create the Unlocks sub-view container
        unlocksViewContainer = new GameObject("UnlocksView");
        unlocksViewContainer.transform.SetParent(characterPanel.transform, false);
        RectTransform unlocksViewRT = unlocksViewContainer.AddComponent<RectTransform>();
        unlocksViewRT.anchorMin = Vector2.zero; unlocksViewRT.anchorMax = Vector2.one;
        unlocksViewRT.offsetMin = unlocksViewRT.offsetMax = Vector2.zero;
        unlocksViewContainer.SetActive(false);

        // 3. Build Tab Headers (STATS | INVENTORY | UNLOCKS — three distinct tabs)
        GameObject statsTabGO = new GameObject("StatsTab");
        statsTabGO.transform.SetParent(characterPanel.transform, false);
        RectTransform statsTabRT = statsTabGO.AddComponent<RectTransform>();
        statsTabRT.anchorMin = new Vector2(0.02f, 0.93f);
        statsTabRT.anchorMax = new Vector2(0.20f, 0.99f);
        statsTabRT.offsetMin = statsTabRT.offsetMax = Vector2.zero;
        statsTabBg = statsTabGO.AddComponent<Image>();
        statsTabBg.color = new Color(0.2f, 0.2f, 0.3f, 0.9f);
        Button statsTabBtn = statsTabGO.AddComponent<Button>();
        statsTabBtn.targetGraphic = statsTabBg; statsTabBtn.transition = Selectable.Transition.None;
        statsTabBtn.onClick.AddListener(() => SwitchCharacterTab(CHARACTER_TAB_STATS));
        statsTabGO.AddComponent<UIButtonSound>();
        statsTabText = MakeText("StatsTabLabel", statsTabGO.transform, Vector2.zero, Vector2.one, "STATS", 18, TextAnchor.MiddleCenter, Color.white);
        statsTabText.fontStyle = FontStyle.Bold;

        GameObject invTabGO = new GameObject("InventoryTab");
        invTabGO.transform.SetParent(characterPanel.transform, false);
        RectTransform invTabRT = invTabGO.AddComponent<RectTransform>();
        invTabRT.anchorMin = new Vector2(0.22f, 0.93f);
        invTabRT.anchorMax = new Vector2(0.42f, 0.99f);
        invTabRT.offsetMin = invTabRT.offsetMax = Vector2.zero;
        inventoryTabBg = invTabGO.AddComponent<Image>();
        inventoryTabBg.color = new Color(0.1f, 0.1f, 0.15f, 0.7f);
        Button invTabBtn = invTabGO.AddComponent<Button>();
        invTabBtn.targetGraphic = inventoryTabBg; invTabBtn.transition = Selectable.Transition.None;
        invTabBtn.onClick.AddListener(() => SwitchCharacterTab(CHARACTER_TAB_INVENTORY));
        invTabGO.AddComponent<UIButtonSound>();
        inventoryTabText = MakeText("InvTabLabel", invTabGO.transform, Vector2.zero, Vector2.one, "INVENTORY", 18, TextAnchor.MiddleCenter, new Color(0.6f, 0.6f, 0.6f));
        inventoryTabText.fontStyle = FontStyle.Bold;

        GameObject unlocksTabGO = new GameObject("UnlocksTab");
        unlocksTabGO.transform.SetParent(characterPanel.transform, false);
        RectTransform unlocksTabRT = unlocksTabGO.AddComponent<RectTransform>();
        unlocksTabRT.anchorMin = new Vector2(0.44f, 0.93f);
        unlocksTabRT.anchorMax = new Vector2(0.62f, 0.99f);
        unlocksTabRT.offsetMin = unlocksTabRT.offsetMax = Vector2.zero;
        unlocksTabBg = unlocksTabGO.AddComponent<Image>();
        unlocksTabBg.color = new Color(0.1f, 0.1f, 0.15f, 0.7f);
        Button unlocksTabBtn = unlocksTabGO.AddComponent<Button>();
        unlocksTabBtn.targetGraphic = unlocksTabBg; unlocksTabBtn.transition = Selectable.Transition.None;
        unlocksTabBtn.onClick.AddListener(() => SwitchCharacterTab(CHARACTER_TAB_UNLOCKS));
        unlocksTabGO.AddComponent<UIButtonSound>();
        unlocksTabText = MakeText("UnlocksTabLabel", unlocksTabGO.transform, Vector2.zero, Vector2.one, "UNLOCKS", 18, TextAnchor.MiddleCenter, new Color(0.6f, 0.6f, 0.6f));
        unlocksTabText.fontStyle = FontStyle.Bold;

        // The inventory and unlocks views are filled only after their containers exist. Both Build
        // methods write into those containers.
        BuildInventoryView();
        BuildUnlocksView();
        // This call sets the initial active and inactive states and colours. The colours written
        // just above only have to match SwitchCharacterTab's palette so nothing flickers on the
        // first frame.
        SwitchCharacterTab(CHARACTER_TAB_STATS);
    }

    private void SwitchCharacterTab(int tab)
    {
        // Every view and every header is set on each call, so any tab value leaves exactly one
        // view active. A value outside 0 to 2 hides all three views and dims all three headers.
        characterActiveTab = tab;
        // This mirrors the int tab for code still reading the bool. It is true only for the
        // inventory tab.
        inventoryTabActive = (tab == CHARACTER_TAB_INVENTORY);
        if (statsViewContainer != null) statsViewContainer.SetActive(tab == CHARACTER_TAB_STATS);
        if (inventoryViewContainer != null) inventoryViewContainer.SetActive(tab == CHARACTER_TAB_INVENTORY);
        if (unlocksViewContainer != null) unlocksViewContainer.SetActive(tab == CHARACTER_TAB_UNLOCKS);

        Color activeCol   = new Color(0.2f, 0.2f, 0.3f, 0.9f);
        Color inactiveCol = new Color(0.1f, 0.1f, 0.15f, 0.7f);
        Color activeText  = Color.white;
        Color inactiveText = new Color(0.6f, 0.6f, 0.6f, 1f);

        if (statsTabBg != null) statsTabBg.color = (tab == CHARACTER_TAB_STATS) ? activeCol : inactiveCol;
        if (inventoryTabBg != null) inventoryTabBg.color = (tab == CHARACTER_TAB_INVENTORY) ? activeCol : inactiveCol;
        if (unlocksTabBg != null) unlocksTabBg.color = (tab == CHARACTER_TAB_UNLOCKS) ? activeCol : inactiveCol;
        if (statsTabText != null) statsTabText.color = (tab == CHARACTER_TAB_STATS) ? activeText : inactiveText;
        if (inventoryTabText != null) inventoryTabText.color = (tab == CHARACTER_TAB_INVENTORY) ? activeText : inactiveText;
        if (unlocksTabText != null) unlocksTabText.color = (tab == CHARACTER_TAB_UNLOCKS) ? activeText : inactiveText;

        // The inventory and unlocks contents are refreshed every time their tab opens, so they
        // always reflect current data. The stats view has no refresh here.
        if (tab == CHARACTER_TAB_INVENTORY) RefreshInventoryView();
        else if (tab == CHARACTER_TAB_UNLOCKS) RefreshUnlocksView();
    }

    // Legacy-compat overload
    private void SwitchCharacterTab(bool showInventory)
    {
        // Here false maps to the stats tab, never to unlocks, so this overload cannot open the
        // unlocks view.
        SwitchCharacterTab(showInventory ? CHARACTER_TAB_INVENTORY : CHARACTER_TAB_STATS);
    }

    // ─── Inventory View ──────────────────────────────────────

    private void BuildInventoryView()
    {
        Transform p = inventoryViewContainer.transform;

        MakeText("InvTitle", p, 0.02f, 0.85f, 0.98f, 0.92f, "INVENTORY", 26, TextAnchor.MiddleCenter, Color.white).fontStyle = FontStyle.Bold;

        // Item list (scrollable area)
        invItemListContainer = new GameObject("ItemList");
        invItemListContainer.transform.SetParent(p, false);
        RectTransform ilRT = invItemListContainer.AddComponent<RectTransform>();
        // The item list spans 0.35–0.84 of the view. The empty-text label sits inside that band at
        // 0.55–0.65 and overlaps the list area.
        ilRT.anchorMin = new Vector2(0.02f, 0.35f); ilRT.anchorMax = new Vector2(0.98f, 0.84f);
        ilRT.offsetMin = ilRT.offsetMax = Vector2.zero;

        // Empty text
        invEmptyText = MakeText("InvEmpty", p, 0.02f, 0.55f, 0.98f, 0.65f, "No items in inventory", 20, TextAnchor.MiddleCenter, new Color(0.5f, 0.5f, 0.5f));

        // Bag slots area
        invBagTitleText = MakeText("BagTitle", p, 0.02f, 0.28f, 0.98f, 0.34f, "BAG (0/1)", 22, TextAnchor.MiddleCenter, Color.white);
        invBagTitleText.fontStyle = FontStyle.Bold;

        invBagSlotsContainer = new GameObject("BagSlots");
        invBagSlotsContainer.transform.SetParent(p, false);
        RectTransform bagSlotsRT = invBagSlotsContainer.AddComponent<RectTransform>();
        // The bag slots span 0.15–0.34. This overlaps the bag title at 0.28–0.34, so the title is
        // drawn over the top of the slot area.
        bagSlotsRT.anchorMin = new Vector2(0.02f, 0.15f); bagSlotsRT.anchorMax = new Vector2(0.98f, 0.34f);
        bagSlotsRT.offsetMin = bagSlotsRT.offsetMax = Vector2.zero;

        // Back button
        MakeButton("InvBackBtn", p, 0.35f, 0.03f, 0.65f, 0.10f, "BACK",
            new Color(0.3f, 0.3f, 0.3f), OnBackClicked, 20);

        // Destroy bin
        BuildDestroyBin(p);

        // Quantity selector overlay
        BuildQuantitySelector(p);

        // Destroy confirmation overlay
        BuildDestroyConfirm(p);
    }

    // ─── Destroy Bin ───────────────────────────────────────────
    /// <summary>
    /// Small red bin in the bottom-left corner. Drag items here to destroy them.
    /// </summary>
    private void BuildDestroyBin(Transform parent)
    {
        GameObject binGO = new GameObject("DestroyBin");
        binGO.transform.SetParent(parent, false);
        RectTransform binRT = binGO.AddComponent<RectTransform>();
        binRT.anchorMin = new Vector2(0.04f, 0.03f);
        binRT.anchorMax = new Vector2(0.18f, 0.13f);
        binRT.offsetMin = binRT.offsetMax = Vector2.zero;

        Image bg = binGO.AddComponent<Image>();
        bg.color = new Color(0.42f, 0.16f, 0.16f, 0.85f);  // readable default red
        // The image must stay a raycast target so the drop handler on DestroyBinTarget receives
        // items dragged onto the bin.
        bg.raycastTarget = true;

        Outline outline = binGO.AddComponent<Outline>();
        outline.effectColor = new Color(0.85f, 0.30f, 0.20f, 0.9f);
        // A negative y distance puts the outline below and to the right, like a drop shadow.
        outline.effectDistance = new Vector2(2f, -2f);

        // The target component is added after the Image, so the bin has a graphic to receive
        // drops.
        binGO.AddComponent<DestroyBinTarget>();

        Text label = MakeText("DestroyBinLabel", binGO.transform, Vector2.zero, Vector2.one,
            "DESTROY", 16, TextAnchor.MiddleCenter, new Color(1f, 0.85f, 0.85f));
        label.fontStyle = FontStyle.Bold;
    }
}
