/*
 * Checks the guild's quests, contracts, bank, history and boss-reward retry against a local test
 * server from Play.StartServer. Each test signs in a player, in some tests seeding the server-side
 * record through a callback, then clicks buttons by label and waits with Play.Until for UI text or
 * server state. The assertions check both the server's player record and the client's view of it.
 * CC amounts are in dust. Contract templates in GameServer.Catalogue are changed in place, so the
 * tests that change them put them back in finally blocks.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GuildTests
{
    /// <summary>
    /// Dust per CC: 5 * Cc - 200_000 is 4.8 CC.
    /// </summary>
    const long Cc = 1_000_000;

    // ── quests: the proving quest and the licence ──

    [Fact]
    public void TheProvingQuestIsAcceptedCompletedInOneRunAndTheLicenceClaimed()
    {
        // Disposing the server at the end of the test shuts it down, even when an assertion fails.
        using var server = Play.StartServer();
        var player = Play.SignIn(server);
        OpenQuests();

        Play.Click("ACCEPT PROVING QUEST");
        // Once the quest is accepted, the accept button becomes a disabled QUEST IN PROGRESS.
        Assert.False(Play.Buttons("QUEST IN PROGRESS").Single().interactable);

        // One run: five bosses fall, the tree is healed to full, the level reaches 30.
        GameManager.Instance.StartRun(0);
        // Waits until the server has recorded the run start.
        Assert.True(Play.Until(() => player.StartedRuns.Count == 1));
        // Bosses at waves 5, 10, 15, 20 and 25 make five kills.
        for (int wave = 5; wave <= 25; wave += 5) WaveManager.Instance.OnBossKilled(wave);
        TreeHealth.Instance.Heal(1000f);
        ExperienceSystem xp = ExperienceSystem.Instance;
        // Each pass adds one full bar and applies that one level-up directly, without the card
        // panel; from level 1 that is 29 passes.
        while (xp.CurrentLevel < 30)
        {
            xp.AddXPDirect(xp.XPRequiredForNextLevel);
            xp.ProcessNextPendingLevelUp();
        }
        EngineLoop.Step(3);
        QuestSystem.RunProgress progress = QuestSystem.Instance.CurrentRunProgress;
        Assert.True(progress.bossKills == 5 && progress.treeHealed && progress.levelReached);

        // The run's submit, as the run ledger builds it, carries the completion to the server.
        RunLedger.Instance.SnapshotForExtract(25, 10, 0, true, 30, true, 0);
        Assert.Equal("valid", Play.Run(SupabaseClient.SubmitExtractAsync(RunLedger.Instance.BuildSubmitJson(WalletManager.Instance.WalletAddress))).status);
        // The server marks the proving quest done from the submit alone.
        Assert.True(player.ProvingQuestComplete);

        MainMenuUI.Instance.ShowHub();
        OpenQuests();
        // Signing up claims the G licence on the server.
        Play.Click("SIGN UP AS ADVENTURER");

        Assert.True(Play.Until(() => Texts("Adventurer Rank: G").Length == 1));
        Assert.True(player.HasGLicense);
        Assert.Equal("G", player.LicenseRank);
        // Waits until the client's cached CC matches the server's.
        Assert.True(Play.Until(() => QuestSystem.Instance.LocalCCBalanceDust == player.CcBalanceDust));
        // The licence claim leaves the player with exactly 1 CC.
        Assert.Equal(1 * Cc, player.CcBalanceDust);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void TheTrialsCountOnlyWithinTheRunAndADeathClearsThem()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server);
        OpenQuests();
        Play.Click("ACCEPT PROVING QUEST");
        QuestSystem qs = QuestSystem.Instance;

        GameManager.Instance.StartRun(0);
        Assert.True(Play.Until(() => player.StartedRuns.Count == 1));
        WaveManager.Instance.OnBossKilled(5);
        WaveManager.Instance.OnBossKilled(10);
        Assert.Equal(2, qs.CurrentRunProgress.bossKills);

        // Damage well past any health kills the player, and the death clears the run's trial
        // progress.
        PlayerHealth.Local.TakeDamage(1_000_000f);
        Assert.Equal(0, qs.CurrentRunProgress.bossKills);
        WaveManager.Instance.OnBossKilled(15);
        // A boss killed after the death does not count.
        Assert.Equal(0, qs.CurrentRunProgress.bossKills);

        // The next run counts afresh.
        GameManager.Instance.StartRun(0);
        Assert.True(Play.Until(() => player.StartedRuns.Count == 2));
        WaveManager.Instance.OnBossKilled(5);
        Assert.Equal(1, qs.CurrentRunProgress.bossKills);
        // The death clears the run's progress but leaves the quest active.
        Assert.Equal(QuestSystem.ProvingQuestState.Active, qs.ProvingState);
    }

    // ── quests: contracts ──

    [Fact]
    public void AContractIsAcceptedAndTurnedInOnceItsSamplesAreHeld()
    {
        using var server = Play.StartServer();
        // Licensed seeds a G licence and 5 CC paid.
        var player = Play.SignIn(server, Licensed);
        OpenQuests();

        Play.Click("Slime samples");
        // The modal's name is given with the label, so the click lands on the confirm button in
        // QuestDetailModal.
        Play.Click("PAY 1 CC TAX", "QuestDetailModal");
        // The turn-in button appears once the contract is booked.
        Assert.True(Play.Until(() => Button("TurnIn_g_slime_samples") != null));
        var booked = player.Contracts.Single();
        Assert.Equal(("g_slime_samples", "booked"), (booked.contract_key, booked.state));
        // The expected balance is 5 CC less 200,000 dust, that is 4,800,000.
        Assert.Equal(5 * Cc - 200_000, player.CcBalanceDust);
        // Turn-in stays disabled until the samples are held.
        Assert.False(Button("TurnIn_g_slime_samples").interactable);

        // A run carries the five samples out; the board shows the contract ready.
        SubmitRun(3, 0, "\"samples\":[{\"item_id\":\"slime_sample\",\"count\":5}]");
        // The board is reopened so that it reloads the contracts from the server.
        ReopenQuests();
        Assert.True(Play.Until(() => Texts("5 / 5  COMPLETE").Length == 1));
        Play.Click("TURN IN");

        // The contract pays 2 CC with no tax.
        Assert.True(Play.Until(() => booked.state == "completed" && Texts("+2.00 CC  (Tax 0.00)").Length == 1));
        // Turning in the contract uses up all five samples.
        Assert.Equal(0, player.SampleCount("slime_sample"));
        // 4,800,000 plus the 2 CC reward gives 6,800,000 dust.
        Assert.Equal(7 * Cc - 200_000, player.CcBalanceDust);
        Assert.Null(Button("TurnIn_g_slime_samples"));
        Assert.True(Play.Until(() => QuestSystem.Instance.LocalCCBalanceDust == player.CcBalanceDust));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void AnActiveContractMakesTheEnemiesDropItsSample()
    {
        using var server = Play.StartServer();
        Play.SignIn(server, Licensed);
        var template = GameServer.Catalogue.FindContract("g_slime_samples");
        float chance = template.sample_drop_chance;
        // A drop chance of 1 makes the kill certain to drop the sample; the old value is restored
        // in finally because the catalogue is shared.
        template.sample_drop_chance = 1f;
        try
        {
            Play.Run(SupabaseClient.AcceptContractAsync("g_slime_samples"));
            // The refresh lets the client know of the contract before the run starts.
            Assert.True(Play.Run(QuestSystem.Instance.RefreshFromServerAsync()));
            GameManager.Instance.StartRun(1);
            Assert.True(Play.Until(() => BaseEnemyAI.ActiveEnemies.Any(e => e is PlayerHunterAI && e.IsAlive())));

            // Hit until the hunter's portal-spawn invulnerability is over and it dies.
            BaseEnemyAI hunter = BaseEnemyAI.ActiveEnemies.First(e => e is PlayerHunterAI && e.IsAlive());
            // The hunter is hit again on each step until its spawn invulnerability ends and it
            // dies, within 10 seconds.
            Assert.True(EngineLoop.RunUntil(() => { hunter.TakeDamage(1e6f); return !hunter.IsAlive(); }, 10));
            EngineLoop.Step(3);

            // Exactly one sample pickup is on the ground.
            Assert.Single(UnityEngine.Object.FindObjectsByType<EnemySamplePickup>(FindObjectsSortMode.None));
        }
        finally
        {
            template.sample_drop_chance = chance;
        }
    }

    [Fact]
    public void AContractIsAbandonedByTwoClicksOnX()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server, Licensed);
        Play.Run(SupabaseClient.AcceptContractAsync("g_splitter_samples"));
        OpenQuests();
        Assert.True(Play.Until(() => Play.Buttons("X").Length == 1));

        Play.Click("X");
        // The first click only arms the button; the contract is still booked until OK? is clicked.
        Assert.Equal("booked", player.Contracts.Single().state);
        Play.Click("OK?");

        Assert.True(Play.Until(() => Texts("Abandoned: Splitter samples. Items forfeited.").Length == 1));
        Assert.Equal("abandoned", player.Contracts.Single().state);
        Assert.Empty(Play.Buttons("X"));
        // The client's board has no active contract left.
        Assert.Equal(0, QuestSystem.Instance.ActiveCount);
    }

    [Fact]
    public void TheServersRefusalsShowTheClientsMessages()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server, Licensed);
        var turnedIn = Play.Run(SupabaseClient.AcceptContractAsync("g_slime_samples"));
        var abandoned = Play.Run(SupabaseClient.AcceptContractAsync("g_splitter_samples"));
        // Only the slime contract has its samples, so there is one TURN IN and there are two X
        // buttons.
        SubmitRun(3, 0, "\"samples\":[{\"item_id\":\"slime_sample\",\"count\":5}]");
        OpenQuests();
        Assert.True(Play.Until(() => Play.Buttons("TURN IN").Length == 1 && Play.Buttons("X").Length == 2));

        // The server locks a contract the board still shows open.
        var template = GameServer.Catalogue.FindContract("g_sporekin_caps");
        // The lock is set on the server side only, so the client's board still shows the contract
        // open.
        template.is_locked = true;
        try
        {
            Play.Click("Sporekin samples");
            Play.Click("PAY 1 CC TAX", "QuestDetailModal");
            Assert.True(Play.Until(() => Texts("This contract is locked.").Length == 1));
            // The refused accept adds no contract.
            Assert.Equal(2, player.Contracts.Count);

            // Once refreshed, the board shows it locked and the detail offers no accept.
            ReopenQuests();
            // After the reload, the board shows the lock.
            Assert.True(Play.Until(() => Texts("LOCKED — G RANK").Length == 1));
        }
        finally
        {
            template.is_locked = false;
        }

        // Another session turned one in and abandoned the other since the board was read.
        Play.Run(SupabaseClient.TurnInContractV3Async(turnedIn.contract_id));
        Play.Run(SupabaseClient.AbandonContractV3Async(abandoned.contract_id));

        Play.Click("TURN IN");
        // The server refuses a turn-in for a contract that is no longer active, and the client
        // shows its message.
        Assert.True(Play.Until(() => Texts("That contract is not active.").Length == 1));
        // Two X buttons were on the board, so the label alone would not pick one; the splitter's
        // button is found by its object name and invoked directly.
        Button("Abandon_g_splitter_samples").onClick.Invoke();
        // Three frames let the X turn into the OK? confirm.
        EngineLoop.Step(3);
        Play.Click("OK?");
        Assert.True(Play.Until(() => Texts("That contract was already abandoned.").Length == 1));
    }

    // ── bank, history, boss rewards ──

    [Fact]
    public void TheBankConvertsMcToCcInBatchesAndRefusesMoreMcThanIsBanked()
    {
        using var server = Play.StartServer();
        // The callback seeds 3000 MC on the server.
        var player = Play.SignIn(server, p => p.McBalance = 3000);
        Play.Click("ADVENTURER'S GUILD");
        Play.Click("GUILD BANK");
        // 1,250 MC makes 1 CC, so 3000 MC allows two batches, shown as 2,500 MC.
        Assert.True(Play.Until(() => Texts("2,500 MC").Length == 1));

        Play.Click("-");
        // The minus button removes one batch: 2,500 becomes 1,250.
        Assert.Single(Texts("1,250 MC"));
        Play.Click("CONVERT");

        Assert.True(Play.Until(() => TxBarText().StartsWith("Converted 1.000 CC")));
        // 3000 − 1,250 = 1,750 MC remain.
        Assert.Equal(1750, player.McBalance);
        Assert.Equal(1 * Cc, player.CcBalanceDust);
        Assert.Equal(1250, player.Conversions.Single().mc_amount);
        Assert.True(Play.Until(() => Texts("CC Balance: 1").Length == 1));
        Assert.Single(Texts("Balance: 1,750 MC"));

        // The server's MC has gone elsewhere since the hub last pulled it.
        player.McBalance = 750;
        Play.Click("MAX");
        Play.Click("CONVERT");

        // MAX is taken from the stale balance, so the server refuses it and the client shows its
        // reason.
        Assert.True(Play.Until(() => TxBarText() == "Conversion failed: Not enough MC."));
        Assert.Equal(750, player.McBalance);
        // The refused conversion is not recorded.
        Assert.Single(player.Conversions);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void HistoryListsTheRunsAndConversionsTheServerHolds()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server);
        // Submits a run with cores_claimed 2500, which the history row shows as 2,500 MC.
        string runId = SubmitRun(7, 2500, null);
        var conversion = Play.Run(SupabaseClient.ConvertMcToCcAsync(1250, Guid.NewGuid().ToString()));
        Assert.True(conversion.ok);

        Play.Click("ADVENTURER'S GUILD");
        Play.Click("HISTORY");

        Assert.True(Play.Until(() => Row("RunRow_" + runId) != null));
        Assert.Contains("Wave 7", RowTexts("RunRow_" + runId));
        Assert.Contains("2,500 MC", RowTexts("RunRow_" + runId));
        // Row names are built from server ids, so each row can be found by the run or conversion
        // it shows.
        string convRow = "ConvRow_" + player.Conversions.Single().id;
        Assert.Contains("1,250 MC → 1 CC", RowTexts(convRow));
        // Exactly two history rows: the one run and the one conversion.
        Assert.Equal(2, UnityEngine.Object.FindObjectsByType<RectTransform>(FindObjectsSortMode.None)
            .Count(t => t.name.StartsWith("RunRow_") || t.name.StartsWith("ConvRow_")));
    }

    [Fact]
    public void TheRetryBannerClaimsFailedBossRewards()
    {
        using var server = Play.StartServer();
        var player = Play.SignIn(server, p =>
        {
            // The seeded run is already submitted and valid, and both of its boss rewards failed.
            p.StartedRuns["run-b"] = new GameServer.StartedRun { RunId = "run-b", Submitted = true };
            p.Runs.Add(new GameServer.RunRow { run_id = "run-b", wave_reached = 10, extracted = true, validation_status = "valid" });
            p.BossRewards.Add(new GameServer.BossRewardRow { wave = 5, status = "failed", run_id = "run-b" });
            p.BossRewards.Add(new GameServer.BossRewardRow { wave = 10, status = "failed", run_id = "run-b" });
        });
        Play.Click("ADVENTURER'S GUILD");

        // The banner counts the failed rewards and the runs they belong to.
        Assert.True(Play.Until(() => Texts("2 pending boss rewards from 1 run").Length == 1));
        Play.Click("RETRY");

        // Both rewards of run-b are claimed as one group.
        Assert.True(Play.Until(() => TxBarText().StartsWith("Claimed 1 reward group")));
        Assert.Equal(new[] { 5, 10 }, player.BossRewards.Where(r => r.status == "completed").Select(r => r.wave).OrderBy(w => w));
        // The two rewards come to 1.5 CC, and the player starts with none.
        Assert.Equal(1_500_000, player.CcBalanceDust);
        Assert.True(Play.Until(() => QuestSystem.Instance.LocalCCBalanceDust == 1_500_000));
    }

    // ── helpers ──

    static void Licensed(GameServer.PlayerState p)
    {
        p.HasGLicense = true;
        p.LicenseRank = "G";
        p.CcPaidDust = 5 * Cc;
    }

    /// <summary>
    /// Opens the quest board and waits until its contracts have loaded.
    /// </summary>
    static void OpenQuests()
    {
        Play.Click("ADVENTURER'S GUILD");
        Play.Click("QUESTS");
        Assert.True(Play.Until(() => Texts("Loading contracts...").Length == 0));
    }

    /// <summary>
    /// Backs out of GuildQuestsPanel and opens it again, so the board reloads from the server.
    /// </summary>
    static void ReopenQuests()
    {
        Play.Click("BACK", "GuildQuestsPanel");
        Play.Click("QUESTS");
        Assert.True(Play.Until(() => Texts("Loading contracts...").Length == 0));
    }

    /// <summary>A run started and submitted through the client's calls, as the run ledger sends it; its run id.</summary>
    static string SubmitRun(int wave, int cores, string extraJson)
    {
        // The run is started on the server before its submit, with a fresh id each call.
        string runId = Guid.NewGuid().ToString();
        Assert.True(Play.Run(SupabaseClient.RunStartAsync(runId)).ok);
        // extraJson, when given, is appended as further fields of the same object; utc_end_time is
        // the current UTC time to the second.
        string json = "{\"run_id\":\"" + runId + "\",\"wave_reached\":" + wave + ",\"cores_claimed\":" + cores
            + ",\"total_kills\":10,\"extracted\":true,\"utc_end_time\":\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\""
            + (extraJson != null ? "," + extraJson : "") + "}";
        Assert.Equal("valid", Play.Run(SupabaseClient.SubmitExtractAsync(json)).status);
        return runId;
    }

    /// <summary>
    /// The first button with that object name, or null if there is none, so Play.Until can wait for
    /// one.
    /// </summary>
    static Button Button(string name)
        => UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None).FirstOrDefault(b => b.name == name);

    /// <summary>
    /// Compares each text after Play.Plain, the same way for every Text on screen.
    /// </summary>
    static Text[] Texts(string text)
        => UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None).Where(t => Play.Plain(t.text) == text).ToArray();

    /// <summary>
    /// Null when no row has that name, so Play.Until can wait for the row.
    /// </summary>
    static GameObject Row(string name)
        => UnityEngine.Object.FindObjectsByType<RectTransform>(FindObjectsSortMode.None).FirstOrDefault(t => t.name == name)?.gameObject;

    /// <summary>
    /// Throws if the row is missing, so call it only after Row has found the row.
    /// </summary>
    static string[] RowTexts(string name) => Row(name).GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

    static string TxBarText()
    {
        // Gives "" while no transaction bar exists, so StartsWith checks give false instead of
        // throwing.
        SolanaTxBar bar = UnityEngine.Object.FindFirstObjectByType<SolanaTxBar>();
        return bar == null ? "" : bar.GetComponentsInChildren<Text>().First(t => t.name == "Label").text;
    }
}
