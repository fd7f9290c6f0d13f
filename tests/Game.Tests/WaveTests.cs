/*
 * Tests the wave flow of a run: spawn portals and the hunters they release, the end of a wave and
 * the safe gap, fights between the player, hunters, attackers and the tree, boss and splitter
 * waves, and the pure WavePlanner functions. Scene tests start a run, call BeginWave to get
 * through the gap, then poll the engine with RunUntil and inspect live objects found by type.
 * Tests that change GameBalanceConfig.Instance.waveTest put back a fresh WaveTestConfig in
 * finally, so later tests see the defaults. The planner tests build their own config instance and
 * compare plans for fixed seeds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WaveTests
{
    [Fact]
    public void WaveOneOpensItsPortalAtASpawnPointAndSpawnsThePlannedHuntersFromIt()
    {
        Play.StartRun();
        BeginWave();

        // Wave one must open exactly one portal, placed within 0.01 of its spawn point on the
        // ground plane.
        WaveSpawnPortal[] portals = Object.FindObjectsByType<WaveSpawnPortal>(FindObjectsSortMode.None);
        int[] spawns = portals.Select(p => p.spawnPointIndex).ToArray();
        Assert.Single(spawns);
        foreach (WaveSpawnPortal portal in portals)
            Assert.True(FlatDistance(portal.transform.position, WaveManager.Instance.GetSpawnPointPosition(portal.spawnPointIndex)) < 0.01f);
        // Rebuilds the plan from the run's seed, wave 1 and the same spawn list, to check what the
        // scene actually spawns.
        WavePlan plan = WavePlanner.BuildForWave(WaveManager.Instance.CurrentRunSeed, 1, spawns, GameBalanceConfig.Instance);

        Assert.True(EngineLoop.RunUntil(() => Hunters().Length > 0, 5));
        PlayerHunterAI first = Hunters()[0];
        // The first hunter appears within 3.5 units of the portal.
        Assert.True(FlatDistance(first.transform.position, portals[0].transform.position) <= 3.5f);

        // Every planned slot must become a living hunter from this portal, and the hunter count
        // must equal the plan's hunter slots, so wave one plans nothing else.
        Assert.True(EngineLoop.RunUntil(() => Hunters().Length == plan.TotalSlots, 30));
        Assert.All(Hunters(), h => Assert.Equal(spawns[0], h.spawnPointIndex));
        Assert.Equal(plan.perPortal[spawns[0]].Count(k => k == EnemySlotKind.Hunter), Hunters().Length);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void KillingEveryEnemyAndPortalEndsTheWaveAndTheNextBeginsAfterTheSafeGap()
    {
        Play.StartRun();
        BeginWave();
        // Four seconds let spawning get going before enemies are killed.
        EngineLoop.RunSeconds(4);

        // No portal is left to retire, and the safe gap still comes before the next wave.
        Assert.True(EngineLoop.RunUntil(() =>
        {
            // Killing runs on every poll, so enemies that appear later are caught until NEXT WAVE
            // is offered.
            KillAll();
            return Play.Buttons("NEXT WAVE").Length == 1;
        }, 30));
        // The counter stays at 1 during the gap and only becomes 2 once the next wave starts.
        Assert.Equal(1, WaveManager.Instance.CurrentWave);
        BeginWave();
        Assert.Equal(2, WaveManager.Instance.CurrentWave);

        // The kills must have left XP orbs and monster cores on the ground.
        Assert.True(GameManager.Instance.GetEnemiesKilled() > 0);
        Assert.NotEmpty(Object.FindObjectsByType<XPOrb>(FindObjectsSortMode.None));
        Assert.NotEmpty(Object.FindObjectsByType<MonsterCore>(FindObjectsSortMode.None));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void AfterARunStoppedMidWaveTheNewRunsWaveResolvesOnceItsOwnPortalIsDestroyed()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        // The first run starts with 2 and its wave's portal spawn index is noted before the run is
        // abandoned.
        GameManager.Instance.StartRun(2);
        EngineLoop.Step(3);
        BeginWave();
        int stopped = Object.FindObjectsByType<WaveSpawnPortal>(FindObjectsSortMode.None).Single().spawnPointIndex;

        GameManager.Instance.AbandonRunAsDeath();
        GameManager.Instance.StartRun(0);
        BeginWave();
        WaveSpawnPortal portal = Object.FindObjectsByType<WaveSpawnPortal>(FindObjectsSortMode.None).Single();
        // The new run's only portal must use a different spawn point from the stopped one.
        Assert.NotEqual(stopped, portal.spawnPointIndex);

        // With the wave's only portal gone, the wave resolves while the hunters it let out still live.
        portal.TakeDamage(1000000f);
        Assert.True(EngineLoop.RunUntil(() => !WaveManager.Instance.IsWaveActive, 10));
        Assert.Equal(1, WaveManager.Instance.CurrentWave);
        Assert.NotEmpty(Hunters());
        Assert.True(PlayerHealth.Local.IsAlive());
    }

    [Fact]
    public void TheDefaultPunchHitsAnApproachingHunterWhichDiesAndLeavesItsLoot()
    {
        Play.StartRun();
        // Slot 0 holds the default PunchAttack at the start of a run.
        Assert.IsType<PunchAttack>(AttackSlotManager.Instance.GetAttackInSlot(0));
        BeginWave();
        StandPlayerBeforePortal(10f);

        Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.GetEnemiesKilled() > 0, 20));

        // After the first kill some on-screen text holds a positive whole number, and an XP orb
        // and a monster core lie within 8 units of the player.
        Assert.Contains(Object.FindObjectsByType<Text>(FindObjectsSortMode.None), t => int.TryParse(t.text, out int n) && n > 0);
        Vector3 player = PlayerHealth.Local.transform.position;
        Assert.Contains(Object.FindObjectsByType<XPOrb>(FindObjectsSortMode.None), o => FlatDistance(o.transform.position, player) < 8f);
        Assert.Contains(Object.FindObjectsByType<MonsterCore>(FindObjectsSortMode.None), c => FlatDistance(c.transform.position, player) < 8f);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void AHunterChasesThePlayerAndHurtsIt()
    {
        Play.StartRun();
        BeginWave();
        // Standing 12 units from the portal, the player must lose health within 25 seconds with a
        // hunter closer than 2.5 units.
        StandPlayerBeforePortal(12f);
        float full = PlayerHealth.Local.GetMaxHealth();

        Assert.True(EngineLoop.RunUntil(() => PlayerHealth.Local.GetCurrentHealth() < full, 25));

        Vector3 player = PlayerHealth.Local.transform.position;
        Assert.Contains(Hunters(), h => FlatDistance(h.transform.position, player) < 2.5f);
    }

    [Fact]
    public void AnAttackerWalksToTheTreeAndHurtsIt()
    {
        Play.Boot();
        Play.Click("PLAY OFFLINE");
        // A checkpoint-style start at wave 2, where attackers debut; the player waits away from the portals.
        GameManager.Instance.StartRun(2);
        EngineLoop.Step(3);
        // The player waits at (0, 0, 45), away from the fight, so only attackers reach the tree.
        PlayerHealth.Local.transform.position = new Vector3(0f, 0f, 45f);
        BeginWave();
        float before = TreeHealth.Instance.GetCurrentHealth();

        // The tree must lose health within 45 seconds, and an attacker must be within 3.5 units of
        // its bark.
        Assert.True(EngineLoop.RunUntil(() => TreeHealth.Instance.GetCurrentHealth() < before, 45));

        Assert.Contains(Object.FindObjectsByType<TreeAttackerAI>(FindObjectsSortMode.None),
            a => TreeHealth.Instance.DistanceToBark(a.transform.position) < 3.5f);
    }

    [Fact]
    public void TheTreesDeathEndsTheRun()
    {
        Play.StartRun();
        BeginWave();

        // Damage far above the tree's health, then three frames for the run to end.
        TreeHealth.Instance.TakeDamage(10000f);
        EngineLoop.Step(3);

        // The tree's death is recorded in the last run result, pauses the game, stops the wave and
        // clears every active enemy.
        Assert.False(TreeHealth.Instance.IsAlive());
        Assert.True(GameManager.Instance.GetLastRunResult().wasTreeDeath);
        Assert.True(PauseManager.Instance.IsPaused);
        Assert.False(WaveManager.Instance.IsWaveActive);
        Assert.Empty(BaseEnemyAI.ActiveEnemies);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void ABossWaveBringsTheBossWithAHealthBarAndItsEndShowsTheExtractAndContinueMarkers()
    {
        // Starts runs at wave 5 for this test only; the finally block resets it.
        GameBalanceConfig.Instance.waveTest.startAtWave = 5;
        try
        {
            Play.StartRun();
            BeginWave();
            Assert.Equal(5, WaveManager.Instance.CurrentWave);

            // Exactly one active enemy is a boss, with BossBehavior attached and a world-space
            // health bar above it within 0.5 units on the ground plane.
            BaseEnemyAI boss = BaseEnemyAI.ActiveEnemies.Single(e => e.IsBoss);
            Assert.True(WaveManager.Instance.IsBossActive());
            Assert.NotNull(boss.GetComponent<BossBehavior>());
            Assert.Contains(Object.FindObjectsByType<WorldSpaceHealthBar>(FindObjectsSortMode.None),
                bar => bar.transform.position.y > boss.transform.position.y && FlatDistance(bar.transform.position, boss.transform.position) < 0.5f);

            // Killing everything on each poll until the boss portal opens, within 30 seconds.
            Assert.True(EngineLoop.RunUntil(() =>
            {
                KillAll();
                return BossPortal.Instance.IsActive();
            }, 30));

            // Both portal markers exist and the wave manager waits for the player to choose
            // between them.
            Assert.NotNull(GameObject.Find("ExtractPortal"));
            Assert.NotNull(GameObject.Find("ContinuePortal"));
            Assert.True(WaveManager.Instance.IsWaitingForChoice());
            Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
        }
        finally
        {
            GameBalanceConfig.Instance.waveTest = new GameBalanceConfig.WaveTestConfig();
        }
    }

    [Fact]
    public void AKingSplitterBreaksIntoAMediumAndASmallThatTheWaveCounts()
    {
        // Puts a king splitter in wave 1 for this test only; the finally block resets it.
        GameBalanceConfig.Instance.waveTest.splitterTestOnWave1 = true;
        try
        {
            Play.StartRun();
            BeginWave();
            SplitterAI king = Object.FindObjectsByType<SplitterAI>(FindObjectsSortMode.None).Single();
            int total = WaveManager.Instance.GetTotalEnemiesThisWave();

            // Killing the king leaves exactly a medium and a small splitter alive, both in
            // ActiveEnemies, and raises the wave's enemy total by 2.
            king.TakeDamage(100000f);
            EngineLoop.Step(2);

            SplitterAI[] children = Object.FindObjectsByType<SplitterAI>(FindObjectsSortMode.None).Where(s => s.IsAlive()).ToArray();
            Assert.Equal(new[] { "MediumSplitter_W1", "SmallSplitter_W1" }, children.Select(c => c.name).OrderBy(n => n));
            Assert.All(children, c => Assert.Contains(c, BaseEnemyAI.ActiveEnemies));
            Assert.Equal(total + 2, WaveManager.Instance.GetTotalEnemiesThisWave());

            // Killing the small one counts at once, with no frame stepped, as one more kill this
            // wave.
            int kills = WaveManager.Instance.GetEnemiesKilledThisWave();
            children.Single(c => c.name.StartsWith("Small")).TakeDamage(100000f);
            Assert.Equal(kills + 1, WaveManager.Instance.GetEnemiesKilledThisWave());
            Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
        }
        finally
        {
            GameBalanceConfig.Instance.waveTest = new GameBalanceConfig.WaveTestConfig();
        }
    }

    [Fact]
    public void ThePlanForASeedIsTheSameTwiceAndDiffersForAnotherSeed()
    {
        GameBalanceConfig cfg = ScriptableObject.CreateInstance<GameBalanceConfig>();
        int[] spawns = { 3, 0 };

        // Seed 42 twice gives the same order, seed 43 a different order of the same slot kinds,
        // since sorting both lists makes them equal; wave 2 includes an attacker.
        List<EnemySlotKind> first = Drain(WavePlanner.BuildForWave(42UL, 2, spawns, cfg), spawns);
        List<EnemySlotKind> again = Drain(WavePlanner.BuildForWave(42UL, 2, spawns, cfg), spawns);
        List<EnemySlotKind> other = Drain(WavePlanner.BuildForWave(43UL, 2, spawns, cfg), spawns);

        Assert.Equal(first, again);
        Assert.NotEqual(first, other);
        Assert.Equal(first.OrderBy(k => k), other.OrderBy(k => k));
        Assert.Contains(EnemySlotKind.Attacker, first);
    }

    [Fact]
    public void RushAndBossWavesFallWhereTheConfigSays()
    {
        GameBalanceConfig cfg = ScriptableObject.CreateInstance<GameBalanceConfig>();
        cfg.bossWaveInterval = 5;
        cfg.rushStartWave = 41;
        cfg.rushWaveInterval = 11;

        // Rush waves start at 41 and repeat every 11, so 41, 52, 63, 74 and 85 are the only ones
        // up to 90.
        Assert.Equal(new[] { 41, 52, 63, 74, 85 }, Enumerable.Range(1, 90).Where(w => WavePlanner.IsRushWave(w, cfg)));
        // Wave 85 is a multiple of the boss interval but a rush wave, so it brings no boss.
        Assert.Equal(Enumerable.Range(1, 90).Where(w => w % 5 == 0 && w != 85),
            Enumerable.Range(1, 90).Where(w => WavePlanner.IsBossWave(w, cfg)));

        // A rush interval of 0 turns rush waves off, so wave 85 brings its boss again.
        cfg.rushWaveInterval = 0;
        Assert.DoesNotContain(Enumerable.Range(1, 90), w => WavePlanner.IsRushWave(w, cfg));
        Assert.True(WavePlanner.IsBossWave(85, cfg));
    }

    /// <summary>
    /// Ends the safe gap (presses NEXT WAVE when it is shown, else waits out its timeout), then runs
    /// one more frame so the wave's first bodies have started.
    /// </summary>
    private static void BeginWave()
    {
        // Waits up to 40 seconds for either the wave to start by itself or NEXT WAVE to be
        // offered.
        Assert.True(EngineLoop.RunUntil(() => WaveManager.Instance.IsWaveActive || Play.Buttons("NEXT WAVE").Length == 1, 40));
        // NEXT WAVE is clicked only when the wave has not started already.
        if (!WaveManager.Instance.IsWaveActive) Play.Click("NEXT WAVE");
        Assert.True(EngineLoop.RunUntil(() => WaveManager.Instance.IsWaveActive, 5));
        EngineLoop.Step(1);
    }

    /// <summary>Puts the player the given distance from the wave's portal, on the tree's side.</summary>
    private static void StandPlayerBeforePortal(float distance)
    {
        // With y set to 0, the player is placed on the line from the portal toward the world
        // origin; a portal at (30, 0, 40) with distance 10 puts the player at (24, 0, 32).
        Vector3 portal = Object.FindObjectsByType<WaveSpawnPortal>(FindObjectsSortMode.None)[0].transform.position;
        portal.y = 0f;
        PlayerHealth.Local.transform.position = portal - portal.normalized * distance;
    }

    private static void KillAll()
    {
        // Goes over a copy, so enemies leaving ActiveEnemies as they die do not disturb the loop;
        // the null check skips objects already destroyed.
        foreach (BaseEnemyAI enemy in BaseEnemyAI.ActiveEnemies.ToArray())
        {
            if (enemy != null && enemy.IsAlive()) enemy.TakeDamage(1000000f);
        }
    }

    private static PlayerHunterAI[] Hunters()
    {
        // Only living hunters count, so dead ones still in the scene are left out.
        return Object.FindObjectsByType<PlayerHunterAI>(FindObjectsSortMode.None).Where(h => h.IsAlive()).ToArray();
    }

    /// <summary>
    /// Empties the plan portal by portal in the order of spawns, so for { 3, 0 } all of portal 3's
    /// slots come before portal 0's.
    /// </summary>
    private static List<EnemySlotKind> Drain(WavePlan plan, int[] spawns)
    {
        var kinds = new List<EnemySlotKind>();
        foreach (int spawn in spawns)
        {
            while (plan.TryPullForPortal(spawn, out EnemySlotKind kind)) kinds.Add(kind);
        }
        return kinds;
    }

    /// <summary>
    /// Distance on the ground plane only, ignoring height.
    /// </summary>
    private static float FlatDistance(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }
}
