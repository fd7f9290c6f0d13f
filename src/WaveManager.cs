using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages wave progression for the base defense game.
/// 8 enemy spawn points around the map. Base enemies spread across all spawns.
/// Boss spawns at position 0, the rest at remaining positions.
/// Spawn order: South, East, West, SE, SW, North, NE, NW
/// </summary>
public class WaveManager : MonoBehaviour, IWaveContributor
{
    [Header("Wave Settings")]
    [Header("Enemy Prefabs")]
    [SerializeField] private GameObject hunterPrefab;
    [SerializeField] private GameObject attackerPrefab;

    // Spawn point names for reference (matching spawn order)
    private static readonly string[] spawnNames = { "South", "East", "West", "SE", "SW", "North", "NE", "NW" };

    // Spawn directions for each of the 8 points
    // Order: South, East, West, SE, SW, North, NE, NW
    private static readonly Vector3[] spawnDirections = new Vector3[]
    {
        new Vector3(0, 0, -1),        // South
        new Vector3(1, 0, 0),         // East
        new Vector3(-1, 0, 0),        // West
        new Vector3(1, 0, -1),        // Southeast
        new Vector3(-1, 0, -1),       // Southwest
        new Vector3(0, 0, 1),         // North
        new Vector3(1, 0, 1),         // Northeast
        new Vector3(-1, 0, 1)         // Northwest
    };

    [Header("Spawn Points")]
    [SerializeField] private UnityEngine.Transform[] edgeSpawnPoints = new UnityEngine.Transform[8];
    
    // Cached enemy prefabs (avoids repeated Resources.Load per wave)
    private GameObject cachedHunterPrefab;
    private GameObject cachedSporekinPrefab;
    private GameObject cachedSporeKingPrefab;
    private GameObject GetHunterPrefab()
    {
        // The loaded prefab is cached. Resources wins over the inspector reference, which is used
        // only when the load fails.
        if (cachedHunterPrefab != null) return cachedHunterPrefab;
        cachedHunterPrefab = Resources.Load<GameObject>("Enemies/GreenSlime");
        if (cachedHunterPrefab == null) cachedHunterPrefab = hunterPrefab;
        return cachedHunterPrefab;
    }

    private GameObject GetSporekinPrefab()
    {
        if (cachedSporekinPrefab != null) return cachedSporekinPrefab;
        cachedSporekinPrefab = Resources.Load<GameObject>("Enemies/Sporekin");
        // Fallback order is Resources, then the inspector prefab, then a runtime-built body.
        if (cachedSporekinPrefab == null)
            cachedSporekinPrefab = sporekinPrefab;
        if (cachedSporekinPrefab == null)
            cachedSporekinPrefab = CreateSporekinPrefab();
        return cachedSporekinPrefab;
    }

    private GameObject GetSporeKingPrefab()
    {
        if (cachedSporeKingPrefab != null) return cachedSporeKingPrefab;
        cachedSporeKingPrefab = Resources.Load<GameObject>("Enemies/SporeKing");
        // Without an authored SporeKing prefab, the regular Sporekin prefab is scaled up instead.
        if (cachedSporeKingPrefab == null)
            cachedSporeKingPrefab = GetSporekinPrefab();
        return cachedSporeKingPrefab;
    }
    
    private const float HUNTER_SCALE = 0.5f;
    private const float ATTACKER_SCALE = 1f;
    private const float SPOREKIN_SCALE = 1.3f;
    [SerializeField] private GameObject sporekinPrefab;
    private ulong runSeed;
    private Dictionary<EnemySlotKind, EnemyKindDef> enemyKinds;

    /// <summary>Boss variant spawned on boss waves.</summary>
    public enum BossKind { ManaBlight, SporeKing }

    public int CurrentWave { get; private set; } = 0;
    public bool IsWaveActive { get; private set; } = false;
    
    private int enemiesSpawnedThisWave = 0;
    private int enemiesToSpawnThisWave = 0;
    private int enemiesKilledThisWave = 0;
    private int totalDeathsThisWave = 0;  // Total deaths including Splitter children
    private GameObject currentBoss = null;
    private bool bossKilledThisWave = false;
    private bool waitingForPlayerChoice = false;
    private Coroutine waveSequenceCoroutine = null;

    // Spawn plan per wave, consumed by scheduled and ejected spawns
    private Dictionary<int, WavePlan> wavePlans = new Dictionary<int, WavePlan>();
    
    // Track all active enemies for coordination
    private List<GameObject> activeEnemies = new List<GameObject>();

    // Store active spirals for cleanup (indexed by spawn point 0–7)
    private Dictionary<int, GameObject> activeSpirals = new Dictionary<int, GameObject>();

    // Per-portal live tracking.
    // activePortals: refs to live WaveSpawnPortal components;
    // removed by FinalizePortalCleanup on death or retirement.
    // killedSpawnPoints: indices that have shut down this wave; respawn blocked.
    // pendingByPortal: remaining undispatched count per portal.
    private Dictionary<int, WaveSpawnPortal> activePortals = new Dictionary<int, WaveSpawnPortal>();
    private HashSet<int> killedSpawnPoints = new HashSet<int>();
    private Dictionary<int, int> pendingByPortal = new Dictionary<int, int>();

    // Arrow indicator for spawn points
    private SpawnArrowIndicator arrowIndicator = null;
    
    // Events
    public System.Action<int> OnWaveStart;
    public System.Action<int> OnWaveComplete;
    public System.Action OnAllWavesComplete;
    public System.Action<int, int> OnEnemyCountChanged; // current, total
    public System.Action<int> OnBossKilled; // wave number - for BossPortal to start timer
    private const int BOTTOM_RING_START = 2;
    private const int BOTTOM_RING_LENGTH = 5;
    private static readonly int[] ringOrder = { 5, 6, 1, 3, 0, 4, 2, 7 };

    public static WaveManager Instance { get; private set; }

    public void SetRunSeed(ulong seed) => runSeed = seed;
    public ulong CurrentRunSeed => runSeed;

    // Portal prefab references (visual children)
    private GameObject portalPrefabLeaves = null;
    private GameObject portalPrefabGlow = null;

    private int initialPortalCount = 0;
    private bool waveResolvedFastPath = false;

    private void Awake()
    {
        // Robust Instance management to prevent duplicates from DontDestroyOnLoad or scene reloads
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        WaveContributorRegistry.Register(this);
    }
    
    private void Start()
    {
        SetupSpawnPoints();
        CreateEnemyPrefabs();
        BuildEnemyKindRegistry();

        // Initialize pools for wave enemies so spawned bodies come from pool (Hunter, Attacker, Sporekin)
        PoolManager pm = PoolManager.Instance;
        if (pm != null)
        {
            pm.InitEnemyPool(EnemySlotKind.Hunter, GetHunterPrefab(), 30);
            pm.InitEnemyPool(EnemySlotKind.Attacker, attackerPrefab, 15);
            // The Sporekin pool is at least 10, or the wave-one test count if that is larger.
            int sporekinPoolCap = GameBalanceConfig.Instance != null
                ? Mathf.Max(10, GameBalanceConfig.Instance.waveTest.sporekinTestWaveOneCount)
                : 30;
            pm.InitEnemyPool(EnemySlotKind.Sporekin, GetSporekinPrefab(), sporekinPoolCap);
        }

        // Defer the subscription: BossPortal.Instance may still be null here in Start().
        StartCoroutine(LateSubscribePortal());
    }

    /// <summary>
    /// This handler is unhooked in OnDestroy.
    /// </summary>
    private IEnumerator LateSubscribePortal()
    {
        // Wait two frames for BossPortal.Instance to become available.
        yield return null;
        yield return null;

        if (BossPortal.Instance != null)
        {
            BossPortal.Instance.OnPlayerContinue += OnPlayerContinue;
        }
    }

    // ── Pattern generation ────────────────────────────────────────────────────
    //
    // Spawn positions for a wave, derived from the run seed + wave number. Pure
    // function of (seed, wave) so resumed runs reproduce identically mid-run
    // as long as the seed itself round-trips through the save.
    //
    // Phased distribution: bottom-only ring (2..6) until bottomOnlyUntilWave,
    // then adjacent sweeps until adjacencyUntilWave, then spread positions for
    // the rest. The boss always owns the first slot — see SpawnBoss(spawns[0]).

    private int[] GetSpawnPointsForWave(int wave)
    {
        // Wave 0 or below has no seeded pattern and uses the single South spawn.
        if (wave <= 0) return new int[] { 0 };

        GameBalanceConfig cfg = GameBalanceConfig.Instance;

        // Rush wave: all 8 portals open simultaneously.
        if (WavePlanner.IsRushWave(wave, cfg))
            return new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };

        // N ramps with wave progression: 1 portal at W1, +1 every portalCountStepWaves,
        // capped at 8.
        int stepWaves = (cfg != null && cfg.portalCountStepWaves > 0) ? cfg.portalCountStepWaves : 28;
        // Example with stepWaves 28: waves 1–28 get 1 portal, waves 29–56 get 2, and from wave 197
        // the count is clamped at 8.
        int n = Mathf.Clamp(1 + (wave - 1) / stepWaves, 1, 8);

