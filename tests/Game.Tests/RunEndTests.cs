/*
 * Ends runs by death, extraction, abandonment or restart, and checks the results screen, the hub
 * that follows, and what a local test server stores for the signed-in wallet. Most tests start at
 * a boss wave with its portals already up through StartAtBossPortals, add cores, samples and
 * levels through the helpers, then end the run by damage, by standing on a portal marker or by
 * GameManager calls. The connection to the server is switched by rewriting the WEB_HOSTS
 * environment variable, which maps the server's host either to a local port the tests treat as
 * offline or to the test server's port; this is how pending submissions are made and later sent.
 * UI text is read by object name through Shown, and Play.Until and EngineLoop.RunUntil poll until
 * asynchronous results arrive. The checkpoint tests cover CONTINUE from the hub, a scene reload
 * and RESTART after a lost run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class RunEndTests
{
    [Fact]
    public void ADeathShowsTheResultsWithWaveKillsAndCoresLostAndReturnsToTheHub()
    {
        // Setup for the death: a signed-in wallet, a run at wave 5's portals, 3 kills, 25 cores, 2
        // slime samples and level 10.
        using var server = Play.StartServer();
        string wallet = Play.SignIn(server).Wallet;
        StartAtBossPortals(5);
        for (int i = 0; i < 3; i++) GameManager.Instance.AddEnemyKilled();
        ResourceManager.Instance.AddCores(25);
        PickUpSlimeSamples(2);
        LevelTo(10);

        // Damage far above any health kills the player, and two frames let the results screen
        // appear.
        PlayerHealth.Local.TakeDamage(10000f);
        EngineLoop.Step(2);

        Assert.Equal("YOU HAVE FALLEN", Shown("ResultsTitle"));
        Assert.StartsWith("Wave 5   |   Kills 3", Shown("ResultsStats"));
        // The 25 cores gathered are split by the death into 13 kept and 12 lost, and 13 + 12 = 25.
        Assert.Equal("Cores kept 13   |   Cores lost 12", Shown("ResultsCores"));
        Assert.EndsWith("Stat points +2", Shown("ResultsLevels"));
        // The server must record exactly one run for the wallet, and the stat points shown (+2)
        // must reach both local PlayerStats and the server.
        Assert.True(Play.Until(() => server.Player(wallet).Runs.Count == 1));
        Assert.True(Play.Until(() => PlayerStats.Instance.unspentStatPoints == 2 && server.Player(wallet).UnspentPoints == 2));
        Assert.False(server.Player(wallet).Runs[0].extracted);

        // In the hub the result line repeats the loss, showing the 12 lost cores as "(-12)".
        Play.Click("RETURN TO HUB");

        Assert.Single(Play.Buttons("FRESH RUN"));
        Assert.Contains("You have fallen!", Shown("Result"));
        Assert.Contains("(-12)", Shown("Result"));
        // The samples gathered are lost with the run.
        Assert.Null(InventoryShows(QuestSampleType.SlimeSample));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void AnExtractAtWaveFiveSubmitsTheRunAndBanksTheMcTheServerCredits()
    {
        using var server = Play.StartServer();
        string wallet = Play.SignIn(server).Wallet;
        StartAtBossPortals(5);
        // The run's id is already registered as started on the server before anything is
        // submitted; the submitted run must carry the same id.
        string runId = RunLedger.Instance.CurrentRunId;
        Assert.True(server.Player(wallet).StartedRuns.ContainsKey(runId));
        // Setup for the extract: 40 cores, 2 slime samples and level 13.
        ResourceManager.Instance.AddCores(40);
        PickUpSlimeSamples(2);
        LevelTo(13);

        // Standing on ExtractPortal through its activation time ends the run as an extraction.
        HoldPlayerIn("ExtractPortal");

        Assert.Equal("EXTRACTED", Shown("ResultsTitle"));
        Assert.EndsWith("Stat points +13", Shown("ResultsLevels"));
        // All 40 cores are banked, none lost: the test waits for one boss reward on the server and
        // 40 permanent cores locally.
        Assert.True(Play.Until(() => server.Player(wallet).BossRewards.Count == 1 && MetaProgression.Instance.permanentCores == 40));
        // The single server record must be valid, extracted, at wave 5 with 40 cores claimed, and
        // the boss reward must be for wave 5.
        var run = server.Player(wallet).Runs.Single();
        Assert.Equal(runId, run.run_id);
        Assert.Equal("valid", run.validation_status);
        Assert.True(run.extracted);
        Assert.Equal(5, run.wave_reached);
        Assert.Equal(40, run.cores_claimed);
        Assert.Equal(5, server.Player(wallet).BossRewards[0].wave);
        // A successful submit leaves nothing in the pending ledger.
        Assert.False(RunLedger.HasPending);
        Assert.StartsWith("+40 MC banked", Shown("ResultsPayout"));
        Assert.Equal("MC +40 banked", Shown("ResultsMc"));

        // Wave 5 is a boss wave but not a checkpoint (every 10th): no CONTINUE in the hub.
        Play.Click("RETURN TO HUB");
        Assert.Single(Play.Buttons("FRESH RUN"));
        Assert.Empty(Play.Buttons("CONTINUE"));
        Assert.Equal(0, MetaProgression.Instance.highestCheckpointWave);
        // The samples carried out are counted once: the server holds them, the local pool no more.
        Assert.True(Play.Until(() => server.Player(wallet).SampleCount("slime_sample") == 2 && QuestSystem.Instance.GetServerSampleCount(QuestSampleType.SlimeSample) == 2));
        // The inventory shows 2 samples, not 4, and the 13 stat points from the results are left
        // unspent.
        Assert.Equal("x 2", InventoryShows(QuestSampleType.SlimeSample));
        Assert.Equal(13, PlayerStats.Instance.unspentStatPoints);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void AnExtractWithoutConnectionStaysPendingAndIsSentOnTheNextSignIn()
    {
        using var server = Play.StartServer();
        string wallet = Play.SignIn(server).Wallet;
        // ExtractOffline banks 30 cores' worth of run with no connection, so the run sits in the
        // pending ledger and the server has no runs yet.
        string runId = ExtractOffline(30);

        Assert.True(RunLedger.HasPending);
        Assert.Contains(runId, RunLedger.LoadPending());
        Assert.Empty(server.Player(wallet).Runs);

        // Pointing the host back at the test server and signing in again must both authenticate
        // and send the pending run, leaving the ledger empty.
        GoOnline(server);
        Task<bool> signIn = WalletManager.Instance.AuthenticateAsync();

        Assert.True(Play.Until(() => signIn.IsCompleted && !RunLedger.HasPending));
        Assert.True(WalletManager.Instance.IsAuthenticated);
        Assert.Equal(runId, server.Player(wallet).Runs.Single().run_id);
        // The 30 cores from the pending run are banked once the late submit is answered.
        Assert.True(Play.Until(() => MetaProgression.Instance.permanentCores == 30));
    }

    [Fact]
    public void RetrySubmitKeepsThePendingOfflineAndDropsItWhenTheServerRejectsIt()
    {
        using var server = Play.StartServer();
        string wallet = Play.SignIn(server).Wallet;
        string runId = ExtractOffline(30);

        // A retry while still offline shows "No internet" again and keeps the run pending.
        Play.Click("RETRY SUBMIT");
        Assert.True(Play.Until(() => Shown("ResultsPayout").StartsWith("No internet")));
        Assert.True(RunLedger.HasPending);

        // Back online, the server marks the run as already submitted, so the retry is answered
        // "Already submitted": the pending entry and the RETRY SUBMIT button go away, and no MC is
        // banked (permanent cores stay 0).
        GoOnline(server);
        server.Player(wallet).StartedRuns[runId].Submitted = true;
        Play.Click("RETRY SUBMIT");

        Assert.True(Play.Until(() => Shown("ResultsPayout") == "Already submitted"));
        Assert.False(RunLedger.HasPending);
        Assert.Empty(Play.Buttons("RETRY SUBMIT"));
        Assert.Equal(0, MetaProgression.Instance.permanentCores);
    }

    [Fact]
    public void ARunEndingWhileAnEarlierSubmitIsOutStaysPendingAndThatAnswerKeepsToItsOwnRun()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server);
        // The earlier run is extracted offline and left pending; the test then goes online, hides
        // the hub and starts a new run with 1, waiting for wave 1 before reading the new run's id.
        string earlierRun = ExtractOffline(30);
        Play.Click("RETURN TO HUB");
        GoOnline(server);
        MainMenuUI.Instance.Hide();
        GameManager.Instance.StartRun(1);
        Assert.True(Play.Until(() => WaveManager.Instance.CurrentWave == 1));
        string thisRun = RunLedger.Instance.CurrentRunId;

        // The earlier run's submit goes out as the background retry sends it; this run ends before its answer.
        GameManager.Instance.RetryPendingSubmitNow();
        GameManager.Instance.AbandonRunAsDeath();

        // The earlier run's answer claims its own boss wave and banks its MC, and leaves this run's results alone.
        Assert.True(Play.Until(() => player.BossRewards.Count == 1 && MetaProgression.Instance.permanentCores == 30));
        Assert.Equal(earlierRun, player.BossRewards[0].run_id);
        Assert.Equal(5, player.BossRewards[0].wave);
        // This run's results keep an empty payout and "Banked MC 0" even though the earlier run's
        // answer banked 30, and this run is pending in the ledger.
        Assert.Equal("", Shown("ResultsPayout"));
        Assert.Equal("Banked MC 0", Shown("ResultsMc"));
        Assert.Contains(thisRun, RunLedger.LoadPending());

        // Retrying now sends this run as the server's second record, at wave 1, and its payout
        // shows +0 MC.
        Play.Click("RETRY SUBMIT");
        Assert.True(Play.Until(() => player.Runs.Count == 2 && !RunLedger.HasPending));
        Assert.Equal(thisRun, player.Runs[1].run_id);
        Assert.Equal(1, player.Runs[1].wave_reached);
        Assert.StartsWith("+0 MC banked", Shown("ResultsPayout"));
    }

    [Fact]
    public void ContinueFromTheHubSkipsToTheCheckpointWavesPortals()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        // Starting at wave 10 shows the CHECKPOINT hint, and extracting there records 10 as the
        // highest checkpoint wave.
        StartAtBossPortals(10);
        Assert.StartsWith("CHECKPOINT", Shown("HudCheckpointHint"));
        HoldPlayerIn("ExtractPortal");
        Assert.Equal(10, MetaProgression.Instance.highestCheckpointWave);
        Play.Click("RETURN TO HUB");

        // CONTINUE, the "Checkpoint - Wave 10" entry and SKIP start the run with the boss already
        // beaten, so the boss portal must come up at wave 10.
        Play.Click("CONTINUE");
        Play.Click("Checkpoint - Wave 10");
        Play.Click("SKIP");

        Assert.True(Play.Until(() => BossPortal.Instance.IsActive()));
        Assert.Equal(10, WaveManager.Instance.CurrentWave);
        Assert.Equal(10, BossPortal.Instance.GetBossWave());
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void TheCheckpointIsKeptAcrossARestartAndFightStartsItsBossWave()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        StartAtBossPortals(10);
        // Taking the ContinuePortal at wave 10 and then abandoning still leaves the checkpoint
        // saved.
        HoldPlayerIn("ContinuePortal");
        GameManager.Instance.AbandonRunAsDeath();
        EngineLoop.Step(2);

        // Reloading scene 0 and running three frames restarts the game; the checkpoint must still
        // be listed under CONTINUE.
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        EngineLoop.Step(3);
        Play.Click("PLAY OFFLINE");
        Play.Click("CONTINUE");
        Play.Click("Checkpoint - Wave 10");
        // FIGHT BOSS starts at wave 9 within 3 seconds with no boss portal up, and play then
        // reaches wave 10 within 60 seconds.
        Play.Click("FIGHT BOSS");

        Assert.True(EngineLoop.RunUntil(() => WaveManager.Instance.CurrentWave == 9, 3f));
        Assert.False(BossPortal.Instance.IsActive());
        Assert.True(EngineLoop.RunUntil(() => WaveManager.Instance.CurrentWave == 10, 60f));
    }

    [Fact]
    public void RestartAfterALostRunStartsANewRunFromTheCheckpoint()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        StartAtBossPortals(10);
        HoldPlayerIn("ContinuePortal");
        string lostRun = RunLedger.Instance.CurrentRunId;
        // The player dies after taking the continue portal at wave 10.
        PlayerHealth.Local.TakeDamage(10000f);
        EngineLoop.Step(2);

        // RESTART must start a new run, with a new id, at wave 9 within 3 seconds, with the player
        // alive and the results buttons gone.
        Play.Click("RESTART");

        Assert.True(EngineLoop.RunUntil(() => WaveManager.Instance.CurrentWave == 9, 3f));
        Assert.NotEqual(lostRun, RunLedger.Instance.CurrentRunId);
        Assert.True(PlayerHealth.Local.IsAlive());
        Assert.Empty(Play.Buttons("RETURN TO HUB"));
        Assert.Empty(Play.Buttons("RESTART"));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void TheHudShowsWaveHealthAndCoresDuringTheRun()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        StartAtBossPortals(5);

        // 12 cores and 30 damage, then one frame for the HUD to refresh.
        ResourceManager.Instance.AddCores(12);
        PlayerHealth.Local.TakeDamage(30f);
        EngineLoop.Step(1);

        Assert.Equal("WAVE 5", Shown("HudWave"));
        float health = PlayerHealth.Local.GetCurrentHealth(), max = PlayerHealth.Local.GetMaxHealth();
        Assert.True(health < max);
        // Health is shown rounded up on both sides, so 70.4 of 100 would read "HP 71 / 100".
        Assert.Equal($"HP {Mathf.CeilToInt(health)} / {Mathf.CeilToInt(max)}", Shown("HudHealth"));
        Assert.Equal("CORES 12", Shown("HudCores"));
        Assert.StartsWith("Wave 5 boss down", Shown("HudCheckpointHint"));
    }

    [Fact]
    public void OrbyInThePetSlotFollowsThePlayerInARunAndLeavesWhenItEnds()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        // Orby is put in the inventory and must equip into the pet slot before the run starts.
        InventoryManager.Instance.AddToInventory(ShopItemType.Orby);
        Assert.True(InventoryManager.Instance.EquipPet(ShopItemType.Orby));

        StartAtBossPortals(5);
        Transform player = GameObject.FindWithTag("Player").transform;
        // The player is moved to (10, 0, 10), and after 3 seconds Orby must be within 4 units of
        // it on the ground plane.
        player.position = new Vector3(10f, 0f, 10f);
        EngineLoop.RunSeconds(3f);

        GameObject orby = GameObject.Find("Orby");
        Assert.NotNull(orby);
        Vector3 offset = orby.transform.position - player.position;
        Assert.InRange(new Vector2(offset.x, offset.z).magnitude, 0f, 4f);

        // Ending the run removes Orby from the scene, and the results show it gained no XP.
        GameManager.Instance.AbandonRunAsDeath();
        EngineLoop.Step(2);
        Assert.Null(GameObject.Find("Orby"));
        Assert.Equal("Orby Lv 1 -> Lv 1   (+0 XP)", Shown("ResultsPet"));
    }

    // ── helpers ──

    // Starts a run as the hub's SKIP does: the boss wave opens already won, with its two portals up.
    private static void StartAtBossPortals(int wave)
    {
        MainMenuUI.Instance.Hide();
        GameManager.Instance.StartRun(wave, false, true);
        // Waits until the boss portal is active, so callers can use the ExtractPortal and
        // ContinuePortal markers at once.
        Assert.True(Play.Until(() => BossPortal.Instance.IsActive()));
    }

    private static void HoldPlayerIn(string marker)
    {
        // Puts the player on the named marker and runs the configured portal activation time plus
        // half a second of margin, so the portal's timer can finish while the player stands on it.
        GameObject.FindWithTag("Player").transform.position = GameObject.Find(marker).transform.position;
        EngineLoop.RunSeconds(GameBalanceConfig.Instance.portalActivateTime + 0.5f);
    }

    // Extracts at wave 5's portal with the connection to the server cut; returns the run's id.
    private static string ExtractOffline(int cores)
    {
        StartAtBossPortals(5);
        string runId = RunLedger.Instance.CurrentRunId;
        ResourceManager.Instance.AddCores(cores);
        // Maps the host of SupabaseConfig's URL to a local port the tests treat as offline;
        // GoOnline maps it back to the test server's port.
        Environment.SetEnvironmentVariable("WEB_HOSTS", new Uri(SupabaseConfig.SUPABASE_URL).Host + "=127.0.0.1:1");
        HoldPlayerIn("ExtractPortal");
        // The extract is done once the payout reads "No internet" and exactly one RETRY SUBMIT
        // button is offered.
        Assert.True(Play.Until(() => Shown("ResultsPayout").StartsWith("No internet")));
        Assert.Single(Play.Buttons("RETRY SUBMIT"));
        return runId;
    }

    // Drops that many slime samples at the player's feet and waits until they are picked up.
    private static void PickUpSlimeSamples(int count)
    {
        Vector3 at = GameObject.FindWithTag("Player").transform.position;
        // Each pickup spawns at the same spot; the wait asks for exactly count samples, so it
        // assumes none were held before.
        for (int i = 0; i < count; i++) EnemySamplePickup.SpawnAt(at, QuestSampleType.SlimeSample);
        Assert.True(Play.Until(() => InventoryManager.Instance.GetQuestSampleCount(QuestSampleType.SlimeSample) == count));
    }

    // Levels the run up to that level, picking the first card of each level-up.
    private static void LevelTo(int level)
    {
        // The loop checks the level again after each pick, so it stops as soon as the target is
        // reached.
        while (ExperienceSystem.Instance.CurrentLevel < level)
        {
            // Each pass forces a level-up and holds Digit1 for 1.6 seconds to take the first card.
            Play.LevelUp();
            Play.Hold(1.6f, Key.Digit1);
        }
    }

    // The count on the sample's row of CHARACTER → INVENTORY; null without a row.
    private static string InventoryShows(QuestSampleType type)
    {
        Play.Click("CHARACTER");
        Play.Click("INVENTORY");
        // SingleOrDefault returns null when there is no row and throws when two rows share the
        // name; ?.text keeps the null.
        return UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None).SingleOrDefault(t => t.gameObject.name == "InvQuestCount_" + type)?.text;
    }

    private static void GoOnline(GameServer.Server server)
    {
        // Sends the server's host to the test server's port, undoing the offline mapping.
        Environment.SetEnvironmentVariable("WEB_HOSTS", new Uri(SupabaseConfig.SUPABASE_URL).Host + "=127.0.0.1:" + server.Port);
    }

    // The text of the active Text object with that name.
    private static string Shown(string name)
        => UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None).Single(t => t.gameObject.name == name).text;
}
