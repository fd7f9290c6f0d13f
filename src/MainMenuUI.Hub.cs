/*
 * Builds the main menu's whole screen-space UI in code once in Awake, then shows and hides it as
 * one canvas. ShowHub pushes a "mainMenu" pause, starts the sync poll coroutine, hides the
 * gameplay HUD and opens the hub; Hide undoes each of these steps. Every screen change first calls
 * HideAll, so only one panel is active at a time. Currency text is read from QuestSystem and
 * redrawn whenever its OnLocalCCChanged event fires. A fresh run goes through a confirmation panel
 * whose YES button unlocks after a countdown, and a checkpoint run passes through the boss prompt
 * before reaching GameManager.StartRun.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using Solana.Unity.Wallet;
using System.Collections.Generic;

public partial class MainMenuUI : MonoBehaviour
{
    // ---------- G LICENSE / Quests Section Update unlocks panel ----------
    private void RefreshUnlocksView()
    {
        // The skins row is rebuilt before the QuestSystem check, so it still updates when no
        // QuestSystem is available.
        RebuildSkinsRow();
        QuestSystem qs = QuestSystem.Ensure();
        if (qs == null) return;

        // ---- G LICENSE state ------------------------------------
        if (unlocksLicenseBadge != null && unlocksLicenseText != null)
        {
            Image badgeBg = unlocksLicenseBadge.GetComponent<Image>();
            Outline badgeOutline = unlocksLicenseBadge.GetComponent<Outline>();
            if (qs.HasGLicense)
            {
                if (badgeBg != null) badgeBg.color = UNLOCKS_LIT_COLOR;
                if (badgeOutline != null) badgeOutline.effectColor = UNLOCKS_BORDER_GOLD;
                unlocksLicenseText.text = $"G LICENSE — UNLOCKED  (Rank {qs.CurrentRank})";
                unlocksLicenseText.color = Color.white;
            }
            else
            {
                if (badgeBg != null) badgeBg.color = UNLOCKS_LOCKED_COLOR;
                if (badgeOutline != null) badgeOutline.effectColor = UNLOCKS_BORDER_DIM;
                unlocksLicenseText.text = "G LICENSE — LOCKED  (complete the Proving Quest)";
                unlocksLicenseText.color = new Color(0.7f, 0.7f, 0.75f);
            }
        }

        // ---- Boss grid ------------------------------------------
        var rewards = qs.BossKillRewards;
        // Indexes the reward rows by wave so each grid cell can look up its row directly. If two
        // rows share a wave, the later one wins.
        var rewardsByWave = new Dictionary<int, SupabaseClient.BossKillRewardRow>();
        for (int i = 0; rewards != null && i < rewards.Count; i++)
        {
            rewardsByWave[rewards[i].wave] = rewards[i];
        }

        int killedCount = 0;
        // Forty cells, one per boss wave: idx 0 maps to wave 5 and idx 39 to wave 200.
        for (int idx = 0; idx < 40; idx++)
        {
            int wave = (idx + 1) * 5;
            // A wave with no cell or label is skipped entirely and is not counted toward
            // killedCount.
            if (!unlocksBossCells.TryGetValue(wave, out Image cell)) continue;
            if (!unlocksBossLabels.TryGetValue(wave, out Text label)) continue;

            // Only a row whose status is exactly "completed" lights a cell. A row with any other
            // status shows as locked, the same as having no row.
            if (rewardsByWave.TryGetValue(wave, out var row) &&
                row.status == "completed")
            {
                killedCount++;
                cell.color = UNLOCKS_LIT_COLOR;
                Outline outline = cell.GetComponent<Outline>();
                if (outline != null) outline.effectColor = UNLOCKS_BORDER_GOLD;
                // Reward shown in whole CC, two decimals. Stored value is CCore dust;
                // dust * 1e-6 = CC.
                double rewardCc = row.ccore_amount_dust / 1e6;
                // For example, 1,500,000 dust shows as "W5" on one line and "1.50" on the next.
                label.text = $"W{wave}\n{rewardCc:F2}";
                label.color = Color.white;
            }
            else
            {
                cell.color = UNLOCKS_LOCKED_COLOR;
                Outline outline = cell.GetComponent<Outline>();
                if (outline != null) outline.effectColor = UNLOCKS_BORDER_DIM;
                label.text = $"W{wave}";
                label.color = new Color(0.55f, 0.55f, 0.6f);
            }
        }

        // The "/ 40" total is fixed to match the loop bound, not the number of cells that actually
        // exist.
        if (unlocksBossSummary != null)
            unlocksBossSummary.text = $"{killedCount} / 40 cleared";
    }

    /// <summary>
    /// Set by the first MainMenuUI to wake. Later copies destroy themselves in Awake.
    /// </summary>
    public static MainMenuUI Instance { get; private set; }

    /// <summary>
    /// The degrees are added to a pending amount rather than applied immediately, so several calls
    /// made before the amount is read add up.
    /// </summary>
    public void AddPreviewDragRotation(float degrees) { pendingPreviewDragX += degrees; }

    /// <summary>
    /// Derives how much CC one MC costs: the inverse of the remote MC-to-CC rate, less a percentage
    /// discount. For example, a rate of 100 and a discount of 20 give (1/100) * 0.8 = 0.008.
    /// </summary>
    private void RecalculateCcPerMcFromConfig()
    {
        int mcToCcRate = RemoteStrings.GetInt("core_to_ccore_rate", CC_RATE_FALLBACK);
        int discountPct = RemoteStrings.GetInt("cc_discount_vs_mc_pct", 20);
        // A zero or negative rate would divide by zero or give a negative price, so the fallback
        // constant is used instead.
        if (mcToCcRate <= 0) { CC_PER_MC = CC_PER_MC_FALLBACK; return; }
        // A discount outside 0–99 would make the price zero or negative, so it resets to 20.
        if (discountPct < 0 || discountPct >= 100) discountPct = 20;
        CC_PER_MC = (1f / mcToCcRate) * (1f - (discountPct / 100f));
    }

    /// <summary>
    /// Must run after RecalculateCcPerMcFromConfig, because it reads CC_PER_MC. With 0.008, a 500
    /// MC item costs 4 CC.
    /// </summary>
    private void RecalculateShopCcPrices()
    {
        if (shopInventory == null) return;
        for (int i = 0; i < shopInventory.Length; i++)
        {
            var item = shopInventory[i];
            if (item == null) continue;
            // Items with no positive MC price get a CC price of 0 rather than a negative value.
            item.ccPrice = (item.price > 0) ? item.price * CC_PER_MC : 0f;
        }
    }

    private void Awake()
    {
        // On a duplicate, the method returns right after Destroy. The copy therefore builds no
        // second canvas and subscribes to no events.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Falls back to the older built-in Arial font when LegacyRuntime.ttf cannot be loaded.
        uiFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        if (uiFont == null)
            uiFont = Resources.GetBuiltinResource<Font>("Arial.ttf");

        // GameObject.Find only returns active objects. The HUD canvas is cached here while it is
        // still visible, so it can be re-enabled after it is hidden.
        cachedUICanvas = GameObject.Find("UICanvas");

        // The subscription happens only if PlayerStats already exists when this object wakes.
        if (PlayerStats.Instance != null)
            PlayerStats.Instance.OnAttackSlotUnlocked += OnAttackSlotUnlocked;

        // The panels are built and then immediately hidden. BuildAllPanels also deactivates the
        // canvas itself, so nothing shows until ShowHub runs.
        BuildAllPanels();
        HideAll();
    }

    public void ShowHub(RunEndResult? result = null)
    {
        lastResult = result;
        isShowing = true;

        // The CC rate is recalculated before shop prices, because the prices are multiplied by it.
        RecalculateCcPerMcFromConfig();
        RecalculateShopCcPrices();
        TriggerSync(true);
        // Guards against starting a second poll loop when ShowHub is called while the hub is
        // already open.
        if (syncPollCoroutine == null)
        {
            syncPollCoroutine = StartCoroutine(SyncPollLoop());
        }

        // Paired with the PopPause in Hide, using the same "mainMenu" key.
        if (PauseManager.Instance != null)
            PauseManager.Instance.PushPause("mainMenu");

        if (menuCanvas != null)
            menuCanvas.SetActive(true);

        SetHUDVisible(false);
        HideAll();
        hubPanel.SetActive(true);
        RefreshHub();

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        // Index 0 is FRESH RUN, the first button added in BuildHubPanel.
        SelectButton(hubButtons, 0);
    }

    public void Hide()
    {
        // Stop the hub-side sync poll if it's running.
        isShowing = false;
        // The coroutine handle is cleared so the next ShowHub starts a fresh loop.
        if (syncPollCoroutine != null)
        {
            StopCoroutine(syncPollCoroutine);
            syncPollCoroutine = null;
        }
        if (syncOverlay != null) syncOverlay.SetActive(false);
        HideAll();
        if (menuCanvas != null)
            menuCanvas.SetActive(false);
        SetHUDVisible(true);
        if (selectionArrow != null)
            selectionArrow.SetActive(false);
        if (PauseManager.Instance != null)
            PauseManager.Instance.PopPause("mainMenu");
    }

    private void SetHUDVisible(bool visible)
    {
        // Tries to find the HUD canvas again only when the cached reference is missing. That
        // lookup can succeed only while the canvas is active.
        if (cachedUICanvas == null)
            cachedUICanvas = GameObject.Find("UICanvas");
        if (cachedUICanvas != null)
            cachedUICanvas.SetActive(visible);
    }

    public bool IsShowing()
    {
        return isShowing;
    }

    private void HideAll()
    {
        // Reads the shop's state before everything is deactivated. This way shop music is stopped
        // only when the shop was the screen being left.
        bool wasShop = shopPanel != null && shopPanel.activeSelf;

        if (hubPanel != null) hubPanel.SetActive(false);
        if (characterPanel != null) characterPanel.SetActive(false);
        if (checkpointPanel != null) checkpointPanel.SetActive(false);
        if (shopPanel != null) shopPanel.SetActive(false);
        if (storePanel != null) storePanel.SetActive(false);
        if (howToPlayPanel != null) howToPlayPanel.SetActive(false);
        if (warningPanel != null) warningPanel.SetActive(false);
        if (bossPromptPanel != null) bossPromptPanel.SetActive(false);
        if (guildPanel != null) guildPanel.SetActive(false);
        if (guildHistoryPanel != null) guildHistoryPanel.SetActive(false);
        if (guildBankPanel != null) guildBankPanel.SetActive(false);
        if (guildQuestsPanel != null) guildQuestsPanel.SetActive(false);

        // The preview and store-skin cameras are disabled together with their panels, so they stop
        // rendering while hidden.
        if (previewCamera != null) previewCamera.enabled = false;
        if (storeSkinCam != null) storeSkinCam.enabled = false;

        if (RunResultsUI.Instance != null)
            RunResultsUI.Instance.Hide();

        if (DeathRestartUI.Instance != null)
            DeathRestartUI.Instance.Hide();

        if (wasShop && MusicManager.Instance != null)
            MusicManager.Instance.StopShopMusic();
    }

    private void BuildAllPanels()
    {
        // Creates an event system only if the scene has none. It uses the Input System's UI
        // module, so the buttons get pointer and navigation input.
        if (FindFirstObjectByType<EventSystem>() == null)
        {
            var es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<InputSystemUIInputModule>();
        }

        GameObject canvasObj = new GameObject("MainMenuCanvas");
        menuCanvas = canvasObj;

        Canvas canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A sorting order of 999 draws this overlay above other overlay canvases that use a lower
        // order.
        canvas.sortingOrder = 999;

        CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A value of 1 scales the UI by screen height only. The layout keeps its vertical
        // proportions on any aspect ratio.
        scaler.matchWidthOrHeight = 1f;

        canvasObj.AddComponent<GraphicRaycaster>();

        BuildHubPanel(canvas.transform);
        BuildCharacterScreen(canvas.transform);
        BuildCheckpointPanel(canvas.transform);
        BuildShopPanel(canvas.transform);
        BuildStorePanel(canvas.transform);
        BuildHowToPlayPanel(canvas.transform);
        BuildWarningPanel(canvas.transform);
        BuildBossPromptPanel(canvas.transform);
        BuildGuildPanel(canvas.transform);

        // Persistent tx-status bar — built once.
        txBar = SolanaTxBar.Create(canvas.transform, new Vector2(0.2f, 0.05f), new Vector2(0.8f, 0.13f), true);

        // Sync-in-progress overlay — always present, hidden by default.
        BuildSyncOverlay(canvas.transform);
        // Stat-gem +/- confirmation modal.
        BuildStatGemOverlay(canvas.transform);

        // Session-superseded — built unconditionally, only shown when
        // a wallet signs in elsewhere on a different device while
        // this client is connected.
        BuildSessionSupersededOverlay(canvas.transform);
        if (WalletManager.Instance != null)
        {
            WalletManager.Instance.OnSessionSuperseded += ShowSessionSupersededOverlay;
            WalletManager.Instance.OnAuthenticated += OnWalletAuthenticatedRefreshGuild;
        }

        // Subscribes to balance changes so every CC text redraws through OnQuestCcChanged.
        QuestSystem qs = QuestSystem.Ensure();
        qs.OnLocalCCChanged += OnQuestCcChanged;
        // Kick one server refresh at menu-build time so the balance shown
        // when the player opens a panel is fresh. No-op if not auth'd.
        if (WalletManager.Instance != null && WalletManager.Instance.IsAuthenticated)
            qs.RefreshFromServerAsync();  // fire-and-forget; UI updates via OnLocalCCChanged

        // Runs after the Build* methods, because those methods fill these button lists. Checkpoint
        // navigation is set up separately in RefreshCheckpoints, since those buttons are rebuilt
        // each time.
        SetupButtonNavigation(hubButtons);
        SetupButtonNavigation(characterButtons);
        SetupButtonNavigation(shopNavButtons);
        SetupButtonNavigation(confirmButtons);
        SetupButtonNavigation(howToPlayButtons);

        GameObject arrowObj = new GameObject("SelectionArrow");
        arrowObj.transform.SetParent(menuCanvas.transform, false);
        Text arrowText = arrowObj.AddComponent<Text>();
        arrowText.font = uiFont;
        arrowText.fontSize = 24;
        arrowText.text = "▶";
        arrowText.color = Color.yellow;
        arrowText.alignment = TextAnchor.MiddleCenter;
        arrowObj.GetComponent<RectTransform>().sizeDelta = new Vector2(30, 40);
        selectionArrow = arrowObj;
        selectionArrow.SetActive(false);

        // The whole menu starts hidden. ShowHub is what activates it.
        canvasObj.SetActive(false);
    }

    // Refreshes the CC balance text in every panel that displays it,
    // from the single source of truth (QuestSystem.LocalCCBalance).
    // Called on every CC event so all Text components stay synced.
    private void RefreshAllCcDisplays()
    {
        QuestSystem qs = QuestSystem.Instance;
        // The guild and quest panels show the whole-number balance, which is 0 when QuestSystem is
        // missing. The shop and store texts use the dust value below.
        int ccBalance = (qs != null) ? qs.LocalCCBalance : 0;
        string ccLine = $"CC Balance: {ccBalance}";
        if (guildHubCCText != null)     guildHubCCText.text = ccLine;
        if (guildHistoryCCText != null) guildHistoryCCText.text = ccLine;
        if (guildBankCCText != null)    guildBankCCText.text = ccLine;
        if (questsCCBalanceText != null) questsCCBalanceText.text = ccLine;
        // Shop: balance in whole CC. Dust is stored internally at 1e6 per CC;
        // we render up to 3dp so the player sees the fine grain.
        float shopCc = (qs != null ? qs.LocalCCBalanceDust : 0L) / 1e6f;
        // A whole balance of at least 1 CC prints with group separators (12,000 CC shows as
        // "12,000"). Anything else prints with up to three decimals: 1,234,500 dust shows as
        // "1.235", and 500,000 dust shows as "0.5".
        string shopBalanceStr = (shopCc >= 1f && Mathf.Approximately(shopCc, Mathf.Round(shopCc))) ? Mathf.Round(shopCc).ToString("N0") : shopCc.ToString("0.###");
        if (shopCcText != null)         shopCcText.text = $"CC: {shopBalanceStr}";
        // Store: same source, same rounding rule, displayed next to the
        // deposit input.
        if (storeCcAmountText != null)  storeCcAmountText.text = shopBalanceStr;
    }

    /// <summary>
    /// The balance argument is ignored. The redraw reads QuestSystem again, so all texts come from
    /// the same values.
    /// </summary>
    private void OnQuestCcChanged(int balance)
    {
        RefreshAllCcDisplays();
    }

    // Fires a server refresh if (and only if) the local session is
    // authed. Safe to call from any Show* method — the method itself
    // checks auth state.
    private void KickServerRefreshIfAuthed()
    {
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) return;
        // Reads QuestSystem.Instance and does nothing when it is null, rather than calling Ensure.
        if (QuestSystem.Instance == null) return;
        QuestSystem.Instance.RefreshFromServerAsync();  // result lands via OnLocalCCChanged
    }

    // ---------- Hub ----------
    private void BuildHubPanel(Transform parent)
    {
        hubPanel = MakePanel("HubPanel", parent);
        hubTitleText = MakeText("Title", hubPanel.transform, 0.2f, 0.82f, 0.8f, 0.95f, "EDGE: SURVIVE", 48, TextAnchor.MiddleCenter, new Color(0.3f, 0.9f, 1f));
        hubTitleText.fontStyle = FontStyle.Bold;
        hubResultText = MakeText("Result", hubPanel.transform, 0.05f, 0.62f, 0.95f, 0.82f, "", 26, TextAnchor.MiddleCenter, new Color(0.7f, 0.7f, 0.7f));

        // Buttons are stacked downward from 0.50 in steps of 0.075, ending at 0.05 for the seventh
        // button. Adding another button would push it below the screen's bottom edge.
        float y = 0.50f;
        float h = 0.06f;
        float spacing = 0.015f;

        hubButtons.Add(MakeButton("DefendBtn", hubPanel.transform, 0.3f, y, 0.7f, y + h, "FRESH RUN", new Color(0.15f, 0.5f, 0.2f), OnDefendClicked).GetComponent<Button>());
        y -= h + spacing;

        // The Continue and Logout objects are kept in fields so RefreshHub can show or hide them.
        continueBtnObj = MakeButton("ContinueBtn", hubPanel.transform, 0.3f, y, 0.7f, y + h, "CONTINUE", new Color(0.2f, 0.35f, 0.6f), OnContinueClicked);
        hubButtons.Add(continueBtnObj.GetComponent<Button>());
        y -= h + spacing;


        hubButtons.Add(MakeButton("StoreBtn", hubPanel.transform, 0.3f, y, 0.7f, y + h, "STORE", new Color(0.55f, 0.42f, 0.12f), OnStoreClicked).GetComponent<Button>());
        y -= h + spacing;

        hubButtons.Add(MakeButton("CharBtn", hubPanel.transform, 0.3f, y, 0.7f, y + h, "CHARACTER", new Color(0.4f, 0.2f, 0.5f), OnCharacterClicked).GetComponent<Button>());
        y -= h + spacing;

        hubButtons.Add(MakeButton("HowToPlayBtn", hubPanel.transform, 0.3f, y, 0.7f, y + h, "HOW TO PLAY", new Color(0.25f, 0.4f, 0.45f), OnHowToPlayClicked).GetComponent<Button>());
        y -= h + spacing;

        hubButtons.Add(MakeButton("GuildBtn", hubPanel.transform, 0.3f, y, 0.7f, y + h, "ADVENTURER'S GUILD", new Color(0.45f, 0.3f, 0.55f), OnGuildClicked).GetComponent<Button>());
        y -= h + spacing;

        logoutBtnObj = MakeButton("LogoutBtn", hubPanel.transform, 0.3f, y, 0.7f, y + h, "DISCONNECT WALLET", new Color(0.5f, 0.25f, 0.25f), OnLogoutClicked);
        hubButtons.Add(logoutBtnObj.GetComponent<Button>());
    }

    private void RefreshHub()
    {
        // CONTINUE appears only once some checkpoint wave above 0 has been recorded.
        bool hasCheckpoint = MetaProgression.Instance != null && MetaProgression.Instance.highestCheckpointWave > 0;
        if (continueBtnObj != null) continueBtnObj.SetActive(hasCheckpoint);

        // Logout only makes sense when a wallet is actually connected;
        // hide it on the cold-start menu where the button would be a no-op.
        if (logoutBtnObj != null)
            logoutBtnObj.SetActive(WalletManager.Instance != null && WalletManager.Instance.IsConnected);

        // Three outcomes are possible: extraction, tree death, and any other ending, which counts
        // as the player falling. With no result, for example at the first ShowHub, a default line
        // is shown.
        if (lastResult.HasValue)
        {
            var r = lastResult.Value;
            if (r.wasExtraction)
            {
                hubResultText.text = $"Extracted!  Monster Cores +{r.coresKept:N0}  |  " +
                                     $"Levels Credited: {r.levelsCredited}  |  Points: +{r.pointsAwarded}";
                hubResultText.color = new Color(0.4f, 1f, 0.5f);
            }
            else if (r.wasTreeDeath)
            {
                hubResultText.text = $"The Great Tree has fallen!\n" +
                                     $"Monster Cores +{r.coresKept:N0} (-{r.coresLost:N0})  |  " +
                                     $"Levels: {r.levelsCredited}/{r.newLevelsReached}  |  " +
                                     $"Points: +{r.pointsAwarded}";
                hubResultText.color = new Color(0.4f, 0.7f, 0.3f);
            }
            else
            {
                hubResultText.text = $"You have fallen!\n" +
                                     $"Monster Cores +{r.coresKept:N0} (-{r.coresLost:N0})  |  " +
                                     $"Levels: {r.levelsCredited}/{r.newLevelsReached}  |  " +
                                     $"Points: +{r.pointsAwarded}";
                hubResultText.color = new Color(1f, 0.5f, 0.3f);
            }
        }
        else
        {
            hubResultText.text = "The Great Tree calls for a Guardian.";
            hubResultText.color = new Color(0.6f, 0.6f, 0.6f);
        }
    }

    // ---------- Checkpoint ----------
    private void BuildCheckpointPanel(Transform parent)
    {
        checkpointPanel = MakePanel("CheckpointPanel", parent);
        MakeText("CPTitle", checkpointPanel.transform, 0.2f, 0.85f, 0.8f, 0.95f, "SELECT STARTING WAVE", 38, TextAnchor.MiddleCenter, new Color(0.3f, 0.7f, 1f)).fontStyle = FontStyle.Bold;
        MakeButton("CPBackBtn", checkpointPanel.transform, 0.35f, 0.06f, 0.65f, 0.14f, "BACK", new Color(0.3f, 0.3f, 0.3f), OnBackClicked);
    }

    private void RefreshCheckpoints()
    {
        // Destroy only removes the old buttons at the end of the frame. Both lists are cleared
        // right away, so navigation never points at the buttons being removed.
        foreach (var btn in checkpointButtons)
        {
            if (btn != null) Destroy(btn.gameObject);
        }
        checkpointButtons.Clear();
        checkpointNavButtons.Clear();

        int highest = MetaProgression.Instance != null ? MetaProgression.Instance.highestCheckpointWave : 0;
        // A value of -1 matches no wave, so no button is highlighted when GameManager is missing.
        int lastExtracted = GameManager.Instance != null ? GameManager.Instance.GetLastExtractedWave() : -1;

        float y = 0.72f;
        float h = 0.07f;
        float spacing = 0.02f;

        // Checkpoints are every 10 waves up to the highest reached. The loop breaks after the
        // button placed at y ≈ 0.18, when y drops to 0.09. That caps the list at seven buttons
        // (waves 10–70) and keeps them above the BACK button.
        for (int wave = 10; wave <= highest; wave += 10)
        {
            string label = $"Checkpoint - Wave {wave}";
            bool isLastPlayed = (wave == lastExtracted);
            MakeCheckpointButton(wave, label, y, isLastPlayed);
            y -= h + spacing;
            if (y < 0.16f) break;
        }

        SetupButtonNavigation(checkpointNavButtons);
    }

    private void MakeCheckpointButton(int wave, string label, float y, bool highlight = false)
    {
        float h = 0.07f;
        // The lambda captures this call's own copy of the wave. Each button therefore keeps its
        // wave, even though the caller's loop variable keeps changing.
        int w = wave;
        var color = highlight ? new Color(0.15f, 0.5f, 0.25f) : new Color(0.2f, 0.35f, 0.6f);
        var btnObj = MakeButton($"CP_{wave}", checkpointPanel.transform, 0.3f, y, 0.7f, y + h, label, color, () => OnCheckpointSelected(w));
        var btn = btnObj.GetComponent<Button>();
        checkpointButtons.Add(btn);
        checkpointNavButtons.Add(btn);
    }

    // ---------- Warning / Confirmation ----------
    private void BuildWarningPanel(Transform parent)
    {
        warningPanel = MakePanel("WarningPanel", parent);
        var bg = warningPanel.GetComponent<Image>();
        if (bg != null) bg.color = new Color(0f, 0f, 0f, 0.85f);

        warningText = MakeText("WarnText", warningPanel.transform, 0.15f, 0.5f, 0.85f, 0.7f,
            "Starting a fresh run will abandon your checkpoint progress.\nAre you sure?", 28,
            TextAnchor.MiddleCenter, new Color(1f, 0.85f, 0.4f));

        var yesObj = MakeButton("WarnYes", warningPanel.transform, 0.3f, 0.32f, 0.5f, 0.42f,
            "YES (4)", new Color(0.5f, 0.2f, 0.2f), OnWarningYesClicked);
        warningYesButton = yesObj.GetComponent<Button>();
        // YES starts disabled. UpdateWarningCountdown enables it once the countdown has run out.
        warningYesButton.interactable = false;
        warningYesText = yesObj.GetComponentInChildren<Text>();

        var noObj = MakeButton("WarnNo", warningPanel.transform, 0.5f, 0.32f, 0.7f, 0.42f,
            "NO", new Color(0.3f, 0.3f, 0.3f), OnWarningNoClicked);

        // The list is cleared before filling so it holds only these two buttons, with YES at index
        // 0 and NO at index 1.
        confirmButtons.Clear();
        confirmButtons.Add(warningYesButton);
        confirmButtons.Add(noObj.GetComponent<Button>());

        warningPanel.SetActive(false);
    }

    private void ShowWarning(string message, System.Action onConfirm)
    {
        HideAll();
        pendingWarningAction = onConfirm;
        warningShowTime = Time.unscaledTime;
        if (warningText != null) warningText.text = message;
        // The YES button is re-locked on every show, so a second warning does not inherit an
        // already enabled button.
        warningYesButton.interactable = false;
        if (warningYesText != null) warningYesText.text = "YES (4)";
        warningPanel.SetActive(true);
        // Index 1 focuses NO, so a stray confirm press does not accept the warning.
        SelectButton(confirmButtons, 1);
    }

    private void UpdateWarningCountdown()
    {
        if (warningPanel == null || !warningPanel.activeSelf) return;

        // Unscaled time keeps the countdown running while Time.timeScale is paused. For example,
        // with a countdown of 4 and 1.2 s elapsed, CeilToInt(2.8) gives 3, which shows "YES (3)".
        float elapsed = Time.unscaledTime - warningShowTime;
        int remaining = Mathf.CeilToInt(WARNING_COUNTDOWN - elapsed);

        if (remaining > 0)
        {
            warningYesButton.interactable = false;
            if (warningYesText != null) warningYesText.text = $"YES ({remaining})";
        }
        else
        {
            warningYesButton.interactable = true;
            if (warningYesText != null) warningYesText.text = "YES";
        }
    }

    private void OnWarningYesClicked()
    {
        warningPanel.SetActive(false);
        pendingWarningAction?.Invoke();
        // The action is cleared after it runs, so a later YES cannot repeat it.
        pendingWarningAction = null;
    }

    private void OnWarningNoClicked()
    {
        warningPanel.SetActive(false);
        // Goes straight back to the hub panel without calling ShowHub. The pause, the sync poll
        // and the cursor stay as they already are.
        hubPanel.SetActive(true);
        RefreshHub();
        SelectButton(hubButtons, 0);
    }

    // ---------- Boss Prompt ----------
    private void BuildBossPromptPanel(Transform parent)
    {
        bossPromptPanel = MakePanel("BossPromptPanel", parent);
        var bg = bossPromptPanel.GetComponent<Image>();
        if (bg != null) bg.color = new Color(0f, 0f, 0f, 0.85f);

        bossPromptTitle = MakeText("BPTitle", bossPromptPanel.transform, 0.15f, 0.62f, 0.85f, 0.74f,
            "Wave 10 Checkpoint", 42, TextAnchor.MiddleCenter, new Color(1f, 0.85f, 0.4f));

        MakeText("BPQuestion", bossPromptPanel.transform, 0.15f, 0.5f, 0.85f, 0.6f,
            "Fight the boss?", 32, TextAnchor.MiddleCenter, new Color(0.95f, 0.95f, 1f));

        var fightObj = MakeButton("BPFight", bossPromptPanel.transform, 0.22f, 0.32f, 0.46f, 0.42f,
            "FIGHT BOSS", new Color(0.6f, 0.18f, 0.18f), OnBossPromptFightClicked);

        var skipObj = MakeButton("BPSkip", bossPromptPanel.transform, 0.54f, 0.32f, 0.78f, 0.42f,
            "SKIP", new Color(0.18f, 0.4f, 0.55f), OnBossPromptSkipClicked);

        MakeText("BPHintFight", bossPromptPanel.transform, 0.18f, 0.22f, 0.5f, 0.3f,
            "Re-fight the boss to farm loot", 20, TextAnchor.MiddleCenter, new Color(0.85f, 0.7f, 0.7f));
        MakeText("BPHintSkip", bossPromptPanel.transform, 0.5f, 0.22f, 0.82f, 0.3f,
            "Skip straight to extract or continue", 20, TextAnchor.MiddleCenter, new Color(0.7f, 0.85f, 0.95f));

        bossPromptButtons.Clear();
        bossPromptButtons.Add(fightObj.GetComponent<Button>());
        bossPromptButtons.Add(skipObj.GetComponent<Button>());

        bossPromptPanel.SetActive(false);
    }

    private void ShowBossPrompt(int wave)
    {
        HideAll();
        // The wave is stored so the Fight and Skip handlers, which take no arguments, know which
        // checkpoint to start.
        pendingCheckpointWave = wave;
        if (bossPromptTitle != null)
            bossPromptTitle.text = $"Wave {wave} Checkpoint";
        bossPromptPanel.SetActive(true);
        SelectButton(bossPromptButtons, 0);
    }

    private void OnBossPromptFightClicked()
    {
        bossPromptPanel.SetActive(false);
        StartCheckpointRun(pendingCheckpointWave, false);
    }

    private void OnBossPromptSkipClicked()
    {
        bossPromptPanel.SetActive(false);
        StartCheckpointRun(pendingCheckpointWave, true);
    }

    private void StartCheckpointRun(int wave, bool skipBoss)
    {
        // Hide runs first, so the pause is popped, the poll is stopped and the HUD is shown again
        // before the run begins.
        Hide();
        if (GameManager.Instance != null)
        {
            // A run counts as continuing only when the last result was an extraction. A death or
            // no result starts the checkpoint run without it.
            bool continuing = lastResult.HasValue && lastResult.Value.wasExtraction;
            GameManager.Instance.StartRun(wave, continuing, skipBoss);
            // The last extracted wave is cleared after StartRun, so the checkpoint highlight does
            // not carry over to later menus.
            GameManager.Instance.ClearLastExtractedWave();
        }
    }
}