        // Full ring at cap.
        if (n >= 8)
            return new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };

        // Per-wave stream: mixing the run seed with wave × 7919 gives each wave its own generator,
        // so the same (seed, wave) pair always yields the same portals no matter how many waves
        // were played before it.
        ulong waveSeed = SplitMix64.Mix(runSeed, (ulong)wave * 7919UL);
        var rng = new SplitMix64(waveSeed);
        int bottomUntil = (cfg != null) ? cfg.bottomOnlyUntilWave : 30;
        int adjacencyUntil = (cfg != null) ? cfg.adjacencyUntilWave : 50;
        int spreadStep = (cfg != null && cfg.spreadStepWaves > 0) ? cfg.spreadStepWaves : 20;

        if (wave <= bottomUntil)
        {
            // Bottom phase: at most the 5 bottom-ring slots, ringOrder[2..6]. The random offset is
            // 0..5−bottomCount, so start + bottomCount − 1 never passes index 6. For example,
            // bottomCount = 2 gives a start between 2 and 5.
            int bottomCount = Mathf.Min(n, BOTTOM_RING_LENGTH);
            int maxOffset = BOTTOM_RING_LENGTH - bottomCount;
            int offset = (int)(rng.NextDouble() * (maxOffset + 1));
            // Keeps the offset in range if NextDouble ever returns exactly 1.
            if (offset > maxOffset) offset = maxOffset;
            int start = BOTTOM_RING_START + offset;
            var spawns = new int[bottomCount];
            for (int i = 0; i < bottomCount; i++)
                spawns[i] = ringOrder[start + i];
            return spawns;
        }

        if (wave <= adjacencyUntil)
        {
            int sweepStart = (int)(rng.NextDouble() * 8);
            // Same clamp for a draw of exactly 1. The % 8 below wraps the sweep around the ring,
            // so a start of 7 with n = 3 takes ringOrder 7, 0 and 1.
            if (sweepStart > 7) sweepStart = 7;
            var spawns = new int[n];
            for (int i = 0; i < n; i++)
                spawns[i] = ringOrder[(sweepStart + i) % 8];
            return spawns;
        }

        // Evenly spaced portals with small max jitter. Spacing is the integer division
        // floor((8 - n) / (n - 1)) — for n=1 we skip the inner loop because the seed pick is
        // already a pure rng position. Jitter grows by 1 per spreadStepWaves up to spacing,
        // so portals never tunnel into each other or out of the ring.
        int waveDelta = Mathf.Max(0, (wave - adjacencyUntil) / spreadStep);
        // Example: n = 3 gives (8−3)/2 = 2 and n = 7 gives 1/6 = 0. Each step advances 1 + jitter
        // ≤ 1 + spacing, so the total advance is at most (n−1) + (8−n) = 7. That keeps all n ring
        // positions distinct.
        int spacing = n > 1 ? (8 - n) / (n - 1) : 7;
        // Jitter unlocks by one per spreadStep waves past the adjacency phase. With adjacencyUntil
        // 50 and step 20, wave 91 gives waveDelta 2, further capped by spacing.
        int maxJitter = Mathf.Min(waveDelta, spacing);

        int[] order = new int[n];
        int seedPos = (int)(rng.NextDouble() * 8);
        // Same clamp for a draw of exactly 1.
        if (seedPos > 7) seedPos = 7;
        order[0] = seedPos;
        int prev = seedPos;

        for (int i = 1; i < n; i++)
        {
            int jitter = (maxJitter > 0) ? (int)(rng.NextDouble() * (maxJitter + 1)) : 0;
            if (jitter > maxJitter) jitter = maxJitter;
            prev = (prev + 1 + jitter) % 8;
            order[i] = prev;
        }

        int[] result = new int[n];
        // order holds positions along ringOrder, not spawn indices. They are mapped here so
        // neighbouring positions are neighbouring ring slots.
        for (int i = 0; i < n; i++) result[i] = ringOrder[order[i]];
        return result;
    }

    // ---------------------------------------------------------------------

    private int GetEnemyCount(int wave)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null || cfg.enemyDebuts == null) return 0;
        int fromConfig = 0;
        for (int i = 0; i < cfg.enemyDebuts.Count; i++)
        {
            WaveEnemyDebut debut = cfg.enemyDebuts[i];
            if (debut == null || wave < debut.debutWave) continue;
            // Splitters come from GetSplitterCount and are spawned separately, so they are left
            // out here to avoid counting them twice.
            if (debut.kind == EnemySlotKind.Splitter) continue; // counted separately, not hand-spawned
            fromConfig += WavePlanner.SlotCountForEnemyAtWave(debut, wave);
        }

        // Rush wave: multiply total enemy count by 8 portals * rushPortalMultiplier.
        if (WavePlanner.IsRushWave(wave, cfg))
        {
            int mul = Mathf.Max(1, cfg.rushPortalMultiplier);
            if (mul > 1)
                fromConfig *= (8 * mul);
        }

        // The minimum is applied after the cap, so waveCountMin wins if it is set above
        // waveCountMax.
        int capped = Mathf.Min(cfg.waveCountMax, fromConfig);
        return Mathf.Max(cfg.waveCountMin, capped);
    }

    private int EstimateEnemyCountForWave(int wave)
    {
        if (IsSporekinAllSpawnsWave(wave))
            return GetSporekinCountForWave(wave);
        return GetEnemyCount(wave);
    }
    
    private float GetSpawnInterval(int wave)
    {
        var cfg = GameBalanceConfig.Instance;
        return Mathf.Max(cfg.minSpawnInterval, 
            cfg.baseSpawnInterval - (wave * cfg.spawnIntervalReductionPerWave));
    }

    private bool IsBossWave(int wave) => WavePlanner.IsBossWave(wave, GameBalanceConfig.Instance);

    private IEnumerator WaveSequence(bool skipFirstBoss = false)
    {
        // True until the opening safe gap of the run has been played.
        bool firstIteration = true;

        // Run until player manually stops (exits) or run is lost
        while (true)
        {
            int nextWave = CurrentWave + 1;

            // First-iteration skip: if resuming into a boss wave, treat its boss as already
            // defeated and go straight to the player's choice.
            if (skipFirstBoss && firstIteration && IsBossWave(nextWave))
            {
                // The wave opens and completes in one step, with no portals or spawns, so
                // listeners still see a start/complete pair.
                CurrentWave = nextWave;
                bossKilledThisWave = true;
                currentBoss = null;

                LogWave(CurrentWave);
                OnWaveStart?.Invoke(CurrentWave);
                IsWaveActive = false;
                OnWaveComplete?.Invoke(CurrentWave);

                firstIteration = false;
            }
            else
            {
                // Safe gap countdown before the first wave of the run. Later waves get their
                // gap after portal retirement or after the boss choice.
                if (firstIteration)
                {
                    // Only the run's first wave waits here. Later gaps follow portal retirement or
                    // the boss choice.
                    yield return StartCoroutine(SafeGapCountdown());

                    // TreeHealth pulses twice when the safe gap ends, right before wave spawn.
                    if (TreeHealth.Instance != null)
                        yield return StartCoroutine(TreeHealth.Instance.PulseTwice());
                    firstIteration = false;
                }

                CurrentWave = nextWave;
                bossKilledThisWave = false;
                currentBoss = null;

                yield return StartCoroutine(ExecuteRandomWave(CurrentWave));

                // Let any wave-killed portals run their full eject + collapse cleanup
                // before we retire the survivors.
                yield return StartCoroutine(WaitForKilledPortalCleanups());

                // Retire surviving portals gracefully.
                var retirableIndices = GetRetirablePortalSpawnIndices();
                if (retirableIndices != null && retirableIndices.Count > 0)
                {
                    yield return StartCoroutine(RetirePortalsGracefully(retirableIndices));
                }

                // On non-boss waves, play the full safe-gap countdown after retirement, also when
                // every portal was destroyed and none was left to retire.
                // On boss waves, the boss death flow takes over.
                if (!IsBossWave(CurrentWave))
                {
                    yield return StartCoroutine(SafeGapCountdown());
                }
            }

            // Boss wave? Wait for player to choose continue (no timer)
            if (IsBossWave(CurrentWave) && bossKilledThisWave)
            {
                waitingForPlayerChoice = true;
                
                // Retarget all enemies immediately to go for tree
                RetargetAllEnemies();
                
                // Show portal - enter when ready (no timer)
                if (BossPortal.Instance != null)
                {
                    BossPortal.Instance.ShowPortals(CurrentWave);
                }
                
                // The loop is released by BossPortal's continue event, or by StopWaves.
                while (waitingForPlayerChoice)
                {
                    yield return null;
                }
                
                // After player choice, only countdown if they chose continue (not exit)
                // If exited, coroutine is null and we should stop
                if (waveSequenceCoroutine != null)
                {
                    yield return StartCoroutine(SafeGapCountdown());
                }
            }
        }
    }

    // Safe Gap Countdown — extracted helper.
    // "Safe gap" between waves: shows the advance button and waits until it reports advancing.
    // Falls back to a plain timer when no button is available.
    private IEnumerator SafeGapCountdown()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // The gap is at least 1 s, or 30 s when there is no config.
        float gap = (cfg != null)
            ? Mathf.Max(1f, cfg.waveAdvanceTimeout)
            : 30f;

        AdvanceWaveButton advBtn = AdvanceWaveButton.Ensure();
        if (advBtn == null)
        {
            yield return new WaitForSeconds(gap);
            yield break;
        }

        bool advanced = false;
        // The callback only sets a flag. The countdown ends on the frame after the button reports
        // advancing.
        advBtn.Show(gap, () => advanced = true);

        while (!advanced)
        {
            yield return null;
        }
    }

    private IEnumerator ExecuteRandomWave(int wave)
    {
        IsWaveActive = true;
        enemiesSpawnedThisWave = 0;
        enemiesKilledThisWave = 0;
        totalDeathsThisWave = 0;
        waveResolvedFastPath = false;
        initialPortalCount = 0;
        killedSpawnPoints.Clear();
        pendingByPortal.Clear();

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (WavePlanner.IsRushWave(wave, cfg))
            RushWaveAnnouncement.Trigger();

        if (wave == 1 && cfg != null && cfg.waveTest.sporeKingTestOnStart)
        {
            SpawnBoss(wave, BossKind.SporeKing, 1);
            // Spawn and total counts are set by hand because the test boss bypasses the portal
            // quotas.
            enemiesToSpawnThisWave = 1;
            enemiesSpawnedThisWave = 1;

            LogWave(wave);
            OnWaveStart?.Invoke(wave);

            yield return StartCoroutine(WaitForWaveResolution(wave));

            IsWaveActive = false;
            OnWaveComplete?.Invoke(wave);
            yield break;
        }

        if (wave == 1 && cfg != null && cfg.waveTest.bossTestOnStart)
        {
            SpawnBoss(wave, BossKind.ManaBlight, 1);
            // One Attacker + one Splitter alongside the boss for testing
            SpawnEnemyAt(wave, false, 1); // false = Attacker
            SpawnSplitter(wave, 1);
            enemiesToSpawnThisWave = 3;
            enemiesSpawnedThisWave = 3;

            LogWave(wave);
            OnWaveStart?.Invoke(wave);

            yield return StartCoroutine(WaitForWaveResolution(wave));

            IsWaveActive = false;
            OnWaveComplete?.Invoke(wave);
            yield break;
        }

        if (IsSporekinAllSpawnsWave(wave))
        {
            enemiesToSpawnThisWave = GetSporekinCountForWave(wave);
            LogWave(wave);
            OnWaveStart?.Invoke(wave);

            int[] sporekinSpawns = GetSpawnPointsForWave(wave);
            ShowArrowsForWave(wave, sporekinSpawns);
            OpenPortalsForWave(sporekinSpawns, enemiesToSpawnThisWave, wave);

            WavePlan sporekinPlan = WavePlanner.BuildForWave(runSeed, wave, sporekinSpawns, GameBalanceConfig.Instance);
            wavePlans[wave] = sporekinPlan;
            StartCoroutine(SpawnFromPlan(wave, sporekinPlan, sporekinSpawns, enemiesToSpawnThisWave));

            yield return StartCoroutine(WaitForWaveResolution(wave));

            for (int i = 0; i < sporekinSpawns.Length; i++)
                StartCoroutine(ShrinkSpiralAfterDelay(sporekinSpawns[i], 3f));

            IsWaveActive = false;
            OnWaveComplete?.Invoke(wave);
            yield break;
        }

        enemiesToSpawnThisWave = GetEnemyCount(wave);
        int planSlots = enemiesToSpawnThisWave;

        LogWave(wave);
        OnWaveStart?.Invoke(wave);

        int[] spawns = GetSpawnPointsForWave(wave);
        ShowArrowsForWave(wave, spawns);
        OpenPortalsForWave(spawns, enemiesToSpawnThisWave, wave);

        WavePlan plan = WavePlanner.BuildForWave(runSeed, wave, spawns, GameBalanceConfig.Instance);
        wavePlans[wave] = plan;

        if (IsBossWave(wave))
        {
            // The boss is added to the total after OpenPortalsForWave, so the per-portal quotas
            // cover only regular enemies.
            enemiesToSpawnThisWave += 1; // bosses count toward enemy total
            BossKind bossKind = SelectBossKindForWave(wave);
            SpawnBoss(wave, bossKind, spawns[0]);
        }

        int splitterCount = GetSplitterCount(wave);
        if (splitterCount > 0)
        {
            enemiesToSpawnThisWave += splitterCount;
            for (int i = 0; i < splitterCount; i++)
                SpawnSplitter(wave, spawns[i % spawns.Length]);
        }

        // planSlots is the count taken before the boss and splitters were added, so the plan loop
        // only spawns regular enemies.
        StartCoroutine(SpawnFromPlan(wave, plan, spawns, planSlots));
        yield return StartCoroutine(WaitForWaveResolution(wave));

        for (int i = 0; i < spawns.Length; i++)
            StartCoroutine(ShrinkSpiralAfterDelay(spawns[i], 3f));

        IsWaveActive = false;
        OnWaveComplete?.Invoke(wave);
    }
    
    
    // Spawns count Hunters or Attackers at one spawn point, interval seconds apart.
    private IEnumerator SpawnGroup(int wave, bool isHunter, int spawnIndex, int count, float interval)
    {
        for (int i = 0; i < count; i++)
        {
            SpawnEnemyAt(wave, isHunter, spawnIndex);
            enemiesSpawnedThisWave++;
            OnEnemyCountChanged?.Invoke(activeEnemies.Count, enemiesToSpawnThisWave);

            if (i < count - 1)
            {
                yield return new WaitForSeconds(interval);
            }
        }
    }

    private bool IsSporekinWaveOneTest(int wave)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        return cfg != null
               && cfg.waveTest.sporekinTestMode
               && wave == 1
               && cfg.waveTest.sporekinTestWaveOneCount > 0;
    }

    private bool IsSporekinAllSpawnsWave(int wave)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null)
            return false;

        if (IsSporekinWaveOneTest(wave))
            return true;

        return cfg.waveTest.sporekinTestMode && cfg.waveTest.sporekinTestAllSpawns;
    }

    private int GetSporekinCountForWave(int wave)
    {
        if (IsSporekinWaveOneTest(wave))
            return Mathf.Max(1, GameBalanceConfig.Instance.waveTest.sporekinTestWaveOneCount);

        return GetEnemyCount(wave);
    }

    private IEnumerator SpawnFromPlan(int wave, WavePlan plan, int[] activeSpawns, int slots)
    {
        float interval = GetSpawnInterval(wave);
        int[] spawns = activeSpawns ?? GetSpawnPointsForWave(wave);

        for (int i = 0; i < slots; i++)
        {
            // A stale plan loop stops as soon as the wave number moves on, so it never spawns into
            // the next wave.
            if (CurrentWave != wave) yield break;

            // Slots are dealt round-robin across the active portals.
            int spawnIndex = spawns[i % spawns.Length];

            // Skip if this portal already died — the slot still takes its interval but spawns no enemy.
            if (!killedSpawnPoints.Contains(spawnIndex)
                && plan.TryPullForPortal(spawnIndex, out EnemySlotKind kind)
                && SpawnSlotByKind(wave, kind, spawnIndex))
            {
                enemiesSpawnedThisWave++;
                // The quota drops only when an enemy actually spawned, so failed pulls keep the
                // wave pending.
                if (pendingByPortal.TryGetValue(spawnIndex, out int remaining) && remaining > 0)
                    pendingByPortal[spawnIndex] = remaining - 1;
                OnEnemyCountChanged?.Invoke(activeEnemies.Count, enemiesToSpawnThisWave);
            }

            // There is no wait after the last slot.
            if (i < slots - 1) yield return new WaitForSeconds(interval);
        }
    }

    // ── Enemy kind registry ───────────────────────────────────────────────────
    //
    // One table keyed by EnemySlotKind drives hand-spawned enemies. Adding a new one is:
    //   1. add an EnemySlotKind enum value
    //   2. add an EnemyKindDef entry below
    //   3. add the kind to GameBalanceConfig.enemyDebuts

    private void BuildEnemyKindRegistry()
    {
        enemyKinds = new Dictionary<EnemySlotKind, EnemyKindDef>(4)
        {
            [EnemySlotKind.Hunter] = new EnemyKindDef
            {
                slotKind = EnemySlotKind.Hunter, enemyType = EnemyType.Hunter,
                scale = HUNTER_SCALE, namePrefix = "Thrall",
                getPrefab = () => GetHunterPrefab(),
            },
            [EnemySlotKind.Attacker] = new EnemyKindDef
            {
                slotKind = EnemySlotKind.Attacker, enemyType = EnemyType.Attacker,
                scale = ATTACKER_SCALE, namePrefix = "Reaver",
                getPrefab = () => attackerPrefab,
            },
            [EnemySlotKind.Sporekin] = new EnemyKindDef
            {
                slotKind = EnemySlotKind.Sporekin, enemyType = EnemyType.Sporekin,
                scale = SPOREKIN_SCALE, namePrefix = "Sporekin",
                getPrefab = () => GetSporekinPrefab(),
            },
        };
    }

    private bool SpawnSlotByKind(int wave, EnemySlotKind kind, int spawnIndex)
    {
        return enemyKinds != null
            && enemyKinds.TryGetValue(kind, out EnemyKindDef def)
            && SpawnInPlanEnemy(def, wave, spawnIndex);
    }

    /// <summary>
    /// Boss is checked first, so a boss built on any AI reports as Boss.
    /// </summary>
    private static EnemyType DeriveEnemyType(BaseEnemyAI ai)
    {
        if (ai == null) return EnemyType.Unknown;
        if (ai.IsBoss) return EnemyType.Boss;
        if (ai is SplitterAI) return EnemyType.Splitter;
        if (ai is SporekinAI) return EnemyType.Sporekin;
        if (ai is PlayerHunterAI) return EnemyType.Hunter;
        if (ai is TreeAttackerAI) return EnemyType.Attacker;
        return EnemyType.Unknown;
    }

    private GameObject BuildEnemyFromDef(EnemyKindDef def, Vector3 spawnPos, int wave, int spawnIndex, string nameInfix, out BaseEnemyAI ai)
    {
        GameObject enemy = null;
        if (PoolManager.Instance != null)
            enemy = PoolManager.Instance.GetEnemy(def.slotKind);
        // Pool miss or no PoolManager: a fresh instance is built, which then goes through the same
        // reinit as a pooled one.
        if (enemy == null)
            enemy = Instantiate(def.getPrefab(), spawnPos, Quaternion.identity);

        // The name uses the running spawn count, so it differs between spawns within a wave.
        enemy.name = $"{def.namePrefix}_W{wave}_{nameInfix}{enemiesSpawnedThisWave}";

        ai = enemy.GetComponent<BaseEnemyAI>();
        if (ai != null)
        {
            ai.SetPoolKind(def.slotKind);
            ai.ReinitFromPool(spawnPos, def.scale);
            ai.InitializeForWave(wave);
            ai.SetColorTier(BaseEnemyAI.GetTierForWave(wave));
            ai.OnEnemyDeath += OnEnemyDefeated;
            ai.spawnPointIndex = spawnIndex;
        }

        HitEffectManager.Instance?.SpawnPoof(spawnPos, 1f);
        enemy.SetActive(true);
        if (ai != null) ai.OnPoolSpawn();
        return enemy;
    }

    private bool SpawnInPlanEnemy(EnemyKindDef def, int wave, int spawnIndex)
    {
        if (killedSpawnPoints.Contains(spawnIndex))
            return false;

        Vector3 spawnPos = edgeSpawnPoints[Mathf.Clamp(spawnIndex, 0, 7)].position
                           + Random.insideUnitSphere * 3f;
        // The random offset can also be vertical, so Y is replaced with the kind's scale to keep
        // the enemy at ground height.
        spawnPos.y = def.scale;

        GameObject enemy = BuildEnemyFromDef(def, spawnPos, wave, spawnIndex, "", out BaseEnemyAI ai);

        // Portal-spawn telegraph: dissolve-on-in + spawn invulnerability.
        if (ai != null)
        {
            GameBalanceConfig cfg = GameBalanceConfig.Instance;
            float dissolveDur = cfg != null ? cfg.enemySpawnDissolveDuration : 0.55f;
            float invulDur    = cfg != null ? cfg.enemySpawnInvulDuration    : 1.0f;
            ai.BeginPortalSpawn(dissolveDur, invulDur);
            Color edgeColor = cfg != null ? cfg.enemySpawnEdgeColor : new Color(0.4f, 0.9f, 1.5f, 1f);
            SpawnBurstVFX.Spawn(spawnPos, edgeColor);
        }

        activeEnemies.Add(enemy);

        return true;
    }
    
    private bool SpawnEnemyAt(int wave, bool isHunter, int spawnIndex)
    {
        // Callers pass isHunter directly; route through the registry.
        return SpawnInPlanEnemy(enemyKinds[isHunter ? EnemySlotKind.Hunter : EnemySlotKind.Attacker], wave, spawnIndex);
    }

    private bool SpawnSporekinAt(int wave, int spawnIndex)
    {
        return SpawnInPlanEnemy(enemyKinds[EnemySlotKind.Sporekin], wave, spawnIndex);
    }

    /// <summary>
    /// Boss kind for this wave comes from the most recently debuted <see cref="WaveEnemyDebut"/>
    /// entry (set in GameBalanceConfig).
    /// </summary>
    private BossKind SelectBossKindForWave(int wave)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null || cfg.enemyDebuts == null || cfg.enemyDebuts.Count == 0)
            return BossKind.ManaBlight;

        BossKind kind = BossKind.ManaBlight;
        int bestDebut = -1;
        for (int i = 0; i < cfg.enemyDebuts.Count; i++)
        {
            WaveEnemyDebut debut = cfg.enemyDebuts[i];
            if (debut == null || wave < debut.debutWave) continue;
            // The latest debut not after this wave wins. With equal debut waves, the first list
            // entry is kept.
            if (debut.debutWave > bestDebut)
            {
                bestDebut = debut.debutWave;
                kind = debut.bossKind;
            }
        }
        return kind;
    }

    private void SpawnBoss(int wave, BossKind kind, int spawnIndex)
    {
        if (kind == BossKind.SporeKing)
        {
            SpawnSporeKingBoss(wave, spawnIndex);
            return;
        }

        SpawnManaBlightBoss(wave, spawnIndex);
    }

    private void SpawnManaBlightBoss(int wave, int spawnIndex)
    {
        Vector3 spawnPos = edgeSpawnPoints[Mathf.Clamp(spawnIndex, 0, 7)].position;
        spawnPos.y = 1f;
        
        GameObject bossObj = Instantiate(hunterPrefab, spawnPos, Quaternion.identity);
        bossObj.name = $"ManaBlight_W{wave}";
        
        // The boss grows 0.02 per wave from 3 and caps at 5 from wave 100 onward. Wave 50 gives 4.
        float baseScale = Mathf.Min(3f + wave * 0.02f, 5f);
        float MANA_BLIGHT_WIDTH = 0.85f;
        float MANA_BLIGHT_HEIGHT = 1.15f;
        bossObj.transform.localScale = new Vector3(baseScale * MANA_BLIGHT_WIDTH, baseScale * MANA_BLIGHT_HEIGHT, baseScale * MANA_BLIGHT_WIDTH);
        
        // The body is raised by its scale so a scaled boss is not half-sunk into the ground.
        spawnPos.y = baseScale;
        bossObj.transform.position = spawnPos;
        
        CapsuleCollider col = bossObj.GetComponent<CapsuleCollider>();
        if (col != null)
        {
            col.radius = 0.8f;
            col.height = 1.6f;
            col.center = Vector3.zero;
        }
        
        bossObj.AddComponent<BossBehavior>();
        
        BaseEnemyAI ai = bossObj.GetComponent<BaseEnemyAI>();
        if (ai != null)
        {
            ai.InitializeAsBoss(wave);
            ai.SetColorTier(BaseEnemyAI.GetTierForWave(wave));
            ai.OnEnemyDeath += OnEnemyDefeated;
        }
        
        bossObj.SetActive(true);

        float yOffset = baseScale * 1.5f;
        float bossWorldWidth = Mathf.Clamp(baseScale * 1.2f, 3f, 8f);
        float bossWorldHeight = Mathf.Clamp(baseScale * 0.1f, 0.25f, 0.5f);
        WorldSpaceHealthBar bossBar = WorldSpaceHealthBar.Attach(bossObj.transform, yOffset, bossWorldWidth, bossWorldHeight);
        if (bossBar != null)
        {
            // The bar is unparented so it does not inherit the boss scale. BossHealthBarDriver
            // keeps it positioned above the boss.
            bossBar.transform.SetParent(null, true);
            bossBar.SetSolidColor(new Color(0.9f, 0.15f, 0.15f));
            bossBar.SetHealth(1f, 1f);
            
            if (ai != null)
            {
                var driver = bossBar.gameObject.AddComponent<BossHealthBarDriver>();
                driver.Init(ai, bossBar, bossObj.transform, yOffset);
            }
        }
        
        activeEnemies.Add(bossObj);
        currentBoss = bossObj;
        enemiesSpawnedThisWave++;
    }

    private void SpawnSporeKingBoss(int wave, int spawnIndex)
    {
        Vector3 spawnPos = edgeSpawnPoints[Mathf.Clamp(spawnIndex, 0, 7)].position;
        spawnPos.y = 1f;

        GameObject bossObj = Instantiate(GetSporeKingPrefab(), spawnPos, Quaternion.identity);
        bossObj.name = $"SporeKing_W{wave}";
        // Apply boss visual profile before the body is set up.
        SporekinAnimator animator = bossObj.GetComponent<SporekinAnimator>()
                                    ?? bossObj.GetComponentInChildren<SporekinAnimator>(true);
        animator?.SetBossVisualProfile(true);

        // The boss stays inactive while it is resized and its components are set up, then is
        // activated at the end.
        bossObj.SetActive(false);

        float baseScale = Mathf.Min(3f + wave * 0.02f, 5f);
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Example: baseScale 4 with the default multiplier 1.35 gives a width of 5.4, a height of
        // 6.75 and a Y position of 5.4.
        float sporeKingWidth = baseScale * (cfg != null ? cfg.sporeKingScaleMultiplier : 1.35f);
        spawnPos.y = sporeKingWidth;
        bossObj.transform.position = spawnPos;
        bossObj.transform.localScale = new Vector3(sporeKingWidth * 0.95f, sporeKingWidth * 1.25f, sporeKingWidth * 0.95f);
        bossObj.transform.rotation = Quaternion.identity;

        CapsuleCollider col = bossObj.GetComponent<CapsuleCollider>();
        if (col != null)
        {
            col.radius = 0.9f;
            col.height = 1.6f;
            col.center = Vector3.zero;
        }

        SporeKingBehavior behavior = bossObj.GetComponent<SporeKingBehavior>();
        if (behavior == null)
            behavior = bossObj.AddComponent<SporeKingBehavior>();

        BaseEnemyAI ai = bossObj.GetComponent<BaseEnemyAI>();
        if (ai != null)
        {
            ai.ReinitFromPool(spawnPos, 1f);
            // Re-apply the boss scaling after ReinitFromPool.
            bossObj.transform.localScale = new Vector3(sporeKingWidth * 0.95f, sporeKingWidth * 1.25f, sporeKingWidth * 0.95f);
            // Boss visual profile re-asserted in case the reinit reset it.
            animator?.SetBossVisualProfile(true);
            ai.InitializeAsBoss(wave);
            ai.SetColorTier(BaseEnemyAI.GetTierForWave(wave));
            ai.OnEnemyDeath += OnEnemyDefeated;
        }

        bossObj.SetActive(true);
        if (ai != null) ai.OnPoolSpawn();

        if (ai != null)
        {
            float dissolveDur = cfg != null ? cfg.enemySpawnDissolveDuration : 0.55f;
            float invulDur    = cfg != null ? cfg.enemySpawnInvulDuration    : 1.0f;
            ai.BeginPortalSpawn(dissolveDur, invulDur);
            Color edgeColor = cfg != null ? cfg.enemySpawnEdgeColor : new Color(0.4f, 0.9f, 1.5f, 1f);
            SpawnBurstVFX.Spawn(spawnPos, edgeColor);
        }
        HitEffectManager.Instance?.SpawnPoof(spawnPos, 2f);

        float yOffset = sporeKingWidth * 1.8f;
        float bossWorldWidth = Mathf.Clamp(sporeKingWidth * SPOREKIN_SCALE, 3f, 8f);
        float bossWorldHeight = Mathf.Clamp(sporeKingWidth * 0.1f, 0.25f, 0.5f);
        WorldSpaceHealthBar bossBar = WorldSpaceHealthBar.Attach(bossObj.transform, yOffset, bossWorldWidth, bossWorldHeight);
        if (bossBar != null)
        {
            bossBar.transform.SetParent(null, true);
            bossBar.SetSolidColor(new Color(0.4f, 0.85f, 0.3f));
            bossBar.SetHealth(1f, 1f);

            if (ai != null)
            {
                var driver = bossBar.gameObject.AddComponent<BossHealthBarDriver>();
                driver.Init(ai, bossBar, bossObj.transform, yOffset);
            }
        }

        activeEnemies.Add(bossObj);
        currentBoss = bossObj;
        enemiesSpawnedThisWave++;
    }

    /// <summary>Boss overlay: poll health 0..1; flash on <see cref="BaseEnemyAI.OnEnemyDamaged"/>.</summary>
    private class BossHealthBarDriver : MonoBehaviour
    {
        private BaseEnemyAI source;
        private WorldSpaceHealthBar bar;
        private Transform bossTransform;
        private float yOffset;

        public void Init(BaseEnemyAI src, WorldSpaceHealthBar healthBar, Transform boss, float offset)
        {
            source = src;
            bar = healthBar;
            bossTransform = boss;
            yOffset = offset;
            if (source != null)
                source.OnEnemyDamaged += OnDamaged;
        }

        // Overload for callers that pass no boss reference.
        public void Init(BaseEnemyAI src, WorldSpaceHealthBar healthBar) => Init(src, healthBar, null, 5f);

        private void OnDamaged(BaseEnemyAI enemy, float dmg)
        {
            if (bar != null) bar.Flash();
        }

        private void LateUpdate()
        {
            // The bar removes itself once the boss is gone or dead. OnDestroy then unhooks the
            // damage flash.
            if (source == null || !source.IsAlive())
            {
                Destroy(gameObject);
                return;
            }
            if (bar == null) return;

            // Keep the bar above the boss (handles bosses that move or scale).
            if (bossTransform != null)
                transform.position = bossTransform.position + Vector3.up * yOffset;

            bar.SetHealth(source.GetHealthPercentage(), 1f);
        }

        private void OnDestroy()
        {
            if (source != null)
                source.OnEnemyDamaged -= OnDamaged;
        }
    }
    
    private void OnEnemyDefeated(BaseEnemyAI defeated)
    {
        // The Contains check plus the Remove below mean a repeated death report for the same
        // object is counted once.
        if (defeated != null && activeEnemies.Contains(defeated.gameObject))
        {
            // Check if boss was killed
            if (defeated.gameObject == currentBoss)
            {
                bossKilledThisWave = true;
                currentBoss = null;
                OnBossKilled?.Invoke(CurrentWave);

                if (DropAuthority.Instance != null
                    && DropAuthority.Instance.RollTokenDropForBoss(CurrentWave, out int bossTokenDrop)
                    && RunLedger.Instance != null)
                    RunLedger.Instance.LogTokenDrop(CurrentWave, bossTokenDrop, "boss");
            }

            // Log kill for end-of-run ledger.
            if (RunLedger.Instance != null)
            {
                // Enemies without a wave number are logged under the current wave.
                int killWave = defeated.GetWaveNumber() > 0 ? defeated.GetWaveNumber() : CurrentWave;
                RunLedger.Instance.LogKill(
                    defeated.gameObject.name,
                    DeriveEnemyType(defeated),
                    killWave,
                    "player");
            }

            activeEnemies.Remove(defeated.gameObject);
            totalDeathsThisWave++;
            // Deaths of enemies from earlier waves raise only totalDeathsThisWave, not this wave's
            // kill count.
            if (defeated.GetWaveNumber() == CurrentWave)
            {
                enemiesKilledThisWave++;
            }
            OnEnemyCountChanged?.Invoke(activeEnemies.Count, enemiesToSpawnThisWave);
        }
    }

    /// <summary>
    /// Routes an externally reported enemy death through the same accounting path as a wave
    /// enemy death so wave counters stay consistent.
    /// </summary>
    public void OnDynamicEnemyDefeated(BaseEnemyAI defeated)
    {
        OnEnemyDefeated(defeated);
    }

    public void RegisterSplitterChild(GameObject child)
    {
        // The same child is ignored if registered twice.
        if (child == null || activeEnemies.Contains(child)) return;

        activeEnemies.Add(child);
        // Each child enlarges this wave's total, so the displayed count grows as splitters break
        // apart.
        enemiesToSpawnThisWave++;
        OnEnemyCountChanged?.Invoke(activeEnemies.Count, enemiesToSpawnThisWave);

        // Add the child's share of health, XP and cores to the portal it belongs to.
        BaseEnemyAI childAI = child.GetComponent<BaseEnemyAI>();
        // A child's bonus goes to its portal only while that portal is still registered. Otherwise
        // the child adds nothing to any portal.
        if (childAI != null && activePortals.ContainsKey(childAI.spawnPointIndex)
            && activePortals[childAI.spawnPointIndex] != null)
        {
            GameBalanceConfig cfg = GameBalanceConfig.Instance;
            float hpMod  = cfg != null ? cfg.portalHealthModifier : 1.0f;
            float xpMod  = cfg != null ? cfg.portalXPModifier     : 0.5f;
            float coreMod= cfg != null ? cfg.portalCoreModifier   : 0f;

            int baseHP  = ComputeEnemyHPForWave(CurrentWave);
            int baseXP  = ComputeEnemyXPForWave(CurrentWave);
            // Core value is the midpoint of the drop range, using integer division: min 3 and max
            // 8 give 5.
            int baseCore= cfg != null ? Mathf.Max(0, (cfg.coreDropMin + cfg.coreDropMax) / 2) : 5;

            int hpPortion   = Mathf.Max(1, Mathf.RoundToInt(baseHP   * hpMod));
            int xpPortion   = Mathf.Max(0, Mathf.RoundToInt(baseXP   * xpMod));
            int corePortion = Mathf.Max(0, Mathf.RoundToInt(baseCore * coreMod));

            activePortals[childAI.spawnPointIndex].AddHealth(hpPortion, xpPortion, corePortion);
        }
    }

    private int GetSplitterCount(int wave)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return 0;

        // Test hook: one splitter on wave 1 from WaveTestConfig.
        if (cfg.waveTest.splitterTestOnWave1 && wave == 1) return 1;

        if (cfg.enemyDebuts != null)
        {
            for (int i = 0; i < cfg.enemyDebuts.Count; i++)
            {
                WaveEnemyDebut debut = cfg.enemyDebuts[i];
                if (debut != null && debut.kind == EnemySlotKind.Splitter)
                    return WavePlanner.SlotCountForEnemyAtWave(debut, wave);
            }
        }
        return 0;
    }

    private void SpawnSplitter(int wave, int spawnIndex)
    {
        if (killedSpawnPoints.Contains(spawnIndex)) return;

        GameBalanceConfig cfg = GameBalanceConfig.Instance;

        // Spawn near the edge spawn point
        Vector3 spawnPos = edgeSpawnPoints[Mathf.Clamp(spawnIndex, 0, 7)].position
                           + Random.insideUnitSphere * 3f;
        float size = cfg.splitterKingScale;
        spawnPos.y = 1f;
        
        // Without a hunter prefab no splitter is spawned, though it was already counted toward the
        // wave total.
        if (hunterPrefab == null) return;
        GameObject enemy = Instantiate(hunterPrefab, spawnPos, Quaternion.identity);
        enemy.transform.localScale = Vector3.one * size;
        enemy.name = $"KingSplitter_W{wave}_{enemiesSpawnedThisWave}";
        PlayerHunterAI existingPlayerAI = enemy.GetComponent<PlayerHunterAI>();
        // DestroyImmediate removes the hunter AI before SplitterAI is added and activated, so the
        // two never run together.
        if (existingPlayerAI != null) Object.DestroyImmediate(existingPlayerAI);
        
        SplitterAI ai = enemy.AddComponent<SplitterAI>();
        enemy.SetActive(true);
        ai.InitializeAsSplitter(wave, SplitterTier.King);
        ai.SetColorTier(BaseEnemyAI.GetTierForWave(wave));
        ai.OnEnemyDeath += OnEnemyDefeated;
        ai.spawnPointIndex = spawnIndex;

        activeEnemies.Add(enemy);
        enemiesSpawnedThisWave++;
    }
    
    private IEnumerator WaitForWaveResolution(int wave)
    {
        // Waits one step before the first check so enemies spawned this frame are already counted.
        yield return WaitCache.One;

        bool isBoss = IsBossWave(wave);

        while (true)
        {
            // Entries destroyed elsewhere become Unity-null and are pruned here. Without this the
            // count would never reach zero.
            activeEnemies.RemoveAll(e => e == null);
            // Fast path for non-boss waves: once every portal of this wave is gone and nothing is
            // pending, the wave resolves even if enemies are still alive. Those enemies carry over
            // into the next wave. initialPortalCount > 0 keeps waves that opened no portals off
            // this path.
            if (!isBoss && initialPortalCount > 0 && activePortals.Count == 0 && !HasPendingNormalSpawns())
            {
                waveResolvedFastPath = true;
                yield break;
            }
            // Normal resolution needs both no live tracked enemies and no undispatched portal
            // quota. Boss waves always wait here, so the boss must die.
            if (activeEnemies.Count == 0 && !HasPendingNormalSpawns()) yield break;
            yield return WaitCache.Half;
        }
    }

    private bool HasPendingNormalSpawns()
    {
        foreach (var kvp in pendingByPortal)
            if (kvp.Value > 0) return true;
        return false;
    }

    private void LogWave(int wave)
    {
    }
    
    private void SetupSpawnPoints()
    {
        // A missing or short array is replaced by 8 empty slots, which are then filled below.
        if (edgeSpawnPoints == null || edgeSpawnPoints.Length < 8)
        {
            edgeSpawnPoints = new UnityEngine.Transform[8];
        }

        // Only slot 0 is checked. An array with slot 0 set is kept as it is, even if other slots
        // are empty.
        if (edgeSpawnPoints[0] == null)
        {
            // Create 8 enemy spawn points
            // Order: South, East, West, SE, SW, North, NE, NW
            // 40 units from center
            float edgeRadius = 40f;
            
            for (int i = 0; i < 8; i++)
            {
                GameObject spawnPoint = new GameObject($"EdgeSpawn_{spawnNames[i]}");
                // Normalizing gives diagonals the same 40-unit radius as the cardinal directions.
                // The points are lifted 1 unit.
                spawnPoint.transform.position = spawnDirections[i].normalized * edgeRadius + Vector3.up;
                spawnPoint.transform.SetParent(transform);
                edgeSpawnPoints[i] = spawnPoint.transform;
            }
        }
        
        // Setup arrow indicator system
        arrowIndicator = gameObject.AddComponent<SpawnArrowIndicator>();
    }
    
    private void CreateEnemyPrefabs()
    {
        // Try to load GreenSlime prefab first for BaseHunters
        GameObject greenSlimePrefab = Resources.Load<GameObject>("Enemies/GreenSlime");
        
        if (hunterPrefab == null)
        {
            if (greenSlimePrefab != null)
            {
                hunterPrefab = greenSlimePrefab;
            }
            else
            {
                // Fallback to primitive if GreenSlime not found
                hunterPrefab = new GameObject("HunterPrefab");
                // The visual carries no collider. The root capsule set up below is the only
                // collider.
                GameObject visual = UIHelper.CreatePrimitive(PrimitiveType.Capsule);
                visual.transform.SetParent(hunterPrefab.transform);
                visual.name = "Visual";
                
                Collider col = visual.GetComponent<Collider>();
                if (col) Object.Destroy(col);
                
                Renderer rend = visual.GetComponent<Renderer>();
                if (rend)
                {
                    UIHelper.MakeMaterialOpaque(rend);
                    MaterialHelper.SetBaseColor(rend, new Color(0.2f, 0.8f, 0.2f));
                }
                
                Rigidbody rb = hunterPrefab.AddComponent<Rigidbody>();
                rb.isKinematic = true;
                rb.useGravity = false;
                
                CapsuleCollider bodyCollider = hunterPrefab.AddComponent<CapsuleCollider>();
                bodyCollider.radius = 0.5f;
                bodyCollider.height = 2f;
                
                hunterPrefab.AddComponent<PlayerHunterAI>();
                hunterPrefab.SetActive(false);
            }
        }
        
        // Create Attacker prefab (uses GreenSlime model without PlayerHunterAI)
        if (attackerPrefab == null)
        {
            
            if (greenSlimePrefab != null)
            {
                // Use the SAME GreenSlime prefab for Attacker to ensure perfect positioning
                attackerPrefab = Instantiate(greenSlimePrefab);
                attackerPrefab.name = "AttackerPrefab";
                
                // Replace PlayerHunterAI with TreeAttackerAI
                PlayerHunterAI playerAI = attackerPrefab.GetComponent<PlayerHunterAI>();
                if (playerAI != null)
                {
                    Object.DestroyImmediate(playerAI);
                }
                attackerPrefab.AddComponent<TreeAttackerAI>();
                
                attackerPrefab.SetActive(false);
            }
            else
            {
                // Fallback to primitive if GreenSlime not found
                attackerPrefab = new GameObject("AttackerPrefab");
                GameObject visual = UIHelper.CreatePrimitive(PrimitiveType.Capsule);
                visual.transform.SetParent(attackerPrefab.transform);
                visual.name = "Visual";
                
                Collider col = visual.GetComponent<Collider>();
                if (col) Object.Destroy(col);
                
                Renderer rend = visual.GetComponent<Renderer>();
                if (rend)
                {
                    UIHelper.MakeMaterialOpaque(rend);
                    MaterialHelper.SetBaseColor(rend, new Color(0.3f, 0.4f, 1f));
                }
                
                Rigidbody rb = attackerPrefab.AddComponent<Rigidbody>();
                rb.isKinematic = true;
                rb.useGravity = false;
                
                CapsuleCollider bodyCollider = attackerPrefab.AddComponent<CapsuleCollider>();
                bodyCollider.radius = 0.5f;
                bodyCollider.height = 2f;
                
                attackerPrefab.AddComponent<TreeAttackerAI>();
                attackerPrefab.SetActive(false);
            }
        }
    }
    
    // Fallback Sporekin prefab built at runtime when no authored prefab is available.
    private GameObject CreateSporekinPrefab()
    {
        GameObject root = new GameObject("SporekinPrefab");
        root.SetActive(false);

        root.AddComponent<SporekinAnimator>();

        Rigidbody rb = root.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;

        CapsuleCollider col = root.AddComponent<CapsuleCollider>();
        col.radius = 0.58f;
        col.height = 1.45f;
        col.center = new Vector3(0f, 0.72f, 0f);

        root.AddComponent<SporekinAI>();
        return root;
    }

    public bool IsBossActive() => currentBoss != null;
    public int GetActiveEnemyCount() => activeEnemies.Count;
    public int GetTotalEnemiesThisWave() => enemiesToSpawnThisWave;
    public int GetEnemiesKilledThisWave() => enemiesKilledThisWave;

    // Check if waiting for player choice after boss
    public bool IsWaitingForChoice() => waitingForPlayerChoice;
    
    // Called by BossPortal when player clicks Continue
    private void OnPlayerContinue()
    {
        waitingForPlayerChoice = false;
    }
    
    public void StopWaves()
    {
        // This also stops any portal death and retirement animations in progress on this
        // component.
        StopAllCoroutines();
        // A null coroutine tells the boss-choice branch in WaveSequence to skip its countdown.
        waveSequenceCoroutine = null;
        waitingForPlayerChoice = false;
        IsWaveActive = false;
        
        // Retract the advance button so nothing tries to advance after the game stops.
        if (AdvanceWaveButton.Instance != null)
            AdvanceWaveButton.Instance.Hide();
    }
    
    // Retarget all enemies to attack the tree (called when continuing to next wave)
    public void RetargetAllEnemies()
    {
        foreach (var enemy in activeEnemies)
        {
            if (enemy == null) continue;
            
            BaseEnemyAI ai = enemy.GetComponent<BaseEnemyAI>();
            if (ai != null && ai.IsAlive())
            {
                ai.RunSanityCheck();
            }
        }
    }
    
    public void ClearAllEnemies()
    {
        // Clear arrows first
        if (arrowIndicator != null)
        {
            arrowIndicator.ClearAllArrows();
        }

        
        foreach (var enemy in activeEnemies)
        {
            if (enemy != null)
            {
                BaseEnemyAI ai = enemy.GetComponent<BaseEnemyAI>();
                if (ai != null)
                {
                    ai.ReturnToPool();
                }
                else
                {
                    Destroy(enemy);
                }
            }
        }
        activeEnemies.Clear();
        currentBoss = null;
    }
    
    // New run resets everything. fromWave jumps the entry point;
    // leave fromWave = 0 to get W1.
    public void StartNewRun(int fromWave = 0, bool skipBossAtEntry = false)
    {
        StopWaves();
        ClearAllEnemies();
        wavePlans.Clear();
        // The stopped run's portals and spirals go with it, so the new run's waves open their own.
        foreach (GameObject spiral in activeSpirals.Values) if (spiral != null) Destroy(spiral);
        foreach (WaveSpawnPortal portal in activePortals.Values) if (portal != null) Destroy(portal.gameObject);
        activeSpirals.Clear();
        activePortals.Clear();

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // The configured start wave applies only when the caller did not pick one.
        if (cfg != null && cfg.waveTest.startAtWave > 0 && fromWave == 0)
            fromWave = cfg.waveTest.startAtWave;

        // This is one below the entry wave, because WaveSequence increments it before playing.
        // fromWave 0 or 1 both start at W1.
        CurrentWave = fromWave > 0 ? (fromWave - 1) : 0;
        waveSequenceCoroutine = StartCoroutine(WaveSequence(skipBossAtEntry));
    }

    // Show arrows for spawn points with active enemies
    private void ShowArrowsForWave(int wave, int[] activeSpawns)
    {
        if (arrowIndicator != null)
        {
            arrowIndicator.ShowArrows(activeSpawns, activeEnemies);
        }
    }
    
    private void EnsureSpiralAtPoint(int spawnIndex)
    {
        EnsureSpiralAtPoint(spawnIndex, 0, 0, 0, -1);
    }

    private void EnsureSpiralAtPoint(int spawnIndex, int portalHP, int xpPool, int corePool, int wave)
    {
        // If spiral already exists and is alive, check if it needs new HP added
        if (activeSpirals.ContainsKey(spawnIndex) && activeSpirals[spawnIndex] != null)
        {
            // Reopening an existing spiral only adds HP and rewards to its live portal; nothing
            // new is built.
            if (portalHP > 0 && activePortals.ContainsKey(spawnIndex) && activePortals[spawnIndex] != null)
                activePortals[spawnIndex].AddHealth(portalHP, xpPool, corePool);
            return; // Already exists
        }

        // Don't create portals at positions that have shut down
        if (killedSpawnPoints.Contains(spawnIndex)) return;

        // Lazy-load the two portal visual prefabs
        if (portalPrefabLeaves == null)
            portalPrefabLeaves = Resources.Load<GameObject>("AoEEffects/CFXR_TreeHealShield");
        if (portalPrefabGlow == null)
            portalPrefabGlow = Resources.Load<GameObject>("AoEEffects/CFXR_TreeGoldGlow");

        Vector3 spawnPos = edgeSpawnPoints[Mathf.Clamp(spawnIndex, 0, 7)].position;
        spawnPos.y = 0.1f;

        // Build portal host: bare Transform (portal is stationary)
        GameObject newSpiralGo = new GameObject($"SpawnPortal_{spawnIndex}");
        newSpiralGo.transform.position = spawnPos;

        // Spawn visuals as children of the host so its localScale scales them with portal size.
        if (portalPrefabLeaves != null)
        {
            GameObject leaves = Instantiate(portalPrefabLeaves, spawnPos, Quaternion.identity, newSpiralGo.transform);
            leaves.name = "PortalLeaves";
            leaves.transform.localScale = Vector3.one * 3f;
            ForceLoopAndPlay(leaves);
        }

        if (portalPrefabGlow != null)
        {
            GameObject glow = Instantiate(portalPrefabGlow, spawnPos, Quaternion.identity, newSpiralGo.transform);
            glow.name = "PortalGlow";
            glow.transform.localScale = Vector3.one * 3f;
            ForceLoopAndPlay(glow);
        }

        activeSpirals[spawnIndex] = newSpiralGo;

        // Attach WaveSpawnPortal only when HP data is provided (wave-spawned path).
        // Calls with no HP get visuals only.
        if (portalHP > 0)
        {
            WaveSpawnPortal portal = newSpiralGo.AddComponent<WaveSpawnPortal>();
            portal.Initialize(spawnIndex, portalHP, xpPool, corePool, wave);
            portal.OnPortalDestroyed += OnPortalDestroyed;
            activePortals[spawnIndex] = portal;
        }
    }

    private void OnPortalDestroyed(WaveSpawnPortal portal)
    {
        if (portal == null) return;
        int spawnIndex = portal.spawnPointIndex;
        // Clear the pending count — this portal is shut down,
        // so its un-dispatched enemies don't count toward the wave.
        pendingByPortal[spawnIndex] = 0;
        // Marks the index as dead for the rest of the wave. Plan spawns, splitters and new spirals
        // at this index are all refused until ExecuteRandomWave clears the set.
        killedSpawnPoints.Add(spawnIndex);
        if (activeSpirals.ContainsKey(spawnIndex)) activeSpirals.Remove(spawnIndex);
        // activePortals entry kept until the death sequence calls FinalizePortalCleanup
    }

    public void RunPortalDeathSequence(WaveSpawnPortal portal, int remaining)
    {
        if (portal == null) return;
        int spawnIndex = portal.spawnPointIndex;
        int wave = portal.GetWaveNumber();
        Vector3 settled = portal.transform.position;
        Vector3 originalScale = portal.transform.localScale;
        Transform portalT = portal.transform;
        GameObject portalGO = portal.gameObject;
        StartCoroutine(PortalDeathCoroutine(spawnIndex, wave, settled, originalScale, remaining, portalT, portalGO, portal));
    }

    private IEnumerator PortalDeathCoroutine(int spawnIndex, int wave, Vector3 settled,
        Vector3 originalScale, int remaining, Transform portalT, GameObject portalGO, WaveSpawnPortal portalRef)
    {
        yield return StartCoroutine(PortalDestabilizeAndEject(spawnIndex, wave, settled, originalScale, remaining, portalT));

        // Snap portal back to settled position after the shake.
        if (portalT != null)
        {
            portalT.position = settled;
        }

        yield return StartCoroutine(PortalViolentCollapse(settled, portalT));
        FinalizePortalCleanup(spawnIndex, portalRef);
        if (portalGO != null) Destroy(portalGO);
    }

    private IEnumerator PortalDestabilizeAndEject(int spawnIndex, int wave, Vector3 center,
        Vector3 originalScale, int count, Transform portalT)
    {
        // Total shake = max(shakeMinDuration, count * ejectCadence). Ejection cadence is
        // one enemy per cadence seconds, with a minimum shake window so the player still
        // reacts even when count is small.
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float cadence        = cfg != null ? Mathf.Max(0.04f, cfg.portalEjectCadenceSeconds) : 0.35f;
        float ringRadius     = cfg != null ? Mathf.Max(1f, cfg.grassRingRadius)              : 17f;
        float shakeMinDur    = cfg != null ? Mathf.Max(0.1f,  cfg.portalShakeMinDuration)    : 1.2f;
        // Example: count 5 and cadence 0.35 give 1.75 s, which is above the 1.2 s default minimum.
        // Count 1 gives 0.35 s, which is raised to 1.2 s so the shake stays readable.
        float totalDuration  = Mathf.Max(shakeMinDur, count * cadence);

        // Eject direction: portal → grass ring edge on the portal's side of the tree.
        Vector3 treePos = TreeHealth.Instance != null
            ? TreeHealth.Instance.transform.position : Vector3.zero;
        Vector3 dirFromTree = treePos - center;
        dirFromTree.y = 0f;
        Vector3 smashDelta;
        // When the portal sits on the tree the direction is undefined, so there is no knockback
        // and ejected enemies stay at the portal.
        if (dirFromTree.sqrMagnitude > 0.001f)
        {
            Vector3 outsidePoint = treePos - dirFromTree.normalized * ringRadius;
            // outsidePoint lies on the grass ring on the portal's side of the tree. Enemies land
            // halfway between the portal and that ring point, scaled by the eject distance
            // multiplier.
            Vector3 landPoint = (center + outsidePoint) * 0.5f;
            smashDelta = landPoint - center;
            smashDelta.y = 0f;
            float distMul = cfg != null ? Mathf.Max(0.1f, cfg.portalEjectDistanceMultiplier) : 1f;
            smashDelta *= distMul;
        }
        else
        {
            smashDelta = Vector3.zero;
        }

        float elapsed    = 0f;
        int   ejected    = 0;
        float nextEjectAt = 0f;

        while (elapsed < totalDuration)
        {
            if (ejected < count && elapsed >= nextEjectAt)
            {
                EjectOneEnemy(spawnIndex, center, wave, smashDelta);
                ejected++;
                // Ejection schedule: the first enemy leaves at elapsed 0 and the k-th at (k−1) ×
                // cadence. With count 3 and cadence 0.35 that is 0, 0.35 and 0.7 s, all inside the
                // shake window.
                nextEjectAt = ejected * cadence;
            }

            float t = elapsed / totalDuration;
            float baseMag      = Mathf.Lerp(0.6f, 1.6f, t);
            // Kick envelope: it is 1 at the moment of each ejection and fades linearly to 0 over
            // one cadence, so every ejection adds a short spike of up to 1.3 on top of the base
            // shake.
            float envelopeFrac = (ejected > 0)
                ? Mathf.Clamp01(1f - (elapsed - (ejected - 1) * cadence) / cadence)
                : 0f;
            float maxEjMag     = (ejected > 0) ? (1.3f * envelopeFrac) : 0f;
            float mag          = baseMag + maxEjMag;
            float jukeOffsetX  = (UnityEngine.Random.value - 0.5f) * 2f * mag;
            float jukeOffsetZ  = (UnityEngine.Random.value - 0.5f) * 2f * mag;
            float scaleP       = Mathf.Lerp(0.08f, 0.18f, t);
            float sinWave      = 1f + Mathf.Sin(elapsed * 18f) * scaleP;

            if (portalT != null)
            {
                portalT.position  = center + new Vector3(jukeOffsetX, 0f, jukeOffsetZ);
                portalT.localScale = originalScale * sinWave;
            }

            yield return null;
            // Portal animations run on unscaled time, so a changed Time.timeScale does not stretch
            // them.
            elapsed += Time.unscaledDeltaTime;
        }

        if (portalT != null)
        {
            portalT.position   = center;
            portalT.localScale = originalScale;
        }
    }

    // Last 0.35s of the portal death sequence: ease-in quadratic shrink toward zero
    // with a fast self-spin, then a poof at the portal position.
    private IEnumerator PortalViolentCollapse(Vector3 center, Transform portalT)
    {
        Vector3 startScale = portalT != null ? portalT.localScale : Vector3.one;
        float elapsed = 0f;

        while (elapsed < 0.35f)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / 0.35f);
            // Ease-in curve: t². It shrinks slowly at first and fast at the end.
            float eased = t * t;

            if (portalT != null)
            {
                portalT.localScale = Vector3.Lerp(startScale, Vector3.zero, eased);
                portalT.Rotate(0f, 720f * Time.unscaledDeltaTime, 0f, Space.Self);
            }

            yield return null;
        }

        Vector3 loc = portalT != null ? portalT.position : center;
        HitEffectManager.Instance?.SpawnPoof(loc, 2.5f);
    }

    // Removes the portal bookkeeping for a spawn point. When portalRef is given, the
    // active entry is only removed if it is still that same portal.
    public void FinalizePortalCleanup(int spawnIndex) => FinalizePortalCleanup(spawnIndex, null);
    public void FinalizePortalCleanup(int spawnIndex, WaveSpawnPortal portalRef)
    {
        if (activePortals.TryGetValue(spawnIndex, out WaveSpawnPortal activeRef))
        {
            // When portalRef is given, only that exact portal is removed, so a late cleanup cannot
            // drop a newer portal that has since opened at the same index.
            if (portalRef == null || activeRef == portalRef)
                activePortals.Remove(spawnIndex);
        }
        if (activeSpirals.ContainsKey(spawnIndex)) activeSpirals.Remove(spawnIndex);
    }

    // ── Between-wave graceful portal retirement ────────────────────────────
    // Surviving portals shrink and spin away in parallel, then clean up.
    private IEnumerator RetirePortalsGracefully(List<int> spawnIndices)
    {
        if (spawnIndices == null || spawnIndices.Count == 0) yield break;

        int remaining = spawnIndices.Count;
        for (int i = 0; i < spawnIndices.Count; i++)
        {
            int idx = spawnIndices[i];
            // Every retirement decrements the shared counter when it finishes, including the
            // early-exit path, so the wait below always ends.
            StartCoroutine(RetireOnePortalGracefully(idx, () => remaining--));
        }
        while (remaining > 0) yield return null;
    }
    private IEnumerator WaitForKilledPortalCleanups()
    {
        if (killedSpawnPoints.Count == 0) yield break;

        // Timeout covers the whole death sequence: minimum shake plus one cadence per enemy of
        // this wave plus 1.5 s of slack. Example: 1.2 + 0.35 × 10 + 1.5 = 6.2 s.
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float timeout = cfg != null
            ? Mathf.Max(1f, cfg.portalShakeMinDuration + cfg.portalEjectCadenceSeconds * Mathf.Max(1, enemiesToSpawnThisWave) + 1.5f)
            : 6f;

        float elapsed = 0f;
        while (AnyKilledPortalStillActive())
        {
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= timeout)
            {
                // Portals still registered after the timeout are only unregistered. Their
                // GameObjects are left to their own death coroutine.
                ForceFinalizeKilledPortals();
                yield break;
            }
            yield return null;
        }
    }

    private bool AnyKilledPortalStillActive()
    {
        foreach (int idx in killedSpawnPoints)
            if (activePortals.ContainsKey(idx)) return true;
        return false;
    }

    private void ForceFinalizeKilledPortals()
    {
        List<int> toClear = null;
        foreach (int idx in killedSpawnPoints)
        {
            if (activePortals.ContainsKey(idx))
            {
                toClear ??= new List<int>();
                toClear.Add(idx);
            }
        }
        if (toClear == null) return;

        for (int i = 0; i < toClear.Count; i++)
            FinalizePortalCleanup(toClear[i]);
    }

    // Snapshot the spawn indices that are still alive AND not killed.
    // Killed-this-wave portals are excluded — they're already playing their death sequence.
    private List<int> GetRetirablePortalSpawnIndices()
    {
        if (activePortals.Count == 0) return null;
        List<int> list = null;
        foreach (int spawnIndex in activePortals.Keys)
        {
            if (killedSpawnPoints.Contains(spawnIndex)) continue;
            list ??= new List<int>(activePortals.Count);
            list.Add(spawnIndex);
        }
        return list;
    }

    // Single-portal graceful retirement: ease-out shrink with a spin over 0.8s, a poof,
    // then FinalizePortalCleanup + Destroy.
    private IEnumerator RetireOnePortalGracefully(int spawnIndex, System.Action onComplete)
    {
        activePortals.TryGetValue(spawnIndex, out WaveSpawnPortal portal);
        if (portal == null)
        {
            FinalizePortalCleanup(spawnIndex);
            onComplete?.Invoke();
            yield break;
        }

        Transform portalT = portal.transform;
        GameObject portalGO = portal.gameObject;
        Vector3 originalScale = portalT != null ? portalT.localScale : Vector3.one;
        Vector3 settled = portalT != null ? portalT.position : Vector3.zero;

        float elapsed = 0f;
        while (elapsed < 0.8f)
        {
            elapsed += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(elapsed / 0.8f);
            // Ease-out curve: 1 − (1 − p)². It shrinks fast at first and settles at zero when p =
            // 1.
            float shrink = 1f - (1f - progress) * (1f - progress);

            if (portalT != null)
            {
                portalT.localScale = Vector3.Lerp(originalScale, Vector3.zero, shrink);
                portalT.Rotate(0f, 360f * Time.unscaledDeltaTime, 0f, Space.Self);
            }

            yield return null;
        }

        HitEffectManager.Instance?.SpawnPoof(settled, 1.5f);

        FinalizePortalCleanup(spawnIndex);
        if (portalGO != null) Destroy(portalGO);

        onComplete?.Invoke();
    }

    // UI-facing: pending count per portal — what the player still has to kill from this portal.
    public int GetPendingEnemyCount(int spawnIndex)
    {
        return pendingByPortal.TryGetValue(spawnIndex, out int pending) ? pending : 0;
    }

    /// <summary>
    /// Spawns one enemy at the portal position during the portal death sequence and applies a
    /// knockback along smashDelta. The kind comes from the wave's plan; if the plan has no slot
    /// left at this portal, a single Attacker is spawned instead.
    /// </summary>
    public void EjectOneEnemy(int spawnIndex, Vector3 spawnPosition, int wave, Vector3 smashDelta)
    {
        // Spawn via plan when available — plan owns kind selection at fire time.
        bool usedPlan = false;
        EnemySlotKind kind = EnemySlotKind.Attacker;
        // The plan decides the kind at eject time. A portal with no plan slot left still ejects
        // one Attacker.
        if (wavePlans.TryGetValue(wave, out WavePlan plan) && plan != null
            && plan.TryPullForPortal(spawnIndex, out kind))
        {
            usedPlan = true;
        }

        if (!usedPlan)
        {
            SpawnEjectedFromDef(enemyKinds[EnemySlotKind.Attacker], wave, spawnIndex, spawnPosition);
            SmashLatestEjected(smashDelta);
            return;
        }

        // A planned kind with no registry entry ejects nothing.
        if (enemyKinds.TryGetValue(kind, out EnemyKindDef def))
        {
            SpawnEjectedFromDef(def, wave, spawnIndex, spawnPosition);
            SmashLatestEjected(smashDelta);
        }
    }

    private void SpawnEjectedFromDef(EnemyKindDef def, int wave, int spawnIndex, Vector3 origin)
    {
        Vector3 spawnPos = origin + Random.insideUnitSphere * 1.5f;
        spawnPos.y = def.scale;

        GameObject enemy = BuildEnemyFromDef(def, spawnPos, wave, spawnIndex, "ej", out _);
        activeEnemies.Add(enemy);
        enemiesSpawnedThisWave++;
    }

    // Applies the eject knockback to the most-recently-spawned enemy, with invulnerability
    // for the knockback duration.
    private void SmashLatestEjected(Vector3 smashDelta)
    {
        if (activeEnemies.Count == 0) return;
        // This relies on SpawnEjectedFromDef having just appended the enemy, so the last list
        // entry is the one to knock back. Any other Add between the two calls would smash the
        // wrong enemy.
        GameObject latest = activeEnemies[activeEnemies.Count - 1];
        if (latest == null) return;
        BaseEnemyAI ai = latest.GetComponent<BaseEnemyAI>();
        if (ai == null) return;

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float smashDur = cfg != null ? cfg.portalEjectKnockbackDuration : 0.7f;
        ai.SetEjectInvulnerability(smashDur);
        if (smashDelta.sqrMagnitude > 0.0001f)
        {
            float mag = smashDelta.magnitude;
            Vector3 dir = smashDelta / mag;
            // Peak speed chosen so d = v₀ × durationSec × 0.5 matches smashDelta exactly.
            float peakSpeed = 2f * mag / Mathf.Max(0.01f, smashDur);
            StartCoroutine(BaseAttack.KnockbackCoroutine(ai, dir, peakSpeed, smashDur));
        }
    }
    
    private int ComputeEnemyHPForWave(int wave)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return 35;
        return cfg.ComputeEnemyHPInt(wave);
    }
    
    private int ComputeEnemyXPForWave(int wave)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return 10;
        return cfg.ComputeEnemyXP(wave);
    }
    
    // -----------------------------------------------------------------------
    // IWaveContributor
    // -----------------------------------------------------------------------

    public void ContributeBudget(int wave, ref WaveBudget budget)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return;

        // The estimate follows the same path as the live spawn count, so portal budgets match the
        // wave that actually runs.
        int count = EstimateEnemyCountForWave(wave);
        int hpEach = ComputeEnemyHPForWave(wave);
        int xpEach = ComputeEnemyXPForWave(wave);
        int coreEach = Mathf.Max(0, (cfg.coreDropMin + cfg.coreDropMax) / 2);

        budget.totalEnemies += count;
        budget.totalHP      += count * hpEach;
        budget.totalXP      += count * xpEach;
        budget.totalCores   += count * coreEach;

        if (IsBossWave(wave))
        {
            // The boss adds bossHPMultiplier times one regular enemy's HP on top of the regular
            // total.
            budget.totalHP += Mathf.RoundToInt(hpEach * cfg.bossHPMultiplier);
            budget.totalXP += xpEach * cfg.bossXPMultiplier;
        }
    }

    // -----------------------------------------------------------------------

    private void OpenPortalsForWave(int[] spawns, int totalEnemies, int wave)
    {
        if (spawns == null || spawns.Length == 0) return;

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        WaveBudget budget = WaveContributorRegistry.GetBudgetForWave(wave);
        float hpMod   = cfg != null ? cfg.portalHealthModifier : 1.0f;
        float xpMod   = cfg != null ? cfg.portalXPModifier     : 0.5f;
        float coreMod = cfg != null ? cfg.portalCoreModifier   : 0f;

        // Each portal gets an equal share of the wave budget. Example: budget HP 1000, modifier
        // 1.0 and 4 portals give 250 HP each, with at least 1.
        int hpPerPortal   = Mathf.Max(1, Mathf.RoundToInt(budget.totalHP   * hpMod   / spawns.Length));
        int xpPerPortal   = Mathf.Max(0, Mathf.RoundToInt(budget.totalXP   * xpMod   / spawns.Length));
        int corePerPortal = Mathf.Max(0, Mathf.RoundToInt(budget.totalCores * coreMod / spawns.Length));

        // Example: 11 enemies over 3 portals gives quotas of 4, 4 and 3.
        int share     = totalEnemies / spawns.Length;
        int remainder = totalEnemies % spawns.Length;
        for (int i = 0; i < spawns.Length; i++)
        {
            EnsureSpiralAtPoint(spawns[i], hpPerPortal, xpPerPortal, corePerPortal, wave);
            // First remainder portals each get +1, so distribution is balanced (not all to portal[0])
            pendingByPortal[spawns[i]] = share + (i < remainder ? 1 : 0);
        }
        // A nonzero value enables the portal fast path in WaitForWaveResolution.
        initialPortalCount = spawns.Length;
    }

    /// <summary>Forces every particle system under obj to loop and restart, and turns off material fading.</summary>
    private void ForceLoopAndPlay(GameObject obj)
    {
        foreach (ParticleSystem ps in obj.GetComponentsInChildren<ParticleSystem>(true))
        {
            var main = ps.main;
            main.loop = true;
            ps.Clear();
            ps.Play();
        }
        foreach (Renderer r in obj.GetComponentsInChildren<Renderer>(true))
        {
            // This edits the shared materials, so the change affects every renderer that uses
            // them.
            foreach (Material m in r.sharedMaterials)
            {
                if (m != null && m.IsKeywordEnabled("_FADING_ON"))
                {
                    m.DisableKeyword("_FADING_ON");
                    m.SetFloat("_UseSP", 0f);
                }
            }
        }
    }
    
    private IEnumerator ShrinkSpiralAfterDelay(int spawnIndex, float delay)
    {
        yield return new WaitForSeconds(delay);

        // If the next wave is already active when the delay ends, the spiral is left in place for
        // that wave.
        if (IsWaveActive) yield break;
        if (!activeSpirals.ContainsKey(spawnIndex) || activeSpirals[spawnIndex] == null) yield break;
        
        GameObject spiral = activeSpirals[spawnIndex];
        float t = 0;
        Vector3 startScale = spiral.transform.localScale;
        
        while (t < 0.5f && spiral != null)
        {
            // This shrink uses scaled time, unlike the portal death and retirement animations.
            t += Time.deltaTime;
            spiral.transform.localScale = Vector3.Lerp(startScale, Vector3.zero, t / 0.5f);
            yield return null;
        }
        
        if (spiral != null) Destroy(spiral);
        activeSpirals.Remove(spawnIndex);
    }

    // Public method for getting spawn direction (for gold spawning)
    public static Vector3 GetSpawnDirection(int index)
    {
        // Out-of-range indices fall back to forward.
        if (index >= 0 && index < spawnDirections.Length)
        {
            return spawnDirections[index].normalized;
        }
        return Vector3.forward;
    }
    
    public Vector3 GetSpawnPointPosition(int index)
    {
        if (edgeSpawnPoints != null && index >= 0 && index < edgeSpawnPoints.Length)
        {
            if (edgeSpawnPoints[index] != null)
                return edgeSpawnPoints[index].position;
        }
        // Unknown or unset points return the world origin.
        return Vector3.zero;
    }

    private void OnDestroy()
    {
        WaveContributorRegistry.Unregister(this);
        if (BossPortal.Instance != null)
            BossPortal.Instance.OnPlayerContinue -= OnPlayerContinue;
    }
}
