using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;

// Runs before default-order scripts so the managers created here exist before others look them up
[DefaultExecutionOrder(-1000)]
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Single live instance; a second GameManager destroys its own GameObject in Awake and clears
    /// nothing, while OnDestroy clears Instance only when it points at this object.
    /// </summary>
    public static GameManager Instance { get; private set; }
    
    [Header("Game State")]
    [SerializeField] private bool isPaused;
    
    private float gameStartTime;
    private int enemiesKilled;
    private int coresEarnedThisRun;   // latest core total reported by ResourceManager this run
    private PlayerHealth playerHealth;
    private TreeHealth treeHealth;
    private WaveManager waveManager;
    private RunEndResult lastRunResult;
    private bool waitingForTitleScreen = false;
    private bool isSubmitting;          // re-entry guard for extract submit
    /// <summary>
    /// Set only when an extract lands on a wave divisible by 10. Any death, any other extract and
    /// any fresh StartRun reset it to 0; a continue keeps it.
    /// </summary>
    private int carriedLeftoverCores;   // ground core value carried over when an extract keeps the world; 0 otherwise
    private int waveReached = 1;        // Most recent wave reached this run
    /// <summary>
    /// -1 means no extract has been captured since the last clear; HandleExtraction sets it, and
    /// ClearLastExtractedWave resets it.
    /// </summary>
    private int lastExtractedWave = -1; // wave captured at extract time; cleared by ClearLastExtractedWave
    
    public bool IsTitleScreenActive() => waitingForTitleScreen;
    
    private void Awake()
    {
        // The timer starts here so GetTimeAlive has a base even before the first run;
        // StartRunCoroutine resets it.
        if (Instance == null)
        {
            Instance = this;
            gameStartTime = Time.time;
        }
        else
        {
            // The duplicate returns before creating managers or pushing a pause, so the "boot"
            // pause is pushed only once.
            Destroy(gameObject);
            return;
        }
        
        // Create PauseManager
        if (Object.FindFirstObjectByType<PauseManager>() == null)
        {
            GameObject pauseObj = new GameObject("PauseManager");
            pauseObj.AddComponent<PauseManager>();
        }
        
        // Hold a "boot" pause until the first run starts
        PauseManager.Instance.PushPause("boot");

        // Subscribe to PauseManager's events
        PauseManager.Instance.OnPauseChanged += (paused) => { isPaused = paused; };
        // Set directly instead of waiting for OnPauseChanged, so the death and extract handlers
        // ignore events during setup even if the event never fires.
        isPaused = true; // Always-paused while setup runs
        
        // Create MetaProgression if it doesn't exist
        if (Object.FindFirstObjectByType<MetaProgression>() == null)
        {
            GameObject metaObj = new GameObject("MetaProgression");
            metaObj.AddComponent<MetaProgression>();
        }
        
        // Create BossPortal if it doesn't exist
        if (Object.FindFirstObjectByType<BossPortal>() == null)
        {
            GameObject portalObj = new GameObject("BossPortal");
            portalObj.AddComponent<BossPortal>();
        }
        
        // Create DeathRestartUI if it doesn't exist
        if (Object.FindFirstObjectByType<DeathRestartUI>() == null)
        {
            GameObject restartObj = new GameObject("DeathRestartUI");
            restartObj.AddComponent<DeathRestartUI>();
        }
        
        // Create RunResultsUI if it doesn't exist
        if (Object.FindFirstObjectByType<RunResultsUI>() == null)
        {
            GameObject resultsObj = new GameObject("RunResultsUI");
            resultsObj.AddComponent<RunResultsUI>();
        }
        
        // WalletManager -- wallet connection and authentication (before MainMenuUI, which subscribes to it)
        if (Object.FindFirstObjectByType<WalletManager>() == null)
        {
            GameObject wmObj = new GameObject("WalletManager");
            wmObj.AddComponent<WalletManager>();
        }

        // Create Character Skin Manager (before MainMenuUI, whose character preview subscribes to it)
        if (Object.FindFirstObjectByType<CharacterSkinManager>() == null)
        {
            GameObject skinObj = new GameObject("CharacterSkinManager");
            skinObj.AddComponent<CharacterSkinManager>();
        }

        // Create MainMenuUI if it doesn't exist
        if (Object.FindFirstObjectByType<MainMenuUI>() == null)
        {
            GameObject menuObj = new GameObject("MainMenuUI");
            menuObj.AddComponent<MainMenuUI>();
        }
        
        // Create SaveStateManager if it doesn't exist
        if (Object.FindFirstObjectByType<SaveStateManager>() == null)
        {
            GameObject saveObj = new GameObject("SaveStateManager");
            saveObj.AddComponent<SaveStateManager>();
        }
        
        // Create Touch Joystick if it doesn't exist
        if (Object.FindFirstObjectByType<TouchJoystick>() == null)
        {
            GameObject joystickObj = new GameObject("TouchJoystick");
            joystickObj.AddComponent<TouchJoystick>();
        }
        
        // Create performance systems
        if (Object.FindFirstObjectByType<PoolManager>() == null)
        {
            GameObject poolObj = new GameObject("PoolManager");
            poolObj.AddComponent<PoolManager>();
        }
        
        if (Object.FindFirstObjectByType<HitEffectManager>() == null)
        {
            GameObject hitObj = new GameObject("HitEffectManager");
            hitObj.AddComponent<HitEffectManager>();
        }
        
        // Create SFX Manager if it doesn't exist
        if (Object.FindFirstObjectByType<SFXManager>() == null)
        {
            GameObject sfxObj = new GameObject("SFXManager");
            sfxObj.AddComponent<SFXManager>();
        }
        
        // Create Inventory Manager if it doesn't exist
        if (Object.FindFirstObjectByType<InventoryManager>() == null)
        {
            GameObject invObj = new GameObject("InventoryManager");
            invObj.AddComponent<InventoryManager>();
        }
        // Create Game Input Manager if it doesn't exist
        if (Object.FindFirstObjectByType<GameInputManager>() == null)
        {
            GameObject inputObj = new GameObject("GameInputManager");
            inputObj.AddComponent<GameInputManager>();
        }
        
        // Create Drop Combiner if it doesn't exist
        if (Object.FindFirstObjectByType<DropCombiner>() == null)
        {
            GameObject combinerObj = new GameObject("DropCombiner");
            combinerObj.AddComponent<DropCombiner>();
        }

        // Orby companion
        if (Object.FindFirstObjectByType<PetSystem>() == null)
        {
            GameObject petObj = new GameObject("PetSystem");
            petObj.AddComponent<PetSystem>();
        }

        // Orby level-up UI
        if (Object.FindFirstObjectByType<PetLevelUpUI>() == null)
        {
            GameObject petUiObj = new GameObject("PetLevelUpUI");
            petUiObj.AddComponent<PetLevelUpUI>();
        }

        // Run Ledger (builds and buffers the extract submit)
        if (Object.FindFirstObjectByType<RunLedger>() == null)
        {
            GameObject ledgerObj = new GameObject("RunLedger");
            ledgerObj.AddComponent<RunLedger>();
        }

        // Local random drop authority, registered as the active DropAuthority
        if (Object.FindFirstObjectByType<LocalRandomDropAuthority>() == null)
        {
            GameObject authObj = new GameObject("LocalRandomDropAuthority");
            authObj.AddComponent<LocalRandomDropAuthority>();
            // Registered only when this method creates the authority; an authority already in the
            // scene is left to register itself.
            DropAuthority.SetInstance(authObj.GetComponent<LocalRandomDropAuthority>());
        }

        // Run save manager
        if (Object.FindFirstObjectByType<RunSaveManager>() == null)
        {
            GameObject saveObj = new GameObject("RunSaveManager");
            saveObj.AddComponent<RunSaveManager>();
        }
        
        // Create Pause Menu UI if it doesn't exist
        if (Object.FindFirstObjectByType<PauseMenuUI>() == null)
        {
            GameObject pauseMenuObj = new GameObject("PauseMenuUI");
            pauseMenuObj.AddComponent<PauseMenuUI>();
        }

        // MainThreadDispatcher -- runs queued work on Unity's main thread
        if (Object.FindFirstObjectByType<MainThreadDispatcher>() == null)
        {
            GameObject mtObj = new GameObject("MainThreadDispatcher");
            mtObj.AddComponent<MainThreadDispatcher>();
        }

        // Initialize pools
        if (PoolManager.Instance != null)
        {
            // Pools are sized once at boot. The three pickup pool sizes are passed in the order
            // PoolManager expects.
            PoolManager.Instance.InitDeathShardPool(200);
            PoolManager.Instance.InitPickupPools(250, 300, 50);
            PoolManager.Instance.InitBiteVFXPool(20);
            PoolManager.Instance.InitArrowPool(20);
            PoolManager.Instance.InitRockPool(10);
            PoolManager.Instance.InitBoomerangPool(5);
            PoolManager.Instance.InitOrbyProjectilePool(8);
        }
    }
    
    private void Start()
    {
        // Get references to existing managers
        playerHealth = PlayerHealth.Local;
        treeHealth = TreeHealth.Instance;
        waveManager = WaveManager.Instance;
        
        // Subscribe to events
        if (playerHealth != null)
        {
            // References are taken in Start, not Awake, so the other singletons have had their own
            // Awake first. Any of them missing at this point is never subscribed, even if it
            // appears later.
            playerHealth.OnPlayerDeath += HandlePlayerDeath;
        }
        
        if (treeHealth != null)
        {
            treeHealth.OnTreeDeath += HandleTreeDeath;
        }
        
        if (BossPortal.Instance != null)
        {
            BossPortal.Instance.OnPlayerExtract += HandleExtraction;
        }
        
        if (ResourceManager.Instance != null)
        {
            ResourceManager.Instance.OnCoresChanged += TrackCores;
        }

        // Wallet-authenticated refresh of persistent progression
        if (WalletManager.Instance != null)
        {
            WalletManager.Instance.OnAuthenticated += OnWalletAuthenticated;
        }

        // Background pending-submit loop: retries a buffered run submit
        // once a wallet session is available.
        StartCoroutine(BackgroundPendingSubmitLoop());
        
        // Check for TitleScreen FIRST (before showing menu)
        TitleScreen titleScreen = Object.FindFirstObjectByType<TitleScreen>();
        if (titleScreen != null)
        {
            // While this is true, OnTitleScreenDismissed is the only path to the hub; the flag
            // makes a second dismissal a no-op.
            waitingForTitleScreen = true;
            // Hide UI while TitleScreen is showing
            GameObject uiCanvas = GameObject.Find("UICanvas");
            if (uiCanvas != null)
            {
                uiCanvas.SetActive(false);
            }
            
            // Get notified when TitleScreen is dismissed
            titleScreen.gameObject.AddComponent<TitleScreenNotifier>();
        }
        else
        {
            // No TitleScreen, show main menu immediately
            if (MainMenuUI.Instance != null)
            {
                MainMenuUI.Instance.ShowHub();
            }
        }
    }
    
    /// <summary>Called when TitleScreen is dismissed - now shows Main Menu UI</summary>
    public void OnTitleScreenDismissed()
    {
        if (waitingForTitleScreen)
        {
            waitingForTitleScreen = false;
            
            // Show Main Menu UI
            if (MainMenuUI.Instance != null)
            {
                MainMenuUI.Instance.ShowHub();
            }
        }
    }
    
    private void OnDestroy()
    {
        if (playerHealth != null)
        {
            playerHealth.OnPlayerDeath -= HandlePlayerDeath;
        }
        
        if (treeHealth != null)
        {
            treeHealth.OnTreeDeath -= HandleTreeDeath;
        }
        
        if (BossPortal.Instance != null)
        {
            BossPortal.Instance.OnPlayerExtract -= HandleExtraction;
        }
        
        if (ResourceManager.Instance != null)
        {
            ResourceManager.Instance.OnCoresChanged -= TrackCores;
        }

        if (WalletManager.Instance != null)
        {
            WalletManager.Instance.OnAuthenticated -= OnWalletAuthenticated;
        }

        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    private void HandlePlayerDeath()
    {
        // isPaused also covers "runEnded", so a death after the run has already ended (or during
        // boot) does not call EndRun a second time.
        if (isPaused) return;
        EndRun(false, "Player Died", "The guardian has fallen!");
    }
    
    private void HandleTreeDeath()
    {
        if (isPaused) return;
        EndRun(false, "Tree Destroyed", "The Great Tree has been destroyed!");
    }
    
    /// <summary>
    /// Fires when WalletManager emits OnAuthenticated. Two jobs:
    ///   1. Pull server-truth progression and apply it to meta progression,
    ///      inventory and permanent stats.
    ///   2. If a pending submit was buffered by a prior extract, submit it now.
    /// </summary>
    private async void OnWalletAuthenticated(string jwt)
    {
        // Tracks whether this call set isSubmitting, so the finally block never clears a flag that
        // another submit owns.
        bool ownsSubmit = false;
        try
        {
            SupabaseClient.ProgressionResult snap = await SupabaseClient.GetProgressionAsync();
            if (snap != null)
            {
                if (MetaProgression.Instance != null) MetaProgression.Instance.OverrideFromServer(snap);
                if (InventoryManager.Instance != null) InventoryManager.Instance.SyncFromServerTender(snap.inventory);
                if (PlayerStats.Instance != null)
                {
                    PlayerStats.Instance.RestoreFromSaveData(
                        snap.permanent_str, snap.permanent_vit, snap.permanent_spd,
                        snap.permanent_dex, snap.permanent_int, snap.permanent_per,
                        snap.permanent_def, snap.permanent_eva, snap.permanent_favor,
                        snap.unspent_points);
                }
            }

            // Pending-submit replay guard
            if (isSubmitting || !RunLedger.HasPending) return;
            string pending = RunLedger.LoadPending();
            if (string.IsNullOrEmpty(pending)) return;

            isSubmitting = true;
            ownsSubmit = true;
            var replayResult = await SupabaseClient.SubmitExtractAsync(pending);
            // HandleSubmitResult clears the pending buffer only on a server answer; a null result
            // leaves it in place for the background loop.
            HandleSubmitResult(replayResult, pending);
        }
        catch (System.Exception)
        {
        }
        finally { if (ownsSubmit) isSubmitting = false; }
    }

    /// <summary>
    /// Background coroutine that retries a buffered pending submit. After an
    /// initial grace period it polls every offlineSubmitRetryIntervalSeconds
    /// and submits once a wallet session is authenticated.
    /// </summary>
    private IEnumerator BackgroundPendingSubmitLoop()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // 12 s and 30 s are used only when no GameBalanceConfig exists.
        float initialGrace = cfg != null ? cfg.offlineSubmitInitialGraceSeconds : 12f;
        float retryInterval = cfg != null ? cfg.offlineSubmitRetryIntervalSeconds : 30f;

        // Give wallet auth time to restore the prior session before replaying
        yield return new WaitForSecondsRealtime(initialGrace);

        // Loops for the GameManager's lifetime. Each tick skips while a submit is in flight,
        // nothing is buffered, or the wallet is not authenticated.
        while (true)
        {
            yield return new WaitForSecondsRealtime(retryInterval);
            if (isSubmitting) continue;
            if (!RunLedger.HasPending) continue;
            if (WalletManager.Instance == null || !WalletManager.Instance.IsAuthenticated) continue;

            string pending = RunLedger.LoadPending();
            if (string.IsNullOrEmpty(pending)) continue;
            // Not awaited. RetryPendingAsync sets isSubmitting synchronously before its first
            // await, so the next tick sees the flag.
            RetryPendingAsync(pending);
        }
    }

    /// <summary>
    /// Manual retry trigger for a buffered pending submit. Skips the grace
    /// window and tries immediately. Does nothing if there's no pending file to retry.
    /// </summary>
    public void RetryPendingSubmitNow()
    {
        if (isSubmitting) return;
        if (!RunLedger.HasPending) return;
        string pending = RunLedger.LoadPending();
        if (string.IsNullOrEmpty(pending)) return;
        RetryPendingAsync(pending);
    }

    /// <summary>Shared retry body so manual trigger and background loop behave identically.</summary>
    private async Task RetryPendingAsync(string pendingJson)
    {
        try
        {
            // The flag is cleared unconditionally in finally, so callers must check isSubmitting
            // before entering.
            isSubmitting = true;
            var result = await SupabaseClient.SubmitExtractAsync(pendingJson);
            HandleSubmitResult(result, pendingJson);
        }
        catch (System.Exception) { }
        finally { isSubmitting = false; }
    }

    /// <summary>
    /// Fire-and-forget POST of the run's extractions to the server. The
    /// submit JSON is buffered as pending first so a failed request can be
    /// retried later; HandleSubmitResult clears it once the server answers.
    /// </summary>
    private async void SubmitExtractionAsync()
    {
        bool ownsSubmit = false;
        try
        {
            if (RunLedger.Instance == null || WalletManager.Instance == null) return;

            string json = RunLedger.Instance.BuildSubmitJson(WalletManager.Instance.WalletAddress);
            if (string.IsNullOrEmpty(json)) return;

            // Buffered before the request, so a crash or failure mid-request still leaves the JSON
            // on disk for a retry.
            RunLedger.Instance.SavePending(json);
            // Returns before taking ownership, so an in-flight submit's flag is left alone. This
            // run's submit then waits in the buffer for a retry.
            if (isSubmitting) return;
            isSubmitting = true;
            ownsSubmit = true;

            if (RunResultsUI.Instance != null)
                RunResultsUI.Instance.UpdatePayoutStatus("Submitting...");

            var result = await SupabaseClient.SubmitExtractAsync(json);
            HandleSubmitResult(result, json);
        }
        catch (System.Exception)
        {
        }
        finally { if (ownsSubmit) isSubmitting = false; }
    }

    /// <summary>
    /// Fire-and-forget claim of boss tier-clear rewards: one batched request
    /// listing every boss wave (multiples of 5, capped at 200) up to the
    /// wave reached. Failures are ignored.
    /// </summary>
    private async void FireClaimBossRewards(string runId, int reachedWave)
    {
        try
        {
            // Compute boss waves cleared (multiples of 5) capped at 200.
            int highestBoss = (reachedWave / 5) * 5;
            if (highestBoss < 5) return;       // no boss waves cleared
            // At the cap, 40 entries are sent (5 through 200).
            if (highestBoss > 200) highestBoss = 200;

            int totalBossWaves = highestBoss / 5;
            int[] bossWaves = new int[totalBossWaves];
            for (int i = 0; i < totalBossWaves; i++) bossWaves[i] = (i + 1) * 5;

            await SupabaseClient.ClaimBossRewardsAsync(runId, bossWaves);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Pull server progression and apply it to meta progression, permanent
    /// stats, inventory and quests.
    /// </summary>
    private async Task RefreshProgressionFromServerAsync()
    {
        try
        {
            SupabaseClient.ProgressionResult snap = await SupabaseClient.GetProgressionAsync();
            if (snap != null && MetaProgression.Instance != null)
            {
                MetaProgression.Instance.OverrideFromServer(snap);
                if (PlayerStats.Instance != null)
                {
                    PlayerStats.Instance.RestoreFromSaveData(
                        snap.permanent_str, snap.permanent_vit, snap.permanent_spd,
                        snap.permanent_dex, snap.permanent_int, snap.permanent_per,
                        snap.permanent_def, snap.permanent_eva, snap.permanent_favor,
                        snap.unspent_points);
                }
                if (InventoryManager.Instance != null) InventoryManager.Instance.SyncFromServerTender(snap.inventory);
                if (QuestSystem.Instance != null) QuestSystem.Instance.RefreshFromServerAsync();
            }
        }
        catch (System.Exception)
        {
        }
    }

    private void HandleSubmitResult(SupabaseClient.SubmitExtractResult result, string submittedJson)
    {
        // A replayed submit answers for an earlier run, not for the one lastRunResult and the
        // results popup hold.
        bool forLastRun = RunLedger.Instance != null && RunLedger.RunIdOf(submittedJson) == RunLedger.Instance.CurrentRunId;

        // A null result means no server answer, so the pending buffer is deliberately kept.
        if (result == null)
        {
            // Offline / network fault -- buffer stays for the background loop to retry.
            if (RunResultsUI.Instance != null && forLastRun)
                RunResultsUI.Instance.UpdatePayoutStatus(RemoteStrings.Get("ui_str_payout_offline_retry", "No internet detected - retrying in background"));
            return;
        }

        // User-visible message for a rejected submit, by reason code.
        string statusMsg;
        // The message is computed for every answer but shown only on "rejected".
        switch (result.reason_code)
        {
            case "clock_skew":             statusMsg = "Submission failed: device clock out of sync"; break;
            case "submission_stale":       statusMsg = "Submission failed: session expired"; break;
            case "end_time_future":        statusMsg = "Submission failed: device clock is ahead of the server"; break;
            case "time_order_invalid":     statusMsg = "Submission failed: run times are inconsistent"; break;
            case "duplicate_run":          statusMsg = "Already submitted"; break;
            case "impossible_kill_count":  statusMsg = "Submission rejected: kill count flagged"; break;
            case "kill_count_array_mismatch": statusMsg = "Submission rejected: kill log inconsistent"; break;
            case "cores_claimed_array_mismatch": statusMsg = "Submission rejected: core log inconsistent"; break;
            case "impossible_stat_points": statusMsg = "Submission rejected: stat allocation flagged"; break;
            case "account_banned":         statusMsg = "Account is banned. Contact support."; break;
            default:                       statusMsg = "Submission rejected"; break;
        }

        // 'valid' or 'flagged' both count as delivered -- clear the pending buffer.
        if (result.status == "valid" || result.status == "flagged")
        {
            // Targeted by run_id so a newer pending for a different run is kept.
            // Falls back to whole-file delete when run_id is empty.
            if (!string.IsNullOrEmpty(result.run_id)) RunLedger.RemovePendingByRunId(result.run_id, delivered: true);
            else RunLedger.ClearPending();

            // Claim boss tier-clear rewards once the submitted run reached at least one boss wave.
            int submittedWave = RunLedger.WaveReachedOf(submittedJson);
            if (!string.IsNullOrEmpty(result.run_id) && submittedWave >= 5)
            {
                FireClaimBossRewards(result.run_id, submittedWave);
            }

            long bankedTotal = result.mc_total_kept;
            long deferredToday = result.mc_pending;
            // lastRunResult is whatever the most recent EndRun produced; the text is shown only for
            // that run.
            string penaltyNote = lastRunResult.wasExtraction ? "" : " (50% death penalty)";

            string bankedText;
            // Example: 120 banked and 30 deferred gives "+120 MC banked - 30 queued…"; 0 banked
            // and 30 deferred gives the daily-cap line.
            if (deferredToday > 0 && bankedTotal > 0)
                bankedText = $"+{bankedTotal:N0} MC banked - {deferredToday:N0} queued to Guild Vault{penaltyNote}";
            else if (deferredToday > 0)
                bankedText = $"Daily cap hit - {deferredToday:N0} MC queued to Guild Vault{penaltyNote}";
            else
                bankedText = $"+{bankedTotal:N0} MC banked{penaltyNote}";

            string devnetCopy = "Devnet alpha. Convert MC to CCORE at the Guild Bank.";
            if (RunResultsUI.Instance != null && forLastRun)
                RunResultsUI.Instance.UpdatePayoutStatus(bankedText, true, null, devnetCopy);

            // Apply the server's answer to MetaProgression.
            if (MetaProgression.Instance != null)
                MetaProgression.Instance.ApplyExtractResult(result);

            // Copy the server's MC breakdown onto the run result so the popup
            // shows the same numbers the server credited.
            if (forLastRun)
            {
                lastRunResult.mcDirect = result.mc_direct;
                lastRunResult.mcPending = result.mc_pending;
                lastRunResult.mcPenaltyKept = result.mc_penalty_kept;
                lastRunResult.mcToTreasury = result.mc_to_treasury;
                lastRunResult.dailyCap = result.daily_cap;
                lastRunResult.vaultCap = result.vault_cap;
                lastRunResult.creditedToday = result.credited_today;
                // The flag tells RunResultsUI that the MC fields now hold server values rather than
                // local estimates.
                lastRunResult.serverSegmentsPresent = true;
                // Re-render the popup's MC blocks now that server segments are on the result.
                if (RunResultsUI.Instance != null)
                    RunResultsUI.Instance.ApplyServerSegments(lastRunResult);
            }

            // Re-query server progression after every successful extract submit.
            RefreshProgressionFromServerAsync();
        }
        else if (result.status == "rejected")
        {
            // Terminal: reject reason won't resolve itself. Clear pending so
            // we stop retrying, show a user-visible reason.
            if (!string.IsNullOrEmpty(result.run_id)) RunLedger.RemovePendingByRunId(result.run_id);
            else RunLedger.ClearPending();

            if (RunResultsUI.Instance != null && forLastRun)
                RunResultsUI.Instance.UpdatePayoutStatus(statusMsg, isPending: false);
        }
    }
    
    private void HandleExtraction()
    {
        if (isPaused) return;

        // Snapshot the wave the player extracted at.
        int extractWave = WaveManager.Instance != null ? WaveManager.Instance.CurrentWave : 1;
        // Stored before EndRun so readers of GetLastExtractedWave see it even if EndRun throws
        // partway.
        lastExtractedWave = extractWave;
        EndRun(true, "Extraction", $"Safely extracted at wave {extractWave}!");
    }

    /// <summary>Player-initiated abort: leave mid-run. Ends the run as a death.</summary>
    public void AbandonRunAsDeath()
    {
        if (isPaused) return;
        EndRun(false, "Run Aborted", "You stopped this run early.");
    }

    private void TrackCores(int newTotal)
    {
        coresEarnedThisRun = newTotal;
    }

    private void EndRun(bool wasExtraction, string reason, string description)
    {
        SFXManager.Instance?.Play(wasExtraction ? SFXType.ExtractSuccess : SFXType.DeathChime, 0.8f);

        // Pushed first, so later death, tree or extract events during teardown are ignored by the
        // isPaused checks. This only holds if OnPauseChanged fires synchronously.
        PauseManager.Instance.PushPause("runEnded");

        // Stop wave spawning immediately so no new enemies spawn behind the results popup
        if (waveManager != null)
        {
            waveManager.StopWaves();
        }

        // Hide any active boss portal so a lingering prompt doesn't sit behind the run-end popup.
        if (BossPortal.Instance != null)
        {
            BossPortal.Instance.HidePortals();
        }

        // Hide the checkpoint hint so it doesn't stay visible behind the run-end popup.
        RunHUD runHUD = Object.FindFirstObjectByType<RunHUD>();
        if (runHUD != null)
        {
            runHUD.HideCheckpointHint();
        }

        // Stop Orby from attacking during the run-end popup.
        if (PetSystem.Instance != null)
            PetSystem.Instance.DespawnOrby();

        if (wasExtraction && InventoryManager.Instance != null)
        {
            // Drain anything still pending in the overflow.
            InventoryManager.Instance.DrainOverflowAtExtract();
        }

        // Snapshot the run for the server submit before any reset runs.
        if (RunLedger.Instance != null)
        {
            // The ledger snapshot must come before the world cleanup below, because the cores and
            // wave it reads are still live.
            int runWave = waveManager != null ? waveManager.CurrentWave : 0;
            int coresOnExtract = ResourceManager.Instance != null ? ResourceManager.Instance.CurrentCores : 0;
            int buildStage = PlayerStats.Instance != null ? PlayerStats.Instance.runLevel : 0;
            PlayerHealth localHealth = PlayerHealth.Local;
            // When no local PlayerHealth exists, survival falls back to whether this was an
            // extraction.
            bool survived = (localHealth != null) ? localHealth.IsAlive() : wasExtraction;
            RunLedger.Instance.SnapshotForExtract(runWave, enemiesKilled, coresOnExtract, wasExtraction, buildStage, survived, carriedLeftoverCores);
        }

        // World teardown: an extract on every 10th wave keeps the world (only
        // combat debris is cleared) and carries the ground cores' value over;
        // any other extract and every death wipes the world.
        if (wasExtraction)
        {
            int extractWave = waveManager != null ? waveManager.CurrentWave : 0;
            // Example: wave 20 keeps the world, while wave 0 (no WaveManager) and wave 15 wipe it.
            bool keepWorld = extractWave > 0 && extractWave % 10 == 0;
            // Ground value is read before cleanup, which destroys the MonsterCore objects.
            int groundCores = MonsterCore.TotalActiveGroundValue();
            if (keepWorld) CleanupCombatDebris();
            else CleanupWorldFull();
            carriedLeftoverCores = keepWorld ? groundCores : 0;
        }
        else
        {
            CleanupWorldFull();
            carriedLeftoverCores = 0;
            if (InventoryManager.Instance != null)
                InventoryManager.Instance.ClearPendingOverflow();
        }

        // Compute all values the popup needs BEFORE we clear state
        waveReached = waveManager != null ? waveManager.CurrentWave : 1;
        int buildLevel = PlayerStats.Instance != null ? PlayerStats.Instance.runLevel : 1;
        int coresBanked = coresEarnedThisRun;
        // Pre-run banked values are read before ProcessExtraction or ProcessDeath changes them, so
        // the popup's +net delta is correct.
        int prevLevel = MetaProgression.Instance != null ? MetaProgression.Instance.creditedLevel : 0;
        long prevMC = MetaProgression.Instance != null ? MetaProgression.Instance.permanentCores : 0;

        // Update run results UI
        if (MetaProgression.Instance != null)
        {
            // If MetaProgression is missing, lastRunResult keeps the previous run's result and the
            // stamps below change that one.
            lastRunResult = wasExtraction
                ? MetaProgression.Instance.ProcessExtraction(coresBanked, buildLevel)
                : MetaProgression.Instance.ProcessDeath(coresBanked, buildLevel);
        }

        // Stamp the tree-death flag so the popup shows the CORES LOST block.
        lastRunResult.wasTreeDeath = (!wasExtraction && reason == "Tree Destroyed");

        // Stamp pre-run banked state so the popup can show the +net delta
        lastRunResult.preRunCreditedLevel = prevLevel;
        lastRunResult.preRunBankedMC = prevMC;

        // Orby snapshot for the run-results bonus segment.
        if (PetSystem.Instance != null)
        {
            lastRunResult.petEquipped = PetSystem.Instance.IsOrbyEquipped;
            lastRunResult.petPreRunLevel = PetSystem.Instance.PreRunOrbyLevel;
            lastRunResult.petPreRunXP = PetSystem.Instance.PreRunOrbyXP;
            lastRunResult.petPostRunLevel = PetSystem.Instance.OrbyLevel;
            lastRunResult.petPostRunXP = PetSystem.Instance.OrbyXP;
            lastRunResult.petXPGained = PetSystem.Instance.RunXPGained;
        }

        // Inventory snapshots and the items-extracted delta for the popup and the ledger.
        if (InventoryManager.Instance != null && RunLedger.Instance != null)
        {
            var postRunInventory = InventoryManager.Instance.GetOwnedSnapshot();
            var preRunInventory = RunLedger.Instance.GetPreRunInventory();
            lastRunResult.postRunInventorySnapshot = postRunInventory;
            lastRunResult.preRunInventorySnapshot = preRunInventory;
            lastRunResult.itemsExtractedDelta = ComputeInventoryDelta(preRunInventory, postRunInventory);
            RunLedger.Instance.SetPostRunInventory(postRunInventory);
        }

        if (MetaProgression.Instance != null)
            MetaProgression.Instance.RecordRunEnd(enemiesKilled, waveReached);

        // Award stat points to persistent unspent pool
        if (PlayerStats.Instance != null)
            PlayerStats.Instance.AwardStatPoints(lastRunResult.pointsAwarded);

        if (RunResultsUI.Instance != null)
        {
            RunResultsUI.Instance.Show(lastRunResult, waveReached, enemiesKilled, Time.time - gameStartTime, buildLevel);
        }

        // Server-authoritative MC submit runs fire-and-forget when the wallet is authenticated.
        if (RunLedger.Instance != null && WalletManager.Instance != null)
        {
            // An unauthenticated end submits nothing here. The ledger snapshot is not saved as
            // pending on this path.
            if (WalletManager.Instance.IsAuthenticated)
            {
                SubmitExtractionAsync();
            }
        }

        // Fallback: If RunResultsUI isn't present, go straight to main menu
        if (RunResultsUI.Instance == null)
        {
            if (MainMenuUI.Instance != null)
            {
                MainMenuUI.Instance.ShowHub(lastRunResult);
            }
            else
            {
                // Last resort: auto-restart after delay
                StartCoroutine(FallbackRestart());
            }
        }

        // Save state
        if (SaveStateManager.Instance != null)
        {
            SaveStateManager.Instance.SaveState();
        }

        // Play Title music on run end
        if (MusicManager.Instance != null)
        {
            MusicManager.Instance.PlayTitleMusic();
        }
    }
    
    private IEnumerator FallbackRestart()
    {
        yield return new WaitForSecondsRealtime(3f);
        ResetAndStartNewRun();
    }

    /// <summary>
    /// Full teardown for death, or for any exit where we must not leave enemies running.
    /// </summary>
    private void CleanupWorldFull()
    {
        int destroyed = 0;

        // Objects tagged with PersistTag survive the sweep.
        HashSet<GameObject> persistentObjects = new HashSet<GameObject>();
        foreach (var persistTag in Object.FindObjectsByType<PersistTag>(FindObjectsSortMode.None))
        {
            persistentObjects.Add(persistTag.gameObject);
        }

        // Return all enemies to the pool (walked backwards)
        var activeEnemies = BaseEnemyAI.ActiveEnemies;
        // Walked backwards because ReturnToPool can remove the enemy from ActiveEnemies during the
        // loop.
        for (int i = activeEnemies.Count - 1; i >= 0; i--)
        {
            var enemy = activeEnemies[i];
            if (enemy != null && !persistentObjects.Contains(enemy.gameObject))
            {
                enemy.ReturnToPool();
                destroyed++;
            }
        }

        // Return pooled pickups, hit effects and death shards
        if (PoolManager.Instance != null)
        {
            PoolManager.Instance.ReturnAllPickups();
            PoolManager.Instance.ReturnAllHitEffects();
            PoolManager.Instance.ReturnAllDeathShards();
        }

        // Destroy any remaining XP orbs
        XPOrb[] xpOrbs = Object.FindObjectsByType<XPOrb>(FindObjectsSortMode.None);
        foreach (var orb in xpOrbs)
        {
            if (orb != null && !persistentObjects.Contains(orb.gameObject))
            {
                Object.Destroy(orb.gameObject);
                destroyed++;
            }
        }
        
        // Destroy any remaining MonsterCores
        MonsterCore[] cores = Object.FindObjectsByType<MonsterCore>(FindObjectsSortMode.None);
        foreach (var core in cores)
        {
            if (core != null && !persistentObjects.Contains(core.gameObject))
            {
                Object.Destroy(core.gameObject);
                destroyed++;
            }
        }
        
        // Destroy any remaining PotionPickups
        PotionPickup[] potions = Object.FindObjectsByType<PotionPickup>(FindObjectsSortMode.None);
        foreach (var potion in potions)
        {
            if (potion != null && !persistentObjects.Contains(potion.gameObject))
            {
                Object.Destroy(potion.gameObject);
                destroyed++;
            }
        }

        // Destroy any remaining EnemySamplePickups
        EnemySamplePickup[] samples = Object.FindObjectsByType<EnemySamplePickup>(FindObjectsSortMode.None);
        foreach (var sample in samples)
        {
            if (sample != null && !persistentObjects.Contains(sample.gameObject))
            {
                Object.Destroy(sample.gameObject);
                destroyed++;
            }
        }

        // Destroy destructible objects
        DestructibleObject[] destructibles = Object.FindObjectsByType<DestructibleObject>(FindObjectsSortMode.None);
        foreach (var destructible in destructibles)
        {
            if (destructible != null && !persistentObjects.Contains(destructible.gameObject))
            {
                Object.Destroy(destructible.gameObject);
                destroyed++;
            }
        }
        
        // Destroy any remaining projectiles and VFX that aren't persistent
        destroyed += CleanupProjectilesAndVFX(persistentObjects, includeWipeOnly: true);
    }

    private int CleanupProjectilesAndVFX(HashSet<GameObject> persistentObjects, bool includeWipeOnly)
    {
        int destroyed = 0;

        // Return all pooled projectiles first
        if (PoolManager.Instance != null)
        {
            PoolManager.Instance.ReturnAllProjectiles();
        }

        // Destroy combat VFX and projectiles that are no longer pooled
        CombatCleanupTag[] vfxObjects = Object.FindObjectsByType<CombatCleanupTag>(FindObjectsSortMode.None);
        foreach (var vfx in vfxObjects)
        {
            if (vfx == null) continue;
            GameObject go = vfx.gameObject;
            // A null set means nothing is exempt (debris cleanup); PersistTag exemption applies
            // only on the full wipe.
            if (persistentObjects != null && persistentObjects.Contains(go)) continue;
            Object.Destroy(go);
            destroyed++;
        }

        // PersistentCombatCleanupTag objects survive debris cleanup and are destroyed only in a
        // full wipe.
        if (includeWipeOnly)
        {
            PersistentCombatCleanupTag[] persistentVfxObjects = Object.FindObjectsByType<PersistentCombatCleanupTag>(FindObjectsSortMode.None);
            foreach (var vfx in persistentVfxObjects)
            {
                if (vfx == null) continue;
                GameObject go = vfx.gameObject;
                if (persistentObjects != null && persistentObjects.Contains(go)) continue;
                Object.Destroy(go);
                destroyed++;
            }
        }
        return destroyed;
    }

    /// <summary>Destroy combat VFX and projectiles that are no longer pooled (orphans on extract).</summary>
    private void CleanupCombatDebris()
    {
        CleanupProjectilesAndVFX(null, false);
    }

    /// <summary>Unified entry point used by every run-start path in the game.
    /// Runs the full reset chain, then starts waves.</summary>
    /// <param name="fromWave">Starting wave for the run. 0 = fresh start (tree at
    /// starting health); 1+ = run starts at that wave.</param>
    public void StartRun(int fromWave, bool isContinue = false, bool skipBossAtEntry = false)
    {
        StartCoroutine(StartRunCoroutine(fromWave, isContinue, skipBossAtEntry));
    }

    private IEnumerator StartRunCoroutine(int fromWave, bool isContinue, bool skipBossAtEntry)
    {
        // Reset the per-run quest progress
        if (QuestSystem.Instance != null)
            QuestSystem.Instance.ResetCurrentRunProgress();

        // The reset chain is wrapped in try/finally so a thrown exception
        // still releases the pause instead of leaving it permanently on.
        try
        {
            // Continue keeps the world and only wipes combat debris; fresh uses the full sweep.
            if (isContinue) CleanupCombatDebris(); else CleanupWorldFull();

        // Reset WaveManager state
        if (waveManager != null)
        {
            waveManager.StopWaves();
            waveManager.ClearAllEnemies();
        }

        // Unpause immediately so player can move during world setup
        PauseManager.Instance.PopPause("boot");
        PauseManager.Instance.PopPause("runEnded");
        gameStartTime = Time.time;
        enemiesKilled = 0;
        waveReached = 1;

        // Reset run-level cores counter; carried cores only survive a continue.
        coresEarnedThisRun = 0;
        if (!isContinue)
        {
            carriedLeftoverCores = 0;
        }

        // Reset player-side controller state.
        PlayerController3D playerCtrl = Object.FindFirstObjectByType<PlayerController3D>();
        if (playerCtrl != null) playerCtrl.ResetForNewRun();

        if (PlayerStats.Instance != null)
        {
            PlayerStats.Instance.StartNewRun();
        }

        // Reset player HP
        if (playerHealth != null)
        {
            playerHealth.ResetHealth();
        }

        // Reset tree state
        if (treeHealth != null)
        {
            // Any positive fromWave uses ResetHealth; only 0 uses starting health.
            if (fromWave > 0)
            {
                treeHealth.ResetHealth();
            }
            else
            {
                // Fresh run (fromWave == 0): tree comes up at its starting health.
                treeHealth.ResetToStartingHealth();
            }
        }
        
        // Reset experience
        if (ExperienceSystem.Instance != null)
        {
            ExperienceSystem.Instance.ResetProgression();
        }
        
        // Reset resources
        if (ResourceManager.Instance != null)
        {
            ResourceManager.Instance.ResetForNewRun();
        }

        // Clear any inventory overflow left from the previous run
        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.ClearPendingOverflow();
        }

        // Clear per-run attack slot assignments.
        if (AttackSlotManager.Instance != null)
        {
            AttackSlotManager.Instance.ClearForNewRun();
        }

        // RunHUD resubscribes its event handlers.
        RunHUD runHUD = Object.FindFirstObjectByType<RunHUD>();
        if (runHUD != null)
        {
            StartCoroutine(runHUD.ResubscribeAll());
        }

        // Hide title/run-end UI surfaces if they're still visible.
        if (RunResultsUI.Instance != null)
        {
            RunResultsUI.Instance.Hide();
        }
        if (MainMenuUI.Instance != null)
        {
            MainMenuUI.Instance.Hide();
        }
        if (DeathRestartUI.Instance != null)
        {
            DeathRestartUI.Instance.Hide();
        }

        // Music BEFORE world content
        if (MusicManager.Instance != null)
        {
            MusicManager.Instance.PlayRunMusic();
        }

        // Fresh runs get the destructible objects and the training chest.
        if (!isContinue)
        {
            SpawnDestructibleObjects();
        }

        } // end try
        catch (System.Exception)
        {
        }
        finally
        {
            // Always release the pause, even on exception.
            if (PauseManager.Instance.IsPaused)
            {
                PauseManager.Instance.ForceUnpause();
                isPaused = false;
            }
        }

        // One-frame yield so the just-hidden UI tears down before the run starts.
        yield return WaitCache.One;

        // Bag fill for testing, gated by GameBalanceConfig.bagSlotTestMode.
        var cfg = GameBalanceConfig.Instance;
        if (cfg != null && cfg.bagSlotTestMode && InventoryManager.Instance != null)
            InventoryManager.Instance.FillBagsForTesting();

        // Reset the run ledger BEFORE starting wave spawning.
        if (RunLedger.Instance != null)
            RunLedger.Instance.ResetForNewRun();

        // Fetch the per-run seed from the server before waves start (waits up
        // to 10 seconds). Without a seed the waves start with seed 0.
        ulong runSeed = 0UL;
        if (RunLedger.Instance != null && WalletManager.Instance != null && WalletManager.Instance.IsAuthenticated)
        {
            string requestedRunId = RunLedger.Instance.CurrentRunId;
            Task<SupabaseClient.RunStartResult> runStartTask =
                SupabaseClient.RunStartAsync(requestedRunId);
            float waitElapsed = 0f;
            // Unscaled time is used so the 10 s timeout still counts down if timeScale is 0. On
            // timeout the task keeps running, but its result is ignored.
            while (!runStartTask.IsCompleted && waitElapsed < 10f)
            {
                waitElapsed += Time.unscaledDeltaTime;
                yield return null;
            }
            // A faulted task, a timeout, !ok or an empty hex all leave the seed at 0, and in those
            // cases no seed hex is recorded on the ledger.
            if (runStartTask.IsCompletedSuccessfully)
            {
                var runStart = runStartTask.Result;
                if (runStart != null && runStart.ok && !string.IsNullOrEmpty(runStart.run_seed_hex))
                {
                    runSeed = SplitMix64.ParseHex(runStart.run_seed_hex);
                    RunLedger.Instance.SetRunSeedHex(runStart.run_seed_hex);
                }
            }
        }

        // The seed must be set before StartNewRun so the first wave uses it.
        if (waveManager != null) waveManager.SetRunSeed(runSeed);
        if (waveManager != null)
            waveManager.StartNewRun(fromWave, skipBossAtEntry);

        // Orby: spawn at the player for the new run.
        if (PetSystem.Instance != null)
        {
            PlayerController3D ctrl = Object.FindFirstObjectByType<PlayerController3D>();
            if (ctrl != null) PetSystem.Instance.SpawnOrby(ctrl.transform);
        }
        // Orby pre-run snapshot for the run results.
        if (PetSystem.Instance != null) PetSystem.Instance.CapturePreRunSnapshot();

        // Pre-run inventory snapshot, used at run end for the items-extracted delta.
        if (InventoryManager.Instance != null && RunLedger.Instance != null)
        {
            // The snapshot is taken after the test bag fill, so testing items don't count as
            // extracted.
            RunLedger.Instance.CapturePreRunInventory(InventoryManager.Instance.GetOwnedSnapshot());
        }
    }
    
    /// <summary>Compute inventory delta map = post - pre, dropping ShopItemTypes
    /// that didn't increase. Negative deltas are dropped.</summary>
    private static Dictionary<ShopItemType, int> ComputeInventoryDelta(
        Dictionary<ShopItemType, int> pre,
        Dictionary<ShopItemType, int> post)
    {
        var delta = new Dictionary<ShopItemType, int>();
        if (post == null) return delta;
        foreach (var kv in post)
        {
            int preQty = 0;
            if (pre != null) pre.TryGetValue(kv.Key, out preQty);
            // Example: pre 3 and post 5 gives 2; pre 5 and post 3 is dropped; a key only in pre is
            // ignored.
            int d = kv.Value - preQty;
            if (d > 0) delta[kv.Key] = d;
        }
        return delta;
    }

    /// <summary>Start a new run from the player's highest checkpoint wave.</summary>
    public void ResetAndStartNewRun()
    {
        // Start new run from checkpoint
        int checkpointWave = 0;
        if (MetaProgression.Instance != null)
        {
            checkpointWave = MetaProgression.Instance.highestCheckpointWave;
        }
        StartRun(checkpointWave);
    }

    private void SpawnDestructibleObjects()
    {
        Vector3 center = Vector3.zero;
        TreeHealth tree = TreeHealth.Instance;
        if (tree != null)
        {
            center = tree.transform.position;
        }
        // Two rows of destructible blocks in front of the tree (toward -Z).
        Vector3[] positions = new Vector3[]
        {
            new Vector3(center.x - 6f, 0f, center.z - 18f),
            new Vector3(center.x,      0f, center.z - 18f),
            new Vector3(center.x + 6f, 0f, center.z - 18f),
            new Vector3(center.x - 4f, 0f, center.z - 22f),
            new Vector3(center.x + 2f, 0f, center.z - 22f),
            new Vector3(center.x + 8f, 0f, center.z - 22f),
        };
        
        foreach (var position in positions)
        {
            GameObject block = UIHelper.CreatePrimitive(PrimitiveType.Cube);
            block.name = "DestructibleObject";
            block.transform.position = position + Vector3.up * 0.5f;
            block.transform.localScale = Vector3.one;
            block.AddComponent<DestructibleObject>();
        }

        // Training chest just outside the grass ring, behind the tree.
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float ringRadius = cfg != null ? cfg.grassRingRadius : 17f;
        // The 0.8 offset places the chest just past the grass ring radius, behind the tree (+Z).
        TrainingChest.SpawnAt(new Vector3(center.x, 0f, center.z + ringRadius + 0.8f));
    }
    
    /// <summary>Called by enemies when they die</summary>
    public void AddEnemyKilled()
    {
        enemiesKilled++;
    }
    
    /// <summary>Raises the wave reached this run</summary>
    public void SetWaveReached(int wave)
    {
        // Only ever raises the value; StartRunCoroutine resets it to 1 and EndRun overwrites it.
        waveReached = Mathf.Max(waveReached, wave);
    }
    
    public bool IsPaused()
    {
        return isPaused;
    }
    
    public float GetTimeAlive()
    {
        return Time.time - gameStartTime;
    }
    
    public int GetEnemiesKilled()
    {
        return enemiesKilled;
    }
    
    public int GetWaveReached()
    {
        return waveReached;
    }
    
    public RunEndResult GetLastRunResult()
    {
        return lastRunResult;
    }

    // Wave captured at the last extract.
    public int GetLastExtractedWave()
    {
        return lastExtractedWave;
    }
    public void ClearLastExtractedWave()
    {
        lastExtractedWave = -1;
    }
}
