/*
 * Builds and drives the guild section of the main menu. It covers a reusable tile button, a
 * scrollable bounty history sub-panel and a guild bank sub-panel that converts Monster Cores (MC)
 * into CC through a server call. The Build methods create each panel hidden and store its widgets
 * in fields, so they must run before any click handler that shows or refreshes those panels. Tile
 * and back handlers swap which panel is active, pick the focused button and start refreshes. The
 * bank methods share bankSelectedMcAmount and bankConvertInProgress, and the history methods share
 * guildPayoutRowObjects as the list of rows to destroy on the next rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public partial class MainMenuUI : MonoBehaviour {

    // =========================================================================
    // GUILD TILE
    // =========================================================================
    Button BuildGuildTile(Transform parent,
                          float xMin, float yMin, float xMax, float yMax,
                          string label, string sublabel,
                          Color bg,
                          System.Action onClick) {
        // Creates a clickable tile stretched between the given anchor fractions of the parent,
        // with no pixel offsets. It has a bold label in the upper band and a smaller sublabel
        // below, and returns the Button so the caller can put it in a navigation list.
        var tileGO = new GameObject("Tile_" + label);
        tileGO.transform.SetParent(parent, false);
        var rt = tileGO.AddComponent<RectTransform>();
        rt.anchorMin = new Vector2(xMin, yMin);
        rt.anchorMax = new Vector2(xMax, yMax);
        rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        var img = tileGO.AddComponent<Image>();
        // The tile keeps the caller's hue but is drawn at 0.85 alpha, so whatever sits behind the
        // tile stays partly visible.
        img.color = new Color(bg.r, bg.g, bg.b, 0.85f);
        var btn = tileGO.AddComponent<Button>();
        btn.targetGraphic = img;
        tileGO.AddComponent<UIButtonSound>();
        var c = btn.colors;
        // Hover and pressed tints are derived from the base colour by adding or subtracting 0.1 on
        // each channel, so every tile gets matching feedback without its own palette.
        c.highlightedColor = new Color(bg.r + 0.1f, bg.g + 0.1f, bg.b + 0.1f, 0.95f);
        c.pressedColor     = new Color(bg.r - 0.1f, bg.g - 0.1f, bg.b - 0.1f, 0.95f);
        c.selectedColor    = c.highlightedColor;
        btn.colors = c;
        // The callback is wrapped with a null-conditional call, so passing a null onClick gives a
        // tile that plays its sound and highlights but does nothing.
        btn.onClick.AddListener(() => onClick?.Invoke());

        // The label covers 62–92% of the tile height and the sublabel 8–58%, so the two text
        // blocks never overlap.
        var labelTxt = MakeText("TileLabel", tileGO.transform,
            0.05f, 0.62f, 0.95f, 0.92f, label, 36, TextAnchor.MiddleCenter,
            new Color(0.95f, 0.92f, 0.8f));
        labelTxt.fontStyle = FontStyle.Bold;
        MakeText("TileSub", tileGO.transform,
            0.05f, 0.08f, 0.95f, 0.58f, sublabel, 16, TextAnchor.UpperCenter,
            new Color(0.8f, 0.8f, 0.9f, 0.95f));
        return btn;
    }

    // =========================================================================
    // GUILD SUB-PANEL: BOUNTY HISTORY
    // =========================================================================
    void BuildGuildHistoryPanel(Transform parent) {
        // Builds the bounty history panel: a title block, a live CC balance line, a column header,
        // a clipped vertical scroll area whose content holds one row per history entry, an
        // empty-state message and a BACK button, and then leaves the panel hidden.
        guildHistoryPanel = MakePanel("GuildHistoryPanel", parent);
        // Purple/lilac background tint
        var bg = guildHistoryPanel.GetComponent<Image>();
        if (bg != null) bg.color = new Color(0.06f, 0.04f, 0.1f, 1f);

        MakeText("HistTitle", guildHistoryPanel.transform, 0.1f, 0.86f, 0.9f, 0.96f,
            "BOUNTY HISTORY", 40, TextAnchor.MiddleCenter,
            new Color(0.85f, 0.65f, 1f));
        MakeText("HistSubtitle", guildHistoryPanel.transform, 0.1f, 0.79f, 0.9f, 0.85f,
            "Recent runs & CCORE conversions (scroll for more)", 16, TextAnchor.MiddleCenter,
            new Color(0.65f, 0.55f, 0.85f));
        // Kept in a field so the balance text can be rewritten later while the panel is open.
        guildHistoryCCText = MakeText("HistCC", guildHistoryPanel.transform, 0.6f, 0.86f, 0.92f, 0.91f,
            "CC Balance: 0", 18, TextAnchor.MiddleRight, GUILD_CC_COLOR);

        MakeText("HistHeaderRow", guildHistoryPanel.transform, 0.1f, 0.74f, 0.9f, 0.78f,
            "WAVE / TYPE          AMOUNT                       STATUS",
            14, TextAnchor.MiddleLeft, new Color(0.55f, 0.55f, 0.65f));

        // Scroll container (scroll wheel + drag)
        var scrollGO = new GameObject("GuildHistoryViewport");
        // The viewport sits between the header row (top at 0.74) and the BACK button area, so rows
        // scroll only inside that band.
        scrollGO.transform.SetParent(guildHistoryPanel.transform, false);
        var scrollRT = scrollGO.AddComponent<RectTransform>();
        scrollRT.anchorMin = new Vector2(0.06f, 0.21f);
        scrollRT.anchorMax = new Vector2(0.94f, 0.74f);
        scrollRT.offsetMin = Vector2.zero; scrollRT.offsetMax = Vector2.zero;
        // RectMask2D clips rows that scroll past the viewport edges, so they never draw over the
        // header or the BACK button.
        scrollGO.AddComponent<RectMask2D>();

        // The content object is the parent of every history row, and RefreshGuildPayoutsAsync sets
        // its height to fit the rows it builds.
        guildPayoutsContainer = new GameObject("GuildPayoutsContent");
        guildPayoutsContainer.transform.SetParent(scrollGO.transform, false);
        var contentRT = guildPayoutsContainer.AddComponent<RectTransform>();
        contentRT.anchorMin = new Vector2(0, 1);
        contentRT.anchorMax = new Vector2(1, 1);
        // Anchored to the top edge with a top pivot and zero height, so raising sizeDelta.y grows
        // the content downward and row offsets can be measured from the top as negative y values.
        contentRT.pivot = new Vector2(0.5f, 1f);
        contentRT.anchoredPosition = Vector2.zero;
        contentRT.sizeDelta = new Vector2(0, 0);

        // The ScrollRect sits on the panel itself, while the viewport and content are its child
        // objects. Only vertical scrolling is enabled, and the elastic movement lets the list
        // bounce back when it is dragged past either end.
        var scroll = guildHistoryPanel.AddComponent<ScrollRect>();
        scroll.viewport = scrollRT;
        scroll.content = contentRT;
        scroll.horizontal = false;
        scroll.vertical = true;
        scroll.movementType = ScrollRect.MovementType.Elastic;
        scroll.scrollSensitivity = 24f;

        // The empty-state text is stretched over the whole viewport rather than placed in the
        // content, so it stays centred whatever the content height is.
        guildEmptyText = MakeText("GuildEmpty", scrollGO.transform,
            0f, 0f, 1f, 1f,
            "No bounties collected yet. Survive and extract.",
            18, TextAnchor.MiddleCenter, new Color(0.55f, 0.55f, 0.65f));
        guildEmptyText.fontStyle = FontStyle.Italic;

        var back = MakeButton("HistBack", guildHistoryPanel.transform,
            0.4f, 0.08f, 0.6f, 0.16f, "BACK",
            new Color(0.3f, 0.2f, 0.4f), OnGuildHistoryBackClicked, 20);
        // The list is cleared before adding, so building the panel again does not duplicate
        // entries. BACK is index 0, which the history tile handler focuses.
        guildHistoryButtons.Clear();
        guildHistoryButtons.Add(back.GetComponent<Button>());

        guildHistoryPanel.SetActive(false);
    }

    // =========================================================================
    // GUILD SUB-PANEL: GUILD BANK (CCORE inline convert — MC → CC)
    // =========================================================================
    void BuildGuildBankPanel(Transform parent) {
        // Builds the bank panel: balance, queued vault and two daily-cap readouts, an amount
        // stepper with MAX, a tax and CC preview, the CONVERT button, a status line and BACK. The
        // panel starts hidden and RefreshBankPanel fills in the real values.
        guildBankPanel = MakePanel("GuildBankPanel", parent);
        var bg = guildBankPanel.GetComponent<Image>();
        if (bg != null) bg.color = new Color(0.04f, 0.08f, 0.10f, 1f);

        MakeText("BankTitle", guildBankPanel.transform, 0.1f, 0.86f, 0.9f, 0.96f,
            "GUILD BANK", 40, TextAnchor.MiddleCenter,
            new Color(0.45f, 0.95f, 0.85f));
        MakeText("BankSubtitle", guildBankPanel.transform, 0.1f, 0.79f, 0.9f, 0.85f,
            "Convert Monster Cores into CCORE · 20% guild tax · 1 CC = 1,250 MC net",
            16, TextAnchor.MiddleCenter, new Color(0.65f, 0.85f, 0.85f));
        guildBankCCText = MakeText("BankCC", guildBankPanel.transform, 0.6f, 0.86f, 0.92f, 0.91f,
            "CC Balance: 0", 18, TextAnchor.MiddleRight, GUILD_CC_COLOR);

        bankBalanceText = MakeText("BankBalance", guildBankPanel.transform, 0.08f, 0.68f, 0.92f, 0.76f,
            "Balance: 0 MC", 28, TextAnchor.MiddleCenter,
            new Color(1f, 0.9f, 0.5f));
        bankBalanceText.fontStyle = FontStyle.Bold;

        bankPendingText = MakeText("BankPending", guildBankPanel.transform, 0.08f, 0.63f, 0.92f, 0.68f,
            "Guild Vault: 0 MC queued", 16, TextAnchor.MiddleCenter,
            new Color(0.85f, 0.65f, 0.95f));

        bankDailyCapText = MakeText("BankDailyCap", guildBankPanel.transform, 0.08f, 0.58f, 0.92f, 0.63f,
            "Daily Cap: 0 / 250,000 MC", 14, TextAnchor.MiddleCenter,
            new Color(0.65f, 0.75f, 0.85f));

        // Shows how much CC has been credited today against its cap; RefreshBankPanel rewrites it
        // only when MetaProgression exists.
        bankCcDailyCapText = MakeText("BankCcDailyCap", guildBankPanel.transform, 0.08f, 0.535f, 0.92f, 0.575f,
            "Today's CC: 0 / 250 CC", 14, TextAnchor.MiddleCenter,
            new Color(0.65f, 0.85f, 0.85f));

        // [-] amount [+] MAX — convert any multiple of 1,250 MC.
        MakeText("BankAmountLabel", guildBankPanel.transform, 0.08f, 0.46f, 0.92f, 0.52f,
            "Convert Amount", 18, TextAnchor.MiddleCenter, new Color(0.8f, 0.85f, 0.95f));

        // The minus and plus buttons step the selected amount by exactly one batch, so the
        // selection stays a whole number of batches.
        MakeButton("BankMinusBtn", guildBankPanel.transform, 0.22f, 0.38f, 0.32f, 0.46f,
            "-", new Color(0.35f, 0.15f, 0.15f), () => AdjustBankAmount(-BANK_BATCH_MC), 20);
        bankAmountText = MakeText("BankAmount", guildBankPanel.transform, 0.32f, 0.38f, 0.68f, 0.46f,
            "0 MC", 32, TextAnchor.MiddleCenter, new Color(1f, 0.95f, 0.8f));
        bankAmountText.fontStyle = FontStyle.Bold;
        MakeButton("BankPlusBtn", guildBankPanel.transform, 0.68f, 0.38f, 0.78f, 0.46f,
            "+", new Color(0.15f, 0.35f, 0.2f), () => AdjustBankAmount(BANK_BATCH_MC), 20);
        MakeButton("BankMaxBtn", guildBankPanel.transform, 0.78f, 0.38f, 0.88f, 0.46f,
            "MAX", new Color(0.25f, 0.3f, 0.4f), SetBankAmountMax, 20);

        bankPreviewText = MakeText("BankPreview", guildBankPanel.transform, 0.08f, 0.3f, 0.92f, 0.37f,
            "You receive 0 CC  ·  Guild takes 0 MC",
            16, TextAnchor.MiddleCenter, new Color(0.65f, 0.85f, 0.85f));

        // CONVERT button
        var cvBtnGO = MakeButton("BankConvertBtn", guildBankPanel.transform,
            0.3f, 0.18f, 0.7f, 0.28f,
            "CONVERT",
            new Color(0.1f, 0.55f, 0.45f), OnBankConvertClicked, 20);
        // The button and its child Text are kept so RefreshBankPanel can enable or disable the
        // button and switch its label while a conversion runs.
        bankConvertButton = cvBtnGO.GetComponent<Button>();
        bankConvertButtonLabel = cvBtnGO.GetComponentInChildren<Text>();

        bankStatusText = MakeText("BankStatus", guildBankPanel.transform, 0.08f, 0.12f, 0.92f, 0.17f,
            "", 14, TextAnchor.MiddleCenter, new Color(0.75f, 0.9f, 1f));
        bankStatusText.fontStyle = FontStyle.Italic;

        var back = MakeButton("BankBack", guildBankPanel.transform,
            0.4f, 0.03f, 0.6f, 0.1f, "BACK",
            new Color(0.3f, 0.2f, 0.4f), OnGuildBankBackClicked, 20);
        // Order matters: BACK is index 0 and CONVERT is index 1, and the bank tile handler focuses
        // index 1.
        guildBankButtons.Clear();
        guildBankButtons.Add(back.GetComponent<Button>());
        guildBankButtons.Add(bankConvertButton);

        guildBankPanel.SetActive(false);
    }

    void OnGuildShopTileClicked() {
        OnShopClicked();
    }

    /// <summary>
    /// Shows quests at once from local data with RefreshQuestsPanel, then starts a server refresh
    /// that is not awaited, so the panel is usable before the request finishes.
    /// </summary>
    void OnGuildQuestsTileClicked() {
        guildPanel.SetActive(false);
        guildQuestsPanel.SetActive(true);
        RefreshQuestsPanel();
        RefreshQuestsFromServerAsync();
        SelectButton(guildQuestsButtons, 0);
    }

    void OnGuildQuestsBackClicked() {
        guildQuestsPanel.SetActive(false);
        guildPanel.SetActive(true);
        SelectButton(guildButtons, 0);
    }

    // ── Guild → Bounty History ──────────────────────────────────────────────
    void OnGuildHistoryTileClicked() {
        // Besides switching panels, this rebuilds the history rows and refreshes the CC balance
        // text each time the panel opens, so the list is never left over from an earlier visit.
        guildPanel.SetActive(false);
        guildHistoryPanel.SetActive(true);
        SelectButton(guildHistoryButtons, 0);
        RefreshGuildPayoutsAsync();
        RefreshGuildBalances();
        KickServerRefreshIfAuthed();
    }
    void OnGuildHistoryBackClicked() {
        guildHistoryPanel.SetActive(false);
        guildPanel.SetActive(true);
        SelectButton(guildButtons, 0);
    }

    // ── Guild → Guild Bank (CCORE inline convert) ────────────────────────
    void OnGuildBankTileClicked() {
        // Resetting the amount to 0 before SetBankAmountMax means every visit starts at the
        // largest whole-batch amount the current balance covers, not at the previous selection.
        guildPanel.SetActive(false);
        guildBankPanel.SetActive(true);
        // Default to MAX.
        bankSelectedMcAmount = 0;
        SetBankAmountMax();
        RefreshBankPanel();
        RefreshGuildBalances();
        // Index 1 is the CONVERT button, so a controller user can confirm the preselected MAX
        // amount at once.
        SelectButton(guildBankButtons, 1);
        KickServerRefreshIfAuthed();
    }
    void OnGuildBankBackClicked() {
        guildBankPanel.SetActive(false);
        guildPanel.SetActive(true);
        SelectButton(guildButtons, 0);
    }

    /// <summary>
    /// Returns 0 when MetaProgression is absent, which makes the maximum amount 0 and keeps CONVERT
    /// disabled.
    /// </summary>
    long GetMcBalance() {
        return MetaProgression.Instance != null
            ? MetaProgression.Instance.permanentCores
            : 0L;
    }

    // Number of whole 1,250 MC batches the MC balance covers.
    long MaxBankBatches() {
        // Integer division drops any remainder; with a balance of 3,000 MC and 1,250 MC batches
        // this gives 2, so at most 2,500 MC can be selected.
        return GetMcBalance() / BANK_BATCH_MC;
    }

    void SetBankAmountMax() {
        // Sets the selection to the largest whole-batch amount covered by the balance and redraws
        // the panel.
        bankSelectedMcAmount = MaxBankBatches() * BANK_BATCH_MC;
        RefreshBankPanel();
    }

    void AdjustBankAmount(long delta) {
        // The stepped value is clamped to the range from 0 to the current whole-batch maximum, so
        // an out-of-range step becomes a bound and never wraps.
        long next = bankSelectedMcAmount + delta;
        long maxAmount = MaxBankBatches() * BANK_BATCH_MC;
        // Both the stepped value and the maximum are first limited to [0, int.MaxValue] so the int
        // casts cannot overflow. For example, with a 2,500 MC maximum, pressing plus at 2,500
        // gives 3,750, which is clamped back to 2,500, and pressing minus at 0 gives -1,250, which
        // is clamped to 0.
        bankSelectedMcAmount = Mathf.Clamp(
            (int)System.Math.Clamp(next, 0L, int.MaxValue),
            0,
            (int)System.Math.Clamp(maxAmount, 0L, int.MaxValue));
        RefreshBankPanel();
    }

    void RefreshBankPanel() {
        // Redraws every bank readout from MetaProgression and the current selection, then decides
        // whether CONVERT is enabled. It is called after every change to the selection, the
        // in-progress flag or the balance.
        var meta = MetaProgression.Instance;
        long balance = GetMcBalance();
        long pending = meta != null ? meta.mcPendingBalance : 0L;
        long creditedToday = meta != null ? meta.mcCreditedToday : 0L;
        // Use the cap from the last server sync; fall back to the configured
        // default if we haven't synced yet this session.
        long dailyCap = meta != null && meta.mcDailyCap > 0
            ? meta.mcDailyCap
            : (GameBalanceConfig.Instance != null
                ? GameBalanceConfig.Instance.mcDailyCapFallback
                : 250000);

        if (bankBalanceText != null)
            bankBalanceText.text = string.Format("Balance: {0:N0} MC", balance);
        if (bankPendingText != null)
            bankPendingText.text = pending > 0
                ? string.Format("Guild Vault: {0:N0} MC queued (releases daily)", pending)
                : "Guild Vault: empty";
        if (bankDailyCapText != null)
            bankDailyCapText.text = string.Format(
                "Daily Cap: {0:N0} / {1:N0} MC",
                creditedToday, dailyCap);
        if (bankCcDailyCapText != null && meta != null) {
            // Daily CC values are stored as integer dust at one million per CC; for example
            // 2,500,000 dust is shown as 2.50.
            double ccCreditedToday = meta.ccCreditedTodayDust / 1_000_000.0;
            double ccDailyCap = meta.ccDailyCapDust / 1_000_000.0;
            bankCcDailyCapText.text = string.Format(
                "Today's CC: {0:F2} / {1:F0} CC",
                ccCreditedToday, ccDailyCap);
        }

        if (bankAmountText != null)
            bankAmountText.text = string.Format("{0:N0} MC", bankSelectedMcAmount);

        // The tax is integer-truncated and the CC preview divides the remaining MC by 1,000. With
        // a 20 percent tax, 2,500 MC gives a 500 MC tax and a preview of 2.000 CC.
        long tax = (bankSelectedMcAmount * BANK_TAX_PCT) / 100;
        float ccOut = (bankSelectedMcAmount - tax) / 1000f;
        if (bankPreviewText != null)
            bankPreviewText.text = bankSelectedMcAmount > 0
                ? string.Format("You receive {0:F3} CC  ·  Guild takes {1:N0} MC tax", ccOut, tax)
                : "Select an amount (batches of 1,250 MC)";

        // CONVERT is enabled only when no request is in flight and the selection is positive,
        // covered by the balance and a whole number of batches.
        bool canConvert = !bankConvertInProgress
                          && bankSelectedMcAmount > 0
                          && bankSelectedMcAmount <= balance
                          && bankSelectedMcAmount % BANK_BATCH_MC == 0;
        if (bankConvertButton != null) bankConvertButton.interactable = canConvert;
        if (bankConvertButtonLabel != null) {
            bankConvertButtonLabel.text = bankConvertInProgress ? "CONVERTING…" : "CONVERT";
        }
    }

    async void OnBankConvertClicked() {
        // Ignores clicks while a request is in flight or when nothing is selected, so one click
        // sends at most one request.
        if (bankConvertInProgress || bankSelectedMcAmount <= 0) return;
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) {
            if (bankStatusText != null) bankStatusText.text = "Connect a wallet to convert MC.";
            return;
        }

        // The flag is set before the await, and the following RefreshBankPanel disables CONVERT
        // and shows the in-progress label for as long as the request runs.
        bankConvertInProgress = true;
        if (bankStatusText != null) bankStatusText.text = "";
        if (txBar != null) txBar.Begin();
        RefreshBankPanel();

        SupabaseClient.ConvertMcResult result = null;
        try {
            // Fresh UUID as the conversion intent id.
            string intentId = System.Guid.NewGuid().ToString();
            result = await SupabaseClient.ConvertMcToCcAsync(bankSelectedMcAmount, intentId);
        } catch (System.Exception) {
            // fall through; result stays null and we handle below
        }

        // The panel can be closed while the request is awaited. A failure then hides the bar and
        // clears the flag, so the next visit can start a new conversion, and the method returns
        // without touching the panel; a success is still applied and shown below.
        if ((result == null || !result.ok) && (guildBankPanel == null || !guildBankPanel.activeInHierarchy)) {
            if (txBar != null) txBar.HideImmediate();
            bankConvertInProgress = false;
            return;
        }

        // A null result means the call threw or returned nothing; the player gets a retry message
        // and the panel is unlocked.
        if (result == null) {
            if (txBar != null) txBar.Fail("Server unavailable. Try again.");
            bankConvertInProgress = false;
            RefreshBankPanel();
            return;
        }
        if (!result.ok) {
            // The server's reason code is turned into readable text by ConvertMcReasonToText
            // before it is shown in the transaction bar.
            string err = ConvertMcReasonToText(result.reason_code);
            if (txBar != null) txBar.Fail("Conversion failed: " + err);
            bankConvertInProgress = false;
            RefreshBankPanel();
            return;
        }

        // Success: apply authoritative values from server.
        if (MetaProgression.Instance != null) {
            // The debit, CC credit and new MC balance all come from the server response rather
            // than from the local preview, so local state follows what the server recorded.
            MetaProgression.Instance.ApplyConversion(
                result.mc_debited, result.cc_amount, result.new_mc_balance);
        }
        if (SFXManager.Instance != null)
            SFXManager.Instance.Play(SFXType.CrystalCoreConvert, 0.9f);

        if (txBar != null) {
            txBar.Complete(
                string.Format("Converted {0:F3} CC", result.cc_amount),
                result.explorer_url);
        }

        // The selection is cleared after a success, so the preview returns to its prompt and
        // CONVERT stays disabled until a new amount is chosen.
        bankSelectedMcAmount = 0;
        bankConvertInProgress = false;
        RefreshBankPanel();
        RefreshHub();  // refresh CCORE tile balance
    }

    // =========================================================================
    // GUILD HISTORY ROWS
    // =========================================================================

    void ClearGuildPayoutRows() {
        // Destroys every row built by the last rebuild and empties the list; entries that were
        // already destroyed elsewhere are skipped.
        for (int i = 0; i < guildPayoutRowObjects.Count; i++) {
            if (guildPayoutRowObjects[i] != null)
                Destroy(guildPayoutRowObjects[i]);
        }
        guildPayoutRowObjects.Clear();
    }

    void SetGuildEmptyMessage(string msg) {
        // Setting a message also makes the text visible again, since a successful rebuild hides
        // it.
        if (guildEmptyText == null) return;
        guildEmptyText.text = msg;
        guildEmptyText.gameObject.SetActive(true);
    }

    void OnWalletAuthenticatedRefreshGuild(string jwt) {
        // Once the wallet authenticates, only the guild panels that are currently showing are
        // refreshed, while the quest system is refreshed in every case.
        if (guildHistoryPanel != null && guildHistoryPanel.activeInHierarchy)
            RefreshGuildPayoutsAsync();
        if (guildBankPanel != null && guildBankPanel.activeInHierarchy)
            RefreshBankPanel();
        if (guildQuestsPanel != null && guildQuestsPanel.activeInHierarchy)
            RefreshQuestsFromServerAsync();
        if (QuestSystem.Instance != null)
            QuestSystem.Instance.RefreshFromServerAsync();
    }

    async void RefreshGuildPayoutsAsync() {
        // Rebuilds the history list from the server: it clears the old rows, shows a loading
        // message, fetches runs and conversions, merges them newest first and lays them out as
        // fixed-height rows inside the scroll content.
        ClearGuildPayoutRows();
        // If the empty-state text has ended up under the content object, it is moved back to the
        // content's parent and stretched to fill it, so it stays centred and is not scrolled with
        // the rows.
        if (guildEmptyText != null && guildEmptyText.transform.parent != null) {
            var p = guildEmptyText.transform.parent;
            if (p.gameObject == guildPayoutsContainer) {
                var grand = p.parent;
                if (grand != null) {
                    guildEmptyText.transform.SetParent(grand, false);
                    var gRt = guildEmptyText.GetComponent<RectTransform>();
                    if (gRt != null) {
                        gRt.anchorMin = new Vector2(0f, 0f);
                        gRt.anchorMax = new Vector2(1f, 1f);
                        gRt.offsetMin = Vector2.zero;
                        gRt.offsetMax = Vector2.zero;
                    }
                }
            }
        }
        SetGuildEmptyMessage("Loading...");

        // Without an authenticated wallet no request is made and the message explains why.
        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) {
            SetGuildEmptyMessage("Connect a wallet to view your run history.");
            return;
        }

        SupabaseClient.RunHistoryResponse resp = null;
        try {
            resp = await SupabaseClient.GetRunHistoryAsync();
        } catch (System.Exception) { }

        // The panel may have been closed while the request was awaited. Rows are only built while
        // it is still showing, and an earlier refresh may have built its rows meanwhile.
        if (guildHistoryPanel == null || !guildHistoryPanel.activeInHierarchy) return;
        ClearGuildPayoutRows();

        if (resp == null) {
            SetGuildEmptyMessage("Server unavailable. Try again later.");
            return;
        }

        // A missing runs or conversions array counts as empty, so a response that holds only one
        // kind still builds rows.
        int runCount = resp.runs != null ? resp.runs.Length : 0;
        int convCount = resp.conversions != null ? resp.conversions.Length : 0;
        if (runCount == 0 && convCount == 0) {
            SetGuildEmptyMessage("No runs yet. Survive and extract.");
            return;
        }
        guildEmptyText.gameObject.SetActive(false);

        // Merge runs + conversions into one list, sort by UTC time DESC so the
        // most recent activity is at the top.
        var merged = new List<HistoryRowData>(runCount + convCount);
        // Entries whose time is missing or cannot be parsed get sort key 0 and therefore fall to
        // the bottom of the newest-first order.
        for (int i = 0; i < runCount; i++) {
            merged.Add(new HistoryRowData {
                isRun = true,
                run = resp.runs[i],
                sortKey = ParseUtcMillis(resp.runs[i].utc_end_time),
            });
        }
        for (int i = 0; i < convCount; i++) {
            merged.Add(new HistoryRowData {
                isRun = false,
                conv = resp.conversions[i],
                sortKey = ParseUtcMillis(resp.conversions[i].utc_time),
            });
        }
        // Descending by sortKey (newest first).
        merged.Sort((a, b) => b.sortKey.CompareTo(a.sortKey));

        RectTransform contentRT = guildPayoutsContainer.GetComponent<RectTransform>();
        // Each row gets a 60 px slot and is drawn 4 px shorter to leave a gap. For three entries
        // the content is 180 px tall and the rows start at 0, -60 and -120.
        float rowH = 60f;
        float totalH = merged.Count * rowH;
        contentRT.sizeDelta = new Vector2(0, totalH);
        for (int i = 0; i < merged.Count; i++) {
            float yPos = -i * rowH;
            if (merged[i].isRun) {
                BuildGuildRunRowPx(merged[i].run, yPos, rowH - 4f);
            } else {
                BuildGuildConversionRowPx(merged[i].conv, yPos, rowH - 4f);
            }
        }
    }

    /// <summary>
    /// Turns an ISO timestamp into Unix epoch milliseconds for sorting and returns 0 for a null,
    /// empty or unparsable string.
    /// </summary>
    static long ParseUtcMillis(string iso) {
        // Timestamps arrive in server UTC; treat as UTC and convert to epoch
        // millis. InvariantCulture keeps parsing independent of the device
        // locale.
        if (string.IsNullOrEmpty(iso)) return 0;
        System.DateTime dt;
        if (System.DateTime.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal |
                System.Globalization.DateTimeStyles.AdjustToUniversal, out dt)) {
            // After AdjustToUniversal the parsed value is already UTC, so wrapping it with a zero
            // offset gives the matching epoch milliseconds.
            return new System.DateTimeOffset(dt, System.TimeSpan.Zero).ToUnixTimeMilliseconds();
        }
        return 0;
    }

    /// <summary>
    /// Builds one run row inside the scroll content: wave, cores awarded (marked DIED when the run
    /// was not extracted), a colour-coded validation status and the end date. The row is recorded
    /// in guildPayoutRowObjects so the next refresh removes it.
    /// </summary>
    void BuildGuildRunRowPx(SupabaseClient.RunHistoryRow run, float topPx, float heightPx) {
        var go = new GameObject("RunRow_" + run.run_id);
        go.transform.SetParent(guildPayoutsContainer.transform, false);
        var rt = go.AddComponent<RectTransform>();
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        // The row hangs from the top edge of the content at the given negative pixel offset and
        // spans its full width.
        rt.anchoredPosition = new Vector2(0f, topPx);
        rt.sizeDelta = new Vector2(0f, heightPx);
        var img = go.AddComponent<Image>();
        img.color = new Color(0.10f, 0.07f, 0.18f, 0.55f);

        // Wave
        MakeText("Wave", go.transform, 0.02f, 0, 0.18f, 1,
            string.Format("Wave {0}", run.wave_reached), 13,
            TextAnchor.MiddleLeft, new Color(0.85f, 0.85f, 0.95f));
        // Cores gained
        string coresText = run.extracted
            ? string.Format("{0:N0} MC", run.cores_awarded)
            : string.Format("{0:N0} MC · DIED", run.cores_awarded);
        // Extracted runs show their cores in green, while runs that ended in death use neutral
        // grey.
        Color coresColor = run.extracted ? new Color(0.45f, 1f, 0.55f) : new Color(0.85f, 0.85f, 0.85f);
        MakeText("Cores", go.transform, 0.20f, 0, 0.54f, 1,
            coresText, 13, TextAnchor.MiddleLeft, coresColor);
        // Validation badge
        string valText = string.IsNullOrEmpty(run.validation_status) ? "-" : run.validation_status;
        Color valColor;
        // The three known statuses get green, amber or red, and any other value, including null,
        // is shown in neutral grey.
        switch (run.validation_status) {
            case "valid":    valColor = new Color(0.40f, 0.95f, 0.55f); break;
            case "flagged":  valColor = new Color(0.95f, 0.80f, 0.30f); break;
            case "rejected": valColor = new Color(0.95f, 0.45f, 0.45f); break;
            default:         valColor = new Color(0.75f, 0.75f, 0.85f); break;
        }
        MakeText("Status", go.transform, 0.56f, 0, 0.78f, 1,
            valText, 13, TextAnchor.MiddleLeft, valColor);
        // Date (truncate to YYYY-MM-DD)
        string dateText = "";
        // Only the first 10 characters of the timestamp are kept, which for an ISO string is the
        // date part; shorter or empty values leave the date blank.
        if (!string.IsNullOrEmpty(run.utc_end_time) && run.utc_end_time.Length >= 10) {
            dateText = run.utc_end_time.Substring(0, 10);
        }
        MakeText("Date", go.transform, 0.80f, 0, 0.97f, 1,
            dateText, 11, TextAnchor.MiddleRight, new Color(0.7f, 0.7f, 0.8f));

        guildPayoutRowObjects.Add(go);
    }

    /// <summary>
    /// Builds one conversion row in the same slot layout as a run row, with a CONVERT tag, the MC
    /// debited and CC credited, the status and the date, and records it for removal on the next
    /// refresh.
    /// </summary>
    void BuildGuildConversionRowPx(SupabaseClient.ConversionRow conv, float topPx, float heightPx) {
        var go = new GameObject("ConvRow_" + conv.id);
        go.transform.SetParent(guildPayoutsContainer.transform, false);
        var rt = go.AddComponent<RectTransform>();
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = new Vector2(0f, topPx);
        rt.sizeDelta = new Vector2(0f, heightPx);
        var img = go.AddComponent<Image>();
        // Slightly different tint so the player can tell at a glance which
        // rows are runs vs conversions.
        img.color = new Color(0.16f, 0.10f, 0.22f, 0.65f);

        // Type tag
        MakeText("Type", go.transform, 0.02f, 0, 0.18f, 1,
            "CONVERT", 14, TextAnchor.MiddleLeft, new Color(0.75f, 0.55f, 0.95f));
        // Amount: debit → credit
        string amt = string.Format("{0:N0} MC → {1:0.######} CC",
            conv.mc_amount, conv.cc_amount);
        // The CC amount is formatted with up to six decimals and no trailing zeros, so 1.5 CC is
        // shown as 1.5 and not 1.500000.
        MakeText("Amount", go.transform, 0.20f, 0, 0.62f, 1,
            amt, 16, TextAnchor.MiddleLeft, new Color(0.55f, 0.95f, 0.85f));
        // Status
        string stText = string.IsNullOrEmpty(conv.status) ? "-" : conv.status;
        // Only the status "complete" is shown in green; every other status is grey.
        Color stColor = conv.status == "complete"
            ? new Color(0.40f, 0.95f, 0.55f)
            : new Color(0.75f, 0.75f, 0.85f);
        MakeText("Status", go.transform, 0.64f, 0, 0.78f, 1,
            stText, 16, TextAnchor.MiddleLeft, stColor);
        // Date
        string dateText = "";
        if (!string.IsNullOrEmpty(conv.utc_time) && conv.utc_time.Length >= 10) {
            dateText = conv.utc_time.Substring(0, 10);
        }
        MakeText("Date", go.transform, 0.80f, 0, 0.97f, 1,
            dateText, 14, TextAnchor.MiddleRight, new Color(0.7f, 0.7f, 0.8f));

        guildPayoutRowObjects.Add(go);
    }

    /// <summary>
    /// Enters the guild menu from anywhere: HideAll clears the other panels first, then the guild
    /// panel opens with its first button focused and its balances refreshed.
    /// </summary>
    void OnGuildClicked() {
        HideAll();
        guildPanel.SetActive(true);
        SelectButton(guildButtons, 0);
        RefreshGuildBalances();
        KickServerRefreshIfAuthed();
    }

    /// <summary>
    /// Returns to the hub and refreshes it, so balances changed inside the guild (such as after a
    /// conversion) are shown at once.
    /// </summary>
    void OnGuildBackClicked() {
        guildPanel.SetActive(false);
        hubPanel.SetActive(true);
        RefreshHub();
        SelectButton(hubButtons, 0);
    }
}
