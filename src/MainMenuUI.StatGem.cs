/*
 * Builds and runs a stat-reset confirmation overlay, a full-screen "signed in elsewhere" overlay,
 * a banner for retrying failed boss rewards, and the guild hub panel, and unhooks event handlers
 * when the menu is destroyed. The reset flow moves through a phase field. OpenStatGemOverlay fills
 * in the text and enters Confirming. TickStatGemOverlay, called repeatedly, turns a continuous
 * hold into Activating and then calls FinalizeStatGemReset once the activation bar is full.
 * BeginStatGemActivation may start a server request that FinalizeStatGemReset collects, and
 * CloseStatGemOverlay returns everything to Idle. Hold and activation start times use -1 to mean
 * "not started", and they are shared between these methods along with the pending server task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Solana.Unity.SDK;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Builds the whole reset overlay hidden: a dimmer over the full parent, a centred panel, a
    /// title, body text that stays empty until opened, a cancel button, a hold button with a fill
    /// image, and an activation row. The activation row covers the same band as both buttons. Only
    /// OpenStatGemOverlay makes it visible.
    /// </summary>
    void BuildStatGemOverlay(Transform parent)
    {
        statGemOverlay = new GameObject("StatGemOverlay");
        statGemOverlay.transform.SetParent(parent, false);
        var rt = statGemOverlay.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        var bg = statGemOverlay.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.75f);
        // The dimmer takes raycasts, so clicks anywhere outside the panel land here and never
        // reach the menu underneath.
        bg.raycastTarget = true;

        var panel = new GameObject("Panel");
        panel.transform.SetParent(statGemOverlay.transform, false);
        var prt = panel.AddComponent<RectTransform>();
        // The panel spans 22%–78% of the overlay's width and 30%–70% of its height, so it scales
        // with the screen instead of using fixed pixel sizes.
        prt.anchorMin = new Vector2(0.22f, 0.3f);
        prt.anchorMax = new Vector2(0.78f, 0.7f);
        prt.offsetMin = Vector2.zero;
        prt.offsetMax = Vector2.zero;
        var pimg = panel.AddComponent<Image>();
        pimg.color = new Color(0.1f, 0.06f, 0.16f, 0.98f);
        var ol = panel.AddComponent<Outline>();
        ol.effectColor = new Color(0.65f, 0.45f, 0.95f, 0.6f);
        ol.effectDistance = new Vector2(2f, 2f);

        var title = MakeText("Title", panel.transform, 0.05f, 0.78f, 0.95f, 0.95f, "RESET ALL STATS?", 36, TextAnchor.MiddleCenter, new Color(1f, 0.85f, 0.45f));
        title.fontStyle = FontStyle.Bold;

        // The body is left empty here because OpenStatGemOverlay rewrites it each time with the
        // current point count and cost.
        statGemBodyText = MakeText("Body", panel.transform, 0.06f, 0.48f, 0.94f, 0.76f, "", 20, TextAnchor.MiddleCenter, new Color(0.9f, 0.88f, 0.95f));

        // Cancel button
        statGemCancelButton = MakeButton("Cancel", panel.transform, 0.08f, 0.1f, 0.42f, 0.3f, "CANCEL", new Color(0.3f, 0.18f, 0.22f), OnStatGemCancelClicked, 20);

        // Hold-to-reset button with a horizontal fill that grows while held.
        statGemHoldButton = new GameObject("HoldResetBtn");
        // The hold button sits at 0.5–0.92 across, beside the cancel button at 0.08–0.42, and both
        // sit in the 0.1–0.3 vertical band.
        statGemHoldButton.transform.SetParent(panel.transform, false);
        var hrt = statGemHoldButton.AddComponent<RectTransform>();
        hrt.anchorMin = new Vector2(0.5f, 0.1f);
        hrt.anchorMax = new Vector2(0.92f, 0.3f);
        hrt.offsetMin = Vector2.zero;
        hrt.offsetMax = Vector2.zero;
        statGemHoldButton.AddComponent<Image>().color = new Color(0.45f, 0.12f, 0.12f);
        var hol = statGemHoldButton.AddComponent<Outline>();
        hol.effectColor = new Color(1f, 0.4f, 0.3f, 0.5f);
        hol.effectDistance = new Vector2(1f, 1f);

        GameObject fillWrap = new GameObject("FillWrap");
        fillWrap.transform.SetParent(statGemHoldButton.transform, false);
        var fwrt = fillWrap.AddComponent<RectTransform>();
        fwrt.anchorMin = Vector2.zero;
        fwrt.anchorMax = Vector2.one;
        fwrt.offsetMin = Vector2.zero;
        fwrt.offsetMax = Vector2.zero;
        statGemHoldFill = fillWrap.AddComponent<Image>();
        statGemHoldFill.color = new Color(0.95f, 0.25f, 0.2f, 0.85f);
        // A Filled horizontal image shows fillAmount as a fraction of the width from the left
        // edge; TickStatGemOverlay sets it from 0 to 1 as hold progress.
        statGemHoldFill.type = Image.Type.Filled;
        statGemHoldFill.fillMethod = Image.FillMethod.Horizontal;
        statGemHoldFill.fillOrigin = (int)Image.OriginHorizontal.Left;
        statGemHoldFill.fillAmount = 0f;
        // The fill and label ignore raycasts. A mouse press is judged by a rect test on the button
        // in IsStatGemHoldButtonPressed, not by what the pointer hits.
        statGemHoldFill.raycastTarget = false;

        statGemHoldButtonLabel = MakeText("HoldLabel", statGemHoldButton.transform, Vector2.zero, Vector2.one, "HOLD TO RESET", 22, TextAnchor.MiddleCenter, new Color(1f, 0.95f, 0.85f));
        statGemHoldButtonLabel.fontStyle = FontStyle.Bold;
        statGemHoldButtonLabel.raycastTarget = false;

        // Activation row: progress bar shown while the reset is being applied.
        statGemActivationRow = new GameObject("ActivationRow");
        statGemActivationRow.transform.SetParent(panel.transform, false);
        var arrt = statGemActivationRow.AddComponent<RectTransform>();
        // This row spans 0.08–0.92 in the same 0.1–0.3 band as the two buttons.
        // BeginStatGemActivation hides the buttons before showing the row, so they never overlap
        // on screen.
        arrt.anchorMin = new Vector2(0.08f, 0.1f);
        arrt.anchorMax = new Vector2(0.92f, 0.3f);
        arrt.offsetMin = Vector2.zero;
        arrt.offsetMax = Vector2.zero;

        GameObject arBg = new GameObject("Bg");
        arBg.transform.SetParent(statGemActivationRow.transform, false);
        var arBgRt = arBg.AddComponent<RectTransform>();
        arBgRt.anchorMin = Vector2.zero;
        arBgRt.anchorMax = Vector2.one;
        arBgRt.offsetMin = Vector2.zero;
        arBgRt.offsetMax = Vector2.zero;
        arBg.AddComponent<Image>().color = new Color(0.1f, 0.2f, 0.22f, 0.85f);

        GameObject arFill = new GameObject("Fill");
        arFill.transform.SetParent(statGemActivationRow.transform, false);
        var arFillRt = arFill.AddComponent<RectTransform>();
        arFillRt.anchorMin = Vector2.zero;
        arFillRt.anchorMax = Vector2.one;
        arFillRt.offsetMin = Vector2.zero;
        arFillRt.offsetMax = Vector2.zero;
        statGemActivationFill = arFill.AddComponent<Image>();
        statGemActivationFill.color = new Color(0.35f, 0.95f, 0.55f, 0.9f);
        statGemActivationFill.type = Image.Type.Filled;
        statGemActivationFill.fillMethod = Image.FillMethod.Horizontal;
        statGemActivationFill.fillOrigin = (int)Image.OriginHorizontal.Left;
        statGemActivationFill.fillAmount = 0f;
        statGemActivationFill.raycastTarget = false;

        statGemActivationLabel = MakeText("ActLabel", statGemActivationRow.transform, Vector2.zero, Vector2.one, "SYNCING WITH GUILD…", 22, TextAnchor.MiddleCenter, new Color(0.95f, 1f, 0.95f));
        statGemActivationLabel.fontStyle = FontStyle.Bold;
        statGemActivationLabel.raycastTarget = false;

        // Both objects are switched off once the hierarchy is complete, so a freshly built menu
        // shows no overlay.
        statGemActivationRow.SetActive(false);
        statGemOverlay.SetActive(false);
    }

    /// <summary>
    /// Works out what the reset would undo and cost, writes the body text, and shows the hold
    /// button only when a reset is both useful and affordable. It then resets the per-open state
    /// and shows the overlay.
    /// </summary>
    void OpenStatGemOverlay()
    {
        if (statGemOverlay == null) return;
        // Moving it to the last sibling draws it above everything else under the same parent.
        statGemOverlay.transform.SetAsLastSibling();

        int allocatedPoints = 0;
        if (PlayerStats.Instance != null)
        {
            var ps = PlayerStats.Instance;
            // The allocated total is the sum of eight permanent stat fields; if PlayerStats is
            // missing it stays 0, which hides the hold button.
            allocatedPoints = ps.permanentSTR + ps.permanentVIT + ps.permanentSPD + ps.permanentDEX
                              + ps.permanentINT + ps.permanentDEF + ps.permanentEVA + ps.permanentFAVOR;
        }

        long mc = MetaProgression.Instance != null ? MetaProgression.Instance.permanentCores : 0;
        int freeRemaining = MetaProgression.Instance != null ? MetaProgression.Instance.statGemFreeResetsRemaining : 0;
        long cost = MetaProgression.Instance != null ? MetaProgression.Instance.statGemNextCostMc : 0;
        string costLine;
        // Cost line cases: free ≥ 100 with cost 0 shows plain FREE RESET; free 2 shows "2 free
        // resets left"; free 0, cost 500 shows the cost in MC; free 0, cost 0 falls through to
        // FREE RESET.
        if (freeRemaining >= 100 && cost == 0)
            costLine = "<b>FREE RESET</b>\n";
        else if (freeRemaining > 0)
            costLine = $"<b>FREE RESET</b> - {freeRemaining} free reset{(freeRemaining == 1 ? "" : "s")} left.\n";
        else if (cost > 0)
        {
            // Gold when the balance covers the cost, red otherwise; for example cost 500 with 300
            // MC shows red.
            string colorHex = mc >= cost ? "#FFD166" : "#FF6B6B";
            costLine = $"<color={colorHex}><b>COST: {cost:N0} MC</b></color> " + $"(you have {mc:N0} MC).\n";
        }
        else
            costLine = "<b>FREE RESET</b>\n";
        if (statGemBodyText != null)
        {
            // Singular and plural follow the count: 1 gives "1 allocated stat point", 5 gives "5
            // allocated stat points".
            string body = allocatedPoints > 0
                ? $"Your {allocatedPoints} allocated stat point{(allocatedPoints == 1 ? "" : "s")} will return to unspent.\nAll 9 stats reset to zero.\nPER is untouched."
                : "Nothing to reset - no points allocated yet.\nCancel to close.";
            statGemBodyText.text = costLine + body;
        }

        // Only a paid reset with a short balance counts as unaffordable. With free 0, cost 500 and
        // mc 300 this is true and the hold button is hidden, leaving only CANCEL.
        bool cannotAfford = freeRemaining == 0 && cost > 0 && mc < cost;
        bool holdAllowed = allocatedPoints > 0 && !cannotAfford;

        // Start times go back to -1 and any earlier task reference is dropped, so reopening never
        // continues a previous hold or request.
        statGemPhase = StatGemResetPhase.Confirming;
        statGemHoldStart = -1f;
        statGemActivationStart = -1f;
        statGemServerTask = null;
        if (statGemHoldFill != null) statGemHoldFill.fillAmount = 0f;
        if (statGemHoldButton != null) statGemHoldButton.SetActive(holdAllowed);
        if (statGemCancelButton != null) statGemCancelButton.SetActive(true);
        if (statGemActivationRow != null) statGemActivationRow.SetActive(false);
        if (statGemHoldButtonLabel != null) statGemHoldButtonLabel.text = "HOLD TO RESET";
        statGemOverlay.SetActive(true);
    }

    /// <summary>
    /// Returns to Idle and forgets the task reference. A request still in flight is not cancelled;
    /// its result is simply no longer read.
    /// </summary>
    void CloseStatGemOverlay()
    {
        if (statGemOverlay != null) statGemOverlay.SetActive(false);
        statGemPhase = StatGemResetPhase.Idle;
        statGemHoldStart = -1f;
        statGemActivationStart = -1f;
        statGemServerTask = null;
    }

    /// <summary>
    /// Ignored only during Activating; in Confirming or Done the overlay closes.
    /// </summary>
    void OnStatGemCancelClicked()
    {
        if (statGemPhase == StatGemResetPhase.Activating) return; // locked during activation
        CloseStatGemOverlay();
    }

    /// <summary>
    /// Does nothing unless the overlay exists and is active. It uses unscaled time so progress
    /// still advances when Time.timeScale is 0. It falls back to 3 s hold and 4 s activation when
    /// no balance config exists.
    /// </summary>
    void TickStatGemOverlay()
    {
        if (statGemOverlay == null || !statGemOverlay.activeSelf) return;

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float holdDuration = cfg != null ? cfg.statGemResetHoldDuration : 3f;
        float activationDur = cfg != null ? cfg.statGemResetActivationDuration : 4f;
        float nowSec = Time.unscaledTime;

        if (statGemPhase == StatGemResetPhase.Confirming)
        {
            bool held = IsStatGemHoldButtonPressed();
            if (held)
            {
                // The first held frame records the start time. Any frame without a hold resets it
                // to -1 and empties the bar, so the hold must be unbroken. For example, with a 3 s
                // duration, 1.5 s held gives fill 0.5.
                if (statGemHoldStart < 0f) statGemHoldStart = nowSec;
                float t = Mathf.Clamp01((nowSec - statGemHoldStart) / holdDuration);
                if (statGemHoldFill != null) statGemHoldFill.fillAmount = t;
                // Reaching full fill switches the phase to Activating; the return below means the
                // activation branch starts on the next call.
                if (t >= 1f) BeginStatGemActivation();
            }
            else
            {
                statGemHoldStart = -1f;
                if (statGemHoldFill != null) statGemHoldFill.fillAmount = 0f;
            }
            return;
        }

        if (statGemPhase == StatGemResetPhase.Activating)
        {
            // Progress runs from the time BeginStatGemActivation recorded; with a 4 s duration, 2
            // s elapsed gives 0.5.
            float p = Mathf.Clamp01((nowSec - statGemActivationStart) / activationDur);
            if (statGemActivationFill != null) statGemActivationFill.fillAmount = p;
            // FinalizeStatGemReset sets the phase to Done before any await, so later calls match
            // neither branch and finalize runs only once.
            if (p >= 1f) FinalizeStatGemReset();
        }
    }

    /// <summary>
    /// Submit or gamepad A count as held wherever the pointer is. Returns false when the button or
    /// the input manager is missing.
    /// </summary>
    bool IsStatGemHoldButtonPressed()
    {
        if (statGemHoldButton == null) return false;
        GameInputManager im = GameInputManager.Instance;
        if (im == null) return false;

        if (im.SubmitHeld || im.GamepadAHeld) return true;

        // A mouse hold only counts while the pointer rests over the hold button.
        if (im.MouseHeld)
        {
            RectTransform bRt = statGemHoldButton.GetComponent<RectTransform>();
            if (bRt != null && RectTransformUtility.RectangleContainsScreenPoint(bRt, im.MousePosition))
                return true;
        }
        return false;
    }

    void BeginStatGemActivation()
    {
        // Hiding both buttons removes the only way to cancel, matching the Activating guard in
        // OnStatGemCancelClicked.
        statGemPhase = StatGemResetPhase.Activating;
        statGemActivationStart = Time.unscaledTime;
        if (statGemHoldButton != null) statGemHoldButton.SetActive(false);
        if (statGemCancelButton != null) statGemCancelButton.SetActive(false);
        if (statGemActivationRow != null) statGemActivationRow.SetActive(true);
        if (statGemActivationFill != null) statGemActivationFill.fillAmount = 0f;

        // The server request runs while the activation animation plays. Guest
        // path: server task stays null and `FinalizeStatGemReset` falls through
        // to `ResetAllocatedStats()`.
        bool authed = WalletManager.Instance != null && WalletManager.Instance.IsAuthenticated;
        if (authed)
        {
            // Each activation sends a new GUID string as its request id.
            string requestId = System.Guid.NewGuid().ToString();
            statGemServerTask = SupabaseClient.ResetStatsAsync(requestId);
        }
        else
        {
            statGemServerTask = null;
        }
    }

    /// <summary>
    /// Collects the server answer if there is one and applies it. A guest instead gets a local
    /// reset, and an authenticated failure changes nothing. In every case it refreshes the shop and
    /// closes the overlay. It is async void, so callers do not wait for it.
    /// </summary>
    async void FinalizeStatGemReset()
    {
        statGemPhase = StatGemResetPhase.Done;

        // Bounded 2s wait: if the RPC is already done, this resolves immediately;
        // if still in flight, we proceed on whatever the server has returned by
        // then instead of blocking the finalize.
        SupabaseClient.ResetStatsResult result = null;
        if (statGemServerTask != null)
        {
            try
            {
                // An already finished task skips the delay; otherwise the wait ends after
                // whichever comes first, the task or 2 seconds.
                if (!statGemServerTask.IsCompleted)
                {
                    Task timeout = Task.Delay(TimeSpan.FromSeconds(2.0));
                    await Task.WhenAny(statGemServerTask, timeout);
                }
                // A task that faulted, was cancelled, or is still running after the timeout leaves
                // the result null. Exceptions from the request are swallowed by the empty catch
                // below.
                if (statGemServerTask.IsCompletedSuccessfully)
                    result = statGemServerTask.Result;
            }
            catch (Exception)
            {
            }
        }

        // On success the server's PER and unspent point values are applied, and the current UTC
        // time in ticks is stored under the "statGemLastUseUtcTicks" preference.
        if (result != null && result.ok)
        {
            // Apply the values returned by the server.
            if (PlayerStats.Instance != null)
                PlayerStats.Instance.ApplyStatGemReset(result.permanent_per, result.unspent_points);
            PlayerPrefs.SetString("statGemLastUseUtcTicks", DateTime.UtcNow.Ticks.ToString());
            PlayerPrefs.Save();
        }
        else
        {
            // Guest (no wallet authenticated → server task never ran): reset
            // locally so the gemstone still works offline. Authenticated
            // failures silently no-op.
            bool guest = WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated;
            if (guest)
            {
                if (PlayerStats.Instance != null)
                    PlayerStats.Instance.ResetAllocatedStats();
                PlayerPrefs.SetString("statGemLastUseUtcTicks", DateTime.UtcNow.Ticks.ToString());
                PlayerPrefs.Save();
            }
        }

        // The shop display is refreshed before closing so it reflects any change to points or
        // balance.
        RefreshShopDisplay();
        CloseStatGemOverlay();
    }

    // Full-screen takeover shown when this wallet signed in on another device.
    // Sits above every other overlay; the only button attempts a fresh
    // authentication, and on failure the overlay is shown again.
    void BuildSessionSupersededOverlay(Transform parent)
    {
        sessionSupersededOverlay = new GameObject("SessionSupersededOverlay");
        sessionSupersededOverlay.transform.SetParent(parent, false);
        var rt = sessionSupersededOverlay.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        var bg = sessionSupersededOverlay.AddComponent<Image>();
        bg.color = new Color(0f, 0f, 0f, 0.85f);
        // At 0.85 alpha and with raycasts on, it hides and blocks the menu beneath while shown.
        bg.raycastTarget = true;

        var panel = new GameObject("Panel");
        panel.transform.SetParent(sessionSupersededOverlay.transform, false);
        var prt = panel.AddComponent<RectTransform>();
        prt.anchorMin = new Vector2(0.2f, 0.32f);
        prt.anchorMax = new Vector2(0.8f, 0.68f);
        prt.offsetMin = Vector2.zero;
        prt.offsetMax = Vector2.zero;
        var pimg = panel.AddComponent<Image>();
        pimg.color = new Color(0.1f, 0.1f, 0.16f, 0.98f);
        var ol = panel.AddComponent<Outline>();
        ol.effectColor = new Color(0.95f, 0.55f, 0.3f, 0.7f);
        ol.effectDistance = new Vector2(2f, 2f);

        var title = MakeText("Title", panel.transform, 0.05f, 0.78f, 0.95f, 0.95f,
            "SIGNED IN ELSEWHERE", 36, TextAnchor.MiddleCenter, new Color(1f, 0.75f, 0.4f));
        title.fontStyle = FontStyle.Bold;

        MakeText("Body", panel.transform, 0.06f, 0.32f, 0.94f, 0.76f,
            "Your wallet just signed in on another device.\nThis session has been disconnected.\n\n" +
            "Tap RECONNECT to take the session back here.",
            22, TextAnchor.MiddleCenter, new Color(0.92f, 0.92f, 0.95f));

        // The returned button object is not kept; the overlay's own show and hide calls are all
        // that control it.
        MakeButton("Reconnect", panel.transform, 0.3f, 0.1f, 0.7f, 0.27f, "RECONNECT",
            new Color(0.18f, 0.4f, 0.22f), OnSessionSupersededReconnectClicked, 20);

        sessionSupersededOverlay.SetActive(false);
    }

    /// <summary>
    /// Does nothing if the overlay was never built. Moving it to the last sibling puts it above
    /// overlays built earlier under the same parent.
    /// </summary>
    void ShowSessionSupersededOverlay()
    {
        if (sessionSupersededOverlay == null) return;
        sessionSupersededOverlay.transform.SetAsLastSibling();
        sessionSupersededOverlay.SetActive(true);
    }

    /// <summary>
    /// The overlay is hidden before awaiting authentication. If WalletManager is missing it stays
    /// hidden with no retry; a false result shows it again.
    /// </summary>
    async void OnSessionSupersededReconnectClicked()
    {
        if (sessionSupersededOverlay != null) sessionSupersededOverlay.SetActive(false);
        if (WalletManager.Instance == null) return;
        bool ok = await WalletManager.Instance.AuthenticateAsync();
        // On failure, show the overlay again so the player can retry.
        if (!ok)
        {
            ShowSessionSupersededOverlay();
        }
    }

    /// <summary>
    /// Clears the shared Instance only when it still points at this object, then removes each
    /// handler from whichever of the other singletons still exist.
    /// </summary>
    void OnDestroy()
    {
        if (Instance == this) Instance = null;
        if (PlayerStats.Instance != null)
            PlayerStats.Instance.OnAttackSlotUnlocked -= OnAttackSlotUnlocked;
        if (WalletManager.Instance != null)
            WalletManager.Instance.OnSessionSuperseded -= ShowSessionSupersededOverlay;
        if (WalletManager.Instance != null)
            WalletManager.Instance.OnAuthenticated -= OnWalletAuthenticatedRefreshGuild;
        if (CharacterSkinManager.Instance != null)
            CharacterSkinManager.Instance.OnSkinChanged -= HandlePreviewSkinChanged;
        if (QuestSystem.Instance != null)
            QuestSystem.Instance.OnLocalCCChanged -= OnQuestCcChanged;
        // Release the character preview RT and destroy the preview avatar clone so
        // repeated MainMenu loads don't leak GPU memory or stale GameObjects.
        if (charPreviewRT != null)
        {
            // Release frees the render texture's GPU memory and Destroy removes the texture object
            // itself.
            charPreviewRT.Release();
            Destroy(charPreviewRT);
        }
        if (previewRoot != null) Destroy(previewRoot);
    }

    void RefreshGuildBalances()
    {
        RefreshAllCcDisplays();
        // Refresh boss retry banner visibility when guild panel renders - the
        // user might just be coming back to the hub after a recovery attempt
        // or a successful run elsewhere in the app.
        RefreshBossRetryBanner();
    }

    // Surfaced when BossKillRewards contains rows with status=failed; the
    // banner gives the player a manual retry and visibility into the lost rows.
    void RefreshBossRetryBanner()
    {
        // Counts failed reward rows and the distinct run ids among them. For example, failed rows
        // in runs A, A and B give "3 pending boss rewards from 2 runs". Failed rows with an empty
        // run_id add to the count but not to the run set.
        if (bossRetryBanner == null) return;
        var rewards = QuestSystem.Instance != null ? QuestSystem.Instance.BossKillRewards : null;
        int failedCount = 0;
        var failedRuns = new System.Collections.Generic.HashSet<string>();
        if (rewards != null)
        {
            for (int i = 0; i < rewards.Count; i++)
            {
                var r = rewards[i];
                if (r == null) continue;
                if (r.status != "failed") continue;
                failedCount++;
                if (!string.IsNullOrEmpty(r.run_id)) failedRuns.Add(r.run_id);
            }
        }

        if (failedCount == 0)
        {
            bossRetryBanner.SetActive(false);
            return;
        }

        bossRetryBanner.SetActive(true);
        if (bossRetryBannerText != null)
        {
            string where = failedRuns.Count == 1 ? "run" : "runs";
            // While a retry is running, the text reports the retry and the button is disabled so
            // it cannot start a second one.
            bossRetryBannerText.text = bossRetryInFlight
                ? $"Retrying {failedCount} pending boss rewards…"
                : $"{failedCount} pending boss rewards from {failedRuns.Count} {where}";
        }
        if (bossRetryBannerButton != null)
            bossRetryBannerButton.interactable = !bossRetryInFlight;
    }

    /// <summary>
    /// Sends the failed waves of each run to the server one run at a time, refreshes the reward
    /// cache, and reports the result on the transaction bar. The in-flight flag is set before the
    /// first await so repeated clicks return early.
    /// </summary>
    async void OnRetryFailedBossRewards()
    {
        if (bossRetryInFlight) return;
        if (QuestSystem.Instance == null) return;
        bossRetryInFlight = true;
        RefreshBossRetryBanner();
        txBar?.Begin();

        // Group failed rows by run_id and call the server claim wrapper for
        // each group's failed waves.
        var failedByRun = new System.Collections.Generic.Dictionary<string,
            System.Collections.Generic.List<int>>();
        var rewards = QuestSystem.Instance.BossKillRewards;
        for (int i = 0; i < rewards.Count; i++)
        {
            var row = rewards[i];
            if (row == null || row.status != "failed") continue;
            // Rows without a run_id are skipped here, so they stay in the banner's count without
            // ever being sent.
            if (string.IsNullOrEmpty(row.run_id)) continue;
            if (!failedByRun.TryGetValue(row.run_id, out var waves))
            {
                waves = new System.Collections.Generic.List<int>();
                failedByRun[row.run_id] = waves;
            }
            waves.Add(row.wave);
        }

        int paidGroups = 0;
        foreach (var kv in failedByRun)
        {
            // Calls are awaited one after another. A run counts as paid when its summary reports
            // at least one paid row; for example, two of three runs paying gives "Claimed 2 reward
            // groups".
            var result = await SupabaseClient.ClaimBossRewardsAsync(kv.Key, kv.Value.ToArray());
            if (result != null && result.ok && result.summary != null && result.summary.paid_count > 0)
                paidGroups++;
        }

        // Refresh the local boss-reward cache from the server.
        try { await QuestSystem.Instance.RefreshFromServerAsync(); }
        catch (Exception) { }

        if (paidGroups > 0)
            txBar?.Complete($"Claimed {paidGroups} reward group{(paidGroups == 1 ? "" : "s")}", null);
        else
            txBar?.Fail("No boss rewards could be claimed — try again.");

        // The banner is redrawn from the refreshed cache, so runs that were paid drop out of the
        // count.
        bossRetryInFlight = false;
        RefreshBossRetryBanner();
    }

    /// <summary>
    /// Builds the hidden guild hub: title, subtitle, CC balance text, the boss retry banner, a 2×2
    /// grid of service tiles, and a back button. It then builds the history, bank and quests panels
    /// under the same parent.
    /// </summary>
    void BuildGuildPanel(Transform parent)
    {
        guildPanel = MakePanel("GuildPanel", parent);
        var gpimg = guildPanel.GetComponent<Image>();
        if (gpimg != null) gpimg.color = new Color(0.06f, 0.04f, 0.1f, 1f);

        MakeText("GuildTitle", guildPanel.transform, 0.1f, 0.85f, 0.9f, 0.96f,
            "ADVENTURER'S GUILD", 44, TextAnchor.MiddleCenter, new Color(0.85f, 0.65f, 1f));
        MakeText("GuildSubtitle", guildPanel.transform, 0.1f, 0.79f, 0.9f, 0.85f,
            "Devnet Alpha - Pick a service",
            18, TextAnchor.MiddleCenter, new Color(0.65f, 0.55f, 0.85f));
        guildHubCCText = MakeText("GuildHubCC", guildPanel.transform, 0.6f, 0.85f, 0.92f, 0.9f,
            "CC Balance: 0", 18, TextAnchor.MiddleRight, GUILD_CC_COLOR);

        // Boss retry banner - sits between subtitle and tile grid so it's
        // impossible to miss after a recovery attempt. Hidden by default;
        // RefreshBossRetryBanner toggles based on failed-reward counts.
        bossRetryBanner = new GameObject("BossRetryBanner");
        bossRetryBanner.transform.SetParent(guildPanel.transform, false);
        var brRt = bossRetryBanner.AddComponent<RectTransform>();
        // The banner band 0.735–0.785 fits between the subtitle, which starts at 0.79, and the top
        // of the tile grid at 0.72.
        brRt.anchorMin = new Vector2(0.08f, 0.735f);
        brRt.anchorMax = new Vector2(0.92f, 0.785f);
        brRt.offsetMin = Vector2.zero;
        brRt.offsetMax = Vector2.zero;
        var brImg = bossRetryBanner.AddComponent<Image>();
        brImg.color = new Color(0.55f, 0.3f, 0.2f, 0.9f);
        bossRetryBannerText = MakeText("BossRetryText", bossRetryBanner.transform,
            0.02f, 0f, 0.7f, 1f, "",
            18, TextAnchor.MiddleLeft, new Color(1f, 0.92f, 0.85f));
        var brBtnGo = MakeButton("BossRetryBtn", bossRetryBanner.transform,
            0.72f, 0.1f, 0.98f, 0.9f, "RETRY",
            new Color(0.85f, 0.55f, 0.3f), OnRetryFailedBossRewards, 20);
        // The Button component is kept so RefreshBossRetryBanner can toggle interactable.
        bossRetryBannerButton = brBtnGo.GetComponent<Button>();
        bossRetryBanner.SetActive(false);

        // The list is cleared first so building the panel again does not leave duplicate entries.
        // Entries then follow the order shop, quests, history, bank, back.
        guildButtons.Clear();
        // Tiles use columns 0.08–0.48 and 0.52–0.92, and rows 0.44–0.72 and 0.16–0.44.
        guildButtons.Add(BuildGuildTile(guildPanel.transform, 0.08f, 0.44f, 0.48f, 0.72f,
            "SHOP", "Spend MC/CC on potions, gear, and pets.",
            new Color(0.45f, 0.3f, 0.6f), OnGuildShopTileClicked));
        guildButtons.Add(BuildGuildTile(guildPanel.transform, 0.52f, 0.44f, 0.92f, 0.72f,
            "QUESTS", "Daily bounties and weekly milestones - Coming Soon.",
            new Color(0.35f, 0.25f, 0.5f), OnGuildQuestsTileClicked));
        guildButtons.Add(BuildGuildTile(guildPanel.transform, 0.08f, 0.16f, 0.48f, 0.44f,
            "HISTORY", "Recent bounties and CCORE payouts.",
            new Color(0.3f, 0.3f, 0.5f), OnGuildHistoryTileClicked));
        guildButtons.Add(BuildGuildTile(guildPanel.transform, 0.52f, 0.16f, 0.92f, 0.44f,
            "GUILD BANK", "Convert banked MC into on-chain CCORE.",
            new Color(0.25f, 0.4f, 0.35f), OnGuildBankTileClicked));

        var backGo = MakeButton("GuildBack", guildPanel.transform, 0.4f, 0.04f, 0.6f, 0.12f,
            "BACK", new Color(0.3f, 0.2f, 0.4f), OnGuildBackClicked, 20);
        guildButtons.Add(backGo.GetComponent<Button>());

        guildPanel.SetActive(false);

        // These panels are created after the guild panel under the same parent, so they come later
        // in sibling order and draw above it.
        BuildGuildHistoryPanel(parent);
        BuildGuildBankPanel(parent);
        BuildGuildQuestsPanel(parent);
    }
}
