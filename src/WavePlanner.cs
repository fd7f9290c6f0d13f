/*
 * Builds each wave's spawn plan: for every portal index, an ordered list of enemy kinds plus a
 * cursor that advances as spawns are taken. BuildForWave sizes each configured debut for the wave.
 * While the most recently debuted kind is still new, it takes a fixed share of the slots. The
 * kinds are then pooled, shuffled with a generator seeded from the run seed and wave, and dealt
 * out to the portals. On rush waves each portal instead gets several independently shuffled copies
 * of the whole pool. Callers drain each portal through WavePlan.TryPullForPortal, which reads and
 * updates the cursor dictionary the plan holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnemyKindDef
{
    public EnemySlotKind slotKind;
    public EnemyType enemyType;
    public float scale;
    public string namePrefix;
    public Func<GameObject> getPrefab;
}

public class WavePlan
{
    public int wave;
    /// <summary>
    /// Keyed by spawn-point index. Each list is consumed front to back using the matching entry in
    /// cursors.
    /// </summary>
    public Dictionary<int, List<EnemySlotKind>> perPortal;
    public Dictionary<int, int> cursors;

    public WavePlan(int wave, Dictionary<int, List<EnemySlotKind>> perPortal, Dictionary<int, int> cursors)
    {
        this.wave = wave;
        this.perPortal = perPortal ?? new Dictionary<int, List<EnemySlotKind>>();
        this.cursors = cursors ?? new Dictionary<int, int>();
    }

    /// <summary>
    /// Counts every planned slot, including ones already pulled, so it does not shrink as cursors
    /// advance.
    /// </summary>
    public int TotalSlots
    {
        get
        {
            int total = 0;
            foreach (var kv in perPortal)
            {
                total += kv.Value.Count;
            }
            return total;
        }
    }

    public int RemainingForPortal(int spawnIndex)
    {
        if (perPortal == null || !perPortal.TryGetValue(spawnIndex, out var list))
        {
            return 0;
        }
        // A missing cursor reads as 0, so a portal without one starts at the front of its list.
        cursors.TryGetValue(spawnIndex, out int cur);
        return Math.Max(0, list.Count - cur);
    }

    public bool TryPullForPortal(int spawnIndex, out EnemySlotKind kind)
    {
        // Attacker only fills the out value; callers must check the return value.
        kind = EnemySlotKind.Attacker;
        if (perPortal == null || !perPortal.TryGetValue(spawnIndex, out var list))
        {
            return false;
        }
        cursors.TryGetValue(spawnIndex, out int cur);
        if (cur >= list.Count)
        {
            return false;
        }
        kind = list[cur];
        // Writing cur + 1 also creates the cursor entry if it was absent.
        cursors[spawnIndex] = cur + 1;
        return true;
    }
}

public static class WavePlanner
{
    public static WavePlan BuildForWave(ulong runSeed, int wave, int[] spawnPoints, GameBalanceConfig cfg)
    {
        var perPortal = new Dictionary<int, List<EnemySlotKind>>();
        var cursors = new Dictionary<int, int>();

        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            return new WavePlan(wave, perPortal, cursors);
        }

        // Every listed spawn point gets an empty list and a zero cursor even if no enemies are
        // assigned to it, so pulls from it return false instead of failing the lookup. Duplicate
        // indices share one list.
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            if (!perPortal.ContainsKey(spawnPoints[i]))
            {
                perPortal[spawnPoints[i]] = new List<EnemySlotKind>();
                cursors[spawnPoints[i]] = 0;
            }
        }

        if (cfg == null || cfg.enemyDebuts == null || cfg.enemyDebuts.Count == 0)
        {
            return new WavePlan(wave, perPortal, cursors);
        }

        ulong seedForWave = SplitMix64.Mix(runSeed, (ulong)wave);
        SplitMix64 rng = new SplitMix64(seedForWave);

        bool isRush = IsRushWave(wave, cfg);
        // Values below 1 are lifted to 1, and a multiplier of 1 falls through to the normal
        // dealing path below.
        int multiplier = isRush ? Mathf.Max(1, cfg.rushPortalMultiplier) : 1;

        int debutsCount = cfg.enemyDebuts.Count;
        // Entries stay 0 for null debuts, Splitters and kinds not yet debuted, so those add
        // nothing to the pool.
        int[] baseSlots = new int[debutsCount];
        int totalBaseSlots = 0;
        for (int d = 0; d < debutsCount; d++)
        {
            WaveEnemyDebut debut = cfg.enemyDebuts[d];
            if (debut == null)
            {
                baseSlots[d] = 0;
                continue;
            }
            // Splitters never come from the main queue, even if configured
            // as a debut.
            if (debut.kind == EnemySlotKind.Splitter)
            {
                baseSlots[d] = 0;
                continue;
            }
            if (wave < debut.debutWave)
            {
                baseSlots[d] = 0;
                continue;
            }
            int count = SlotCountForEnemyAtWave(debut, wave);
            baseSlots[d] = count;
            totalBaseSlots += count;
        }

        // Intro-rotation dominance. When a recently-debuted enemy is still
        // inside its introRampDurationWaves window, bias its roll share to
        // introDominancePct of the per-wave base mix so the new enemy stands
        // out from the running crowd of older debuts. Carve that share off
        // the front and proportionally compress the rest so the total slot
        // count (and therefore wave size) is unchanged.
        int introRamping = -1;
        int introHighestDebut = -1;
        for (int d = 0; d < debutsCount; d++)
        {
            WaveEnemyDebut debut = cfg.enemyDebuts[d];
            if (debut == null || debut.kind == EnemySlotKind.Splitter || wave < debut.debutWave) continue;
            // A window of 0 or less falls back to 25 waves. For example, a kind debuting at wave
            // 10 ramps on waves 10 through 34.
            int win = debut.introRampDurationWaves > 0 ? debut.introRampDurationWaves : 25;
            if (wave >= debut.debutWave + win) continue;
            // The comparison is strict, so among kinds with the same debut wave the first in
            // config order wins.
            if (debut.debutWave > introHighestDebut)
            {
                introHighestDebut = debut.debutWave;
                introRamping = d;
            }
        }

        int[] perTypeCounts = baseSlots;
        if (introRamping >= 0 && totalBaseSlots > 0)
        {
            int othersBase = 0;
            for (int d = 0; d < debutsCount; d++) if (d != introRamping) othersBase += baseSlots[d];
            // If the ramping kind is the only one present, there is nothing to compress and the
            // base counts are used unchanged.
            if (othersBase > 0)
            {
                WaveEnemyDebut rampDebut = cfg.enemyDebuts[introRamping];
                int dom = rampDebut.introDominancePct > 0 ? rampDebut.introDominancePct : 70;
                // Example: a total of 10 with dom 70 gives introTarget 7 and remainder 3.
                int introTarget = totalBaseSlots * dom / 100;
                int remainder = totalBaseSlots - introTarget;
                perTypeCounts = new int[debutsCount];
                perTypeCounts[introRamping] = introTarget;
                int distributed = 0;
                int lastOther = -1;
                for (int d = 0; d < debutsCount; d++)
                {
                    if (d == introRamping || baseSlots[d] == 0) continue;
                    // Shares round down. With remainder 3 and two others of base 2 each, each gets
                    // 1, distributed is 2, and the leftover 1 goes to the last one, giving 1 and
                    // 2.
                    int share = remainder * baseSlots[d] / othersBase;
                    perTypeCounts[d] = share;
                    distributed += share;
                    lastOther = d;
                }
                if (lastOther >= 0 && distributed < remainder)
                    perTypeCounts[lastOther] += remainder - distributed;
            }
        }

        var pool = new List<EnemySlotKind>();
        for (int d = 0; d < debutsCount; d++)
        {
            int n = perTypeCounts[d];
            if (n <= 0) continue;
            WaveEnemyDebut debut = cfg.enemyDebuts[d];
            for (int k = 0; k < n; k++)
            {
                pool.Add(debut.kind);
            }
        }

        if (pool.Count == 0)
        {
            return new WavePlan(wave, perPortal, cursors);
        }

        // Each portal receives multiplier shuffled copies of the full pool, so a pool of 8 with
        // multiplier 3 over 2 portals plans 48 slots.
        if (isRush && multiplier > 1)
        {
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                int spawn = spawnPoints[i];
                for (int m = 0; m < multiplier; m++)
                {
                    var cloned = new List<EnemySlotKind>(pool);
                    Shuffle(cloned, rng);
                    perPortal[spawn].AddRange(cloned);
                }
            }
            return new WavePlan(wave, perPortal, cursors);
        }

        // Dealt round-robin over spawnPoints in listed order: a pool of 7 over 3 portals gives 3,
        // 2 and 2. A spawn index listed twice receives a slot each time it comes up.
        Shuffle(pool, rng);
        for (int i = 0; i < pool.Count; i++)
        {
            int spawn = spawnPoints[i % spawnPoints.Length];
            perPortal[spawn].Add(pool[i]);
        }
        return new WavePlan(wave, perPortal, cursors);
    }

    /// <summary>
    /// Grows from debutCount by rampPerWave for each wave after the debut, is capped when countCap
    /// is positive, and is floored at 0. Example: debutCount 2, rampPerWave 1, debut wave 5 and cap
    /// 5 give 2 + 4 = 6 at wave 9, which is capped to 5.
    /// </summary>
    public static int SlotCountForEnemyAtWave(WaveEnemyDebut debut, int wave)
    {
        if (debut == null || wave < debut.debutWave) return 0;
        int raw = debut.debutCount + (wave - debut.debutWave) * debut.rampPerWave;
        if (debut.countCap > 0 && raw > debut.countCap) raw = debut.countCap;
        return Mathf.Max(0, raw);
    }

    /// <summary>
    /// Rush waves start at rushStartWave and repeat every rushWaveInterval: with start 10 and
    /// interval 5 they are 10, 15, 20 and so on. A non-positive interval or wave never counts as a
    /// rush.
    /// </summary>
    public static bool IsRushWave(int wave, GameBalanceConfig cfg)
    {
        if (cfg == null) return false;
        int interval = cfg.rushWaveInterval;
        int start = cfg.rushStartWave;
        if (interval <= 0 || wave <= 0) return false;
        if (wave < start) return false;
        return ((wave - start) % interval) == 0;
    }

    /// <summary>
    /// Boss waves are positive multiples of bossWaveInterval, except where a rush wave lands on the
    /// same number. With boss interval 10, rush start 5 and rush interval 5, wave 10 is a rush wave
    /// and not a boss wave.
    /// </summary>
    public static bool IsBossWave(int wave, GameBalanceConfig cfg)
    {
        if (cfg == null) return false;
        int interval = cfg.bossWaveInterval;
        if (interval <= 0 || wave <= 0 || (wave % interval) != 0) return false;
        return !IsRushWave(wave, cfg);
    }

    /// <summary>
    /// Fisher–Yates shuffle from the back: each position i swaps with a j drawn from 0..i.
    /// </summary>
    private static void Shuffle<T>(List<T> list, SplitMix64 rng)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = (int)(rng.NextDouble() * (i + 1));
            // Keeps j within 0..i should the scaled draw reach i + 1.
            if (j > i) j = i;
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
