/*
 * Builds the Quests screen of the main menu at runtime from plain GameObjects and lets the player
 * inspect and accept guild contracts. BuildGuildQuestsPanel creates every section hidden: sign-up,
 * quest board, active contracts, recent completed, the event banner, a toast line and a Back
 * button. Board cards are keyed by quest id in shared dictionaries and open the detail modal
 * through OnQuestCardClicked. The modal is built lazily on first open and reads the contract
 * definition and the player's rank, license, balance and active count from QuestSystem. ACCEPT
 * hands the chosen key to RunTakeFlowAsync. ConvertMcReasonToText maps server reason codes to
 * player-facing sentences.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Solana.Unity.Rpc;
using Solana.Unity.Rpc.Builders;
using Solana.Unity.Rpc.Core.Http;
using Solana.Unity.Rpc.Messages;
using Solana.Unity.Rpc.Models;
using Solana.Unity.Programs;
using Solana.Unity.Wallet;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>Local-only display for server mint reason codes. Mirror of
    /// the server <c>MINT_REASON_TEXT</c> dict — converts an opaque code
    /// (e.g. "daily_cap_hit") to a human-readable sentence before it
    /// reaches the player. Add new codes here only; the server stays
    /// code-only.</summary>
    private static string ConvertMcReasonToText(string code) => code switch
    {
        "bad_amount" => "Amount must be a multiple of 1,250 MC.",
        "batch_misaligned" => "Amount must be a multiple of 1,250 MC.",
        "price_zero" => "Conversion rate not set. Try again later.",
        "insufficient_mc" => "Not enough MC.",
        "in_flight" => "Conversion already in progress.",
        "prior_attempt_failed" => "Previous conversion failed. Refresh and retry.",
        "cc_transfer_failed_refunded" => "On-chain transfer failed. Your MC was refunded.",
        "refund_failed_pending_reconciliation" => "On-chain transfer failed. Refund queued for review.",
        "confirm_exhausted_retries" => "Server timed out confirming. Refresh and check your balance.",
        "rollback_failed_after_transfer_refused" => "On-chain transfer failed; rollback also failed. Queued for review.",
        "session_superseded" => "Signed in elsewhere. Reconnect your wallet.",
        "account_banned" => "Account is banned. Contact support.",
        "daily_cap_hit" => "You've reached today's CC cap. Try again after midnight UTC.",
        _ => string.IsNullOrEmpty(code) ? "Unknown error." : $"Failed: {code}",
    };



    // Build the QuestDetailModal once on first use. Covers the whole parent
    // canvas with RectTransform anchors so the dimmer blanket sits over both
    // the menu AND the Quests sub-panel.
    private void EnsureQuestDetailModal()
    {
        // Idempotent guard: once the modal exists, later calls return at once, so every open
        // reuses the same objects and their cached field references.
        if (questDetailModal != null) return;
        // Without the menu canvas there is nothing to parent to, so the modal stays null and
        // OpenQuestDetailModal bails out on its own null check.
        if (menuCanvas == null) return;

        // The root stretches over the whole canvas with zero offsets, so its dimmer Image blocks
        // raycasts to everything drawn beneath it.
        questDetailModal = new GameObject("QuestDetailModal");
        questDetailModal.transform.SetParent(menuCanvas.transform, false);
        var rt = questDetailModal.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;

        // Dimmer edge-to-edge — clicking anywhere outside the card dismisses.
        questDetailDimmer = questDetailModal.AddComponent<Image>();
        // The dimmer Image sits on the root itself, so any click on the root rather than on the
        // card reaches the dimmer Button and closes the modal.
        questDetailDimmer.color = QUEST_MODAL_DIM;
        questDetailDimmer.raycastTarget = true;
        var dimmerBtn = questDetailModal.AddComponent<Button>();
        dimmerBtn.onClick.AddListener(CloseQuestDetailModal);
        // Every state colour is white and the transition is None, so pressing or hovering never
        // tints the dim colour.
        var dimmerColors = dimmerBtn.colors;
        dimmerColors.normalColor = Color.white;
        dimmerColors.highlightedColor = Color.white;
        dimmerColors.pressedColor = Color.white;
        dimmerColors.selectedColor = Color.white;
        dimmerColors.disabledColor = Color.white;
        dimmerBtn.colors = dimmerColors;
        dimmerBtn.transition = Selectable.Transition.None;

        // Card centered.
        var cardGO = new GameObject("DetailCard");
        cardGO.transform.SetParent(questDetailModal.transform, false);
        var card = cardGO.AddComponent<RectTransform>();
        // The card fills the middle 80% of the width and 70% of the height, from 0.1 to 0.9
        // horizontally and 0.15 to 0.85 vertically.
        card.anchorMin = new Vector2(0.1f, 0.15f);
        card.anchorMax = new Vector2(0.9f, 0.85f);
        card.offsetMin = Vector2.zero;
        card.offsetMax = Vector2.zero;

        // The card needs a raycast-target Image; otherwise clicks on empty card areas would fall
        // through to the dimmer behind it.
        var cardBg = cardGO.AddComponent<Image>();
        cardBg.color = QUEST_MODAL_BG;
        cardBg.raycastTarget = true;

        // Card background needs a Button so clicks land somewhere meaningful
        // (sits between the dimmer and the children).
        var cardBtn = cardGO.AddComponent<Button>();
        var cardColors = cardBtn.colors;
        cardColors.normalColor = Color.white;
        cardColors.highlightedColor = Color.white;
        cardColors.pressedColor = Color.white;
        cardColors.selectedColor = Color.white;
        cardColors.disabledColor = Color.white;
        cardBtn.colors = cardColors;
        cardBtn.transition = Selectable.Transition.None;

        var cardOutline = cardGO.AddComponent<Outline>();
        cardOutline.effectColor = QUEST_ACCENT_GOLD;
        cardOutline.effectDistance = new Vector2(2f, -2f);

        // Big parchment art — left third of the card. Same sprite as the card,
        // just larger. preserveAspect keeps the source aspect intact. Tint-to-
        // displayColor fallback when the sprite isn't assigned.
        var parchGO = new GameObject("Parchment");
        parchGO.transform.SetParent(cardGO.transform, false);
        var parchRT = parchGO.AddComponent<RectTransform>();
        // The art takes roughly the left 38% of the card width; raycastTarget is off so clicks on
        // it land on the card Button.
        parchRT.anchorMin = new Vector2(0.04f, 0.18f);
        parchRT.anchorMax = new Vector2(0.42f, 0.92f);
        parchRT.offsetMin = Vector2.zero;
        parchRT.offsetMax = Vector2.zero;
        questDetailParchmentImg = parchGO.AddComponent<Image>();
        questDetailParchmentImg.preserveAspect = true;
        questDetailParchmentImg.raycastTarget = false;

        // Right column start X (shifted right to make room for the parchment).
        questDetailNameText = MakeText("Name", cardGO.transform, 0.45f, 0.82f, 0.96f, 0.92f, "",
                32, TextAnchor.MiddleLeft, QUEST_ACCENT_GOLD);
        questDetailNameText.fontStyle = FontStyle.Bold;
        questDetailLoreText = MakeText("Lore", cardGO.transform, 0.45f, 0.55f, 0.96f, 0.80f, "",
            18, TextAnchor.UpperLeft, QUEST_LORE_COLOR);
        questDetailLoreText.fontStyle = FontStyle.Italic;
        questDetailHintText = MakeText("Hint", cardGO.transform, 0.45f, 0.46f, 0.96f, 0.54f, "",
            18, TextAnchor.MiddleLeft, QUEST_LABEL_COLOR);
        questDetailCostText = MakeText("Cost", cardGO.transform, 0.45f, 0.34f, 0.96f, 0.44f, "",
            22, TextAnchor.MiddleLeft, new UnityEngine.Color(0.95f, 0.55f, 0.55f));
        questDetailRewardText = MakeText("Reward", cardGO.transform, 0.45f, 0.22f, 0.96f, 0.32f, "",
            22, TextAnchor.MiddleLeft, QUEST_GREEN);

        var acceptGO = MakeButton("Accept", cardGO.transform, 0.06f, 0.04f, 0.46f, 0.16f, "ACCEPT",
            new UnityEngine.Color(0.3f, 0.55f, 0.3f),
            OnQuestDetailAccept, 20);
        // The Button is kept so its interactable flag can gate acceptance each time the modal
        // opens.
        questDetailAcceptButton = acceptGO.GetComponent<Button>();
        // GetComponentsInChildren with true also finds inactive children. The first Text found
        // becomes the label that OpenQuestDetailModal rewrites with the gating reason.
        var acceptLabels = acceptGO.GetComponentsInChildren<Text>(true);
        if (acceptLabels != null && acceptLabels.Length > 0) questDetailAcceptLabel = acceptLabels[0];

        // The Decline button needs no stored reference; it shares CloseQuestDetailModal with the
        // dimmer.
        MakeButton("Decline", cardGO.transform, 0.54f, 0.04f, 0.94f, 0.16f, "DECLINE",
            new UnityEngine.Color(0.4f, 0.2f, 0.25f),
            CloseQuestDetailModal, 20);

        // Moving the root to the last sibling draws it above the other canvas children present at
        // build time. It starts hidden until a contract is opened.
        questDetailModal.transform.SetAsLastSibling();
        questDetailModal.SetActive(false);
    }

    // Open the detail modal for a contract_key. Reads the QuestDef (with
    // server override applied) and populates name / lore / collect-target /
    // cost / reward. ACCEPT enabled iff not already active, not locked, fewer
    // than 5 active, rank ≥ required, license held, balance ≥ cost. On accept
    // the modal closes and RunTakeFlowAsync fires.
    public void OpenQuestDetailModal(string contractKey)
    {
        // The first call builds the modal; it can still be null if menuCanvas is missing.
        EnsureQuestDetailModal();
        if (questDetailModal == null) return;

        // A missing definition means QuestSystem has nothing for this key yet. The player gets a
        // toast, and the modal is neither populated nor shown.
        var defOpt = QuestSystem.GetQuestDef(contractKey);
        if (!defOpt.HasValue)
        {
            ShowQuestsToast("Contract details not loaded yet — refresh the Guild.");
            return;
        }
        var def = defOpt.Value;
        // Stored before the modal is shown; OnQuestDetailAccept reads it as the contract to take.
        questDetailQuestId = contractKey;

        if (questDetailNameText != null) questDetailNameText.text = def.displayName;
        // An empty lore blurb falls back to a generic guild line, so the lore box is never blank.
        string lore = string.IsNullOrEmpty(def.loreBlurb) ? "A new contract from the Adventurer's Guild." : def.loreBlurb;
        if (questDetailLoreText != null) questDetailLoreText.text = lore;

        string sampleDisplay = InventoryKeys.ToQuestSampleDisplayName(def.sampleType);
        if (questDetailHintText != null)
            questDetailHintText.text = $"Collect {def.requiredCount} {sampleDisplay}.";

        QuestSystem qs = QuestSystem.Ensure();
        // The tax is computed from the net reward. The gross shown is reward plus tax: with
        // rewardCC 4500 and a tax of 500, the line reads "REWARD: 5000 - 500 Tax = 4500 CC". A
        // zero tax shows only the net figure.
        int tax = qs.ComputeGuildTaxCC(def.rewardCC);
        if (questDetailCostText != null)
            questDetailCostText.text = $"COST: {def.costCC} CC  (Guild Tax)";
        if (questDetailRewardText != null)
        {
            int gross = def.rewardCC + tax;
            questDetailRewardText.text = tax > 0
                ? $"REWARD: {gross} - {tax} Tax = {def.rewardCC} CC"
                : $"REWARD: {def.rewardCC} CC";
        }

        // Load the article sprite from Resources. Falls back to a tinted image
        // when the asset doesn't exist yet.
        if (questDetailParchmentImg != null)
        {
            // With a sprite, the colour is reset to white so the art is not tinted. Without one,
            // the sprite is cleared and displayColor turns the Image into a plain coloured block.
            // Both branches set both properties so nothing from a previously opened contract
            // lingers.
            var sprite = LoadContractSprite(def.subjectArtKey);
            if (sprite != null)
            {
                questDetailParchmentImg.sprite = sprite;
                questDetailParchmentImg.color = Color.white;
            }
            else
            {
                questDetailParchmentImg.sprite = null;
                questDetailParchmentImg.color = def.displayColor;
            }
        }

        // Gating: ACCEPT is disabled unless every condition holds.
        bool alreadyActive = qs.HasActiveContract(contractKey);
        // Rank comparison casts the enum to int, so declaration order of the rank enum defines
        // which rank is higher.
        bool rankOk = (int)def.requiredRank <= (int)qs.CurrentRank;
        bool licenseOk = qs.HasGLicense;
        bool balanceOk = qs.LocalCCBalance >= def.costCC;
        // All six conditions must hold, including the fixed ceiling of 5 active contracts that the
        // label branch below also uses.
        bool canAccept = !alreadyActive && !def.isLocked && qs.ActiveCount < 5
            && licenseOk && rankOk && balanceOk;

        if (questDetailAcceptButton != null)
            questDetailAcceptButton.interactable = canAccept;
        if (questDetailAcceptLabel != null)
        {
            // The branches run in a fixed priority, so only the first failing condition is shown.
            // A contract that is both locked and unaffordable reads "LOCKED", and the affordable,
            // eligible case shows the price to pay.
            if (alreadyActive)             questDetailAcceptLabel.text = "ALREADY ACTIVE";
            else if (def.isLocked)         questDetailAcceptLabel.text = $"LOCKED — REQUIRES {def.requiredRank} RANK";
            else if (!rankOk)              questDetailAcceptLabel.text = $"REQUIRES {def.requiredRank} LICENSE";
            else if (!licenseOk)           questDetailAcceptLabel.text = "G LICENSE REQUIRED";
            else if (qs.ActiveCount >= 5)  questDetailAcceptLabel.text = $"MAX {5}/{5}";
            else if (!balanceOk)           questDetailAcceptLabel.text = $"NEED {def.costCC} CC";
            else                           questDetailAcceptLabel.text = $"PAY {def.costCC} CC TAX";
        }

        // The modal is re-raised to last sibling on each open, so it stays above canvas children
        // added after it was built.
        questDetailModal.transform.SetAsLastSibling();
        questDetailModal.SetActive(true);
    }

    public void CloseQuestDetailModal()
    {
        if (questDetailModal != null) questDetailModal.SetActive(false);
        // Clearing the id means a stray ACCEPT after closing finds an empty key and does nothing.
        questDetailQuestId = null;
    }

    private async void OnQuestDetailAccept()
    {
        // Guards against an accept with no contract selected, such as after the modal was closed.
        if (string.IsNullOrEmpty(questDetailQuestId)) return;
        // The key is copied first because CloseQuestDetailModal nulls questDetailQuestId before
        // the await runs.
        string captured = questDetailQuestId;
        CloseQuestDetailModal();
        await RunTakeFlowAsync(captured);
    }

    // Resources load for the per-contract article sprite. Returns null when
    // the asset isn't there yet (caller falls back to a tinted image).
    private static Sprite LoadContractSprite(string subjectArtKey)
    {
        // Null or empty keys skip the Resources lookup and go straight to the tinted fallback.
        if (string.IsNullOrEmpty(subjectArtKey)) return null;
        // The asset is looked up under the QuestContracts folder of any Resources directory;
        // Resources.Load returns null when no sprite exists at that path.
        return UnityEngine.Resources.Load<Sprite>("QuestContracts/" + subjectArtKey);
    }

    private void BuildGuildQuestsPanel(Transform parent)
    {
        // The panel background is forced to an opaque dark violet, whatever colour MakePanel gives
        // it.
        guildQuestsPanel = MakePanel("GuildQuestsPanel", parent);
        var bg = guildQuestsPanel.GetComponent<Image>();
        if (bg != null) bg.color = new UnityEngine.Color(0.06f, 0.04f, 0.10f, 1f);

        // Visual hierarchy top → bottom
        //   1. QUESTS title
        //   2. Adventurer rank + CC balance
        //   3. Sign-up scroll OR Quest board
        //   4. Contracts (active)
        //   5. Recent completed
        //   6. Toast, Back

        MakeText("QuestTitle", guildQuestsPanel.transform, 0.1f, 0.9f, 0.9f, 0.97f,
            "QUESTS", 44, TextAnchor.MiddleCenter, QUEST_ACCENT_GOLD);

        // Header row — rank on the left, CC chip on the right.
        questsHeaderText = MakeText("QuestRankRow", guildQuestsPanel.transform,
            0.1f, 0.85f, 0.6f, 0.90f, "Adventurer Rank: -", 18, TextAnchor.MiddleLeft, QUEST_LORE_COLOR);
        questsCCBalanceText = MakeText("QuestCCRow", guildQuestsPanel.transform,
            0.6f, 0.85f, 0.9f, 0.90f, "CC Balance: 0", 18, TextAnchor.MiddleRight,
            new UnityEngine.Color(0.45f, 0.95f, 0.85f));

        // Build order sets sibling order: later sections draw on top. The loud event panel is
        // built after the board and contracts so it overlays them, and the toast and Back come
        // later still.
        BuildSignUpSection(guildQuestsPanel.transform);
        BuildQuestBoardSection(guildQuestsPanel.transform);
        BuildContractsSection(guildQuestsPanel.transform);
        BuildRecentCompletedSection(guildQuestsPanel.transform);
        // Sign-up and quest board share the same 0.55 to 0.82 band and both start hidden, so the
        // screen shows at most one of them as the comment above describes.
        BuildLoudQuestEventPanel(guildQuestsPanel.transform);   // hidden until an event fires

        questsToastText = MakeText("QuestToast", guildQuestsPanel.transform,
            0.1f, 0.10f, 0.9f, 0.14f, "", 18, TextAnchor.MiddleCenter,
            new UnityEngine.Color(0.95f, 0.85f, 0.55f));

        // Back button at y 0.03-0.09.
        var backGO = MakeButton("QuestBack", guildQuestsPanel.transform, 0.40f, 0.03f, 0.60f, 0.09f, "BACK",
            new UnityEngine.Color(0.3f, 0.2f, 0.4f), OnGuildQuestsBackClicked, 20);
        // The list is reset before adding so rebuilding the panel does not leave a stale Back
        // button reference in it.
        guildQuestsButtons.Clear();
        guildQuestsButtons.Add(backGO.GetComponent<UnityEngine.UI.Button>());

        // The whole screen starts hidden and is shown elsewhere.
        guildQuestsPanel.SetActive(false);
    }

    // "Loud" event panel — sits in the middle of the Quests screen, over the
    // top of the Active Contracts strip. Hidden until an event fires.
    private void BuildLoudQuestEventPanel(Transform parent)
    {
        loudQuestEventPanel = new GameObject("LoudQuestEvent");
        loudQuestEventPanel.transform.SetParent(parent, false);
        var rT = loudQuestEventPanel.AddComponent<RectTransform>();
        // The banner occupies the centre half of the width between 0.40 and 0.52 height,
        // overlapping the top of the Active Contracts strip at 0.30 to 0.50.
        rT.anchorMin = new Vector2(0.25f, 0.40f);
        rT.anchorMax = new Vector2(0.75f, 0.52f);
        rT.offsetMin = Vector2.zero;
        rT.offsetMax = Vector2.zero;

        var bgImg = loudQuestEventPanel.AddComponent<Image>();
        bgImg.color = new UnityEngine.Color(0.06f, 0.05f, 0.10f, 0.96f);
        // The background Image is kept in loudQuestEventBorder; the green Outline added next is
        // not stored in a field.
        loudQuestEventBorder = bgImg;

        var border = loudQuestEventPanel.AddComponent<Outline>();
        border.effectColor = QUEST_GREEN;
        border.effectDistance = new Vector2(3f, -3f);

        // The text spans the full banner height with small side insets; the wording is set when an
        // event fires.
        loudQuestEventText = MakeText("LoudText", loudQuestEventPanel.transform,
            0.03f, 0f, 0.97f, 1f, "",
            30, TextAnchor.MiddleCenter,
            UnityEngine.Color.white);
        loudQuestEventText.fontStyle = FontStyle.Bold;

        loudQuestEventPanel.SetActive(false);
    }

    private void BuildSignUpSection(Transform parent)
    {
        signUpSection = new GameObject("SignUpSection");
        signUpSection.transform.SetParent(parent, false);
        var rT = signUpSection.AddComponent<RectTransform>();
        rT.anchorMin = new Vector2(0.10f, 0.55f);
        rT.anchorMax = new Vector2(0.90f, 0.82f);
        rT.offsetMin = Vector2.zero;
        rT.offsetMax = Vector2.zero;
        var bg = signUpSection.AddComponent<Image>();
        bg.color = new UnityEngine.Color(0.10f, 0.07f, 0.18f, 0.65f);

        // The lore text starts empty and takes the top half of the section; the button sits in the
        // lower band from 0.10 to 0.40.
        signUpLoreText = MakeText("SignUpLore", signUpSection.transform,
            0.05f, 0.50f, 0.95f, 0.95f,
            "",
            22, TextAnchor.MiddleCenter, QUEST_LORE_COLOR);
        signUpLoreText.fontStyle = FontStyle.Italic;

        var signUpGO = MakeButton("SignUpBtn", signUpSection.transform,
            0.30f, 0.10f, 0.70f, 0.40f, "SIGN UP AS ADVENTURER",
            new UnityEngine.Color(0.45f, 0.30f, 0.60f),
            OnSignUpClicked, 20);
        signUpButton = signUpGO.GetComponent<Button>();
        // As with the accept button, the first child Text becomes the label reference, so its
        // wording can be changed later through signUpButtonLabel.
        var labels = signUpGO.GetComponentsInChildren<Text>(true);
        if (labels != null && labels.Length > 0) signUpButtonLabel = labels[0];

        signUpSection.SetActive(false);
    }

    private void BuildQuestBoardSection(Transform parent)
    {
        questBoardSection = new GameObject("QuestBoardSection");
        questBoardSection.transform.SetParent(parent, false);
        var rT = questBoardSection.AddComponent<RectTransform>();
        // Y range 0.55-0.82 leaves vertical space for the middle Loud Quest
        // Event panel and the recent completions below.
        // Header + cards live within that 27% band.
        rT.anchorMin = new Vector2(0.05f, 0.55f);
        // The board occupies a slightly wider band than the sign-up scroll (0.05 to 0.95 across)
        // in the same vertical range.
        rT.anchorMax = new Vector2(0.95f, 0.82f);
        rT.offsetMin = Vector2.zero;
        rT.offsetMax = Vector2.zero;

        // Header strip pinned to the top edge of the section.
        MakeText("BoardHeader", questBoardSection.transform,
            0f, 0.88f, 1f, 1f, "AVAILABLE QUESTS",
            20, TextAnchor.MiddleLeft, QUEST_ACCENT_GOLD);

        // Cards need questBoardSection to exist already; RebuildQuestBoardCards returns early when
        // it is null.
        RebuildQuestBoardCards();
        questBoardSection.SetActive(false);
    }

    // Re-builds the card row from QuestSystem.QUEST_DEFS.
    private void RebuildQuestBoardCards()
    {
        // Tear down existing cards.
        for (int i = 0; i < questCardObjects.Count; i++)
        {
            // Unity's Destroy is deferred to the end of the frame, so old cards may still exist
            // for one frame while the new ones are created.
            if (questCardObjects[i] != null) Destroy(questCardObjects[i]);
        }
        questCardObjects.Clear();
        // The three dictionaries are keyed by questId and cleared together with the list, so no
        // entry points at a destroyed card.
        questCardButtons.Clear();
        questCardTakeBars.Clear();
        questCardTakeLabels.Clear();

        var defs = QuestSystem.QUEST_DEFS;
        int n = defs.Length;
        // With no definitions, or before the section exists, the board is left empty after
        // teardown.
        if (n == 0 || questBoardSection == null) return;

        float sideMargin = 0.012f;
        float gap = 0.012f;
        // Width is shared evenly after n+1 margins, and the gap equals the margin. With n = 4,
        // cardW is (1 - 0.012 × 5) / 4 = 0.235, so the cards start at 0.012, 0.259, 0.506 and
        // 0.753 and the last ends at 0.988, leaving the same 0.012 on the right.
        float cardW = (1f - (sideMargin * (n + 1))) / n;

        for (int i = 0; i < n; i++)
        {
            float xMin = sideMargin + i * (cardW + gap);
            float xMax = xMin + cardW;
            BuildQuestCard(questBoardSection.transform, defs[i], xMin, xMax);
        }
    }

    private void BuildQuestCard(Transform parent, QuestDef def, float xMin, float xMax)
    {
        var card = new GameObject("Card_" + def.questId);
        card.transform.SetParent(parent, false);
        var rT = card.AddComponent<RectTransform>();
        rT.anchorMin = new Vector2(xMin, 0f);
        // Cards stop at 0.85 of the section height, below the header strip at 0.88 to 1.
        rT.anchorMax = new Vector2(xMax, 0.85f);
        rT.offsetMin = Vector2.zero;
        rT.offsetMax = Vector2.zero;

        var bg = card.AddComponent<Image>();
        bg.color = QUEST_BG_COLOR;

        // Outline is always blue — every quest card gets the same thin blue
        // border.
        var outline = card.AddComponent<Outline>();
        outline.effectColor = QUEST_BLUE;
        outline.effectDistance = new Vector2(2f, -2f);

        // A per-call local is captured so each card's listener opens its own contract id.
        String capturedId = def.questId;
        var btn = card.AddComponent<Button>();
        // The background is the Button's target graphic, so hover and press tints apply to the
        // whole card.
        btn.targetGraphic = bg;
        btn.onClick.AddListener(() => OnQuestCardClicked(capturedId));
        card.AddComponent<UIButtonSound>();

        // Indexer assignment means a duplicate questId replaces the earlier button entry, while
        // both card objects remain in questCardObjects and are still destroyed on rebuild.
        questCardButtons[def.questId] = btn;

        // Quest article — top part of the card. PNG-driven; falls back to a
        // tinted colour panel when the sprite hasn't been imported yet.
        var artGO = new GameObject("CardArt");
        artGO.transform.SetParent(card.transform, false);
        var artRT = artGO.AddComponent<RectTransform>();
        artRT.anchorMin = new Vector2(0.06f, 0.66f);
        artRT.anchorMax = new Vector2(0.94f, 0.96f);
        artRT.offsetMin = Vector2.zero;
        artRT.offsetMax = Vector2.zero;
        var art = artGO.AddComponent<Image>();
        art.preserveAspect = true;
        // Art ignores raycasts so clicks on it reach the card Button.
        art.raycastTarget = false;
        // Try to load the real article sprite from Resources. Path is set per
        // contract via QuestDef.subjectArtKey.
        var contractSprite = LoadContractSprite(def.subjectArtKey);
        // The same white-or-tint choice as the detail modal: a missing sprite becomes a
        // displayColor block.
        if (contractSprite != null)
        {
            art.sprite = contractSprite;
            art.color = Color.white;
        }
        else
        {
            art.sprite = null;
            art.color = def.displayColor;
        }

        // Quest name.
        MakeText("CardName", card.transform, 0.05f, 0.50f, 0.95f, 0.64f, def.displayName,
            20, TextAnchor.MiddleCenter, QUEST_LABEL_COLOR).fontStyle = FontStyle.Bold;

        // Collect: "Collect 50 vegetables" / "Collect 10 tokens"
        string collectSample = InventoryKeys.ToQuestSampleDisplayName(def.sampleType);
        MakeText("CardReq", card.transform, 0.05f, 0.36f, 0.95f, 0.48f,
            $"Collect {def.requiredCount} {collectSample}",
            15, TextAnchor.MiddleCenter, QUEST_DIM_COLOR);

        // Reward: "Reward: 5,000 - 500 Tax = 4,500 CC"
        int rewTax = QuestSystem.Ensure().ComputeGuildTaxCC(def.rewardCC);
        int rewGross = def.rewardCC + rewTax;
        string rewText = rewTax > 0
            ? $"Reward: {rewGross:N0} - {rewTax:N0} Tax = {def.rewardCC:N0} CC"
            : $"Reward: {def.rewardCC:N0} CC";
        MakeText("CardReward", card.transform, 0.05f, 0.20f, 0.95f, 0.36f, rewText,
            14, TextAnchor.MiddleCenter, QUEST_GREEN);

        // PAY bar — the action label always shows "PAY N CC TAX". Locked /
        // insufficient-balance / already-active state is communicated via the
        // detail modal (gated ACCEPT).
        var takeBarGO = new GameObject("TakeBar_" + def.questId);
        takeBarGO.transform.SetParent(card.transform, false);
        var takeBarRT = takeBarGO.AddComponent<RectTransform>();
        takeBarRT.anchorMin = new Vector2(0.06f, 0.06f);
        takeBarRT.anchorMax = new Vector2(0.94f, 0.20f);
        takeBarRT.offsetMin = Vector2.zero;
        takeBarRT.offsetMax = Vector2.zero;
        var takeBarImg = takeBarGO.AddComponent<Image>();
        takeBarImg.color = QUEST_BAR_TAKE;
        // Neither the bar nor its label catches raycasts, so a click on the PAY bar still reaches
        // the card Button and opens the modal.
        takeBarImg.raycastTarget = false;
        // Bars and labels are stored by questId so other code can recolour or relabel a card
        // without searching the hierarchy.
        questCardTakeBars[def.questId] = takeBarImg;

        var takeLabelText = MakeText("TakeLabel", takeBarGO.transform,
            0f, 0f, 1f, 1f, $"PAY {def.costCC} CC TAX",
            18, TextAnchor.MiddleCenter, Color.white);
        takeLabelText.fontStyle = FontStyle.Bold;
        takeLabelText.raycastTarget = false;
        questCardTakeLabels[def.questId] = takeLabelText;

        // Tracked for destruction on the next rebuild.
        questCardObjects.Add(card);
    }

    private void BuildContractsSection(Transform parent)
    {
        contractsSection = new GameObject("ContractsSection");
        contractsSection.transform.SetParent(parent, false);
        var rT = contractsSection.AddComponent<RectTransform>();
        // Y range 0.30-0.50 — above the Recent Completed strip (0.04-0.28).
        rT.anchorMin = new Vector2(0.05f, 0.30f);
        rT.anchorMax = new Vector2(0.95f, 0.50f);
        rT.offsetMin = Vector2.zero;
        rT.offsetMax = Vector2.zero;

        MakeText("ContractsHeader", contractsSection.transform,
            0f, 0.88f, 1f, 1f, "ACTIVE CONTRACTS",
            20, TextAnchor.MiddleLeft, QUEST_ACCENT_GOLD);

        // Contract rows go into this container under the header; it fills the lower 86% of the
        // section.
        contractsContainer = new GameObject("ContractsContainer");
        contractsContainer.transform.SetParent(contractsSection.transform, false);
        var containerRT = contractsContainer.AddComponent<RectTransform>();
        containerRT.anchorMin = new Vector2(0f, 0f);
        containerRT.anchorMax = new Vector2(1f, 0.86f);
        containerRT.offsetMin = Vector2.zero;
        containerRT.offsetMax = Vector2.zero;

        // The empty-state text fills the whole container and shares its parent with any contract
        // rows.
        contractsEmptyText = MakeText("ContractsEmpty", contractsContainer.transform,
            0f, 0f, 1f, 1f, "No active contracts. Take a quest above.",
            18, TextAnchor.MiddleCenter, QUEST_DIM_COLOR);
        contractsEmptyText.fontStyle = FontStyle.Italic;

        contractsSection.SetActive(false);
    }

    // Recent Completed — up to 5 rows, filled by BuildRecentCompletedRows.
    private void BuildRecentCompletedSection(Transform parent)
    {
        recentCompletedSection = new GameObject("RecentCompletedSection");
        recentCompletedSection.transform.SetParent(parent, false);
        var rT = recentCompletedSection.AddComponent<RectTransform>();
        rT.anchorMin = new Vector2(0.05f, 0.04f);
        rT.anchorMax = new Vector2(0.95f, 0.28f);
        rT.offsetMin = Vector2.zero;
        rT.offsetMax = Vector2.zero;

        MakeText("RecentCompletedHeader", recentCompletedSection.transform,
            0f, 0.85f, 1f, 1f, "RECENT COMPLETED",
            20, TextAnchor.MiddleLeft, QUEST_ACCENT_GOLD);

        // The container stops at 0.84, just under the header strip that starts at 0.85.
        recentCompletedContainer = new GameObject("RecentCompletedContainer");
        recentCompletedContainer.transform.SetParent(recentCompletedSection.transform, false);
        var containerRT = recentCompletedContainer.AddComponent<RectTransform>();
        containerRT.anchorMin = new Vector2(0f, 0f);
        containerRT.anchorMax = new Vector2(1f, 0.84f);
        containerRT.offsetMin = Vector2.zero;
        containerRT.offsetMax = Vector2.zero;

        recentCompletedEmptyText = MakeText("RecentCompletedEmpty", recentCompletedContainer.transform,
            0f, 0f, 1f, 1f, "No completed contracts yet.",
            16, TextAnchor.MiddleCenter, QUEST_DIM_COLOR);
        recentCompletedEmptyText.fontStyle = FontStyle.Italic;

        recentCompletedSection.SetActive(false);
    }

    private void ClearRecentCompletedRows()
    {
        // Null checks skip rows already destroyed through other paths. The list is emptied
        // afterward so the next build starts from zero.
        for (int i = 0; i < recentCompletedRows.Count; i++)
        {
            if (recentCompletedRows[i] != null) Destroy(recentCompletedRows[i]);
        }
        recentCompletedRows.Clear();
    }

    private void BuildRecentCompletedRows(QuestSystem qs)
    {
        // BuildRecentCompletedRows adds rows without removing earlier ones; old rows are removed
        // by ClearRecentCompletedRows.
        var rows = qs.RecentCompleted;
        // The visible count is capped by RECENT_COMPLETED_VISIBLE; an empty history builds nothing
        // and leaves the empty-state text untouched.
        int max = Mathf.Min(rows.Count, RECENT_COMPLETED_VISIBLE);
        if (max <= 0) return;
        float rowH = 0.20f;
        for (int i = 0; i < max; i++)
        {
            var row = rows[i];
            // Each row takes a fifth of the container height, trimmed 0.01 at top and bottom. Row
            // 0 spans 0.81 to 0.99, and row 4 spans 0.01 to 0.19, so five rows fill the container
            // top to bottom.
            float yMax = 1f - i * rowH - 0.01f;
            float yMin = 1f - (i + 1) * rowH + 0.01f;
            BuildRecentCompletedRow(row, yMin, yMax);
        }
    }
}
