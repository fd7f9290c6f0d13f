/*
 * Builds a hidden overlay canvas in Awake with a panel of stacked text lines and two buttons. Show
 * fills every line from a RunEndResult plus the run's stats, then reveals the canvas. When the
 * server answers later, ApplyServerSegments and UpdatePayoutStatus rewrite only the MC and payout
 * lines in place. The retry button's visibility is checked against RunLedger.HasPending, which
 * rereads the pending-submit file on disk each time.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The run-end results popup: how the run ended, wave, kills, time, cores kept and lost, levels
/// and points, MC (the server's split once it answers), items carried out, Orby, and the payout
/// status of the run's submit. RETURN TO HUB goes back to the hub; RETRY SUBMIT shows while a
/// submit is still pending and retries it now.
/// </summary>
public class RunResultsUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points at this instance.
    /// </summary>
    public static RunResultsUI Instance { get; private set; }

    private GameObject canvasObj;
    private Text titleText;
    private Text statsText;
    private Text coresText;
    private Text levelsText;
    private Text mcText;
    private Text itemsText;
    private Text petText;
    private Text payoutText;
    private Text footnoteText;
    private GameObject retryButton;

    private void Awake()
    {
        Instance = this;
        // The popup lives on its own canvas, so toggling canvasObj shows or hides everything at
        // once.
        canvasObj = UITheme.MakeOverlayCanvas("RunResultsCanvas", transform, 1000).gameObject;
        Transform panel = UITheme.MakePanel(canvasObj.transform, "RunResultsPanel").transform;

        // The lines fill horizontal bands from the top of the panel down, from the title at
        // 84%–94% to the footnote at 31%–36%, with the buttons below.
        titleText = MakeLine(panel, "ResultsTitle", 0.84f, 0.94f, 56, UITheme.TextPrimary, true);
        statsText = MakeLine(panel, "ResultsStats", 0.76f, 0.83f, 30, UITheme.TextPrimary, false);
        coresText = MakeLine(panel, "ResultsCores", 0.69f, 0.76f, 30, UITheme.AccentGold, false);
        levelsText = MakeLine(panel, "ResultsLevels", 0.63f, 0.69f, 26, UITheme.AccentPrimary, false);
        mcText = MakeLine(panel, "ResultsMc", 0.57f, 0.63f, 26, UITheme.AccentEmerald, false);
        itemsText = MakeLine(panel, "ResultsItems", 0.51f, 0.57f, 24, UITheme.TextSecondary, false);
        petText = MakeLine(panel, "ResultsPet", 0.45f, 0.51f, 24, UITheme.AccentGold, false);
        payoutText = MakeLine(panel, "ResultsPayout", 0.36f, 0.44f, 26, UITheme.TextPrimary, false);
        footnoteText = MakeLine(panel, "ResultsFootnote", 0.31f, 0.36f, 20, UITheme.TextMuted, false);

        UITheme.MakeButton("ResultsHubBtn", panel, new Vector2(0.36f, 0.12f), new Vector2(0.64f, 0.21f),
            "RETURN TO HUB", UITheme.AccentPrimary, OnReturnToHubClicked, null, 30);
        // Sits just above the hub button: 0.23–0.29 of the height against 0.12–0.21.
        retryButton = UITheme.MakeButton("ResultsRetryBtn", panel, new Vector2(0.40f, 0.23f), new Vector2(0.60f, 0.29f),
            "RETRY SUBMIT", UITheme.BgCard, OnRetryClicked, null, 24);

        // Built hidden, so the later setters can run before or after Show without popping the
        // panel up.
        canvasObj.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Every line spans 5%–95% of the panel width and is centred.
    /// </summary>
    private static Text MakeLine(Transform parent, string name, float yMin, float yMax, int size, Color color, bool bold)
    {
        Text t = UITheme.MakeText(parent, name, "", size, TextAnchor.MiddleCenter, color, bold);
        t.rectTransform.anchorMin = new Vector2(0.05f, yMin);
        t.rectTransform.anchorMax = new Vector2(0.95f, yMax);
        return t;
    }

    public void Show(RunEndResult result, int wave, int kills, float timeAlive, int buildLevel)
    {
        // Extraction is tested first, so a result flagged both as extraction and as tree death
        // reads EXTRACTED.
        if (result.wasExtraction) titleText.text = "EXTRACTED";
        else if (result.wasTreeDeath) titleText.text = "THE GREAT TREE HAS FALLEN";
        else titleText.text = "YOU HAVE FALLEN";
        // Both kinds of loss use red.
        titleText.color = result.wasExtraction ? UITheme.AccentEmerald : UITheme.AccentRed;

        // Floors, then clamps at zero: 125.9 s becomes 125 and shows "2:05"; a negative time shows
        // "0:00".
        int seconds = Mathf.Max(0, Mathf.FloorToInt(timeAlive));
        statsText.text = $"Wave {wave}   |   Kills {kills:N0}   |   Level {buildLevel}   |   Time {seconds / 60}:{seconds % 60:00}";
        // The lost part appears only when some cores were lost.
        coresText.text = result.coresLost > 0
            ? $"Cores kept {result.coresKept:N0}   |   Cores lost {result.coresLost:N0}"
            : $"Cores kept {result.coresKept:N0}";
        levelsText.text = $"Levels credited {result.levelsCredited} / {result.newLevelsReached}   |   Stat points +{result.pointsAwarded}";
        // Until the server answers, this shows the banked balance from before the run.
        ApplyServerSegments(result);
        itemsText.text = ItemsLine(result.itemsExtractedDelta);
        petText.text = result.petEquipped
            ? $"Orby Lv {result.petPreRunLevel} -> Lv {result.petPostRunLevel}   (+{result.petXPGained} XP)"
            : "";

        bool signedIn = WalletManager.Instance != null && WalletManager.Instance.IsAuthenticated;
        // Signed-in players get a blank line here, left for UpdatePayoutStatus to fill.
        payoutText.text = signedIn ? "" : "Playing offline - connect a wallet to bank MC";
        payoutText.color = UITheme.TextSecondary;
        footnoteText.text = "";
        retryButton.SetActive(RunLedger.HasPending);
        canvasObj.SetActive(true);

        // A lost run also offers the quick restart from the checkpoint.
        if (!result.wasExtraction && DeathRestartUI.Instance != null) DeathRestartUI.Instance.Show();
    }

    public void Hide()
    {
        canvasObj.SetActive(false);
    }

    /// <summary>The MC block: the banked balance before the run, then the server's split once it has answered.</summary>
    public void ApplyServerSegments(RunEndResult result)
    {
        // Example: direct 120, pending 30 and the rest 0 give "MC +120 banked   |   30 queued to
        // Guild Vault"; zero parts are left out.
        if (!result.serverSegmentsPresent)
        {
            mcText.text = $"Banked MC {result.preRunBankedMC:N0}";
            return;
        }
        var sb = new StringBuilder();
        sb.Append($"MC +{result.mcDirect:N0} banked");
        if (result.mcPending > 0) sb.Append($"   |   {result.mcPending:N0} queued to Guild Vault");
        if (result.mcPenaltyKept > 0) sb.Append($"   |   {result.mcPenaltyKept:N0} kept under penalty");
        if (result.mcToTreasury > 0) sb.Append($"   |   {result.mcToTreasury:N0} to treasury");
        mcText.text = sb.ToString();
    }

    /// <summary>The submit's state; isPending false marks a final refusal (no retry).</summary>
    public void UpdatePayoutStatus(string status, bool isPending = true, string explorerUrl = null, string footnote = null)
    {
        payoutText.text = status ?? "";
        payoutText.color = isPending ? UITheme.TextPrimary : UITheme.AccentRed;
        // Without a URL the line is the footnote or blank. With one it is the footnote, a space
        // and the URL, trimmed, so a null footnote leaves just the URL.
        footnoteText.text = string.IsNullOrEmpty(explorerUrl) ? (footnote ?? "") : $"{footnote} {explorerUrl}".Trim();
        // A final refusal hides retry even if the submit is still on disk.
        retryButton.SetActive(isPending && RunLedger.HasPending);
    }

    private static string ItemsLine(Dictionary<ShopItemType, int> delta)
    {
        if (delta == null || delta.Count == 0) return "";
        var parts = new List<string>();
        // Uses enum names in dictionary order, for example "HealthPotion x2".
        foreach (var kv in delta) parts.Add($"{kv.Key} x{kv.Value}");
        return "Items carried out: " + string.Join(", ", parts);
    }

    private void OnReturnToHubClicked()
    {
        Hide();
        // The popup hides even when the menu or GameManager is missing.
        if (MainMenuUI.Instance != null && GameManager.Instance != null)
            MainMenuUI.Instance.ShowHub(GameManager.Instance.GetLastRunResult());
    }

    private void OnRetryClicked()
    {
        if (GameManager.Instance == null) return;
        // Shown before the retry starts; with the default isPending, the retry button stays
        // visible while a submit is pending.
        UpdatePayoutStatus("Submitting...");
        GameManager.Instance.RetryPendingSubmitNow();
    }
}
