/*
 * Checks how loot behaves on the ground during a run. Drops come from a destroyed portal or cube,
 * XP orbs and cores merge, the player has a pickup reach, potions overflow when bags are full,
 * quest samples are picked up, and collected drops return to the pool. Each test starts an offline
 * run with waves stopped, places drops straight from the PoolManager and runs simulated time until
 * the expected state holds. The two theories run once for XP orbs and once for cores. They time a
 * pickup against a pile's absorb and check that the collected object, reused from the pool, is
 * never counted into a merge.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LootTests
{
    /// <summary>
    /// A portal worth 60 XP and 30 cores dies to 1000 damage and leaves six orbs and six coins
    /// whose values sum to 60 and 30. Walking onto each drop in turn collects them all, adds
    /// exactly 30 to the run's cores and leaves no pooled loot active.
    /// </summary>
    [Fact]
    public void APortalKillLeavesDropsThatWalkingOverCollectsIntoTheRunsCores()
    {
        Transform player = StartRunFromHub();
        WaveSpawnPortal portal = PlacePortal(new Vector3(10f, 0f, 10f), xp: 60, cores: 30);

        portal.TakeDamage(1000f);
        EngineLoop.RunSeconds(2f);

        Assert.Equal(6, XPOrb.ActiveOrbs.Count);
        Assert.Equal(60, XPOrb.ActiveOrbs.Sum(o => o.GetXPValue()));
        Assert.Equal(6, MonsterCore.ActiveCoins.Count);
        Assert.Equal(30, MonsterCore.TotalActiveGroundValue());
        int before = ResourceManager.Instance.CurrentCores;

        while (XPOrb.ActiveOrbs.Count + MonsterCore.ActiveCoins.Count > 0)
        {
            // The next drop is picked afresh on each pass, orbs before coins, and the loop ends
            // only once collected drops have gone from both active lists.
            Component next = XPOrb.ActiveOrbs.Cast<Component>().Concat(MonsterCore.ActiveCoins).First();
            player.position = new Vector3(next.transform.position.x, 0f, next.transform.position.z);
            // Each drop must vanish within 2 seconds of the player arriving; otherwise the
            // assertion fails instead of the loop running forever.
            Assert.True(EngineLoop.RunUntil(() => !next.gameObject.activeSelf, 2f));
        }

        Assert.Equal(before + 30, ResourceManager.Instance.CurrentCores);
        Assert.False(PoolManager.Instance.AnyLootActive);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// Orbs of 7 and 5 one unit apart merge into one orb of 12, and cores of 4 and 9 into one core
    /// of 13. Each survivor is one of the original objects, and the ground value total stays 13.
    /// </summary>
    [Fact]
    public void TwoNearbyDropsMergeIntoOneHoldingBothValues()
    {
        StartRunFromHub();
        Vector3 spot = new Vector3(12f, 0f, 12f);
        XPOrb a = DropXP(spot, 7);
        XPOrb b = DropXP(spot + Vector3.right, 5);
        MonsterCore c = DropCore(spot, 4);
        MonsterCore d = DropCore(spot + Vector3.forward, 9);

        Assert.True(EngineLoop.RunUntil(() => XPOrb.ActiveOrbs.Count == 1 && MonsterCore.ActiveCoins.Count == 1, 15f));

        Assert.Equal(12, XPOrb.ActiveOrbs[0].GetXPValue());
        Assert.Contains(XPOrb.ActiveOrbs[0], new[] { a, b });
        Assert.Equal(13, MonsterCore.ActiveCoins[0].GetCoreValue());
        Assert.Contains(MonsterCore.ActiveCoins[0], new[] { c, d });
        Assert.Equal(13, MonsterCore.TotalActiveGroundValue());
    }

    /// <summary>
    /// From (-20,0,0) the orb is 5 units away and the core 3.5, and after 3 seconds both are still
    /// there and unmoved. From (-18,0,1.5) they are about 3.35 and 2.83 away, and both are
    /// collected within 2 seconds, adding the core's 2.
    /// </summary>
    [Fact]
    public void DropsOutOfThePlayersReachStayOnTheGroundUntilThePlayerComesClose()
    {
        Transform player = StartRunFromHub();
        player.position = new Vector3(-20f, 0f, 0f);
        XPOrb orb = DropXP(new Vector3(-15f, 0f, 0f), 3);
        MonsterCore core = DropCore(new Vector3(-20f, 0f, 3.5f), 2);
        int before = ResourceManager.Instance.CurrentCores;

        EngineLoop.RunSeconds(3f);
        Assert.True(orb.isActiveAndEnabled && core.isActiveAndEnabled);
        // The unchanged coordinates show neither drop was pulled toward the player.
        Assert.Equal(-15f, orb.transform.position.x, 2);
        Assert.Equal(3.5f, core.transform.position.z, 2);

        player.position = new Vector3(-18f, 0f, 1.5f);
        EngineLoop.RunSeconds(2f);

        Assert.False(orb.isActiveAndEnabled || core.isActiveAndEnabled);
        Assert.Equal(before + 2, ResourceManager.Instance.CurrentCores);
    }

    /// <summary>
    /// With every bag full, a potion picked up goes into overflow with a count of 1, and the last
    /// slot's stack is unchanged. The potion object is deactivated and is the next one GetPotion
    /// hands out, which shows it went back to the pool.
    /// </summary>
    [Fact]
    public void APotionPickedUpWithAFullBagIsHeldAsOverflowAndThePotionGoesBackToThePool()
    {
        Transform player = StartRunFromHub();
        InventoryManager inv = InventoryManager.Instance;
        inv.FillBagsForTesting();
        int slot = inv.GetMaxBagSlots() - 1;
        int stack = inv.GetBagSlotCount(slot);

        PotionPickup.SpawnAt(player.position);
        // FindObjectsByType skips inactive objects by default, so the one potion just spawned is
        // the only one found.
        GameObject potion = Object.FindObjectsByType<PotionPickup>(FindObjectsSortMode.None).Single().gameObject;
        Assert.True(EngineLoop.RunUntil(() => !potion.activeSelf, 3f));

        Assert.Equal(1, inv.GetPendingOverflowCount(ShopItemType.HealthPotion));
        Assert.Equal(stack, inv.GetBagSlotCount(slot));
        Assert.False(PoolManager.Instance.AnyLootActive);
        Assert.Same(potion, PoolManager.Instance.GetPotion());
    }

    [Fact]
    public void ASamplePickedUpIsAddedToTheQuestSamples()
    {
        Transform player = StartRunFromHub();
        int before = InventoryManager.Instance.GetQuestSampleCount(QuestSampleType.SlimeSample);

        EnemySamplePickup.SpawnAt(player.position, QuestSampleType.SlimeSample);
        // Only active pickups are found, so a count of zero means the spawned sample was
        // collected.
        Assert.True(EngineLoop.RunUntil(() => Object.FindObjectsByType<EnemySamplePickup>(FindObjectsSortMode.None).Length == 0, 3f));

        Assert.Equal(before + 1, InventoryManager.Instance.GetQuestSampleCount(QuestSampleType.SlimeSample));
    }

    /// <summary>
    /// The run holds six destructible cubes, and one 10-damage hit leaves the first cube alive with
    /// no orb dropped. Hitting it until it dies destroys it and drops one orb and one core of
    /// positive value, the orb landing within 4 units of where the cube stood.
    /// </summary>
    [Fact]
    public void ABrokenCubeDropsAnOrbAndACore()
    {
        StartRunFromHub();
        DestructibleObject[] cubes = Object.FindObjectsByType<DestructibleObject>(FindObjectsSortMode.None);
        Assert.Equal(6, cubes.Length);
        DestructibleObject cube = cubes[0];
        Vector3 at = cube.transform.position;

        ((IDamageable)cube).TakeDamage(10f);
        EngineLoop.Step(1);
        Assert.True(cube.IsAlive);
        Assert.Empty(XPOrb.ActiveOrbs);

        while (cube != null && cube.IsAlive) ((IDamageable)cube).TakeDamage(10f);
        EngineLoop.RunSeconds(2f);

        // Unity's overloaded == reports a destroyed object as null, so this checks the cube is
        // gone.
        Assert.True(cube == null);
        Assert.Single(XPOrb.ActiveOrbs);
        Assert.True(XPOrb.ActiveOrbs[0].GetXPValue() > 0);
        Assert.Single(MonsterCore.ActiveCoins);
        Assert.True(MonsterCore.TotalActiveGroundValue() > 0);
        Assert.True(Vector3.Distance(at, XPOrb.ActiveOrbs[0].transform.position) < 4f);
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// The second pile holds 10 and absorbs the loose 1 two units to its left, ending at 11. The
    /// drop 4.8 units to its right is collected during that absorb, and its object is reused for a
    /// new drop of 7. That drop must stay active at 7 and must not be added to the pile, which
    /// would make 12.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ADropCollectedWhileAnotherPileAbsorbsIsLeftOutOfItsOwnPilesAbsorb(bool cores)
    {
        Transform player = StartRunFromHub();
        System.Func<Vector3, int, GroundDrop> drop = Dropper(cores);
        Vector3 second = new Vector3(20f, 0f, 10f), first = new Vector3(20f, 0f, -10f);
        // Each pile claims the loose drops near it; the first pile's absorb runs first.
        GroundDrop secondPile = Pile(drop(second, 10));
        drop(second - Vector3.right * 2f, 1);
        GroundDrop collected = drop(second + Vector3.right * 4.8f, 1);
        GroundDrop firstPile = Pile(drop(first, 10));
        drop(first + Vector3.right * 2f, 1);

        EngineLoop.RunSeconds(0.5f);
        // The test takes IsCombinable going false as a pile's absorb having started, and true
        // again as it having ended.
        Assert.True(EngineLoop.RunUntil(() => !firstPile.IsCombinable(), 2f));
        // Standing half a unit from the collected drop picks it up.
        player.position = collected.transform.position + Vector3.right * 0.5f;
        Assert.True(EngineLoop.RunUntil(() => !collected.gameObject.activeSelf, 1f));
        Assert.True(EngineLoop.RunUntil(() => !secondPile.IsCombinable(), 2f));
        // The next drop comes from the pool in the collected one's object, while the second pile absorbs.
        GroundDrop next = drop(new Vector3(-20f, 0f, 10f), 7);
        // Assert.Same proves the pool handed back the collected object, the case this test needs.
        Assert.Same(collected, next);
        Assert.True(EngineLoop.RunUntil(() => secondPile.IsCombinable(), 2f));

        Assert.True(next.isActiveAndEnabled);
        Assert.Equal(7, Value(next));
        Assert.Equal(11, Value(secondPile));
    }

    /// <summary>
    /// With merging instant and a 6-unit radius, the seed of 10 and the drop of 1 at 4.5 units
    /// would form a cluster. The 1 is collected while the other pile absorbs, and its object is
    /// reused for a drop of 7. A second later the reused drop still holds 7 and the seed still
    /// holds 10.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ADropCollectedWhileAPileAbsorbsDoesNotJoinTheClusterMergedAfter(bool cores)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float delay = cfg.combineDelaySeconds, radius = cfg.combineRadius;
        // Loose drops merge at the first scan that sees them, from farther apart than the player's pull reaches.
        cfg.combineDelaySeconds = 0f;
        cfg.combineRadius = 6f;
        // The config is one shared instance, so the finally block restores both values for later
        // tests even when an assertion fails.
        try
        {
            Transform player = StartRunFromHub();
            System.Func<Vector3, int, GroundDrop> drop = Dropper(cores);
            Vector3 at = new Vector3(20f, 0f, 10f), pileAt = new Vector3(20f, 0f, -10f);
            GroundDrop seed = drop(at, 10);
            GroundDrop collected = drop(at + Vector3.right * 4.5f, 1);
            GroundDrop pile = Pile(drop(pileAt, 10));
            drop(pileAt + Vector3.right * 2f, 1);

            EngineLoop.RunSeconds(0.5f);
            Assert.True(EngineLoop.RunUntil(() => !pile.IsCombinable(), 2f));
            player.position = collected.transform.position + Vector3.right;
            Assert.True(EngineLoop.RunUntil(() => !collected.gameObject.activeSelf, 1f));
            // A cluster merge would hold the seed now; the next drop comes from the pool in the collected one's object.
            EngineLoop.RunUntil(() => !seed.IsCombinable(), 1f);
            GroundDrop next = drop(new Vector3(-20f, 0f, 10f), 7);
            Assert.Same(collected, next);
            EngineLoop.RunSeconds(1f);

            Assert.True(next.isActiveAndEnabled);
            Assert.Equal(7, Value(next));
            Assert.Equal(10, Value(seed));
        }
        finally
        {
            cfg.combineDelaySeconds = delay;
            cfg.combineRadius = radius;
        }
    }

    /// <summary>Starts a fresh run from the hub, then stops the waves so only the test's own drops are on the ground.</summary>
    private static Transform StartRunFromHub()
    {
        Transform player = Play.StartRun();
        WaveManager.Instance.StopWaves();
        WaveManager.Instance.ClearAllEnemies();
        return player;
    }

    /// <summary>
    /// The xp and cores values are the totals the portal's drops add up to when it dies, as the
    /// first test checks with 60 and 30.
    /// </summary>
    private static WaveSpawnPortal PlacePortal(Vector3 position, int xp, int cores)
    {
        GameObject go = new GameObject("TestPortal");
        go.transform.position = position;
        WaveSpawnPortal portal = go.AddComponent<WaveSpawnPortal>();
        portal.Initialize(0, 10, xp, cores, 1);
        return portal;
    }

    private static XPOrb DropXP(Vector3 position, int value) => Drop<XPOrb>(PoolManager.Instance.GetXPOrb(), position, value);

    private static MonsterCore DropCore(Vector3 position, int value) => Drop<MonsterCore>(PoolManager.Instance.GetMonsterCore(), position, value);

    /// <summary>
    /// Lets each theory run the same steps with cores (true) or with XP orbs (false).
    /// </summary>
    private static System.Func<Vector3, int, GroundDrop> Dropper(bool cores)
        => cores ? (p, v) => DropCore(p, v) : (p, v) => DropXP(p, v);

    /// <summary>A drop that has merged twice: it stays put and absorbs the loose drops near it.</summary>
    private static GroundDrop Pile(GroundDrop drop)
    {
        // Calling this twice sets the merge count without any real merge, so the pile keeps the
        // value it was dropped with.
        drop.IncrementMergeCount();
        drop.IncrementMergeCount();
        return drop;
    }

    /// <summary>
    /// Any drop that is not an XPOrb is cast to MonsterCore, the only other type these tests drop.
    /// </summary>
    private static int Value(GroundDrop drop) => drop is XPOrb orb ? orb.GetXPValue() : ((MonsterCore)drop).GetCoreValue();

    /// <summary>Drops an XP orb or a core from the pool as the droppers do, falling straight down.</summary>
    private static T Drop<T>(GameObject go, Vector3 position, int value) where T : GroundDrop
    {
        // The pooled object gets its position and value before SetActive, and its spawn velocity
        // after.
        T drop = go.GetComponent<T>();
        drop.ReinitFromPool(position, value);
        go.SetActive(true);
        drop.SetSpawnVelocity(Vector3.up);
        return drop;
    }
}
