/*
 * Runs the quest board of the main menu. Each button handler checks wallet sign-in and the shared
 * questsServerBusy flag, then calls QuestSystem to sign up, refresh, accept, turn in or abandon,
 * and finally redraws through RefreshQuestsPanel. RefreshQuestsPanel shows or hides sections by G
 * License ownership, writes proving-quest progress, updates card labels, and destroys and rebuilds
 * the active-contract and recent-completed rows. Toasts, the loud event banner and the two-click
 * abandon confirmation each store an expiry time on unscaled time, and TickQuestsToast clears them
 * once that time passes. The async handlers set the busy flag before awaiting and clear it in a
 * finally block, so a thrown call does not lock the buttons.
 */
using System;
using System.Threading.Tasks;
using Solana.Unity.Rpc.Models;
using Solana.Unity.Rpc.Types;
using Solana.Unity.Wallet;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Builds one recent-completed row that stretches across the full width between the normalized
    /// heights yMin and yMax. The offsets are zero, so the row fills exactly that band of the
    /// container. The row is added to recentCompletedRows so the clear step can destroy it on the
    /// next redraw.
    /// </summary>
    void BuildRecentCompletedRow(SupabaseClient.RecentCompletedContractRow row, float yMin, float yMax)
    {
        var rowObj = new GameObject($"Completed_{row.id}");
        rowObj.transform.SetParent(recentCompletedContainer.transform, false);
        var rt = rowObj.AddComponent<RectTransform>();
        rt.anchorMin = new Vector2(0f, yMin);
        rt.anchorMax = new Vector2(1f, yMax);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        // A refund_only outcome switches the row to amber styling and shows the refunded accept
        // fee instead of a payout.
        bool refunded = row.payout_outcome == "refund_only";
        var img = rowObj.AddComponent<Image>();
        img.color = refunded ? new Color(0.18f, 0.14f, 0.08f, 0.92f) : new Color(0.06f, 0.18f, 0.10f, 0.92f);
        var outline = rowObj.AddComponent<Outline>();
        outline.effectColor = refunded ? new Color(1f, 0.65f, 0.30f) : QUEST_GREEN;
        outline.effectDistance = new Vector2(1.5f, -1.5f);

        var def = QuestSystem.GetQuestDef(row.contract_key);
        // Falls back to the raw contract_key when the key has no local quest definition.
        string name = def.HasValue ? def.Value.displayName : row.contract_key;
        var nameText = MakeText("Name", rowObj.transform, 0.02f, 0f, 0.5f, 1f, name, 16, TextAnchor.MiddleLeft, QUEST_LABEL_COLOR);
        nameText.fontStyle = FontStyle.Bold;

        string outcomeText;
        if (refunded)
        {
            // Dust amounts become CC by dividing by 1,000,000. For example, 2,500,000 dust
            // displays as 2.50 CC.
            double refundCC = row.accept_fee_paid_dust / 1_000_000.0;
            outcomeText = $"DAILY CAP — REFUNDED {refundCC:F2} CC";
        }
        else
        {
            double payoutCC = row.payout_dust / 1_000_000.0;
            double taxCC = row.reserved_tax_dust / 1_000_000.0;
            outcomeText = $"+{payoutCC:F2} CC  (Tax {taxCC:F2})";
        }
        MakeText("Outcome", rowObj.transform, 0.50f, 0f, 0.98f, 1f, outcomeText, 15, TextAnchor.MiddleLeft, refunded ? new Color(1f, 0.85f, 0.35f) : QUEST_GREEN);

        recentCompletedRows.Add(rowObj);
    }

    /// <summary>
    /// Reloads contract state from the server and redraws the board. It returns at once while
    /// another quest call is in flight. A signed-out user gets a toast and a redraw from the state
    /// already held locally.
    /// </summary>
    public async void RefreshQuestsFromServerAsync()
    {
        if (questsServerBusy) return;

        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated)
        {
            ShowQuestsToast("Sign in with your wallet to view contracts.");
            RefreshQuestsPanel();
            return;
        }

        questsServerBusy = true;
        ShowQuestsToast("Loading contracts...");
        bool serverReachable;
        try
        {
            serverReachable = await QuestSystem.Ensure().RefreshFromServerAsync();
        }
        finally
        {
            // Clearing the flag in finally keeps later clicks working even if the await throws.
            questsServerBusy = false;
        }

        // The loading toast is blanked only while it still shows that exact text, so a message set
        // by another handler in the meantime is kept.
        if (!serverReachable)
            ShowQuestsToast("Couldn't reach the Guild server.");
        else if (questsToastText != null && questsToastText.text == "Loading contracts...")
            questsToastText.text = "";

        // Cards are rebuilt first, and the panel refresh then writes their action labels and bar
        // colors.
        RebuildQuestBoardCards();
        RefreshQuestsPanel();
    }

    /// <summary>
    /// Handles a button with three stages. If the proving quest is not yet accepted, it is accepted
    /// locally with no server call and no busy flag. If sign-up is not yet allowed, a toast
    /// explains why. Otherwise the handler signs up through the server and reports the result on
    /// the transaction bar.
    /// </summary>
    async void OnSignUpClicked()
    {
        if (questsServerBusy) return;

        var qs = QuestSystem.Ensure();
        if (qs.ProvingNotAccepted)
        {
            qs.AcceptProvingQuest();
            ShowQuestsToast("Proving Quest accepted. Three trials, one run.");
            RefreshQuestsPanel();
            return;
        }
        if (!qs.IsSignUpEligible)
        {
            // Ineligible users are either already licensed or have not finished the proving quest,
            // and the toast names whichever applies.
            string reason = qs.HasGLicense ? "You already have your G License." : "Complete the proving quest first.";
            ShowQuestsToast(reason);
            return;
        }

        questsServerBusy = true;
        ShowQuestsToast("Signing you up at the Guild...");
        // txBar is optional, so every call to it goes through the null-conditional operator.
        txBar?.Begin();
        bool ok;
        try
        {
            ok = await qs.SignUpAsync();
        }
        finally
        {
            questsServerBusy = false;
        }
        if (ok)
            txBar?.Complete("G License claimed", null);
        else
            txBar?.Fail("Sign-up failed. Try again.");
        ShowQuestsToast(ok
            ? "Welcome, Adventurer. You may now accept G-rank contracts."
            : "Sign-up failed. Try again.");
        RefreshQuestsPanel();
    }

    /// <summary>
    /// Checks two things before opening the detail modal: the contract must not already be active,
    /// and fewer than 5 contracts may be active. The limit of 5 is written as a literal here, in
    /// RefreshQuestCards and in BuildContractRows, so all three places must change together.
    /// </summary>
    void OnQuestCardClicked(string questId)
    {
        var qs = QuestSystem.Ensure();
        if (qs.HasActiveContract(questId))
        {
            ShowQuestsToast("Already active. See ACTIVE CONTRACTS below.");
            return;
        }
        if (qs.ActiveCount >= 5)
        {
            ShowQuestsToast($"Max contracts ({5}/{5}). Turn one in or abandon.");
            return;
        }
        OpenQuestDetailModal(questId);
    }

    /// <summary>
    /// Returns a Task, unlike the other handlers, so a caller can await the whole accept flow. The
    /// definition is read before the call so its name and cost are ready for the result messages.
    /// </summary>
    async System.Threading.Tasks.Task RunTakeFlowAsync(string questId)
    {
        if (questsServerBusy) return;

        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated)
        {
            ShowQuestsToast("Sign in with your wallet to take a contract.");
            return;
        }

        var defBefore = QuestSystem.GetQuestDef(questId);
        questsServerBusy = true;
        ShowQuestsToast("Posting contract...");
        txBar?.Begin();

        QuestSystem.TakeOutcome outcome;
        try
        {
            outcome = await QuestSystem.Ensure().AcceptContractAsync(questId);
        }
        finally
        {
            questsServerBusy = false;
        }

        if (outcome.ok)
            txBar?.Complete(defBefore.HasValue ? "Contract accepted: " + defBefore.Value.displayName : "Contract accepted", null);
        else
            txBar?.Fail(outcome.reason);

        // On success the banner shows the cost as a negative amount in red. For example, a costCC
        // of 50 gives "-50 CC  Tax paid to Guild for ...". The toast is blanked so that only the
        // banner remains.
        if (outcome.ok && defBefore.HasValue)
        {
            int acceptCostDisplayed = defBefore.Value.costCC;
            ShowLoudQuestEvent(-acceptCostDisplayed, defBefore.Value.displayName, false, true, 0);
            if (questsToastText != null) questsToastText.text = "";
            // autoCompleted replaces the blanked toast with a ready-to-turn-in message.
            if (outcome.autoCompleted)
                ShowQuestsToast("Items already in your inventory — quest ready to turn in!");
        }
        else if (!outcome.ok)
        {
            ShowQuestsToast(outcome.reason);
        }
        RefreshQuestsPanel();
    }

    /// <summary>
    /// Claims payment for a finished contract. It follows the same busy-flag, transaction-bar and
    /// redraw pattern as the accept flow.
    /// </summary>
    async void OnTurnInClicked(string questId)
    {
        if (questsServerBusy) return;

        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated)
        {
            ShowQuestsToast("Sign in with your wallet to claim payment.");
            return;
        }

        var defBefore = QuestSystem.GetQuestDef(questId);
        questsServerBusy = true;
        ShowQuestsToast("Claiming reward...");
        txBar?.Begin();

        QuestSystem.TurnInOutcome outcome;
        try
        {
            outcome = await QuestSystem.Ensure().TurnInContractAsync(questId);
        }
        finally
        {
            questsServerBusy = false;
        }

        // A credited reward of zero gives a generic success label with no amount.
        if (outcome.ok)
            txBar?.Complete(outcome.rewardCredited > 0 ? $"Reward claimed: {outcome.rewardCredited} CC" : "Reward claimed", null);
        else
            txBar?.Fail(outcome.reason);

        if (outcome.ok && defBefore.HasValue)
        {
            // The guild tax is computed locally from the credited reward, only for display. The
            // banner adds the tax note only when this value is above zero.
            int taxAmt = QuestSystem.Ensure().ComputeGuildTaxCC(outcome.rewardCredited);
            ShowLoudQuestEvent(outcome.rewardCredited, defBefore.Value.displayName, true, false, taxAmt);
            if (questsToastText != null) questsToastText.text = "";
        }
        else if (!outcome.ok)
        {
            ShowQuestsToast(outcome.reason);
        }
        RefreshQuestsPanel();
    }

    /// <summary>
    /// Redraws the whole quest panel from QuestSystem state. It does nothing when the panel object
    /// is missing.
    /// </summary>
    void RefreshQuestsPanel()
    {
        if (guildQuestsPanel == null) return;
        var qs = QuestSystem.Ensure();
        var rank = qs.CurrentRank;
        bool hasLicense = qs.HasGLicense;

        if (questsHeaderText != null)
            questsHeaderText.text = hasLicense ? $"Adventurer Rank: {rank}" : "Adventurer Rank: -";

        RefreshAllCcDisplays();

        if (signUpSection != null)
        {
            // The sign-up section is visible only to players without a G License, and its content
            // follows the proving-quest state.
            signUpSection.SetActive(!hasLicense);
            if (!hasLicense)
            {
                var prog = qs.CurrentRunProgress;
                // Kills are clamped for display, so 7 kills shows "(5/5)". The met check on the
                // next lines uses the raw count.
                int kills = Mathf.Min(prog.bossKills, 5);
                string checkmark = "[X]";

                if (qs.ProvingState == QuestSystem.ProvingQuestState.NotAccepted)
                {
                    if (signUpLoreText != null)
                        signUpLoreText.text =
                            "You can join the Guild when you prove you have what it takes.\n\n" +
                            "Accept the proving quest to begin. You will need to complete\n" +
                            "all three trials in a single run to earn your G License.";
                    if (signUpButton != null) signUpButton.interactable = true;
                    if (signUpButtonLabel != null) signUpButtonLabel.text = "ACCEPT PROVING QUEST";
                }
                else if (qs.ProvingState == QuestSystem.ProvingQuestState.Active)
                {
                    // Each trial line starts with "[v]" when met and with checkmark "[X]" when not
                    // met. The targets of 500 HP, 5 bosses and level 30 are literals in this text.
                    string l1 = (prog.treeHealed ? "[v]" : checkmark) + $"  Heal the Tree to {500f:0} HP";
                    string l2 = (prog.bossKills >= 5 ? "[v]" : checkmark) + $"  Defeat {5} Bosses  ({kills}/{5})";
                    string l3 = (prog.levelReached ? "[v]" : checkmark) + $"  Reach Level {30}";

                    if (signUpLoreText != null)
                        signUpLoreText.text =
                            "PROVING QUEST - all three in ONE RUN:\n\n" +
                            l1 + "\n" +
                            l2 + "\n" +
                            l3 + "\n\n" +
                            "Progress resets each run until completed.";
                    // The button is disabled while the proving quest runs, because no action
                    // applies until it completes.
                    if (signUpButton != null) signUpButton.interactable = false;
                    if (signUpButtonLabel != null) signUpButtonLabel.text = "QUEST IN PROGRESS";
                }
                else if (qs.ProvingState == QuestSystem.ProvingQuestState.Complete)
                {
                    if (signUpLoreText != null)
                        signUpLoreText.text =
                            "Proving Quest cleared. The Guildmaster is ready to sign your G writ.\n\n" +
                            "Step forward to claim the Adventurer's mantle.";
                    if (signUpButton != null) signUpButton.interactable = true;
                    if (signUpButtonLabel != null) signUpButtonLabel.text = "SIGN UP AS ADVENTURER";
                }
            }
        }

        if (questBoardSection != null) questBoardSection.SetActive(hasLicense);
        // Card labels are refreshed only for licensed players, since the board is hidden
        // otherwise.
        if (hasLicense) { RefreshQuestCards(qs); }

        int activeCount = qs.ActiveCount;
        if (contractsSection != null) contractsSection.SetActive(hasLicense);
        if (contractsEmptyText != null) contractsEmptyText.gameObject.SetActive(activeCount == 0);

        // Rows are always cleared before any are rebuilt, so with no active contracts the
        // container is left empty.
        ClearContractRows();
        if (activeCount > 0)
            BuildContractRows(qs);

        if (recentCompletedSection != null)
        {
            recentCompletedSection.SetActive(hasLicense);
            ClearRecentCompletedRows();
            // A null RecentCompleted list counts as zero entries, which shows the empty text.
            int recentCount = qs.RecentCompleted?.Count ?? 0;
            if (recentCompletedEmptyText != null) recentCompletedEmptyText.gameObject.SetActive(recentCount == 0);
            if (recentCount > 0) BuildRecentCompletedRows(qs);
        }
    }

    /// <summary>
    /// Picks one action label and bar color per quest card, and the first matching case wins. The
    /// order is: active, locked, rank too low, no license, at the 5-contract cap, unaffordable,
    /// then takeable. For example, an unaffordable quest while at the cap shows "MAX 5/5" rather
    /// than the cost.
    /// </summary>
    void RefreshQuestCards(QuestSystem qs)
    {
        var defs = QuestSystem.QUEST_DEFS;
        bool atCap = qs.ActiveCount >= 5;

        for (int i = 0; i < defs.Length; i++)
        {
            var def = defs[i];
            bool isActive = qs.HasActiveContract(def.questId);
            // Compares ranks with >, so a rank ordered higher than the current one locks the card.
            bool rankLocked = def.requiredRank > qs.CurrentRank;
            bool affordable = qs.LocalCCBalance >= def.costCC;

            string actionText;
            Color barColor;
            if (isActive)
            {
                actionText = "ACCEPTED";
                barColor = QUEST_BAR_ACTIVE;
            }
            else if (def.isLocked)
            {
                actionText = $"LOCKED — {def.requiredRank} RANK";
                barColor = QUEST_BAR_LOCKED;
            }
            else if (rankLocked)
            {
                actionText = $"REQUIRES {def.requiredRank} LICENSE";
                barColor = QUEST_BAR_LOCKED;
            }
            else if (!qs.HasGLicense)
            {
                actionText = "G LICENSE REQUIRED";
                barColor = QUEST_BAR_LOCKED;
            }
            else if (atCap)
            {
                actionText = $"MAX {5}/{5}";
                barColor = QUEST_BAR_LOCKED;
            }
            else if (!affordable)
            {
                actionText = $"NEED {def.costCC} CC";
                barColor = QUEST_BAR_UNAFFORD;
            }
            else
            {
                actionText = $"PAY {def.costCC} CC TAX";
                barColor = QUEST_BAR_TAKE;
            }

            // Cards with no registered label or bar, or a destroyed one, are skipped without
            // error.
            if (questCardTakeLabels.TryGetValue(def.questId, out var lbl) && lbl != null)
                lbl.text = actionText;
            if (questCardTakeBars.TryGetValue(def.questId, out var bar) && bar != null)
                bar.color = barColor;
        }
    }

    /// <summary>
    /// Destroys every tracked contract row, skipping entries that are already gone, then empties
    /// the list for the next build.
    /// </summary>
    void ClearContractRows()
    {
        for (int i = 0; i < contractRowObjects.Count; i++)
        {
            if (contractRowObjects[i] != null)
                Destroy(contractRowObjects[i]);
        }
        contractRowObjects.Clear();
    }

    void BuildContractRows(QuestSystem qs)
    {
        var contracts = qs.ActiveContracts;
        int count = contracts.Count;
        // Uses five fixed slots of height 0.2 whatever the contract count. Row 0 spans from 0.81
        // to 0.99, with a margin of 0.01 at each edge.
        float slotH = 1f / Mathf.Max(1, 5);

        for (int i = 0; i < count; i++)
        {
            var ac = contracts[i];
            var defNullable = QuestSystem.GetQuestDef(ac.questId);
            // A contract with no definition is skipped but still uses up its slot index, which
            // leaves a blank band.
            if (!defNullable.HasValue) continue;
            var def = defNullable.Value;
            float yMax = 1f - (i * slotH) - 0.01f;
            float yMin = 1f - ((i + 1) * slotH) + 0.01f;
            BuildContractRow(def, qs.GetProgress(ac.questId), yMin, yMax);
        }
    }

    /// <summary>
    /// Builds one active-contract row with the quest name, a "cur / req" progress text, a turn-in
    /// button and an abandon button. Green styling marks a done contract and blue styling an
    /// unfinished one.
    /// </summary>
    void BuildContractRow(QuestDef def, (int cur, int req, bool done) progress, float yMin, float yMax)
    {
        var rowObj = new GameObject("Contract_" + def.questId);
        rowObj.transform.SetParent(contractsContainer.transform, false);
        var rt = rowObj.AddComponent<RectTransform>();
        rt.anchorMin = new Vector2(0f, yMin);
        rt.anchorMax = new Vector2(1f, yMax);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        var img = rowObj.AddComponent<Image>();
        img.color = progress.done ? new Color(0.06f, 0.18f, 0.1f, 0.92f) : QUEST_BG_COLOR;
        var outline = rowObj.AddComponent<Outline>();
        outline.effectColor = progress.done ? QUEST_GREEN : QUEST_BLUE;
        outline.effectDistance = new Vector2(1.5f, -1.5f);

        var nameText = MakeText("RowName", rowObj.transform, 0.02f, 0f, 0.36f, 1f, def.displayName, 18, TextAnchor.MiddleLeft, QUEST_LABEL_COLOR);
        nameText.fontStyle = FontStyle.Bold;
        MakeText("RowProgress", rowObj.transform, 0.36f, 0f, 0.62f, 1f,
            $"{progress.cur} / {progress.req}{(progress.done ? "  COMPLETE" : "")}",
            18, TextAnchor.MiddleLeft, progress.done ? QUEST_GREEN : QUEST_LABEL_COLOR);

        // The questId is copied into a local so the button lambda captures a stable value.
        string turnInCapId = def.questId;
        var turnInBtnGo = MakeButton("TurnIn_" + def.questId, rowObj.transform, 0.63f, 0.15f, 0.84f, 0.85f,
            progress.done ? "TURN IN" : "IN PROGRESS",
            progress.done
                ? new Color(0.30f, 0.75f, 0.40f)
                : new Color(0.32f, 0.40f, 0.55f),
            () => OnTurnInClicked(turnInCapId), 20);
        var turnInBtn = turnInBtnGo.GetComponent<Button>();
        // Turning in is possible only once progress reports done. Before that the button is a
        // disabled "IN PROGRESS" indicator.
        turnInBtn.interactable = progress.done;
        var turnInOutline = turnInBtnGo.AddComponent<Outline>();
        turnInOutline.effectColor = progress.done ? new Color(1f, 1f, 0.6f, 0.95f) : new Color(0.7f, 0.85f, 1f, 0.85f);
        turnInOutline.effectDistance = new Vector2(2f, -2f);
        // Every label under the button is forced to size 14, overriding whatever size MakeButton
        // applied.
        foreach (var turnInLabel in turnInBtnGo.GetComponentsInChildren<Text>(true))
            turnInLabel.fontSize = 14;

        string abandonCapId = def.questId;
        // The confirm state comes from fields rather than the row, so it survives the
        // destroy-and-rebuild of every redraw until it expires.
        bool pending = pendingAbandonId == def.questId && Time.unscaledTime <= pendingAbandonExpireAt;
        var abandonBtnGo = MakeButton("Abandon_" + def.questId, rowObj.transform, 0.86f, 0.15f, 0.98f, 0.85f,
            pending ? "OK?" : "X",
            pending ? new Color(0.85f, 0.30f, 0.20f) : new Color(0.55f, 0.22f, 0.22f),
            () => OnAbandonClicked(abandonCapId), 20);
        foreach (var abandonLabel in abandonBtnGo.GetComponentsInChildren<Text>(true))
            abandonLabel.fontSize = 14;

        contractRowObjects.Add(rowObj);
    }

    /// <summary>
    /// Abandons a contract with a two-click confirmation. The first click, or a click on another
    /// quest, arms a 5-second window. A second click on the same quest inside that window sends the
    /// server request.
    /// </summary>
    async void OnAbandonClicked(string questId)
    {
        if (questsServerBusy) return;

        if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated)
        {
            ShowQuestsToast("Sign in with your wallet to abandon a contract.");
            return;
        }

        if (pendingAbandonId != questId || Time.unscaledTime > pendingAbandonExpireAt)
        {
            pendingAbandonId = questId;
            pendingAbandonExpireAt = Time.unscaledTime + 5f;
            var defNullable = QuestSystem.GetQuestDef(questId);
            string name = defNullable.HasValue ? defNullable.Value.displayName : questId;
            int ingredientsKept = 0;
            // The forfeited sample count is capped at the quest requirement. For example, 12
            // server samples with 10 required shows 10.
            if (defNullable.HasValue && QuestSystem.Instance != null)
                ingredientsKept = Mathf.Min(QuestSystem.Instance.GetServerSampleCount(defNullable.Value.sampleType), defNullable.Value.requiredCount);
            ShowQuestsToast($"Click X again to abandon {name}. Forfeits {ingredientsKept} samples + CC cost (no refund).");
            // Redraws so that this row's abandon button changes from "X" to "OK?".
            RefreshQuestsPanel();
            return;
        }

        // The pending id is cleared before the request, so a failed abandon must be armed again
        // with a fresh click.
        pendingAbandonId = null;
        questsServerBusy = true;
        ShowQuestsToast("Abandoning contract...");
        QuestSystem.AbandonOutcome outcome;
        try
        {
            outcome = await QuestSystem.Ensure().AbandonContractAsync(questId);
        }
        finally
        {
            questsServerBusy = false;
        }

        if (outcome.ok)
        {
            var def = QuestSystem.GetQuestDef(questId);
            string name = def.HasValue ? def.Value.displayName : questId;
            ShowQuestsToast("Abandoned: " + name + ". Items forfeited.");
        }
        else
        {
            ShowQuestsToast(outcome.reason);
        }
        RefreshQuestsPanel();
    }

    /// <summary>
    /// Shows a toast for 4 seconds of unscaled time. Without the text component it does nothing,
    /// including not setting the expiry.
    /// </summary>
    void ShowQuestsToast(string message)
    {
        if (questsToastText == null) return;
        questsToastText.text = message;
        questsToastClearAt = Time.unscaledTime + 4f;
    }

    /// <summary>
    /// Shows the large banner for 7 seconds, green when positive and red otherwise. isTax takes
    /// precedence, and the guild tax note appears only for receipts with a taxAmount above zero.
    /// </summary>
    void ShowLoudQuestEvent(int amount, string contractName, bool positive, bool isTax, int taxAmount)
    {
        if (loudQuestEventPanel == null || loudQuestEventText == null) return;

        var col = positive
            ? new Color(0.4f, 1f, 0.55f, 0.95f)
            : new Color(1f, 0.45f, 0.4f, 0.95f);

        // A plus sign is added only for non-negative amounts, because negative ones already carry
        // their minus.
        string sign = amount >= 0 ? "+" : "";
        string msg;
        if (isTax)
            msg = $"{sign}{amount} CC  Tax paid to Guild for  {contractName}";
        else if (taxAmount > 0)
            msg = $"{sign}{amount} CC  received from  {contractName}  (Guild Tax: {taxAmount} CC)";
        else
            msg = $"{sign}{amount} CC  received from  {contractName}";

        loudQuestEventText.text = msg;
        loudQuestEventText.color = col;
        var eventOutline = loudQuestEventPanel.GetComponent<Outline>();
        if (eventOutline != null) eventOutline.effectColor = col;
        loudQuestEventPanel.SetActive(true);
        loudQuestEventClearAt = Time.unscaledTime + 7f;
    }

    /// <summary>
    /// Clears the expired toast, hides the expired banner and expires the abandon confirmation. It
    /// needs repeated calls to have any effect, and unscaledTime lets these timers run even when
    /// time scale is zero.
    /// </summary>
    void TickQuestsToast()
    {
        if (questsToastText != null && !string.IsNullOrEmpty(questsToastText.text) && Time.unscaledTime >= questsToastClearAt)
            questsToastText.text = "";
        if (loudQuestEventPanel != null && loudQuestEventPanel.activeSelf && Time.unscaledTime >= loudQuestEventClearAt)
            loudQuestEventPanel.SetActive(false);
        // After expiry the panel is redrawn only when visible, so the "OK?" button turns back into
        // "X".
        if (pendingAbandonId != null && Time.unscaledTime > pendingAbandonExpireAt)
        {
            pendingAbandonId = null;
            if (guildQuestsPanel != null && guildQuestsPanel.activeInHierarchy)
                RefreshQuestsPanel();
        }
    }
}
