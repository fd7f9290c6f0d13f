/*
 * Holds every tunable balance, debug and presentation value for the game in one Unity
 * ScriptableObject asset, which other code reaches through the static Instance property. Instance
 * loads the asset from a Resources folder on first use and caches it for every later caller.
 * Loading the asset runs OnEnable, which forces every field under the DEBUG headers back to its
 * off state, so debug switches last only until the asset is next loaded. All other fields are
 * plain serialized data, and their initializers only matter where the asset holds no saved value,
 * such as a new asset or a newly added field. Five Compute methods at the end turn a wave number
 * into enemy HP, XP, speed and damage from the enemy fields.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

/// <summary>
/// Config-first central balance data. Singleton backed by Resources.
/// ALL balance numbers live here — inspector data only, zero scattered magic numbers.
///
/// Createable at Resources/GameBalanceConfig. Load-point:
///   GameBalanceConfig cfg = GameBalanceConfig.Instance;
/// </summary>
[CreateAssetMenu(fileName = "GameBalanceConfig", menuName = "EDGE/Game Balance Config")]
public class GameBalanceConfig : ScriptableObject
{
    /// <summary>
    /// Unity calls this when the asset is created or loaded, in the editor and in player builds
    /// alike, and the code does not check the build type. It overwrites whatever the asset has
    /// serialized for these fields. Inspector changes made after this call stand until the asset is
    /// next loaded.
    /// </summary>
    void OnEnable()
    {
        // Debug toggles are session-only by design: reset on every editor play or app launch.
        godMode = false;
        treeGodMode = false;
        oneShotKills = false;
        // Replacing the whole nested object, instead of clearing its fields one by one, returns
        // every WaveTestConfig member to its initializer: flags to false, startAtWave and
        // startAtLevel to 0, and sporekinTestWaveOneCount to 30. A member added to WaveTestConfig
        // later is reset here with no change to this method.
        waveTest = new WaveTestConfig();
        testLoadoutEnabled = false;
        // AttackType.None is the value the loadout tooltips treat as skip, so all three slot
        // overrides end empty, on top of testLoadoutEnabled already being false.
        testSlot0Weapon = AttackType.None;
        testSlot1Attack = AttackType.None;
        testSlot2Attack = AttackType.None;
        // Reset to 1 rather than 0, matching the field initializer and the bottom of the level
        // range the loadout tooltip gives.
        testAttackLevel = 1;
        bagSlotTestMode = false;
        showFPSCounter = false;
        debugShowResultsOnBoot = false;
    }
    /// <summary>
    /// Cache for the loaded asset, shared by every caller for the life of the app domain. Only the
    /// Instance getter writes it.
    /// </summary>
    private static GameBalanceConfig _instance;

    /// <summary>
    /// Lazy accessor: the first read pays for Resources.Load, and later reads return the cached
    /// reference. Every caller gets the same object, so a field changed at runtime changes for all
    /// readers at once. Callers can get null when no matching asset exists.
    /// </summary>
    public static GameBalanceConfig Instance
    {
        get
        {
            // Uses Unity's overloaded equality, so a destroyed or unloaded asset also counts as
            // null and causes a reload. When a load fails, the field stays null and the next
            // access tries again.
            if (_instance == null)
            {
                // Looks for an asset named GameBalanceConfig at the root of a Resources folder.
                // The generic overload returns null if nothing of this type is there. If the asset
                // was not already in memory, loading it runs OnEnable before this call returns.
                _instance = Resources.Load<GameBalanceConfig>("GameBalanceConfig");
            }
            return _instance;
        }
    }

    // ═══════════════════════════════════════════
    [Header("═══ DEBUG · PLAYER ═══")]
    [Tooltip("Player takes no damage (invulnerable to all sources).")]
    public bool godMode = false;
    /// <summary>
    /// Kept separate from godMode so the player and the tree can be made invulnerable
    /// independently. OnEnable clears both.
    /// </summary>
    [Tooltip("The Great Tree takes no damage or drain (invulnerable to all sources).")]
    public bool treeGodMode = false;

    /// <summary>
    /// The tooltip covers bosses and splitters as well as regular enemies. The flag is cleared on
    /// every asset load along with the other debug switches.
    /// </summary>
    [Tooltip("Any hit kills any enemy instantly (bosses + splitters included).")]
    public bool oneShotKills = false;

    // ═══════════════════════════════════════════

    [Header("═══ DEBUG · WAVES / BOSS ═══")]
    [Tooltip("Dev-only wave + boss spawn-test controls. The whole block is reset to its off state in " +
             "non-development player builds. Editable live in the Inspector for Editor testing.")]
    public WaveTestConfig waveTest;

    /// <summary>
    /// Marked Serializable so Unity stores its fields inside the parent asset and shows them as a
    /// foldout in the Inspector. OnEnable swaps in a new object on each load, so code should not
    /// hold an old WaveTestConfig reference across loads; reading Instance.waveTest again gets the
    /// current one.
    /// </summary>
    [Serializable]
    public class WaveTestConfig
    {
        /// <summary>
        /// In the off state every member here is false or 0, except sporekinTestWaveOneCount, which
        /// defaults to 30.
        /// </summary>
        [Tooltip("Wave 1 spawns 1 boss + 1 reaver + 1 splitter king (all from East). Also boosts tree HP to 1000 and equips maxed Lightning in slot 1.")]
        public bool bossTestOnStart = false;
        /// <summary>
        /// The data allows both boss flags to be true at once. This class does no validation, so
        /// the precedence the tooltip describes has to be handled wherever the flags are read.
        /// </summary>
        [Tooltip("Wave 1 spawns 1 SporeKing solo (no other enemies). Mutually exclusive with bossTestOnStart - this flag wins when both are set.")]
        public bool sporeKingTestOnStart = false;
        [Tooltip("Force 1 splitter on wave 1 (splitters normally start at wave 26).")]
        public bool splitterTestOnWave1 = false;
        /// <summary>
        /// 0 is the disabled value, so the lowest real override is 1, which behaves like no
        /// override. Nothing here clamps negative values.
        /// </summary>
        [Tooltip("Start run at this wave instead of 1. 0 = disabled.")]
        public int startAtWave = 0;
        /// <summary>
        /// Uses the same 0-means-off rule as startAtWave. There is no upper bound in this class, so
        /// any int the Inspector accepts is stored as is.
        /// </summary>
        [Tooltip("Start the player at this run level instead of 1 (debug only). " +
                 "Skips the early-game grind for testing equipment / cosmetic / bag-tier behavior at higher levels. 0 = disabled.")]
        public int startAtLevel = 0;
        [Tooltip("Enable the Sporekin enemy test spawn path.")]
        public bool sporekinTestMode = false;
        /// <summary>
        /// Only means something when sporekinTestMode is also on. The data lets it be set alone,
        /// and nothing here ties the two flags together.
        /// </summary>
        [Tooltip("Spawn ONLY Sporekin every wave (full Sporekin testbed). Skips hunters / attackers / " +
                 "splitters / boss. Requires sporekinTestMode. Wave 1 still uses sporekinTestWaveOneCount; " +
                 "later waves use the normal scaled wave count.")]
        public bool sporekinTestAllSpawns = false;
        /// <summary>
        /// Ignored unless sporekinTestMode is on. OnEnable puts it back to 30, not 0, because it
        /// resets by building a new WaveTestConfig.
        /// </summary>
        [Tooltip("When Sporekin test mode is enabled, wave 1 spawns this many Sporekin.")]
        public int sporekinTestWaveOneCount = 30;
    }

    // ═══════════════════════════════════════════

    [Header("═══ DEBUG · LOADOUT ═══")]
    [Tooltip("Override the starting weapon slots on run start.")]
    public bool testLoadoutEnabled = false;
    /// <summary>
    /// Each slot field is read together with testLoadoutEnabled. Leaving a slot at None skips that
    /// slot's override, as the tooltips describe.
    /// </summary>
    [Tooltip("Slot 0 weapon (replaces Punch). None = skip.")]
    public AttackType testSlot0Weapon = AttackType.None;
    [Tooltip("Slot 1 mana attack. None = skip.")]
    public AttackType testSlot1Attack = AttackType.None;
    [Tooltip("Slot 2 mana attack. None = skip.")]
    public AttackType testSlot2Attack = AttackType.None;
    /// <summary>
    /// A plain int with no Range attribute, so the Inspector accepts values outside 1 to 10. The
    /// tooltip's maximum of 10 equals maxAttackLevel's default.
    /// </summary>
    [Tooltip("Starting level for the test attacks (1–10). Max = 10.")]
    public int testAttackLevel = 1;

    // ═══════════════════════════════════════════
    [Header("═══ DEBUG · INVENTORY ═══")]
    [Tooltip("Force 4 consumable bag slots pre-filled with 4 potions each.")]
    public bool bagSlotTestMode = false;

    // ═══════════════════════════════════════════
    [Header("═══ DEBUG · HUD ═══")]
    [Tooltip("Show the FPS counter in the bottom-left corner of the HUD.")]
    public bool showFPSCounter = false;

    // ═══════════════════════════════════════════
    [Header("═══ DEBUG · RESULTS ═══")]
    [Tooltip("On game start, skip straight to RunResultsUI with inflated fake values. " +
             "Used to iterate results-screen visuals without playing a run.")]
    public bool debugShowResultsOnBoot = false;

    // ═══════════════════════════════════════════
    [Header("Stat XP Curve")]

    [Tooltip("XP formula: multiplier * level^power. Default: 16 * level^1.5")]
    public float statXPMultiplier = 16f;

    /// <summary>
    /// Exponent paired with statXPMultiplier. Worked through the tooltip's formula at the defaults:
    /// level 4 needs 16 × 4^1.5 = 16 × 8 = 128 XP, and level 9 needs 16 × 27 = 432.
    /// </summary>
    public float statXPPower = 1.5f;

    /// <summary>
    /// The default of 125 equals perStatBaseCap and regenMidVIT, so at the defaults the per-stat
    /// level cap, the permanent allocation cap and the middle regen point are the same number, but
    /// they are three separate fields.
    /// </summary>
    public int maxStatLevel = 125;

    /// <summary>
    /// maxStatPoints − perStatBaseCap is the headroom that only perks can fill. That is 150 − 125 =
    /// 25 at the defaults, and the ten default entries of perkStackPointCurve add up to exactly 25
    /// (1+1+1+1+1+2+3+4+5+6).
    /// </summary>
    [Tooltip("Per-stat PERMANENT allocation cap (spent stat points). Server enforces 125 and flags above as tamper. Must stay aligned with STAT_BASE_CAP in Edge Functions.")]
    public int perStatBaseCap = 125;

    /// <summary>
    /// Keep this at or above perStatBaseCap so the perk headroom stays zero or positive. Nothing in
    /// this class enforces that order, and changing either field changes what perkStackPointCurve
    /// has to sum to.
    /// </summary>
    [Tooltip("TOTAL stat ceiling (_permanentX + _runX + PerkX). Perks can push TotalX to this value in-run. Ephemeral - never persisted to server.")]
    public int maxStatPoints = 150;

    // ═══════════════════════════════════════════
    [Header("Derived Stats - Damage")]

    [Tooltip("Base damage = baseDamageFlat + TotalSTR * baseDamagePerSTR")]
    public float baseDamageFlat = 10f;

    /// <summary>
    /// Worked through the tooltip's formula at the defaults: 30 total STR gives 10 + 30 × 2 = 70
    /// base damage, and 0 STR leaves the flat 10.
    /// </summary>
    public float baseDamagePerSTR = 2f;

    // ═══════════════════════════════════════════
    [Header("Derived Stats - Health")]

    [Tooltip("Max HP = baseHealthFlat + TotalVIT * healthPerVIT")]
    public float baseHealthFlat = 100f;

    /// <summary>
    /// At the defaults, 50 total VIT gives 100 + 50 × 10 = 600 max HP, and 125 VIT gives 1350.
    /// </summary>
    public float healthPerVIT = 10f;

    // ═══════════════════════════════════════════
    [Header("Derived Stats - Speed (Tiered)")]

    [Tooltip("SPD threshold to unlock Jog tier")]
    public int jogSPDThreshold = 20;

    /// <summary>
    /// The two thresholds split SPD into three bands. At the defaults walk covers 0–19, jog 20–49
    /// and run 50 up to maxStatPoints (150). Keep jogSPDThreshold below runSPDThreshold; nothing
    /// here checks the order.
    /// </summary>
    [Tooltip("SPD threshold to unlock Run tier")]
    public int runSPDThreshold = 50;

    /// <summary>
    /// The default ranges rise from band to band and leave small steps between them: walk tops out
    /// at 3.5 and jog starts at 4; jog tops out at 6 and run starts at 6.5. Crossing a threshold
    /// therefore jumps the speed rather than continuing smoothly.
    /// </summary>
    [Tooltip("Walk speed range (SPD 0 → jogThreshold-1)")]
    public float walkSpeedMin = 2f;

    public float walkSpeedMax = 3.5f;

    [Tooltip("Jog speed range (SPD jogThreshold → runThreshold-1)")]
    public float jogSpeedMin = 4f;

    public float jogSpeedMax = 6f;

    [Tooltip("Run speed range (SPD runThreshold → maxStatPoints)")]
    public float runSpeedMin = 6.5f;

    public float runSpeedMax = 10f;

    // ═══════════════════════════════════════════
    [Header("Derived Stats - Speed (level + SPD bonus)")]

    [Tooltip("Floor walk speed (world units per second) before the level bonus and SPD bonus are added. Raise = baseline movement quicker for everyone; lower = slower. Read by PlayerStats line 322.")]
    public float baseSpeed = 2f;

    /// <summary>
    /// Worked through the tooltip's formula: level 25 gives 2 × sqrt(24/49) ≈ 2 × 0.70 = 1.40 extra
    /// speed, and level 50 gives the full 2. The 49 in that formula is speedBonusCapLevel − 1 at
    /// its default of 50, so the two fields should be changed together.
    /// </summary>
    [Tooltip("Level-based speed bonus: maxLevelSpeedBonus * sqrt((level-1)/49). Caps at level 50.")]
    public float maxLevelSpeedBonus = 2f;

    [Tooltip("Run level at which the level-based speed bonus reaches its full value. Above this level the bonus stays flat. Raise = the level bonus ramps up more slowly; lower = it tops out earlier. Read by PlayerStats lines 328-330.")]
    public int speedBonusCapLevel = 50;

    [Tooltip("SPD stat speed bonus added on top of the tiered walk/jog/run speeds. PlayerStats reads this every frame.")]
    public float spdSpeedMultiplier = 5f;

    // ═══════════════════════════════════════════
    [Header("Derived Stats - Combat")]

    [Tooltip("Attack speed multiplier: 1 + (DEX+INT) * attackSpeedPerPoint")]
    public float attackSpeedPerPoint = 0.02f;

    /// <summary>
    /// At the defaults, 50 INT gives 1 + 50 × 0.04 = 3.0, three times mana damage, and 150 INT
    /// (maxStatPoints) gives 1 + 6 = 7.0.
    /// </summary>
    [Tooltip("Mana damage multiplier: 1 + INT * manaDamagePerINT")]
    public float manaDamagePerINT = 0.04f;

    /// <summary>
    /// A flat amount per point rather than a fraction: 40 total DEF gives 40 × 1.5 = 60 points of
    /// reduction at the default.
    /// </summary>
    [Tooltip("Damage reduction: TotalDEF * defReductionPerPoint")]
    public float defReductionPerPoint = 1.5f;

    /// <summary>
    /// The square root front-loads the gain. At the defaults, 38 EVA gives 70 × sqrt(38/150) ≈ 70 ×
    /// 0.50 ≈ 35%, half the cap, and only EVA equal to maxStatPoints reaches the full 70%.
    /// </summary>
    [Tooltip("Evasion: maxEvasionPercent * sqrt(TotalEVA / maxStatPoints)")]
    public float maxEvasionPercent = 70f;

    // ═══════════════════════════════════════════
    [Header("Derived Stats - Regen")]

    [Tooltip("HP regen unlocks at this VIT level")]
    public int regenUnlockVIT = 75;

    /// <summary>
    /// The middle point of the regen curve, between regenUnlockVIT (75) and maxStatPoints (150) at
    /// the defaults. Keep the three in rising order; nothing here checks it.
    /// </summary>
    public int regenMidVIT = 125;

    [Tooltip("Regen rate at midVIT as % of max HP per second")]
    public float regenMidPercent = 0.0667f;

    [Tooltip("Regen rate at max VIT as % of max HP per second")]
    public float regenMaxPercent = 0.25f;

    // ═══════════════════════════════════════════
    [Header("Run Level Bonuses")]

    [Tooltip("+1 to all stats every N levels")]
    public int runStatBonusInterval = 10;

    // ═══════════════════════════════════════════
    [Header("Stat XP - Per Action")]

    [Tooltip("STR XP per melee hit on enemy")]
    public float strXPPerHit = 5.6f;

    /// <summary>
    /// Both VIT and DEF give XP on damage taken (3 and 4.2 at the defaults), so one hit trains both
    /// stats.
    /// </summary>
    [Tooltip("VIT XP when player takes damage")]
    public float vitXPPerDamageTaken = 3f;

    [Tooltip("VIT XP per heal tick (batched heal number display)")]
    public float vitXPPerHealTick = 4.5f;

    [Tooltip("VIT XP per second of HP regen (accumulated, awarded per tick)")]
    public float vitXPPerRegenTick = 0.8f;

    [Tooltip("SPD XP per second of actual position change")]
    public float spdXPPerSecond = 4.7f;

    [Tooltip("Normalized DEX XP per second of weapon cooldown (ranged weapons only)")]
    public float dexXPPerSecond = 8.8f;

    [Tooltip("DEF XP when player takes damage")]
    public float defXPPerDamageTaken = 4.2f;

    [Tooltip("DEF XP when shield blocks an attack")]
    public float defXPPerShieldBlock = 8.5f;

    /// <summary>
    /// Much larger than the passive and active dodge values further down (14 and 28 at the
    /// defaults), so one boss slam dodge is worth about six passive dodges or three active ones.
    /// </summary>
    [Tooltip("EVA XP for dodging boss slam")]
    public float evaXPPerBossDodge = 85f;

    // ═══════════════════════════════════════════
    [Header("Enemy - Health")]

    [Tooltip("HP = hpBase + wave * hpPerWave + wave^hpScalingPower")]
    public float enemyHPBase = 35f;

    /// <summary>
    /// Linear part of the enemy HP curve; ComputeEnemyHP shows traced values.
    /// </summary>
    public float enemyHPPerWave = 8f;

    /// <summary>
    /// Exponent of the extra power term in ComputeEnemyHP. Because it is above 1, the term grows
    /// faster than the wave: at wave 100 it adds 100^1.3 ≈ 398 next to the linear 800, and at wave
    /// 1000 it adds about 7943 next to 8000.
    /// </summary>
    public float enemyHPScalingPower = 1.3f;

    // ═══════════════════════════════════════════
    [Header("Enemy - Speed")]

    [Tooltip("Speed = speedBase + sqrt(wave) * speedScaling")]
    public float enemySpeedBase = 1f;

    /// <summary>
    /// Multiplies sqrt(wave) in ComputeEnemySpeed, so each wave adds less speed than the one
    /// before; that method shows traced values.
    /// </summary>
    public float enemySpeedScaling = 0.35f;

    // ═══════════════════════════════════════════
    [Header("Enemy - Damage")]

    [Tooltip("Damage = dmgBase + wave * dmgPerWave")]
    public float enemyDmgBase = 8f;

    /// <summary>
    /// The per-wave slope of ComputeEnemyDamage, with no cap.
    /// </summary>
    public float enemyDmgPerWave = 2f;

    // ═══════════════════════════════════════════
    [Header("Enemy - XP")]

    [Tooltip("XP = xpBase + wave * xpPerWave")]
    public int enemyXPBase = 10;

    /// <summary>
    /// An int, so ComputeEnemyXP works only in whole numbers and never rounds.
    /// </summary>
    public int enemyXPPerWave = 3;

    // ═══════════════════════════════════════════
    [Header("Enemy - Cores")]

    [Tooltip("Minimum Monster Core drop count from a non-boss enemy kill (inclusive). The actual drop is a uniform roll between coreDropMin and coreDropMax. Raise = floor goes up; lower = floor goes down. Read by BaseEnemyAI line 1590; also used as one half of the per-enemy average at WaveManager lines 1215 and 2242.")]
    [FormerlySerializedAs("goldDropMin")]
    public int coreDropMin = 3;

    /// <summary>
    /// FormerlySerializedAs lets values saved under the older field name load into this field, so
    /// tuned values survive the rename; another rename needs another such attribute or the saved
    /// value falls back to the default. Keep coreDropMax at or above coreDropMin: the default
    /// uniform roll of 3 to 8 averages 5.5.
    /// </summary>
    [Tooltip("Maximum Monster Core drop count from a non-boss enemy kill (inclusive). Pairs with coreDropMin. Raise = ceiling goes up; lower = ceiling goes down. Read by BaseEnemyAI line 1590 and WaveManager lines 1215 and 2242.")]
    [FormerlySerializedAs("goldDropMax")]
    public int coreDropMax = 8;

    // ═══════════════════════════════════════════
    [Header("MC Economy - local fallbacks (server is the live source)")]

    [Tooltip("Per-player daily MC cap fallback used when MetaProgression has no cached server value yet.")]
    public long mcDailyCapFallback = 250_000L;

    /// <summary>
    /// Both fallbacks are long. At the defaults this is exactly 7 × 250,000, but nothing derives
    /// one from the other, so a change to the daily fallback needs a matching change here.
    /// </summary>
    [Tooltip("Vault cap fallback (daily cap × vault days). Used same way as mcDailyCapFallback.")]
    public long mcVaultCapFallback = 1_750_000L;

    // ═══════════════════════════════════════════
    [Header("Training Chest")]
    [Tooltip("Base XP cost at level 1.")]
    public float trainingChestXPBase = 100f;
    /// <summary>
    /// At the defaults level 1 costs 100, level 5 costs 100 × 1.2^4 ≈ 207, and level 10 about 516.
    /// </summary>
    [Tooltip("XP cost growth rate per level (xp = base * growth^(level-1)).")]
    public float trainingChestXPGrowth = 1.2f;

    // ═══════════════════════════════════════════
    [Header("Boss Multipliers")]

    [Tooltip("Multiplier on boss maxHealth vs a normal enemy of the same wave. 10 = bosses have 10x the HP. Raise = bosses tank longer; lower = bosses die faster. Read by BaseEnemyAI line 603 and WaveManager line 2251.")]
    public float bossHPMultiplier = 10f;

    /// <summary>
    /// At the defaults, a wave-25 boss with ComputeEnemySpeed as its base moves at (1 + 5 × 0.35) ×
    /// 0.7 = 2.75 × 0.7 ≈ 1.93.
    /// </summary>
    [Tooltip("Multiplier on boss moveSpeed vs a normal enemy. 0.7 = bosses are 30% slower than regular enemies (so the player has time to read telegraphs). Raise = quicker bosses; lower = sluggish bosses. Read by BaseEnemyAI line 605.")]
    public float bossSpeedMultiplier = 0.7f;

    /// <summary>
    /// At the defaults, a wave-10 boss with ComputeEnemyDamage as its base hits for (8 + 20) × 1.5
    /// = 42.
    /// </summary>
    [Tooltip("Multiplier on boss attackDamage on top of the wave damage curve. 1.5 = bosses hit 50% harder than normal enemies. Raise = punishing bosses; lower = easier. Read by BaseEnemyAI line 607.")]
    public float bossDamageMultiplier = 1.5f;

    /// <summary>
    /// An int, unlike the other three boss multipliers, so it only scales in whole steps. At the
    /// defaults a wave-10 boss is worth (10 + 10 × 3) × 10 = 400 XP.
    /// </summary>
    [Tooltip("Multiplier on the XP drop a boss yields vs a normal enemy of the same wave. 10 = a boss kill is worth 10x a regular kill. Raise = bigger XP swing on boss waves; lower = smaller. Read by BaseEnemyAI line 606 and WaveManager line 2252.")]
    public int bossXPMultiplier = 10;

    // ═══════════════════════════════════════════
    [Header("Enemy - Touch Damage")]

    [Tooltip("Seconds an enemy must wait between touch-damage hits on the tree. Raise = tree takes hits less often (easier); lower = tree bleeds faster (harder). Read by BaseEnemyAI line 395.")]
    public float treeTouchCooldown = 4f;

    // ═══════════════════════════════════════════
    [Header("Enemy - Stun")]

    [Tooltip("Hard cap on stun duration applied to a single enemy, regardless of source. Raise = longer maximum stuns possible; lower = stuns clamp shorter. Read by BaseEnemyAI line 394.")]
    public float maxStunDuration = 5f;

    [Tooltip("Seconds of invulnerability a regular enemy gets after coming out of stun (prevents instant re-stun). Raise = bigger gap between stuns; lower = re-stun lands sooner. Read by BaseEnemyAI line 396.")]
    public float stunIframeDuration = 0.5f;

    /// <summary>
    /// At the defaults bosses get twice the regular post-stun window (1 s against 0.5 s). Both stay
    /// well below maxStunDuration's 5 s.
    /// </summary>
    [Tooltip("Seconds of invulnerability a boss gets after coming out of stun (longer than the normal version because boss stuns are harder to land). Raise = bigger gap between boss stuns; lower = quicker re-stun. Read by BaseEnemyAI line 601.")]
    public float bossStunIframeDuration = 1f;

    // ═══════════════════════════════════════════
    [Header("Wave Timing")]

    [Tooltip("Seconds of rest between waves (player can cut it short with the HUD button). Raise = more breathing room between waves; lower = waves chain faster. Read by WaveManager wave loop.")]
    public float timeBetweenWaves = 8f;

    /// <summary>
    /// Following the tooltip, the default interval loses 0.015 s per wave from 1.4 s and hits the
    /// 0.3 s floor after about 74 reductions, around wave 75. After that only minSpawnInterval sets
    /// the cadence.
    /// </summary>
    [Tooltip("Initial seconds between enemy spawns at wave 1. Drops by spawnIntervalReductionPerWave each wave but never goes below minSpawnInterval. Raise = slower spawn cadence at the start; lower = denser. Read by WaveManager line 350.")]
    public float baseSpawnInterval = 1.4f;

    [Tooltip("Spawn interval reduction per wave")]
    public float spawnIntervalReductionPerWave = 0.015f;

    /// <summary>
    /// Keep this below baseSpawnInterval; if it were higher, the floor would apply from wave 1 and
    /// the per-wave reduction would never show.
    /// </summary>
    [Tooltip("Hard floor for the spawn interval. baseSpawnInterval shrinks each wave but never drops below this. Raise = late-wave spawn cadence stays calmer; lower = late waves spawn in a flood. Read by WaveManager line 350.")]
    public float minSpawnInterval = 0.3f;

    [Tooltip("Safe-path gap before the next wave - HUD button lets the player skip it early")]
    public float waveAdvanceTimeout = 30f;

    [Tooltip("DEPRECATED: old eject pushed enemies mid-distance from portal toward tree " +
             "after a single burst. Kept for backward compat but unused by WaveSpawnPortal.DestabilizingDeath, " +
             "which spawns each ejected enemy directly at halfway-between-portal-and-grass-edge.")]
    public float portalEjectDistanceFraction = 0.5f;

    /// <summary>
    /// Independent of arenaHalfSize (49 at the defaults), so moving the arena edge does not move
    /// the ring used for ejected enemies.
    /// </summary>
    [Tooltip("Radius of the grass ring around the tree. Used to place ejected enemies at the halfway point between a dying portal and this ring.")]
    public float grassRingRadius = 17f;

    /// <summary>
    /// At the defaults a dying portal with 10 queued enemies takes about 10 × 0.35 = 3.5 s to
    /// empty, well past portalShakeMinDuration's 1.2 s floor.
    /// </summary>
    [Tooltip("Seconds between sequential ejections when a portal is destroyed mid-spawn. Smaller = more rapid-fire.")]
    public float portalEjectCadenceSeconds = 0.35f;

    [Tooltip("Minimum seconds the destabilize shake plays after a portal hits 0 HP, independent of " +
             "queued-enemy count. Ensures a visible 'losing containment' beat even when the queue is empty.")]
    public float portalShakeMinDuration = 1.2f;

    /// <summary>
    /// More than twice knockbackDuration's 0.3 s default, which is the contrast the tooltip relies
    /// on.
    /// </summary>
    [Tooltip("Knockback duration applied to enemies ejected by a dying portal. Longer than the global " +
             "knockbackDuration so the smash-launch reads as an arc instead of a teleport.")]
    public float portalEjectKnockbackDuration = 0.7f;

    [Tooltip("Multiplier on the eject smash distance. 1.0 = enemies land halfway between the portal and " +
             "the grass ring (legacy default). >1 = launches them farther toward the tree. Speed scales " +
             "with distance over the same duration so the arc reads cleaner.")]
    public float portalEjectDistanceMultiplier = 1.7f;

    // ═══════════════════════════════════════════
    [Header("Network / Offline")]

    [Tooltip("Grace period after hub load before the background submit-retry loop starts polling")]
    public float offlineSubmitInitialGraceSeconds = 12f;

    /// <summary>
    /// Taken with the grace period at the defaults, the first background retry can come about 12 s
    /// after hub load, then one every 30 s while a submit stays pending.
    /// </summary>
    [Tooltip("Interval between background retries of a pending run submit when wallet is authenticated but prior submit failed")]
    public float offlineSubmitRetryIntervalSeconds = 30f;

    // ───────── Wave count formula ─────────
    // Each enemy type has its own DebutWave + Ramp.
    // Wave composition = sum of all active enemies for currentWave.
    // Global waveCountMin/Max remain as safety floor/cap on total count;
    // essence + small ramp formula REMOVED. New types added by appending to enemyDebuts list.

    [Header("Wave Counts (legacy floor/cap; per-enemy ramps live in enemyDebuts)")]
    [Tooltip("Floor on total slot count after debut composition. Defensive against a debut roster that " +
             "would produce zero (e.g. all enemies have debutWave > current).")]
    public int waveCountMin = 5;

    /// <summary>
    /// waveCountMin must stay at or below this. The four default enemyDebuts caps add up to 60 + 30
    /// + 8 + 40 = 138, above this default of 100.
    /// </summary>
    [Tooltip("Hard cap on total slot count regardless of debut ramps. Late-game safety so a wide roster " +
             "+ fast ramp doesn't pin the spawner.")]
    public int waveCountMax = 100;

    // ───────── Boss wave gating ─────────

    [Header("Boss Waves")]
    [Tooltip("Boss wave interval. Boss waves are also gated by IsRushWave() - if a wave is BOTH boss-aligned " +
             "and rush-aligned, the rush wins.")]
    public int bossWaveInterval = 5;

    // ───────── Rush wave gating ─────────
    // Rushes are 8-portal "horde pulses" that start MID-GAME (41 default) and ramp cadence with level.
    // Designer matrix balance — see refs/Wave_Portal_Position_Design_2026-05-02.md.

    [Header("Rush Waves")]
    [Tooltip("First wave a Rush can occur on. No rush waves before this number, regardless of cadence. " +
             "See REFs/Wave_Portal_Position_Design_2026-05-02.md.")]
    public int rushStartWave = 41;

    /// <summary>
    /// With the defaults, rush waves fall on 41, 52, 63, 74, 85 and onward. 85 is the first of
    /// these that is also a multiple of bossWaveInterval (5), so it is the first default wave where
    /// the boss-versus-rush precedence comes into play.
    /// </summary>
    [Tooltip("Once rushes have started (>= rushStartWave), this is the cadence between them. " +
             "Rushes hit at rushStartWave, rushStartWave + rushWaveInterval, rushStartWave + 2*rushWaveInterval, etc.")]
    public int rushWaveInterval = 11;

    /// <summary>
    /// An int, so fractional multipliers cannot be set; the tooltip's two examples, 1 and 8, are
    /// its ends.
    /// </summary>
    [Tooltip("Rush wave per-portal multiplier. 1 = same total enemy count as a normal wave but spawned " +
             "in parallel from all 8 portals (timing pressure only). 8 = each portal fires the full " +
             "roster (8x total, very brutal).")]
    public int rushPortalMultiplier = 1;

    // ───────── Portal positioning ─────────
    // See family REF (refs/Wave_Portal_Position_Design_2026-05-02.md) before changing values.

    [Header("Portal Positioning (see REFs/Wave_Portal_Position_Design_2026-05-02.md)")]
    [Tooltip("Last wave where ONLY the 5 bottom portals (S, E, W, SE, SW) can fire. From the next wave " +
             "onwards, all 8 portals are eligible.")]
    public int bottomOnlyUntilWave = 30;

    /// <summary>
    /// At the defaults the phases run bottom-only up to wave 30, adjacent-only up to 50, then wider
    /// gaps in 20-wave steps. Keep bottomOnlyUntilWave at or below this; nothing here checks the
    /// order.
    /// </summary>
    [Tooltip("Last wave where active portals MUST be touching each other on the ring. From the next wave " +
             "onwards, gaps are allowed and grow over time.")]
    public int adjacencyUntilWave = 50;

    [Tooltip("Waves between each +1 increase to the maximum gap allowed between active portals on the ring " +
             "(after the adjacency window ends).")]
    public int spreadStepWaves = 20;

    [Tooltip("Waves between each +1 portal added to the active count. Capped at 8 portals total. " +
             "Default 28: wave 1=1 portal, wave 100=4 portals, wave 197+=8 portals.")]
    public int portalCountStepWaves = 28;

    // ───────── Enemy Debuts (replaces essence + tier counts) ─────────

    [Header("Wave Composition (debut roster)")]
    [Tooltip("Per-enemy debut + ramp config. Wave composition = sum of all entries with debutWave <= currentWave. " +
             "Adding a new enemy type = add a row + extend EnemySlotKind enum + extend WaveManager.SpawnSlotByKind/DeriveEnemyType.")]
    public List<WaveEnemyDebut> enemyDebuts = new List<WaveEnemyDebut>
    {
        // Hunters are the rung-1 fodder. Heavier mix. Boss companion: ManaBlight.
        new WaveEnemyDebut
        {
            // This initializer fills only a new asset or one with no saved list. Once the list is
            // serialized, editing these rows in code changes nothing for the existing asset. The
            // default rows are in rising debutWave order (1, 2, 15, 26) and each sets every
            // member; three name ManaBlight and Sporekin names SporeKing.
            kind = EnemySlotKind.Hunter,
            debutWave = 1, debutCount = 10, rampPerWave = 2, countCap = 60,
            bossKind = WaveManager.BossKind.ManaBlight,
        },
        // Attackers both PUNCH the tree AND chase + touch-DPS the player (BaseEnemyAI line 211 +
        // WaveManager.ComputeGatingBonuses _hasAttackers gate). Solid wave-2 debut, thicker counts so the
        // hybrid threat is felt immediately (was 1+1/5 — a single early attacker was easy to miss).
        // Boss companion: ManaBlight.
        new WaveEnemyDebut
        {
            kind = EnemySlotKind.Attacker,
            debutWave = 2, debutCount = 5, rampPerWave = 1, countCap = 30,
            bossKind = WaveManager.BossKind.ManaBlight,
        },
        // Splitters: NOT a normal enemy. Only spawn within splitterKingWaveWindow (rung 2.5, wave 15-25)
        // OR on a boss wave if there's budget left after ManaBlight.
        new WaveEnemyDebut
        {
            kind = EnemySlotKind.Splitter,
            debutWave = 15, debutCount = 1, rampPerWave = 1, countCap = 8,
            bossKind = WaveManager.BossKind.ManaBlight,
        },
        // Sporekin: tanky tree-puncher. Debut wave 26: 10 base -> cap 40 (2/wave ramp).
        // BossKind = SporeKing -> last Sporekin slot of a boss wave becomes the SporeKing boss
        // (per family REF 'Sp SP - Sporekin + SporeKing Boss').
        new WaveEnemyDebut
        {
            kind = EnemySlotKind.Sporekin,
            debutWave = 26, debutCount = 10, rampPerWave = 2, countCap = 40,
            bossKind = WaveManager.BossKind.SporeKing,
        },
    };

    // ═══════════════════════════════════════════
    [Header("Universal Knockback")]

    [Tooltip("Base knockback speed for weight 1. Weight 2/3 multiply this.")]
    public float baseKnockbackSpeed = 9.5f;

    [Tooltip("STR contribution to knockback per total STR point")]
    public float knockbackSTRScale = 0.01f;

    /// <summary>
    /// Linear per stack: at the default, maxPerkStacks (10) stacks add 10 × 0.15 = +150%.
    /// </summary>
    [Tooltip("Knockback bonus per Gravity Stone perk stack (0.15 = +15% per stack)")]
    public float knockbackPerkPerStack = 0.15f;

    [Tooltip("Universal push duration in seconds")]
    public float knockbackDuration = 0.3f;

    /// <summary>
    /// Longer than knockbackDuration at the defaults (0.4 s against 0.3 s), so if both start
    /// together the stun outlasts the push by 0.1 s.
    /// </summary>
    [Tooltip("Universal stun duration during knockback")]
    public float knockbackStunDuration = 0.4f;

    // ═══════════════════════════════════════════
    [Header("Shield Block")]

    [Tooltip("Shield block arc in degrees (frontal cone)")]
    public float shieldBlockArc = 120f;

    /// <summary>
    /// Nothing limits the range, so a value above 1 would make blocking faster than walking.
    /// </summary>
    [Tooltip("Player walk-speed multiplier while the Sword & Shield block is held. 0.85 = the player walks 15% slower while blocking. Raise = the speed penalty shrinks; lower = blocking slows you more. Read by SwordShieldAttack line 41.")]
    public float shieldWalkSpeedMult = 0.85f;

    // ═══════════════════════════════════════════
    [Header("Boss Slam")]

    [Tooltip("Currently not read in code; YAML still serializes 4.5. Left over from an older player-side slam pass (BossBehavior + SporeKingBehavior use their own bossSlam* / sporeKingSlam* fields lower in the file). Future code cleanup may drop the four slam* fields under this header.")]
    public float slamHoverDuration = 4.5f;

    [Tooltip("Currently not read in code (see slamHoverDuration note above). YAML still serializes 0.4.")]
    public float slamDriftSpeedPercent = 0.4f;

    [Tooltip("Currently not read in code (see slamHoverDuration note above). YAML still serializes 3.")]
    public float slamCooldown = 3f;

    [Tooltip("Currently not read in code (see slamHoverDuration note above). YAML still serializes 4.")]
    public float slamSettleDuration = 4f;

    // ═══════════════════════════════════════════
    [Header("Dodge Warning")]

    [Tooltip("Base warning range above touch range")]
    public float dodgeWarningRangeBonus = 2.5f;

    [Tooltip("Cooldown between dodge-warning indicator pulses per enemy.")]
    public float dodgeWarningCooldown = 2f;

    [Tooltip("Active dodge - slow effect duration applied to enemies after a successful dodge.")]
    public float activeDodgeSlowDuration = 1f;

    // ═══════════════════════════════════════════
    [Header("Enemy - Bite VFX")]

    [Tooltip("Cooldown between bite-VFX spawns per enemy on the player (rate limit).")]
    public float biteVFXCooldown = 0.8f;

    // ═══════════════════════════════════════════
    // Hit-Feel System - hitstop / shake / damage numbers
    [Header("HitJuice - Hitstop / Shake")]
    [Tooltip("Time scale applied during a hitstop freeze (close to 0 = harder freeze).")]
    public float hitstopTimeScale = 0.05f;

    [Tooltip("Default screen-shake intensity used by HitJuice.Shake.")]
    public float defaultShakeIntensity = 0.15f;

    [Tooltip("Default screen-shake duration used by HitJuice.Shake.")]
    public float defaultShakeDuration = 0.12f;

    [Header("Damage Numbers")]
    [Tooltip("Window during which subsequent hits to the same target stack into one floating number.")]
    public float damageNumberStackWindow = 0.6f;

    /// <summary>
    /// At the defaults, a wave-6 enemy's ComputeEnemyDamage (8 + 6 × 2 = 20) is the first to reach
    /// this threshold; waves 1 to 5 (10 to 18) stay below it.
    /// </summary>
    [Tooltip("Damage value at or above which the player-damage number bumps to the larger size.")]
    public float damageNumberCriticalThreshold = 20f;

    // ═══════════════════════════════════════════
    // Season / meta progression

    [Header("Meta Progression")]
    [Tooltip("Percentage of new levels awarded as stat points on extraction (1.0 = 100%)")]
    public float extractPointPercent = 1.0f;

    /// <summary>
    /// At the defaults a run that gains 15 levels yields 15 × 1.0 = 15 points on extraction and 15
    /// × 0.2 = 3 on death.
    /// </summary>
    [Tooltip("Percentage of new levels awarded as stat points on death (0.2 = 20%)")]
    public float deathPointPercent = 0.2f;

    /// <summary>
    /// Worked through the tooltip's ceil rule: 75 cores collected before death credit ceil(37.5) =
    /// 38.
    /// </summary>
    [Tooltip("Fraction of run-collected Cores credited on death (0.5 = 50%, kept ceil). MUST match " +
             "game_config.death_credit_percent server-side - submit-extract halves cores_awarded by the same " +
             "fraction. Drift between client display and server credit means the merge animation lands on a " +
             "different number than the wallet receives.")]
    public float deathCoreCreditPercent = 0.5f;

    // ═══════════════════════════════════════════
    [Header("Slot Unlocks")]

    [Tooltip("Attack slots the player starts with before any credited-level unlocks. Raise = more attacks equippable from level 1; lower = fewer. Read by PlayerStats lines 487-488.")]
    public int baseAttackSlots = 3;

    [Tooltip("Perk slots the player starts with before any credited-level unlocks. Raise = more perks equippable from level 1; lower = fewer. Read by PlayerStats line 490.")]
    public int basePerkSlots = 2;

    /// <summary>
    /// The attack and perk ramps share maxSlots as their ceiling, so raising either interval's
    /// output past 10 slots also needs maxSlots raised.
    /// </summary>
    [Tooltip("Attack slots: +1 every N credited levels")]
    public int attackSlotInterval = 10;

    /// <summary>
    /// Perk slots step up first at credited level 15 and then every perkSlotInterval levels: 15,
    /// 25, 35 and onward at the defaults.
    /// </summary>
    [Tooltip("First perk slot unlock at this credited level")]
    public int firstPerkSlotLevel = 15;

    [Tooltip("Perk slots: +1 every N credited levels after first")]
    public int perkSlotInterval = 10;

    [Tooltip("Hard cap for both attack-slot and perk-slot counts. The slot-interval ramps clamp to this. Raise = late-game players can equip more; lower = tighter cap. Read by PlayerStats lines 488 and 493.")]
    public int maxSlots = 10;

    /// <summary>
    /// The default of 10 matches the length of both perkStackPointCurve and
    /// perkStackMultiplierCurve, which are indexed by stack − 1. Raising it past 10 means extending
    /// both arrays, and the point curve must then still add up to maxStatPoints − perStatBaseCap.
    /// </summary>
    [Tooltip("Maximum stack count any single perk can reach. At this stack the perk is MAX and cannot be acquired again.")]
    public int maxPerkStacks = 10;

    // ═══════════════════════════════════════════
    [Header("Wave Cadence")]

    [Tooltip("Wave interval that triggers a permanent checkpoint save. Every Nth wave with a boss kill = checkpoint.")]
    public int checkpointWaveInterval = 10;

    /// <summary>
    /// Shares its default of 10 with runStatBonusInterval and checkpointWaveInterval, but the three
    /// are independent fields.
    /// </summary>
    [Tooltip("Run-level interval that doubles stat point award. Every Nth level grants 2 points instead of 1.")]
    public int levelPointDoubleInterval = 10;

    // ═══════════════════════════════════════════
    [Header("Consumable Slot Unlocks")]

    [Tooltip("Credited-level thresholds at which consumable slot count steps up. " +
             "Below first threshold = 1 slot. Each crossed threshold adds +1 slot. " +
             "Default {20,40,60} means: 1→2 at level 20, 2→3 at 40, 3→4 at 60.")]
    public int[] consumableSlotsCurveLevels = new int[] { 20, 40, 60 };

    /// <summary>
    /// Both arrays must stay in rising order for the count of crossed thresholds to mean anything.
    /// At the defaults, a player at credited level 45 has crossed 20 and 40 in the slot curve,
    /// giving 3 slots, and only 40 in the stack curve, giving 2 stacks.
    /// </summary>
    [Tooltip("Credited-level thresholds at which consumable max-stack steps up. " +
             "Below first = 1 stack. Default {40,60,80} means: 1→2 at level 40, 2→3 at 60, 3→4 at 80.")]
    public int[] consumableStackCurveLevels = new int[] { 40, 60, 80 };

    // ═══════════════════════════════════════════
    [Header("Perk Stack Curves")]

    [Tooltip("Stat points awarded per perk stack. " +
             "Index 0 = points at stack 1, index 9 = points at stack 10. " +
             "Sum MUST equal maxStatPoints - perStatBaseCap (150-125=25). " +
             "Default {1,1,1,1,1,2,3,4,5,6} = 25 total.")]
    public int[] perkStackPointCurve = new int[] { 1, 1, 1, 1, 1, 2, 3, 4, 5, 6 };

    /// <summary>
    /// Ten rising entries, 1.06 up to 2.15, indexed by stack − 1, so the stack count used as an
    /// index must stay between 1 and the array length.
    /// </summary>
    [Tooltip("Multiplier per perk stack (stat-point-bonus perks). " +
             "Index 0 = mult at stack 1, index 9 = mult at stack 10.")]
    public float[] perkStackMultiplierCurve = new float[]
    {
        1.06f, 1.12f, 1.2f, 1.35f, 1.5f,
        1.6f, 1.7f, 1.85f, 2.0f, 2.15f,
    };

    // ═══════════════════════════════════════════
    [Header("Run Level XP Curve")]

    [Tooltip("Run XP formula: baseXPRequired * scalingPower^(level-1). Default 100 * 1.2^(level-1). " +
             "DIFFERENT curve from action-XP per stat (see Stat XP Curve header above).")]
    public int runXPBaseRequired = 100;

    /// <summary>
    /// At the defaults level 1 needs 100 XP, level 5 needs 100 × 1.2^4 ≈ 207, and level 10 about
    /// 516. This is the same default curve as the training chest, but the fields are separate.
    /// </summary>
    public float runXPScalingPower = 1.2f;

    // ═══════════════════════════════════════════
    [Header("Wave Spawn Portals")]

    [Tooltip("Target total drops split between XP and cores on portal kill (each type gets half). " +
             "Used by the scatter animation and orb-consolidation math.")]
    public int portalKillMaxDropCount = 12;

    /// <summary>
    /// The three portal modifiers scale separate shares of the same wave budget. At the defaults
    /// the portal takes all of the HP share, half of the XP share, and none of the cores.
    /// </summary>
    [Tooltip("HP modifier applied to the portal's share of the WaveContributorRegistry budget. " +
             "1.0 = portal absorbs the full wave HP pool. Perks raise or lower this.")]
    public float portalHealthModifier = 1.0f;

    [Tooltip("XP modifier applied to the portal's share of the WaveContributorRegistry budget. " +
             "0.5 = half the wave XP pool drops on portal kill (the rest is forfeit unless perked). " +
             "Perks can raise this above 1.0.")]
    public float portalXPModifier = 0.5f;

    [Tooltip("Core modifier applied to the portal's share of the WaveContributorRegistry budget. " +
             "0.0 = no cores on portal kill by default (cores come from killing enemies). " +
             "A future perk unlocks portal core drops.")]
    public float portalCoreModifier = 0.0f;

    [Tooltip("Portal trigger collider radius (world units). Larger = easier to hit with melee swings and splash AoE.")]
    public float portalTriggerRadius = 2.5f;

    [Tooltip("Portal trigger collider vertical center offset. Raised to player-chest height so melee swings connect.")]
    public float portalTriggerCenterY = 1.5f;

    /// <summary>
    /// The bar floats 7 units up, far above the 1.5 trigger center, so it sits clear of the
    /// collider whose health it shows.
    /// </summary>
    [Tooltip("Vertical offset of the portal HP bar above the portal origin.")]
    public float portalBarYOffset = 7f;

    [Tooltip("Width of the portal HP bar in world units.")]
    public float portalBarWidth = 2.5f;

    [Tooltip("Height of the portal HP bar in world units.")]
    public float portalBarHeight = 0.3f;

    // ═══════════════════════════════════════════
    [Header("Skip Button")]

    [Tooltip("XP awarded for skipping as fraction of XP to next level")]
    public float skipXPPercent = 0.1f;

    // ═══════════════════════════════════════════
    [Header("Level-Up Card Rolls")]

    [Tooltip("Base chance per card (level 3+) to roll a 'level up an existing thing' card instead of a new one. " +
             "FAVOR adds up to cardDupeFavorScale on top.")]
    public float cardDupeBaseChance = 0.35f;

    [Tooltip("Maximum additional dupe chance contributed by FAVOR (full FAVOR adds this much on top of " +
             "cardDupeBaseChance). 0.35 = high FAVOR caps dupe chance at 0.70.")]
    public float cardDupeFavorScale = 0.35f;

    /// <summary>
    /// The card chances are separate per-card rolls. At the defaults a level-3+ card is a perk 40%
    /// of the time and a swap card 15% of the time.
    /// </summary>
    [Tooltip("Per-card chance (level 3+) to roll a perk instead of an attack.")]
    public float cardPerkRollChance = 0.4f;

    [Tooltip("Per-card chance (level 3+) to roll a Swap Weapon (physical-pool) card. " +
             "Max 1 swap card per offer regardless of this chance.")]
    public float cardPhysicalSwapChance = 0.15f;

    // ═══════════════════════════════════════════
    [Header("Stat Gem")]

    [Tooltip("Cooldown in seconds between stat gem uses")]
    public float statGemCooldown = 300f;

    /// <summary>
    /// Together with the activation bar, a reset takes 3 + 4 = 7 s from first press to the end of
    /// the bar at the defaults.
    /// </summary>
    [Tooltip("Seconds the player must hold the RESET button to commit. 3s chosen (vs RunResultsUI's 1.5s) " +
             "because this is a destructive action - extra friction is a feature.")]
    public float statGemResetHoldDuration = 3.0f;

    [Tooltip("Seconds the hands-off activation bar runs after hold commits. During this window the server " +
             "performs the reset - player cannot cancel.")]
    public float statGemResetActivationDuration = 4.0f;

    // ═══════════════════════════════════════════
    [Header("Shop Stock")]

    [Tooltip("Intended per-run stock count for Health Potion / Hi-Potion / Super Potion. " +
             "Currently not read — MainMenuUI.shopInventory hardcodes maxStock per item (the " +
             "catalog will move server-side and these will become server values).")]
    public int shopPotionStock = 5;

    [Tooltip("Intended per-run stock count for Mana Magnet. " +
             "Currently not read — MainMenuUI.shopInventory hardcodes maxStock.")]
    public int shopMagnetStock = 3;

    [Tooltip("Intended per-run stock count for Pure Water. " +
             "Currently not read — MainMenuUI.shopInventory hardcodes maxStock.")]
    public int shopWaterStock = 2;

    [Tooltip("Intended per-run stock count for Pickaxe. " +
             "Currently not read — MainMenuUI.shopInventory hardcodes maxStock.")]
    public int shopPickaxeStock = 3;

    // ═══════════════════════════════════════════
    [Header("Pickup Visuals - XP Orbs")]

    [Tooltip("XP orb base scale per tier (visual diameter = scale * 2)")]
    public float xpOrbScaleSmall = 0.125f;

    /// <summary>
    /// Keep the three scales rising and xpOrbMediumThreshold below xpOrbLargeThreshold; the two
    /// thresholds split orb values into the three sizes. These are separate fields from the
    /// xpOrbTier scales further down, whose defaults are close but not equal.
    /// </summary>
    public float xpOrbScaleMedium = 0.19f;

    public float xpOrbScaleLarge = 0.275f;

    [Tooltip("XP value thresholds for size tiers")]
    public int xpOrbMediumThreshold = 15;

    public int xpOrbLargeThreshold = 40;

    // ═══════════════════════════════════════════
    [Header("Pickup Movement - XP Orbs")]

    [Tooltip("Distance at which the XP orb magnets toward the player. Scaled by PerkManager.GetPickupRangeMultiplier().")]
    public float xpOrbMagnetRange = 4f;

    /// <summary>
    /// XP orbs, cores and quest samples use the same set of magnet fields. At the defaults XP orbs
    /// pull from farthest (4 against 3 and 2) and fastest (14 against 12 and 10).
    /// </summary>
    [Tooltip("Peak magnet pull speed (scaled up at close range).")]
    public float xpOrbMagnetSpeed = 14f;

    /// <summary>
    /// Keep this well under xpOrbMagnetRange; if the collect range reached the magnet range, orbs
    /// would be collected the moment they began to pull.
    /// </summary>
    [Tooltip("Distance at which the orb is considered collected (touches player).")]
    public float xpOrbCollectRange = 0.6f;

    [Tooltip("Initial upward bounce force on spawn.")]
    public float xpOrbSpawnBounceForce = 3.5f;

    [Tooltip("Y-axis spin speed (degrees / sec).")]
    public float xpOrbSpinSpeed = 200f;

    [Tooltip("Bob animation frequency (Hz).")]
    public float xpOrbBobSpeed = 3f;

    [Tooltip("Bob animation amplitude (world units).")]
    public float xpOrbBobHeight = 0.2f;

    // ═══════════════════════════════════════════
    [Header("Pickup Visuals - Cores")]

    // Core = Monster Core drops. Coin globe now visibly larger / heavier weight.
    // Earlier iteration scaled these BELOW orb values per old currency hierarchy; settled on parity ~+30% (0.175 vs 0.135) per the globe weight call.
    [FormerlySerializedAs("goldCoinRadius")]
    public float coreRadius = 0.175f;

    /// <summary>
    /// FormerlySerializedAs on these four fields maps data saved under the older coin field names,
    /// so existing assets keep their tuned values after the rename.
    /// </summary>
    [FormerlySerializedAs("goldCoinThickness")]
    public float coreThickness = 0.05f;

    /// <summary>
    /// A drop of 20 is two doublings above the base of 5 and a drop of 40 is three. That doubling
    /// count is what this per-doubling fraction applies to.
    /// </summary>
    [Tooltip("Core scale grows by this fraction per doubling of core value above baseAmount")]
    [FormerlySerializedAs("goldCoinScalePerDouble")]
    public float coreScalePerDouble = 0.15f;

    [FormerlySerializedAs("goldCoinScaleBaseAmount")]
    public int coreScaleBaseAmount = 5; // core drops ship at 5; scales for gradient bigger drops

    // ═══════════════════════════════════════════
    [Header("Pickup Movement - Cores")]

    [Tooltip("Distance at which the core coin magnets toward the player. Scaled by PerkManager.GetCorePickupRangeMultiplier().")]
    public float coreMagnetRange = 3f;

    [Tooltip("Peak magnet pull speed (scaled up at close range).")]
    public float coreMagnetSpeed = 12f;

    [Tooltip("Distance at which the core is considered collected.")]
    public float coreCollectRange = 0.5f;

    [Tooltip("Initial upward bounce force on spawn.")]
    public float coreSpawnBounceForce = 3f;

    /// <summary>
    /// At the default of 360, cores turn once per second, against 200 degrees per second for XP
    /// orbs.
    /// </summary>
    [Tooltip("Y-axis spin speed (degrees / sec).")]
    public float coreSpinSpeed = 360f;

    [Tooltip("Bob animation frequency (Hz).")]
    public float coreBobSpeed = 2f;

    [Tooltip("Bob animation amplitude (world units).")]
    public float coreBobHeight = 0.15f;

    // ═══════════════════════════════════════════
    [Header("Pickup Movement - Quest Samples")]

    [Tooltip("Enable local prototype contracts until server-backed active contracts land.")]
    public bool questSamplePrototypeEnabled = true;

    [Tooltip("Pool prewarm count for quest sample pickups.")]
    public int questSamplePoolPrewarm = 50;

    [Tooltip("Reserved overflow guard for quest samples. Normal farming should not hit this.")]
    public int questSampleMaxPerType = 99999;

    [Tooltip("Distance at which quest samples pull toward the player after landing.")]
    public float questSampleMagnetRange = 2f;

    [Tooltip("Peak quest sample magnet pull speed.")]
    public float questSampleMagnetSpeed = 10f;

    [Tooltip("Distance at which a quest sample is collected.")]
    public float questSampleCollectRange = 0.65f;

    [Tooltip("Initial upward bounce force on quest sample spawn.")]
    public float questSampleSpawnBounceForce = 3.4f;

    [Tooltip("Y-axis spin speed for quest samples.")]
    public float questSampleSpinSpeed = 220f;

    [Tooltip("Bob animation frequency for quest samples.")]
    public float questSampleBobSpeed = 2.2f;

    [Tooltip("Bob animation amplitude for quest samples.")]
    public float questSampleBobHeight = 0.16f;

    [Tooltip("Base visual scale for regular quest samples.")]
    public float questSampleBaseScale = 0.32f;

    [Tooltip("Base visual scale for boss quest samples.")]
    public float questBossSampleScale = 0.46f;

    [Tooltip("Base visual scale for dragon-scale quest samples.")]
    public float questDragonScaleVisualScale = 0.42f;

    /// <summary>
    /// RGBA with components in 0 to 1; all four default HUD colors have alpha 1, fully opaque.
    /// </summary>
    [Tooltip("HUD row and pickup outline color for slime samples.")]
    public Color questHudSlimeColor = new Color(0.55f, 1f, 0.4f, 1f);

    [Tooltip("HUD row and pickup outline color for splitter samples.")]
    public Color questHudSplitterColor = new Color(0.45f, 0.95f, 1f, 1f);

    [Tooltip("HUD row and pickup outline color for boss slime samples.")]
    public Color questHudBossColor = new Color(1f, 0.78f, 0.32f, 1f);

    [Tooltip("HUD row and pickup outline color for dragon-scale samples.")]
    public Color questHudDragonColor = new Color(1f, 0.32f, 0.18f, 1f);

    /// <summary>
    /// Worked through the tooltip's rule: two active quests needing 30 and 20 slime samples give a
    /// slime cap of 30 + 20 + 100 = 150.
    /// </summary>
    [Tooltip("Bonus stash capacity beyond active-quest pockets. " +
        "Cap per sample type = sum_of_active_quest_targets + this value. " +
        "Used by ContractSystem.GetCapForSample.")]
    public int questBonusStashCap = 100;

    // ═══════════════════════════════════════════
    // Drops - shared by XPOrb + MonsterCore via static calls
    [Header("Drops - Combine VFX (shared XP + Cores)")]
    [Tooltip("Random jitter amplitude (world units) during the vibration telegraph before a merge. Same value used by XPOrb and MonsterCore.")]
    public float dropVibrationJitterAmplitude = 0.11f;

    [Tooltip("Duration of the one-shot scale pop on the merged root after a successful combine (seconds).")]
    public float dropGrowPulseDuration = 0.25f;

    /// <summary>
    /// The pulse peaks at its midpoint, so at the defaults the merged root reaches 1.3 times its
    /// scale 0.125 s in and is back to normal at 0.25 s.
    /// </summary>
    [Tooltip("Peak scale multiplier added by the merge grow-pulse at its midpoint. 0.30 = +30%.")]
    public float dropGrowPulseScaleAmount = 0.30f;

    // ═══════════════════════════════════════════
    // Drops - Concentration + Combining unified model
    [Header("Drops - Concentration & Combining")]
    [Tooltip("Seconds an orb/coin must sit on the ground per concentration level. Higher = slower compounding.")]
    public float concentrationGrowSeconds = 4f;

    /// <summary>
    /// Worked through the tooltip's formula at the defaults: a drop that has sat 12 s reaches level
    /// 12 / 4 = 3 and is worth 1 + 3 × 0.5 = 2.5 times its base.
    /// </summary>
    [Tooltip("Pickup value multiplier added per concentration level. Final value = base * (1 + level * bonus).")]
    public float concentrationBonusPerLevel = 0.5f;

    [Tooltip("Maximum concentration level. With grow=4 and bonus=0.5, max level 5 means waiting 20s = 3.5x value.")]
    public int concentrationMaxLevel = 5;

    /// <summary>
    /// Declared as float but initialized with the int literal 0, which converts to 0f. At 0,
    /// concentration changes value only, not size.
    /// </summary>
    [Tooltip("Visual scale multiplier added across all concentration levels. Asset-disabled at 0 (concentration bonus zeroed); a future perk may re-enable.")]
    public float concentrationVisualScaleMax = 0;

    [Tooltip("Seconds an orb/coin must sit on ground before the time-based combine trigger fires.")]
    public float combineDelaySeconds = 8f;

    /// <summary>
    /// The two combine triggers are independent: a drop that has waited combineDelaySeconds or a
    /// ground count above this threshold starts combining, whichever comes first.
    /// </summary>
    [Tooltip("When more drops than this exist on the ground, combining kicks in early without waiting for the time delay.")]
    public int combineCountThreshold = 30;

    [Tooltip("Radius for the loose-cluster scan. Loose orbs within this radius of the biggest one are candidates to merge into it.")]
    public float combineRadius = 4f;

    [Tooltip("How often (seconds) the DropCombiner scans for nearby drops to merge. Lower = more responsive but more CPU.")]
    public float combineScanInterval = 1f;

    [Tooltip("DEPRECATED - chain expansion replaced by stationary attractor model. Kept for save compat, no longer read.")]
    public float combineRadiusChainStep = 3f;

    [Tooltip("DEPRECATED - chain expansion replaced by stationary attractor model. Kept for save compat, no longer read.")]
    public float combineRadiusChainMax = 10f;

    [Tooltip("Seconds the vibration telegraph plays before the suck-in phase begins. Visual warning 'you're about to merge'.")]
    public float combineVibrateDuration = 0.4f;

    /// <summary>
    /// Vibrate and suck-in run back to back, so one merge takes 0.4 + 0.3 = 0.7 s at the defaults,
    /// shorter than combineScanInterval's 1 s.
    /// </summary>
    [Tooltip("Seconds the suck-in animation plays (absorbed drops lerp toward the merge target).")]
    public float combineSuctionDuration = 0.3f;

    [Tooltip("How many merges before a drop becomes STATIONARY. Once stationary it stops moving and only absorbs new loose drops that come near it. Dana's spec: 2 merges then lock.")]
    public int combineMergesBeforeStationary = 2;

    /// <summary>
    /// At the defaults this is larger than combineRadius (5 against 4), so a stationary drop
    /// reaches loose drops that the loose-cluster scan would not group.
    /// </summary>
    [Tooltip("Radius at which stationary drops attract loose drops. Each loose drop goes to its NEAREST stationary in range (stationary drops fight for loose drops).")]
    public float combineStationaryAttractRadius = 5f;

    /// <summary>
    /// Both this and concentrationMaxLevel default to 5, but nothing links them; change them
    /// together unless the two caps are meant to differ.
    /// </summary>
    [Tooltip("Maximum growth level for the concentration value multiplier. After this many merges the multiplier caps - extra merges still add raw value but no further bonus. Matches concentrationMaxLevel by default (5).")]
    public int combineMaxGrowths = 5;

    // ═══════════════════════════════════════════
    // Drops - Perk-driven value multipliers
    [Header("Drops - Perk Value Multipliers")]
    [Tooltip("GoldenManaPouch: linear core drop value boost per stack. Default 0.10 = +10%/stack, 2x at stack 10. Linear keeps it deterministic for anti-cheat.")]
    public float pouchValueBoostPerStack = 0.10f;

    /// <summary>
    /// Both perk boosts default to 0.10 per stack, so at maxPerkStacks (10) each gives 1 + 10 ×
    /// 0.10 = 2 times value.
    /// </summary>
    [Tooltip("VacuumStone: linear XP gain on pickup boost per stack. Default 0.10 = +10%/stack, 2x at stack 10. Same deterministic shape as Pouch.")]
    public float vacuumValueBoostPerStack = 0.10f;

    // ═══════════════════════════════════════════
    // Drops - XP Orb visual tier ladder
    [Header("Drops - Visual Tiers - XP Spheres")]
    [Tooltip("Base mesh scale for XP Tier 1 (smooth sphere, dark blue). Small starter orb.")]
    public float xpOrbTier1Scale = 0.11f;

    [Tooltip("Base mesh scale for XP Tier 2 (faceted sphere + inner shell, bright blue).")]
    public float xpOrbTier2Scale = 0.18f;

    [Tooltip("Base mesh scale for XP Tier 3 (crystal cluster, cyan with spiky halo).")]
    public float xpOrbTier3Scale = 0.28f;

    /// <summary>
    /// The eight XP thresholds must rise in order (100, 200, 300, 600, 1000, 1500, 2500, 4000 at
    /// the defaults). A raw value of 750 is above 600 and at most 1000, so it lands in Tier 2 Stage
    /// 2.
    /// </summary>
    [Tooltip("Max raw value still in Tier 1 Stage 1 (dim).")]
    public int xpOrbT1S1Max = 100;

    [Tooltip("Max raw value still in Tier 1 Stage 2 (medium brightness).")]
    public int xpOrbT1S2Max = 200;

    [Tooltip("Max raw value still in Tier 1 Stage 3 - promotes to Tier 2 beyond this.")]
    public int xpOrbT1S3Max = 300;

    [Tooltip("Max raw value in Tier 2 Stage 1.")]
    public int xpOrbT2S1Max = 600;

    [Tooltip("Max raw value in Tier 2 Stage 2.")]
    public int xpOrbT2S2Max = 1000;

    [Tooltip("Max raw value in Tier 2 Stage 3 - promotes to Tier 3 beyond this.")]
    public int xpOrbT2S3Max = 1500;

    [Tooltip("Max raw value in Tier 3 Stage 1.")]
    public int xpOrbT3S1Max = 2500;

    [Tooltip("Max raw value in Tier 3 Stage 2. Anything above this is Tier 3 Stage 3 (final form).")]
    public int xpOrbT3S2Max = 4000;

    // ═══════════════════════════════════════════
    // Drops - Monster Core visual tier ladder
    [Header("Drops - Visual Tiers - Cores")]
    [Tooltip("Base mesh scale for Core Tier 1 (octahedron, green). 'Small cute dopamine pickup' - tuned small on purpose.")]
    public float coreTier1Scale = 0.055f;

    /// <summary>
    /// The three core scales (0.055, 0.09, 0.14) are about half the XP sphere scales (0.11, 0.18,
    /// 0.28), so at the same tier a core draws at about half the size of an orb.
    /// </summary>
    [Tooltip("Base mesh scale for Core Tier 2 (icosahedron, blue).")]
    public float coreTier2Scale = 0.09f;

    [Tooltip("Base mesh scale for Core Tier 3 (stellated icosahedron, purple).")]
    public float coreTier3Scale = 0.14f;

    /// <summary>
    /// The core ladder has the same shape with lower numbers, 50 up to 2500, and must also rise in
    /// order. A raw value of 800 is above coreT2S2Max (750) and at most 1000, so it lands in Core
    /// Tier 2 Stage 3. Both ladders leave Tier 1 above 300.
    /// </summary>
    [Tooltip("Max raw value still in Core Tier 1 Stage 1 (dim green).")]
    public int coreT1S1Max = 50;

    [Tooltip("Max raw value still in Core Tier 1 Stage 2 (medium green).")]
    public int coreT1S2Max = 150;

    [Tooltip("Max raw value still in Core Tier 1 Stage 3 - promotes to Tier 2 beyond this.")]
    public int coreT1S3Max = 300;

    [Tooltip("Max raw value in Core Tier 2 Stage 1 (dim blue).")]
    public int coreT2S1Max = 500;

    [Tooltip("Max raw value in Core Tier 2 Stage 2 (medium blue).")]
    public int coreT2S2Max = 750;

    [Tooltip("Max raw value in Core Tier 2 Stage 3 - promotes to Tier 3 beyond this.")]
    public int coreT2S3Max = 1000;

    [Tooltip("Max raw value in Core Tier 3 Stage 1 (dim purple).")]
    public int coreT3S1Max = 1500;

    [Tooltip("Max raw value in Core Tier 3 Stage 2. Anything above this is the stellated final form.")]
    public int coreT3S2Max = 2500;

    // ═══════════════════════════════════════════
    // Drops - Shared stage brightness + motion tuning
    [Header("Drops - Stage Brightness & Motion (shared XP + Core)")]
    [Tooltip("Base color emission multiplier at Stage 1 (dim). 0.5 = half brightness.")]
    public float dropStageDimEmission = 0.55f;

    /// <summary>
    /// Brightness and motion move in opposite directions across the stages: emission rises 0.55,
    /// 1.0, 2.0 while motion falls 1.5, 1.0, 0.4 at the defaults.
    /// </summary>
    [Tooltip("Base color emission multiplier at Stage 2 (medium).")]
    public float dropStageMediumEmission = 1.0f;

    [Tooltip("Base color emission multiplier at Stage 3 (bright, max multiplier tell).")]
    public float dropStageBrightEmission = 2.0f;

    [Tooltip("Motion speed multiplier at Stage 1 (spin, bob, jitter). >1 = more lively.")]
    public float dropStageDimMotion = 1.5f;

    [Tooltip("Motion speed multiplier at Stage 2.")]
    public float dropStageMediumMotion = 1.0f;

    [Tooltip("Motion speed multiplier at Stage 3. <1 = slower/sedate, feels heavy.")]
    public float dropStageBrightMotion = 0.4f;

    /// <summary>
    /// At the default 0.08, Stage 2 gets 0.04 and Stage 3 none.
    /// </summary>
    [Tooltip("Extra XZ jitter amplitude (world units) at Stage 1. Stage 2 gets half, Stage 3 gets none.")]
    public float dropStageDimJitter = 0.08f;

    // ═══════════════════════════════════════════
    // Drops - Stage 3 flash pulse
    [Header("Drops - Stage 3 Flash Pulse")]
    [Tooltip("Seconds between flash pulses at Stage 3. Lower = more flashy.")]
    public float dropStageFlashInterval = 2.5f;

    /// <summary>
    /// At the defaults a Stage 3 drop flashes for 0.18 s every 2.5 s, peaking 0.09 s into each
    /// flash.
    /// </summary>
    [Tooltip("Duration of each flash pulse (seconds). Flash peaks at midpoint.")]
    public float dropStageFlashDuration = 0.18f;

    [Tooltip("Peak emission multiplier during flash. Stacks on top of stage brightness.")]
    public float dropStageFlashPeakEmission = 3.5f;

    // ═══════════════════════════════════════════
    // Drops - Max-Multiplier Permanent Flash
    // Independent of Stage 3 - fires whenever value has hit combineMaxGrowths
    // and further merges no longer increase the number.
    [Header("Drops - Max-Multiplier Permanent Flash")]
    [Tooltip("Cycles per second for the permanent max-multiplier pulse. Higher = faster visible flashing.")]
    public float dropMaxMultFlashSpeed = 3.0f;

    /// <summary>
    /// At the defaults the pulse swings between 1.5 and 3.5 three times per second; keep the
    /// minimum below the maximum.
    /// </summary>
    [Tooltip("Emission multiplier at the trough of the max-multiplier pulse (minimum brightness).")]
    public float dropMaxMultFlashMin = 1.5f;

    [Tooltip("Emission multiplier at the peak of the max-multiplier pulse (maximum brightness).")]
    public float dropMaxMultFlashMax = 3.5f;

    // ═══════════════════════════════════════════
    // Wave Portal: spawn dissolve + invulnerability + visible burst.
    // Drives BaseEnemyAI dissolve shader, invul timer, and WaveSpawnPortal burst VFX.
    [Header("Portal Spawn - Dissolve")]
    [Tooltip("Seconds for the dissolve to animate from 0 (invisible) to 1 (fully visible).")]
    public float enemySpawnDissolveDuration = 1.1f;

    /// <summary>
    /// At the defaults this leaves 2.0 − 1.1 = 0.9 s of invulnerability after the enemy is fully
    /// visible.
    /// </summary>
    [Tooltip("Seconds the spawning enemy is silently invulnerable. Should be slightly longer than dissolve " +
             "duration so the body settles before damage starts landing.")]
    public float enemySpawnInvulDuration = 2.0f;

    [Tooltip("World-space tile frequency of the dissolve noise. Higher = finer-grained reveal pattern.")]
    public float enemySpawnNoiseScale = 8.0f;

    [Tooltip("Width (0..0.5) of the glowing edge band along the dissolve threshold. Wider = thicker glow halo during reveal.")]
    public float enemySpawnEdgeWidth = 0.12f;

    /// <summary>
    /// The blue component is 1.5, above 1, which only has meaning as an HDR color; the Color
    /// constructor does not clamp it.
    /// </summary>
    [Tooltip("HDR tint of the dissolve edge glow. Cyan-ish reads as 'magical/portal' against the warm enemy colors.")]
    public Color enemySpawnEdgeColor = new Color(0.4f, 0.9f, 1.5f, 1f);

    [Tooltip("Multiplier on the edge glow emission. >1 makes it bloom-bright in HDR.")]
    public float enemySpawnEdgeIntensity = 4.0f;

    [Header("Portal Spawn - Burst VFX")]
    [Tooltip("Whether to spawn a one-shot light + particle burst at the enemy spawn point.")]
    public bool enemySpawnBurstEnabled = true;

    [Tooltip("Peak intensity of the spawn-burst point light. Fades to 0 over burst duration.")]
    public float enemySpawnBurstLightIntensity = 5.0f;

    [Tooltip("Range (world units) of the spawn-burst point light.")]
    public float enemySpawnBurstLightRange = 4.5f;

    /// <summary>
    /// The light and sparkles share this lifetime, 0.9 s at the defaults, a little shorter than the
    /// 1.1 s dissolve.
    /// </summary>
    [Tooltip("Lifetime (seconds) of the spawn-burst light + particles.")]
    public float enemySpawnBurstDuration = 0.9f;

    [Tooltip("Number of radial sparkles emitted in the spawn burst.")]
    public int enemySpawnBurstSparkleCount = 24;

    // ═══════════════════════════════════════════
    // Pet System - Orby combat + leveling
    [Header("Pet System - Levels & XP")]
    [Tooltip("Maximum permanent level Orby can reach. NFT pets needed for late-game content at high levels.")]
    public int petOrbyMaxLevel = 200;

    /// <summary>
    /// Worked through the tooltip's formula at the defaults: level 10 needs 20 × 10^1.4 ≈ 502 XP
    /// for the next level, and level 100 about 20 × 631 ≈ 12,619.
    /// </summary>
    [Tooltip("Base XP required for level 1→2. xpToNext = base * level^power.")]
    public int petOrbyBaseXP = 20;

    [Tooltip("Exponent on the XP curve. 1.4 makes early levels fast and late levels grindy.")]
    public float petOrbyXPPower = 1.4f;

    [Header("Pet System - Damage")]
    [Tooltip("Flat base damage per Orby projectile (before STR scaling). At 55 Orby 1-shots wave 1 mobs (44 HP). He's a late-game unlock (1.5M cores) so he's intentionally strong out of the gate.")]
    public float petOrbyBaseDamage = 55f;

    /// <summary>
    /// Taken together with the tooltips: with 20 pet STR and 50 player STR, damage at the defaults
    /// is 55 + 20 × 1.0 + 50 × 0.10 = 80 per shot.
    /// </summary>
    [Tooltip("Damage added per point of pet's TotalSTR.")]
    public float petOrbyDamagePerSTR = 1.0f;

    [Tooltip("Fraction of player TotalSTR that bleeds into pet damage. 0.10 = 10% of player STR added to pet damage.")]
    public float petPlayerSTRInfluence = 0.10f;

    [Tooltip("Knockback distance applied by Orby projectile hits.")]
    public float petOrbyKnockbackDistance = 1.5f;

    [Tooltip("Stun duration applied by Orby projectile hits.")]
    public float petOrbyKnockbackStun = 0.25f;

    [Header("Pet System - Combat Cadence")]
    [Tooltip("Base seconds between Orby projectile shots at level 1.")]
    public float petOrbyBaseFireCooldown = 3.0f;

    /// <summary>
    /// At the defaults, level 200 gives about 3.0 − 0.01 × 199 ≈ 1.01 s, above the 0.6 s floor
    /// below. The floor only matters once the per-level step or the level cap is raised.
    /// </summary>
    [Tooltip("Cooldown reduction per pet level. 0.01 = -0.01s/level, so level 200 = ~1s cooldown.")]
    public float petOrbyFireCooldownPerLevel = 0.01f;

    [Tooltip("Minimum fire cooldown (floor - pet can never fire faster than this).")]
    public float petOrbyMinFireCooldown = 0.6f;

    [Tooltip("Projectile speed for Orby shots.")]
    public float petOrbyProjectileSpeed = 22f;

    /// <summary>
    /// At 22 units per second, a shot covers the 25-unit maximum in about 1.14 s.
    /// </summary>
    [Tooltip("Maximum travel distance for Orby projectiles before despawn.")]
    public float petOrbyProjectileMaxRange = 25f;

    [Tooltip("How often (seconds) Orby rescans for a new target while engaging.")]
    public float petOrbyTargetScanInterval = 0.25f;

    [Header("Pet System - Projectile Physics")]
    [Tooltip("Time (seconds) the projectile takes to descend from Orby's hover height to the target's ground level. After this the Y is locked flat.")]
    public float petOrbyProjectileDescendDuration = 0.18f;

    [Tooltip("Physical trigger collider radius on the projectile - catches most hits.")]
    public float petOrbyProjectileTriggerRadius = 0.7f;

    /// <summary>
    /// Slightly larger than the 0.7 trigger radius, so the proximity check reaches the target a
    /// little before the physics trigger would.
    /// </summary>
    [Tooltip("Close-range XZ distance at which the projectile force-hits its target. Bypasses the physics trigger so fast enemies can't slip between frames.")]
    public float petOrbyProjectileProximityHitRadius = 0.9f;

    [Tooltip("Vertical offset added to the target's position.y to compute the projectile's locked ground Y. 0.6 hits the enemy body instead of their feet.")]
    public float petOrbyProjectileGroundYOffset = 0.6f;

    [Header("Pet System - Movement & Hover")]
    [Tooltip("Damping for Orby's lazy follow. Lower = laggier follow, higher = tighter follow.")]
    public float petOrbyHoverFollowDamp = 3f;

    [Tooltip("Base hover height above ground.")]
    public float petOrbyHoverHeight = 2f;

    [Tooltip("Radius around player where Orby drifts during idle hover.")]
    public float petOrbyHoverRadius = 2.2f;

    [Tooltip("Speed Orby moves toward an enemy when engaging.")]
    public float petOrbyEngageSpeed = 7f;

    /// <summary>
    /// A standoff of 5 is well within the 25-unit projectile range, so shots fired from the
    /// standoff have range to spare.
    /// </summary>
    [Tooltip("Distance from target where Orby stops and fires (sits at this range during attack).")]
    public float petOrbyAttackStandoff = 5f;

    // ═══════════════════════════════════════════
    // Anti-Cheat Sanity Caps (mirror Edge Functions canned response caps)
    [Header("Anti-Cheat - Sanity Caps")]
    [Tooltip("Maximum tokens any single boss can drop. Server enforces.")]
    public int tokensPerBoss = 1;

    /// <summary>
    /// The three token caps nest at the defaults: 1 per boss, 3 per wave, 100 per run. Keep each at
    /// or below the next.
    /// </summary>
    [Tooltip("Maximum tokens any single wave can produce (across boss + random drops). Server enforces on extract.")]
    public int maxTokensPerWave = 3;

    [Tooltip("Maximum tokens any single run can produce. Server enforces on extract.")]
    public int maxTokensPerRun = 100;

    /// <summary>
    /// With 50 per enemy and 1000 per wave at the defaults, a wave has to contain at least 20
    /// maximum-value drops to hit the wave cap.
    /// </summary>
    [Tooltip("Maximum core value any single enemy can drop. Server enforces.")]
    public int maxCoreValuePerEnemy = 50;

    [Tooltip("Maximum total core value any single wave can produce.")]
    public int maxCoreValuePerWave = 1000;

    [Tooltip("Maximum total mana orb / XP value any single wave can produce.")]
    public int maxManaOrbValuePerWave = 2000;

    [Tooltip("Minimum real-world seconds per wave count. Below this = impossible (rejected as TAS / replay attack).")]
    public float minSecondsPerWaveCount = 8f;

    /// <summary>
    /// The two timing limits line up: 8 s per wave is 60 / 8 = 7.5 waves per minute, which is above
    /// this cap of 6, so the per-minute cap is the stricter one at the defaults.
    /// </summary>
    [Tooltip("Maximum waves cleared per minute. Server uses its own clock, not the client's.")]
    public float maxWavesPerMinute = 6f;

    // ═══════════════════════════════════════════
    [Header("Destructible Boxes")]

    [Tooltip("Chance for a box to get PersistTag + SaveState")]
    public float boxPersistChance = 0.05f;

    // ═══════════════════════════════════════════
    [Header("Potions")]

    [Tooltip("Flat HP healed by Health Potion")]
    public float potionHealAmount = 50f;

    [Tooltip("Cooldown in seconds between bag item uses (prevents spam-tap)")]
    public float itemUseCooldown = 2.0f;

    [Tooltip("Max items per type in inventory (hub storage)")]
    public int inventoryMaxPerType = 99;

    [Tooltip("Cores received when auto-selling a pickup (overflow during run)")]
    public int potionSellPrice = 200;

    // ═══════════════════════════════════════════
    [Header("Loot Table - Boxes")]

    [Tooltip("Chance (0-1) a box drops a Health Potion")]
    public float boxPotionDropChance = 0.15f;

    /// <summary>
    /// Rolled separately from the potion chance. At the defaults a box gives a potion 15% of the
    /// time and bonus cores 25% of the time. The old gold names on these fields are mapped through
    /// FormerlySerializedAs.
    /// </summary>
    [Tooltip("Chance (0-1) a box drops bonus cores (on top of normal core drops)")]
    [FormerlySerializedAs("boxBonusGoldChance")]
    public float boxBonusCoreChance = 0.25f;

    [Tooltip("Bonus core amount range")]
    [FormerlySerializedAs("boxBonusGoldMin")]
    public int boxBonusCoreMin = 5;

    /// <summary>
    /// Keep this at or above boxBonusCoreMin; the bonus range is 5 to 15 at the defaults.
    /// </summary>
    [FormerlySerializedAs("boxBonusGoldMax")]
    public int boxBonusCoreMax = 15;

    // ═══════════════════════════════════════════
    [Header("Loot Table - Enemies")]

    [Tooltip("Chance (0-1) a TreeAttacker drops a Health Potion on death")]
    public float treeAttackerPotionDropChance = 0.03f;

    /// <summary>
    /// At the defaults a boss is about 17 times as likely to drop a potion as a tree attacker (0.5
    /// against 0.03).
    /// </summary>
    [Tooltip("Chance (0-1) a Boss drops a normal Health Potion on death; separate from boss quest samples")]
    public float bossPotionDropChance = 0.5f;

    // ═══════════════════════════════════════════
    [Header("Tree")]

    [Tooltip("Starting HP for fresh runs (not checkpoint)")]
    public float treeStartingHP = 76f;

    /// <summary>
    /// The default starting HP of 76 sits far under this 500 cap, which leaves room for heals in a
    /// fresh run.
    /// </summary>
    [Tooltip("Cap on tree HP. Heals (Pure Water, Healing Pulse) clamp to this value. Raise = the tree can be topped up higher; lower = the cap shrinks. Read by TreeHealth line 66.")]
    public float treeMaxHP = 500f;

    /// <summary>
    /// At the default 0.25 s, the tree takes at most 4 hits per second, however many enemies touch
    /// it.
    /// </summary>
    [Tooltip("Seconds the tree is invulnerable after taking damage (prevents one enemy frame from racking up multiple hits per second). Raise = the tree takes hits less often; lower = the tree bleeds faster. Read by TreeHealth line 35.")]
    public float treeDamageCooldown = 0.25f;

    // ═══════════════════════════════════════════
    [Header("Attack Level Scaling")]

    [Tooltip("Damage multiplier per level: 1 + (level-1) * this")]
    public float attackDamagePerLevel = 0.28f;

    /// <summary>
    /// At level 10 the defaults give damage 1 + 9 × 0.28 = 3.52 times and cooldown × (1 − 9 ×
    /// 0.055) = × 0.505. minAttackCooldown then floors the result at 0.15 s.
    /// </summary>
    [Tooltip("Cooldown reduction per level: cd * (1 - (level-1) * this)")]
    public float attackCooldownReductionPerLevel = 0.055f;

    [Tooltip("Hard floor on attack cooldown after all per-level + stat-speed scaling. Stops late-game attacks from going faster than 0.15 s. Raise = the floor goes up (slower late-game weapons); lower = late-game attacks can chain faster. Read by BaseAttack line 250 and BoomerangAttack line 82.")]
    public float minAttackCooldown = 0.15f;

    /// <summary>
    /// At the default, level 10 range is × (1 + 9 × 0.05) = 1.45.
    /// </summary>
    [Tooltip("Range increase per level: range * (1 + (level-1) * this)")]
    public float attackRangePerLevel = 0.05f;

    /// <summary>
    /// Arrays indexed by level − 1, such as gravWellMaxTargets with its ten default entries, must
    /// keep at least this many entries.
    /// </summary>
    [Tooltip("Cap on attack level. Once an attack hits this level the upgrade card no longer offers another level. Raise = attacks can go higher (rebalance needed); lower = the cap shrinks. Read by BaseAttack line 259 (MAX_LEVEL static).")]
    public int maxAttackLevel = 10;

    /// <summary>
    /// At the default of 5, physical weapons have the mana multiplier for the upper half of the 1
    /// to 10 level range.
    /// </summary>
    [Tooltip("Physical weapons start STR-only; gain the mana damage multiplier at this level (default 5).")]
    public int physicalWeaponManaMultUnlockLevel = 5;

    // ═══════════════════════════════════════════
    [Header("INT XP")]

    [Tooltip("INT XP awarded per mana kill")]
    public float intXPPerManaKill = 27f;

    // ═══════════════════════════════════════════
    [Header("EVA XP")]

    [Tooltip("EVA XP awarded for a passive dodge (an attack misses because the EVA stat roll succeeded). Raise = EVA levels up faster on near-misses; lower = slower. Read by BaseEnemyAI line 1046.")]
    public float evaXPPerDodge = 14f;

    [Tooltip("EVA XP awarded for an active dodge (the player rolled at the right moment). Bigger than evaXPPerDodge because it's a player input win, not a stat roll. Raise = active dodges level EVA faster; lower = slower. Read by BaseEnemyAI line 931.")]
    public float evaXPPerActiveDodge = 28f;

    // ═══════════════════════════════════════════
    [Header("FAVOR XP")]

    [Tooltip("FAVOR XP per Monster Core pickup. Raise = FAVOR levels faster on core farming; lower = slower. Read by PlayerStats line 194.")]
    [FormerlySerializedAs("favorXPFromGold")]
    public float favorXPFromCore = 10f;

    /// <summary>
    /// At the defaults a card pick is worth far more FAVOR than a core pickup (148 against 10).
    /// </summary>
    [Tooltip("FAVOR XP every time the player picks a card on level-up (any card type). Raise = FAVOR levels faster on level-up engagement; lower = slower. Read by PlayerStats line 200.")]
    public float favorXPFromCardSelection = 148f;

    [Tooltip("Flat FAVOR XP awarded on extraction (the wavesCompleted^2 term is added on top). Raise = even a short extraction gives a meaningful FAVOR bump; lower = the base reward shrinks. Read by PlayerStats line 187.")]
    public float favorXPExtractionBase = 10f;

    /// <summary>
    /// Worked at the defaults: extracting after 20 waves gives 10 + 0.5 × 20² = 210 FAVOR XP, and
    /// after 60 waves gives 10 + 0.5 × 3600 = 1810.
    /// </summary>
    [Tooltip("FAVOR XP multiplier on wavesCompleted^2. Bigger value = deep runs reward FAVOR much more steeply (since it scales with the SQUARE of waves). Raise carefully — small bumps make late-extraction FAVOR balloon. Read by PlayerStats line 187.")]
    public float favorXPExtractionWaveScale = 0.5f;

    // ═══════════════════════════════════════════
    [Header("Enemy Soft Separation")]

    [Tooltip("Fraction of collider overlap before nudge kicks in (0.3 = 30%)")]
    public float enemySoftSepRadius = 0.3f;

    [Tooltip("Nudge strength - capped to prevent launching")]
    public float enemySoftSepForce = 2f;

    // ═══════════════════════════════════════════
    [Header("Smash System - Death Launch")]

    [Tooltip("Speed multiplier for death launch relative to knockback speed")]
    public float smashFlySpeedMult = 1.2f;

    [Tooltip("First collision damage as fraction of killing blow")]
    public float smashCollideDamageMult = 0.2f;

    /// <summary>
    /// Worked at the defaults: a 100-damage killing blow makes the first collision deal 100 × 0.2 =
    /// 20, then 18, then 16.2, each hit 90% of the last.
    /// </summary>
    [Tooltip("Each subsequent hit deals this fraction of previous hit damage")]
    public float smashDecayPerHit = 0.9f;

    [Tooltip("Enemy-side stun duration when hit by flying corpse (freezes that enemy briefly - not a screen hitstop)")]
    public float smashHitstopDuration = 0.15f;

    [Tooltip("Max flight time in seconds")]
    public float smashMaxDuration = 1f;

    [Tooltip("Base screen hitstop (seconds) per smash collision at scale 1.0. Actual duration scales with " +
             "target's localScale.x - small enemies contribute proportionally less screen-freeze so chains " +
             "through clusters don't lock the camera up.")]
    public float smashImpactHitstopBase = 0.04f;

    /// <summary>
    /// At the defaults, an enemy at localScale.x 0.2 (splitterSmallScale's default) gets 0.04 × 0.2
    /// = 0.008 s, which lands on this threshold itself, while a scale-1 enemy gets 0.04 s. Anything
    /// smaller than 0.2 is skipped.
    /// </summary>
    [Tooltip("Below this scaled duration (seconds) the per-collision screen hitstop is skipped entirely - " +
             "imperceptible and saves coroutine overhead on tiny enemies.")]
    public float smashImpactHitstopMin = 0.008f;

    // ═══════════════════════════════════════════
    // ═══════════════════════════════════════════
    [Header("Gravity Well")]

    [Tooltip("Max targets per level (index 0 = level 1)")]
    public int[] gravWellMaxTargets = new int[] { 5, 6, 7, 8, 10, 12, 14, 16, 18, 20 };

    /// <summary>
    /// Index 0 is level 1, so at the defaults level 5 allows 10 targets and level 10 allows 20.
    /// </summary>
    [Tooltip("Distance between hex formation positions")]
    public float gravWellFormationSpacing = 1.5f;

    // ═══════════════════════════════════════════
    [Header("Bow & Arrow")]

    [Tooltip("Arrow count per level: lv1=1, lv2=2, lv3=3, lv4=4, lv5+=5")]
    public int bowMaxArrows = 5;

    /// <summary>
    /// bowMaxArrows equals this at the defaults, which is what makes the tooltip's
    /// one-arrow-per-level ladder end at 5; changing one without the other breaks that match.
    /// </summary>
    [Tooltip("Level at which arrow count caps")]
    public int bowArrowCapLevel = 5;

    [Tooltip("Delay between sequential arrows at level 1 (seconds)")]
    public float bowArrowDelayMax = 1f;

    /// <summary>
    /// Keep the level-1 delay above the level-10 delay. At the defaults five arrows at level 10
    /// fire over 4 × 0.5 = 2 s.
    /// </summary>
    [Tooltip("Delay between sequential arrows at level 10 (seconds)")]
    public float bowArrowDelayMin = 0.5f;

    [Tooltip("Base explosion radius at level 1")]
    public float bowExplosionRadiusBase = 3f;

    /// <summary>
    /// At the defaults, level 10 gives a radius of 3 + 9 × 0.3 = 5.7, and knockback of 2 + 9 × 0.25
    /// = 4.25.
    /// </summary>
    [Tooltip("Explosion radius added per level")]
    public float bowExplosionRadiusPerLevel = 0.3f;

    [Tooltip("Base knockback distance at level 1")]
    public float bowKnockbackBase = 2f;

    [Tooltip("Knockback distance added per level")]
    public float bowKnockbackPerLevel = 0.25f;

    [Tooltip("Knockback stun duration (seconds)")]
    public float bowKnockbackStun = 0.3f;

    // ═══════════════════════════════════════════
    // Splitter - King Chaser
    // King splits at 50% HP = 1 Medium Chaser + 1 Small Thrall. Mediums split at 50% HP = 2 Small Chasers.
    // Smalls do NOT split. Roster total per King: 1 King + 1 Medium + 3 Smalls (40% of King HP).
    // ═══════════════════════════════════════════
    [Header("Splitter - Spawning")]
    [Tooltip("Min splitters per wave")]
    public int splitterCountMin = 1;
    /// <summary>
    /// Keep the minimum at or below the maximum; both are ints, so the defaults allow one or two
    /// splitters.
    /// </summary>
    [Tooltip("Max splitters per wave")]
    public int splitterCountMax = 2;

    [Header("Splitter - King (Tier 0: chases player)")]
    public float splitterKingScale = 2.0f;
    /// <summary>
    /// Worked with ComputeEnemyHP: wave 20 gives 35 + 160 + 20^1.3 ≈ 244.1, so a King at the
    /// default 3.0 has about 732 HP, a Medium about 244 and a Small about 122.
    /// </summary>
    [Tooltip("HP multiplier vs base enemy at same wave")]
    public float splitterKingHPMult = 3.0f;
    public float splitterKingSpeedMult = 0.8f;
    public float splitterKingDmgMult = 1.5f;

    [Header("Splitter - Medium (Tier 1: chases player)")]
    public float splitterMediumScale = 1.2f;
    public float splitterMediumHPMult = 1.0f;
    public float splitterMediumSpeedMult = 1.0f;
    /// <summary>
    /// At the defaults, by wave 20 a Medium gains 20 × 0.02 = 0.4 speed and a Small 20 × 0.03 =
    /// 0.6.
    /// </summary>
    [Tooltip("Extra speed per wave for medium children")]
    public float splitterMediumSpeedBonusPerWave = 0.02f;
    public float splitterMediumDmgMult = 0.8f;

    [Header("Splitter - Small Thrall (Tier 2: tree only, no aggro)")]
    public float splitterSmallScale = 0.2f;
    public float splitterSmallHPMult = 0.5f;
    public float splitterSmallSpeedMult = 1.2f;
    [Tooltip("Extra speed per wave for small children")]
    public float splitterSmallSpeedBonusPerWave = 0.03f;
    public float splitterSmallDmgMult = 0.5f;

    [Header("Splitter - Split Animation")]
    [Tooltip("Total duration of split animation (seconds)")]
    public float splitterSplitDuration = 0.6f;
    [Tooltip("Distance children spawn from parent center")]
    public float splitterChildSpawnOffset = 1.5f;

    // ═══════════════════════════════════════════
    [Header("World Space Health Bars")]

    [Tooltip("Lerp speed for the main fill toward the target HP%. Higher = snappier bar response to damage.")]
    public float worldBarFillSmoothing = 3.0f;

    /// <summary>
    /// At the defaults the main fill lerps at 3.0 and the ghost trail at 3.0 × 0.5 = 1.5, so the
    /// trail falls behind after each hit.
    /// </summary>
    [Tooltip("Ghost-trail lerp is this fraction of the main fill speed (0.5 = half speed, creates the juice lag).")]
    public float worldBarGhostTrailSpeedFraction = 0.5f;

    [Tooltip("Duration of the scale-punch + white-flash when Flash() is called on a damage event.")]
    public float worldBarDamageFlashDuration = 0.28f;

    [Tooltip("Peak extra scale added at the midpoint of the damage flash punch. 0.22 = +22%.")]
    public float worldBarDamageFlashScaleAmount = 0.22f;

    [Tooltip("Peak white-blend applied to the fill color during the damage flash. 0.75 = 75% toward white at midpoint.")]
    public float worldBarDamageFlashColorBlend = 0.75f;

    // ═══════════════════════════════════════════
    [Header("Attack - Shared Hitbox")]
    [Tooltip("World-Y upper bound for melee box attacks. Boxes span ground (y=0) up to this value so short enemies " +
             "(small slimes, Hunters) can't slip under the swing. Hammer opts out (its own low-swing geometry is preserved).")]
    public float attackHitboxChestHeight = 1.6f;

    // ═══════════════════════════════════════════
    [Header("Attack - Punch")]
    public float punchBaseDamage = 10f;
    /// <summary>
    /// A full three-hit combo at the defaults lasts 0.10 + 0.04 + 0.10 + 0.04 + 0.13 = 0.41 s, well
    /// inside this 2.0 s cooldown.
    /// </summary>
    public float punchCooldown = 2.0f;
    public float punchRange = 3.3f;
    public float punchWidth = 2.5f;

    [Header("Attack - Punch Combo")]
    [Tooltip("Single-jab swing duration at level 1. Also the base when no combo is active.")]
    public float punchSingleHitDuration = 0.15f;
    [Tooltip("Per-hit duration for jab and cross (combo hits 0 and 1).")]
    public float punchComboHitDuration = 0.10f;
    [Tooltip("Hook (3rd combo hit) duration. Slightly longer for a heavy finisher feel.")]
    public float punchHookDuration = 0.13f;
    [Tooltip("Pause between combo hits. Tight enough to feel like a combo, slow enough to read distinct.")]
    public float punchInterHitPause = 0.04f;
    [Tooltip("Lateral shoulder offset for jab (left, negated) and cross (right). Sells the 1-2 boxing rhythm.")]
    public float punchShoulderLateral = 0.4f;
    [Tooltip("Lateral start offset of the hook - how far the fist starts pulled back to the side.")]
    public float punchHookStartLateral = 1.0f;
    [Tooltip("Lateral end offset of the hook - where the fist lands relative to center (negative = past center on the swing-through side).")]
    public float punchHookEndLateral = -0.2f;
    [Tooltip("Sin-arc lateral peak amplitude for the hook. Higher = more outward swing before curving back to target.")]
    public float punchHookArcAmount = 1.0f;
    [Tooltip("Visual scale multiplier for setup hits (jab + cross) inside a combo of 2 or more. 0.75 = 25% smaller than normal.")]
    public float punchSetupHitScale = 0.75f;
    [Tooltip("Visual scale multiplier for the LAST hit in a combo of 2 or more (cross at lv2, hook at lv3). 1.15 = 15% bigger than normal.")]
    public float punchFinisherHitScale = 1.15f;
    /// <summary>
    /// With the camera pitched 35 degrees, 1 / sin 35° ≈ 1 / 0.574 ≈ 1.74, close to the 1.7
    /// default.
    /// </summary>
    [Tooltip("Reach multiplier applied at fully-vertical punch directions to compensate for iso camera foreshortening. 1.7 ≈ matches horizontal screen distance at 35° camera pitch.")]
    public float punchVerticalReachMult = 1.7f;
    [Tooltip("Sprite width multiplier applied at fully-vertical punch directions. Punches that map to screen-up/down look too wide without this; 0.7 narrows them.")]
    public float punchVerticalWidthMult = 0.7f;
    /// <summary>
    /// Per the hook's tooltip, its 2.5 replaces this 1.5 on the last hit of a full combo, so the
    /// finisher pushes 2.5 / 1.5 ≈ 1.67 times as hard as the other punches.
    /// </summary>
    [Tooltip("Knockback speed multiplier applied to all punch hits. 1.5 = 50% more knockback than the base weight=1 calculation.")]
    public float punchKnockbackMult = 1.5f;
    [Tooltip("Knockback speed multiplier for the hook finisher (overrides punchKnockbackMult on the last hit of a 3-hit combo). 2.5 = heavy finisher feel.")]
    public float punchHookKnockbackMult = 2.5f;

    // ═══════════════════════════════════════════
    [Header("Attack - Sword & Shield")]
    [Tooltip("Level 1 sword damage before attack-level scaling, STR, and eligible mana multiplier.")]
    public float swordBaseDamage = 10f;
    [Tooltip("Base seconds between sword swings before attack-level and stat speed scaling.")]
    public float swordCooldown = 1.8f;
    [Tooltip("Auto-fire and aim range before attack-level range scaling; sword hitbox length is VFX-locked.")]
    public float swordRange = 5f;

    // ═══════════════════════════════════════════
    [Header("Attack - Hammer")]
    [Tooltip("Level 1 hammer damage before attack-level scaling, STR, and eligible mana multiplier.")]
    public float hammerBaseDamage = 20f;
    /// <summary>
    /// At the defaults, hammer does 20 per 3.0 s, axe 20 per 3.5 s and sword 10 per 1.8 s, about
    /// 6.7, 5.7 and 5.6 damage per second before any scaling.
    /// </summary>
    [Tooltip("Base seconds between hammer slams before attack-level and stat speed scaling.")]
    public float hammerCooldown = 3.0f;
    [Tooltip("Depth of the frontal slam hitbox before attack-level range scaling.")]
    public float hammerRange = 5f;
    [Tooltip("World-unit width of the frontal slam OverlapBox.")]
    public float hammerSlamWidth = 4f;

    // ═══════════════════════════════════════════
    [Header("Attack - Lance")]
    [Tooltip("Level 1 lance damage before attack-level scaling, STR, and eligible mana multiplier.")]
    public float lanceBaseDamage = 10f;
    [Tooltip("Base seconds between lance thrusts before attack-level and stat speed scaling.")]
    public float lanceCooldown = 1.8f;
    /// <summary>
    /// The lance trades width for depth: a 9 by 1.5 box at the defaults against the hammer's 5 by
    /// 4.
    /// </summary>
    [Tooltip("Depth of the narrow thrust hitbox before attack-level range scaling.")]
    public float lanceRange = 9f;
    [Tooltip("World-unit width of the lance thrust OverlapBox.")]
    public float lanceThrustWidth = 1.5f;

    // ═══════════════════════════════════════════
    [Header("Attack - Two-Handed Axe")]
    [Tooltip("Level 1 axe damage before attack-level scaling, STR, and eligible mana multiplier.")]
    public float axeBaseDamage = 20f;
    [Tooltip("Base seconds between axe sweeps before attack-level and stat speed scaling.")]
    public float axeCooldown = 3.5f;
    [Tooltip("Radius of the 360-degree sweep OverlapSphere before attack-level range scaling.")]
    public float axeRange = 4f;

    // ═══════════════════════════════════════════
    [Header("Attack - Bow")]
    [Tooltip("Level 1 arrow damage before attack-level scaling, STR/DEX split, and eligible mana multiplier.")]
    public float bowBaseDamage = 10f;
    [Tooltip("Base seconds between bow shots before attack-level and stat speed scaling.")]
    public float bowCooldown = 2.5f;
    /// <summary>
    /// Far larger than the other attack ranges. With arenaHalfSize at 49 the arena is 98 units
    /// across, so 100 covers it edge to edge along an axis but not corner to corner (about 138.6).
    /// </summary>
    [Tooltip("World-unit auto-target ceiling and arrow max travel distance; auto-fire still requires an on-screen enemy.")]
    public float bowRange = 100f;
    /// <summary>
    /// At 35 units per second an arrow needs about 2.9 s to reach the full 100-unit range.
    /// </summary>
    [Tooltip("World-units per second applied to arrow travel.")]
    public float bowArrowSpeed = 35f;

    // ═══════════════════════════════════════════
    [Header("Attack - Boomerang")]
    [Tooltip("Level 1 boomerang tick damage before attack-level scaling, STR/DEX split, and eligible mana multiplier.")]
    public float boomerangBaseDamage = 6f;
    [Tooltip("Base seconds between throws before boomerang level cooldown shrink and stat speed scaling.")]
    public float boomerangCooldown = 4f;
    [Tooltip("World-unit search range for the nearest target; fallback throws use this distance forward.")]
    public float boomerangRange = 7f;
    [Tooltip("Seconds between damage ticks at level 1; higher levels reduce this toward the floor.")]
    public float boomerangTickInterval = 0.2f;
    [Tooltip("World-units per second for outbound and return flight.")]
    public float boomerangFlightSpeed = 16f;
    [Tooltip("Base degrees per second while flying; spin phase adds level scaling on top.")]
    public float boomerangSpinSpeed = 200f;
    [Tooltip("World-unit distance from the player where return flight counts as caught.")]
    public float boomerangCatchRadius = 1.5f;
    /// <summary>
    /// At the defaults, level scaling can bring the 4 s throw cooldown down only to 1.0 s here;
    /// minAttackCooldown's 0.15 s is lower, so this floor is the one that applies to the boomerang.
    /// </summary>
    [Tooltip("Lower bound for boomerang's level-reduced cooldown before the global minimum attack cooldown.")]
    public float boomerangMinCooldown = 1.0f;

    // ═══════════════════════════════════════════
    [Header("Attack - Rock Shot")]
    [Tooltip("Level 1 rock damage before attack-level scaling, STR, and mana multiplier.")]
    public float rockShotBaseDamage = 10f;
    [Tooltip("Base seconds between rock shots before attack-level and stat speed scaling.")]
    public float rockShotCooldown = 1.5f;
    [Tooltip("Auto-target search range and max rock travel distance before attack-level range scaling.")]
    public float rockShotRange = 7f;
    [Tooltip("World-units per second applied to the rock Rigidbody.")]
    public float rockShotProjectileSpeed = 12f;

    // ═══════════════════════════════════════════
    [Header("Attack - Fire Burst")]
    [Tooltip("Level 1 burst damage before attack-level scaling, STR, and mana multiplier.")]
    public float fireBaseDamage = 12f;
    [Tooltip("Base seconds between fire bursts before attack-level and stat speed scaling.")]
    public float fireCooldown = 2.5f;
    [Tooltip("World-unit radius of the Fire Burst OverlapSphere before attack-level range scaling.")]
    public float fireRange = 5f;

    // ═══════════════════════════════════════════
    [Header("Attack - Water Wave")]
    [Tooltip("Level 1 wave damage before attack-level scaling, STR, and mana multiplier.")]
    public float waterBaseDamage = 8f;
    [Tooltip("Base seconds between tidal waves before attack-level and stat speed scaling.")]
    public float waterCooldown = 2.2f;
    [Tooltip("Search and hit radius before attack-level range scaling.")]
    public float waterRange = 6f;
    /// <summary>
    /// Worked at the defaults: level 1 gives a half-angle of 30°, and level 5 gives 30 + 4 × 3 =
    /// 42°, a full cone of 84°.
    /// </summary>
    [Tooltip("Base cone angle in degrees; WaterWaveAttack uses half on each side before per-level widening.")]
    public float waterConeAngle = 60f;
    [Tooltip("Degrees added to the cone half-angle per level beyond 1.")]
    public float waterConeAnglePerLevel = 3f;
    [Tooltip("Visible wave-animation duration (seconds).")]
    public float waterWaveAnimDuration = 0.3f;
    [Tooltip("Visible wave base width at level 1.")]
    public float waterWaveBaseWidth = 3f;
    /// <summary>
    /// At the defaults, visible width at level 10 is 3 + 9 × 0.3 = 5.7.
    /// </summary>
    [Tooltip("Extra visible wave width added per level beyond 1.")]
    public float waterWaveWidthPerLevel = 0.3f;

    // ═══════════════════════════════════════════
    [Header("Attack - Wind Slash")]
    [Tooltip("Level 1 wind-blade damage before attack-level scaling, STR, and mana multiplier.")]
    public float windSlashBaseDamage = 6f;
    [Tooltip("Base seconds between wind blades before attack-level and stat speed scaling.")]
    public float windSlashCooldown = 2.5f;
    [Tooltip("Auto-target range and projectile max travel distance before attack-level range scaling.")]
    public float windSlashRange = 7f;
    [Tooltip("Forward travel speed of the spinning star blade.")]
    public float windSlashProjectileSpeed = 15f;
    [Tooltip("Base blade size at level 1 (also scales collider radius).")]
    public float windSlashBladeSizeBase = 1.0f;
    [Tooltip("Blade-size increase per level beyond 1.")]
    public float windSlashBladeSizePerLevel = 0.06f;
    /// <summary>
    /// At the defaults, level 10 blade size is 1.0 + 9 × 0.06 = 1.54, and the collider radius is
    /// 1.54 × 0.55 ≈ 0.85.
    /// </summary>
    [Tooltip("Blade collider radius as a fraction of blade size.")]
    public float windSlashColliderRatio = 0.55f;
    [Tooltip("Rotation speed (degrees per second) of the star.")]
    public float windSlashSpinSpeed = 180f;
    /// <summary>
    /// At 15 units per second, 3 s would carry a blade 45 units, far past the 7-unit base range, so
    /// at the defaults the range limit ends the flight before the lifetime does.
    /// </summary>
    [Tooltip("Lifetime in seconds before the star despawns.")]
    public float windSlashLifetime = 3f;

    // ═══════════════════════════════════════════
    [Header("Attack - Chain Lightning")]
    [Tooltip("Level 1 first-target damage before attack-level scaling, STR, and mana multiplier.")]
    public float chainLightningBaseDamage = 9f;
    [Tooltip("Base seconds between chain casts before attack-level and stat speed scaling.")]
    public float chainLightningCooldown = 1.8f;
    [Tooltip("World-unit search range for the first lightning target before attack-level range scaling.")]
    public float chainLightningRange = 7f;
    [Tooltip("Max distance (world units) from the previous hit where the next chain hop can jump to.")]
    public float chainLightningHopRange = 5f;
    /// <summary>
    /// Worked at the defaults: 9 base damage hops as 9, 7.2, 5.76, 4.61, each hit 80% of the one
    /// before.
    /// </summary>
    [Tooltip("Damage multiplier applied per chain hop - 0.8 means each successive hit does 80% of the previous.")]
    public float chainLightningHopFalloff = 0.8f;

    // ═══════════════════════════════════════════
    [Header("Attack - Light Beam")]
    [Tooltip("Level 1 beam damage budget before attack-level scaling, STR, and mana multiplier.")]
    public float lightBeamBaseDamage = 7f;
    [Tooltip("Base seconds between beam casts before attack-level and stat speed scaling.")]
    public float lightBeamCooldown = 2.5f;
    /// <summary>
    /// Keep lightBeamMaxRange above this floor. At the defaults the beam goes from 7 at level 1 to
    /// 22 at level 10.
    /// </summary>
    [Tooltip("Level 1 beam length floor; later levels lerp from this to lightBeamMaxRange.")]
    public float lightBeamRange = 7f;
    [Tooltip("Beam sweep duration base (seconds) at level 1.")]
    public float lightBeamDurationBase = 1.0f;
    [Tooltip("Extra beam duration per level beyond 1.")]
    public float lightBeamDurationPerLevel = 0.15f;
    /// <summary>
    /// At level 10 the defaults give 4 + 9 × 0.5 = 8.5 ticks per second over 1.0 + 9 × 0.15 = 2.35
    /// s, about 20 ticks per cast.
    /// </summary>
    [Tooltip("Damage ticks per second at level 1.")]
    public float lightBeamTicksPerSecondBase = 4f;
    [Tooltip("Extra ticks per second added per level beyond 1.")]
    public float lightBeamTicksPerSecondPerLevel = 0.5f;
    [Tooltip("Damage multiplier per level beyond 1 (stacks multiplicatively with baseDamage).")]
    public float lightBeamDamagePerLevel = 0.15f;
    [Tooltip("Max range reached at level 10 (level 1 uses lightBeamRange as the floor).")]
    public float lightBeamMaxRange = 22f;
    [Tooltip("Visible beam width at level 1.")]
    public float lightBeamWidthBase = 0.25f;
    [Tooltip("Visible beam width added per level beyond 1.")]
    public float lightBeamWidthPerLevel = 0.04f;
    [Tooltip("Hit-detection radius at level 1 (must stay large enough to catch small enemies at ground level).")]
    public float lightBeamHitRadiusBase = 1.0f;
    [Tooltip("Hit-detection radius added per level beyond 1.")]
    public float lightBeamHitRadiusPerLevel = 0.06f;
    [Tooltip("Crush (anti-barrier) damage formula kicks in at this level.")]
    public int lightBeamCrushMinLevel = 3;
    [Tooltip("Crush damage at lightBeamCrushMinLevel = GetDamage() × this value.")]
    public float lightBeamCrushMultiplierBase = 0.5f;
    /// <summary>
    /// Worked at the defaults: crush at level 3 is 0.5 × GetDamage(), and at level 10 it is (0.5 +
    /// 7 × 0.2) = 1.9 × GetDamage().
    /// </summary>
    [Tooltip("Extra crush multiplier per level beyond lightBeamCrushMinLevel.")]
    public float lightBeamCrushMultiplierPerLevel = 0.2f;

    // ═══════════════════════════════════════════
    [Header("Attack - Shadow Strike")]
    [Tooltip("Level 1 shadow hit damage before attack-level scaling, STR, and mana multiplier.")]
    public float shadowStrikeBaseDamage = 14f;
    [Tooltip("Base seconds between shadow strikes before attack-level and stat speed scaling.")]
    public float shadowStrikeCooldown = 2.0f;
    [Tooltip("Candidate search radius before attack-level range scaling; enemy collider edge counts as in range.")]
    public float shadowStrikeRange = 7f;

    // ═══════════════════════════════════════════
    [Header("Attack - Healing Pulse")]
    [Tooltip("Level 1 purification damage to enemies before attack-level scaling, STR, and mana multiplier; healing uses local formulas.")]
    public float healingPulseBaseDamage = 4f;
    [Tooltip("Base seconds between healing pulses before attack-level and stat speed scaling.")]
    public float healingPulseCooldown = 3f;
    [Tooltip("World-unit pulse radius for enemy damage and tree-heal gating before attack-level range scaling.")]
    public float healingPulseRange = 6f;

    // ═══════════════════════════════════════════
    [Header("Attack - Gravity Well")]
    [Tooltip("Level 1 crush tick damage before attack-level scaling, STR, and mana multiplier.")]
    public float gravityWellBaseDamage = 5f;
    [Tooltip("Base seconds between gravity wells before attack-level and stat speed scaling.")]
    public float gravityWellCooldown = 4.0f;
    [Tooltip("Search range for picking the well center before attack-level range scaling; pull radius is hardcoded in GravityWellAttack.")]
    public float gravityWellRange = 7f;

    // ═══════════════════════════════════════════
    // ═══════════════════════════════════════════
    // Boss Behavior — Circle, Charge, Vulnerable + Slam-at-tree (BossBehavior.cs)
    // ═══════════════════════════════════════════
    [Header("Boss - Circle Phase")]
    [Tooltip("World-unit radius the boss orbits the tree on during the Circle phase. Raise = boss orbits " +
             "wider (more open ground between boss and tree); lower = tighter orbit. Read by BossBehavior.LoadConfig.")]
    public float bossCircleRadius = 21f;

    /// <summary>
    /// At the default 5 s, circleSpeed is 2π / 5 ≈ 1.257 radians per second, which on the 21-unit
    /// radius is a ground speed of about 26.4 units per second.
    /// </summary>
    [Tooltip("Seconds for one full revolution around the tree during the Circle phase. Lower = faster orbit " +
             "/ less reaction time; higher = slower. Read by BossBehavior.LoadConfig (derives circleSpeed = 2pi / this).")]
    public float bossCircleRevolutionTime = 5f;

    /// <summary>
    /// At 5 HP per second against treeStartingHP's 76, a circling boss left alone drains a fresh
    /// tree in about 15 s.
    /// </summary>
    [Tooltip("Tree HP drained per second while the boss is in the Circle phase. Raise = tree dies faster " +
             "if the player ignores the boss; lower = more lenient. Read by BossBehavior.LoadConfig.")]
    public float bossTreeDrainPerSecond = 5f;

    [Tooltip("World units per second the boss uses for non-charge movement (approach + reposition). Raise = " +
             "boss closes faster between phases; lower = sluggish. Read by BossBehavior line 251.")]
    public float bossMoveSpeed = 12f;

    [Header("Boss - Interception")]
    [Tooltip("Forward-arc half-angle in degrees the player must sit inside for the boss to commit to a Telegraph + " +
             "Charge. Raise = boss commits more often (easier to bait); lower = boss waits for cleaner alignment. " +
             "Read by BossBehavior.LoadConfig.")]
    public float bossInterceptionArcDegrees = 22f;

    [Tooltip("How far off the orbit radius the player can be and still trigger interception (world units). " +
             "Raise = wider band that triggers a charge; lower = player has to be near the orbit ring. Read by " +
             "BossBehavior.LoadConfig.")]
    public float bossInterceptionRadialTolerance = 2.5f;

    [Header("Boss - Charge")]
    [Tooltip("Seconds the red ! telegraph holds before the boss commits to its charge. Raise = more dodge time " +
             "(easier); lower = less reaction time (harder). Read by BossBehavior.LoadConfig.")]
    public float bossTelegraphDuration = 1.5f;

    [Tooltip("World-unit length of the charge path. Raise = boss covers more ground per charge; lower = " +
             "shorter dash. Read by BossBehavior.LoadConfig.")]
    public float bossChargeDistance = 15f;

    /// <summary>
    /// At the defaults a 15-unit charge at an average of 35 units per second takes about 0.43 s,
    /// much shorter than the 1.5 s telegraph before it.
    /// </summary>
    [Tooltip("Average world units per second across the charge (smoothed curve peaks at 1.5x this). Raise = " +
             "harder to dodge; lower = easier. Read by BossBehavior.LoadConfig.")]
    public float bossChargeSpeed = 35f;

    [Tooltip("World-unit width of the charge damage strip (matches the visual path). Raise = wider hit zone; " +
             "lower = narrower. Read by BossBehavior.LoadConfig.")]
    public float bossChargeStripWidth = 4f;

    [Header("Boss - Vulnerable")]
    [Tooltip("Seconds the boss stays vulnerable after a successful intercept by the player. Raise = bigger " +
             "attack window; lower = the punish window shrinks. Read by BossBehavior.LoadConfig.")]
    public float bossVulnerableDuration = 3.5f;

    /// <summary>
    /// SporeKing has its own pair of vulnerable fields further down, 4.5 s at 2 times by default.
    /// </summary>
    [Tooltip("Multiplier applied to player damage against the boss during the Vulnerable window. Raise = " +
             "bigger payoff for a clean intercept; lower = smaller. Read by BossBehavior.LoadConfig (sets " +
             "bossAI.incomingDamageMult).")]
    public float bossVulnerableDamageMult = 1.5f;

    // ═══════════════════════════════════════════
    // Boss AoE RETIRED, FD reshoot via BossBehavior.cs
    [Header("Boss - Slam (BossBehavior)")]
    [Tooltip("World units the boss leaps up before slamming. Raise = bigger telegraph arc in the air; lower = " +
             "quicker slam. Read by BossBehavior.LoadConfig.")]
    public float bossSlamJumpHeight = 6f;

    [Tooltip("Seconds the boss hovers at peak before crashing down. Raise = more time to dodge clear of " +
             "bossSlamRadius; lower = harder to escape. Read by BossBehavior.LoadConfig.")]
    public float bossSlamHoverDuration = 1.5f;

    [Tooltip("World-unit AOE radius of the slam damage zone (also drives the ground telegraph ring size). " +
             "Raise = larger danger zone; lower = smaller. Read by BossBehavior.LoadConfig.")]
    public float bossSlamRadius = 8f;

    [Tooltip("Seconds the boss is stuck recovering after slam before returning to the Circle phase. Raise = " +
             "longer punish window; lower = shorter. Read by BossBehavior.LoadConfig.")]
    public float bossRecoveryDuration = 1f;

    // ═══════════════════════════════════════════
    [Header("Boss - SporeKing")]
    [Tooltip("Scale multiplier on top of the normal mana-boss scale for the SporeKing model. Raise = bigger " +
             "silhouette and bigger collider; lower = closer to a normal Sporekin. Read by WaveManager " +
             "line 982 when spawning SporeKing.")]
    public float sporeKingScaleMultiplier = 1.35f;

    [Tooltip("Seconds the intro puddle stays alive. -1 = permanent (current ship default; the puddle persists " +
             "for the whole fight). Raise = longer-lived; lower = fades sooner. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingPuddleDuration = -1f;

    [Tooltip("World-unit radius of the intro puddle (the tree-drain and player-damage zone). Raise = bigger " +
             "no-go zone near the tree; lower = smaller. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingPuddleRadius = 8f;

    /// <summary>
    /// Worked at the defaults: standing in the puddle and one patch at once drains 2 × 3% = 6% of
    /// max health per second, which is 36 HP per second on 600 max HP.
    /// </summary>
    [Tooltip("Fraction of player max health drained per second per overlapping puddle / patch (0.03 = 3% per " +
             "second). Raise = puddle and patches bite harder; lower = lighter chip damage. Read by " +
             "SporeKingBehavior.LoadConfig (applied per overlapping hazard at line 597).")]
    public float sporeKingPuddleDrainPctPerSec = 0.03f;

    [Tooltip("Seconds the red ground telegraph shows before each slam lands. Raise = more dodge time; lower = " +
             "harder to dodge. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingTelegraphDuration = 0.75f;

    [Tooltip("Seconds the boss shakes in place as a windup tell before the slam jump. Raise = more telegraph; " +
             "lower = faster commit. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingShakeDuration = 1.0f;

    [Tooltip("World-unit radius of each spore patch placed during the Patch phase. Raise = bigger hazard " +
             "footprints; lower = smaller. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingPatchRadius = 8f;

    [Tooltip("Seconds between patch placements inside the Patch phase. Raise = patches drop slower; lower = " +
             "faster barrage. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingPatchInterBeat = 2f;

    /// <summary>
    /// At the defaults, three patches placed 2 s apart span about 4 s from first to last.
    /// </summary>
    [Tooltip("Maximum spore patches placed per Patch phase. Raise = more hazards to dodge per round; lower = " +
             "fewer. Read by SporeKingBehavior.LoadConfig.")]
    public int sporeKingMaxPatches = 3;

    [Tooltip("World-unit AOE radius of the slam hit (and the ground telegraph ring size). Raise = bigger " +
             "danger zone; lower = smaller. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingSlamRadius = 8f;

    /// <summary>
    /// If GetAttackDamage() returns 100, a slam at the default multiplier deals 250.
    /// </summary>
    [Tooltip("Multiplier on the boss's base attack damage for slam hits. Raise = slam hits harder; lower = " +
             "lighter. Read by SporeKingBehavior line 279 (damage = bossAI.GetAttackDamage() * this).")]
    public float sporeKingSlamDamageMult = 2.5f;

    [Tooltip("Seconds the boss hovers at peak before slamming. Raise = more time to dodge clear; lower = " +
             "harder to escape. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingSlamHoverDuration = 0.9f;

    [Tooltip("World units the boss leaps up before slamming. Raise = bigger telegraph arc; lower = quicker " +
             "slam. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingSlamJumpHeight = 7f;

    [Tooltip("Seconds the boss stays vulnerable after the slam recovery. Raise = bigger attack window; lower = " +
             "shorter punish. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingVulnerableDuration = 4.5f;

    [Tooltip("Multiplier on player damage against SporeKing during the Vulnerable window. Raise = bigger " +
             "payoff for a clean dodge; lower = smaller. Read by SporeKingBehavior.LoadConfig.")]
    public float sporeKingVulnerableDamageMult = 2f;

    /// <summary>
    /// A half-angle, so 35 degrees on each side of straight behind gives a 70-degree wedge.
    /// </summary>
    [Tooltip("Half-angle in degrees of the back-facing weakspot wedge. Hits inside this wedge count as " +
             "weakspot hits. Raise = bigger weakspot (easier); lower = tighter target (harder). Read by " +
             "SporeKingBehavior.LoadConfig (compared against behindAngle at line 829).")]
    public float sporeKingWeakspotBackAngle = 35f;

    /// <summary>
    /// Puddle and patch colors share the same default, so the two hazards look alike until one is
    /// changed. Alpha 0.86 lets a little of the floor show through.
    /// </summary>
    [Tooltip("RGBA color tint of the intro puddle hazard. Alpha controls how visible the floor stain is. " +
             "Read by SporeKingBehavior.LoadConfig.")]
    public Color sporeKingPuddleColor = new Color(0.16f, 0.04f, 0.24f, 0.86f);

    [Tooltip("RGBA color tint of patch hazards placed during the Patch phase. Alpha controls how visible the " +
             "floor stain is. Read by SporeKingBehavior.LoadConfig.")]
    public Color sporeKingPatchColor = new Color(0.16f, 0.04f, 0.24f, 0.86f);

    [Tooltip("Scale multiplier for the exact Sporekin death spore burst played at SporeKing puddle and patch creation points.")]
    public float sporeKingPuddleSporeScale = 4f;

    // ═══════════════════════════════════════════
    [Header("Player - Movement")]
    [Tooltip("Degrees per second the player turns to face the move direction. Raise = snappier turns; lower = " +
             "the character pivots slowly. Read by PlayerController3D line 65.")]
    public float playerRotationSpeed = 720f;

    /// <summary>
    /// At the default 0.15, a stick pushed 10% of the way still gives no movement and no aim.
    /// </summary>
    [Tooltip("Stick dead zone: input magnitudes below this read as zero (no movement, no aim). Raise = more " +
             "drift forgiven on a worn stick; lower = more sensitive to tiny inputs.")]
    public float playerInputDeadZone = 0.15f;

    [Header("Player - Dodge")]
    [Tooltip("Multiplier on player walk speed during the dodge burst. 1.5 = 50% faster for the dodge window. " +
             "Raise = bigger reposition per dodge; lower = shorter dash. Read by PlayerController3D line 329.")]
    public float dodgeBurstMultiplier = 1.5f;

    /// <summary>
    /// At the defaults a dodge covers walk speed × 1.5 × 0.5 s, three quarters of the distance a
    /// full second of walking would.
    /// </summary>
    [Tooltip("Seconds the dodge burst lasts. Raise = longer dash + longer i-frame window; lower = shorter. " +
             "Read by PlayerController3D line 330.")]
    public float dodgeDuration = 0.5f;

    [Header("Player - Combat")]
    [Tooltip("Seconds of invulnerability after the player takes damage (prevents instant chip-death from " +
             "overlapping hits). Raise = more lenient combat; lower = harder. Read by PlayerHealth line 65 and " +
             "SporeKingBehavior line 577 (used as the per-tick clamp for puddle drain).")]
    public float playerIFrameDuration = 0.5f;
    // ═══════════════════════════════════════════
    [Header("Boss Portal")]
    [Tooltip("World units between the boss spawn marker and where the boss portal appears. Raise = portal " +
             "lands farther from the boss spawn; lower = closer. Read by BossPortal line 83.")]
    public float portalMarkerDistance = 8f;

    [Tooltip("Seconds the player has to step into the portal before it auto-activates after a boss kill. " +
             "Raise = longer extract window; lower = the portal closes sooner. Read by BossPortal line 85.")]
    public float portalActivateTime = 5f;
    // ═══════════════════════════════════════════
    [Header("Arena")]

    [Tooltip("Half-size of the square arena boundary")]
    public float arenaHalfSize = 49f; // tuned up for new wave-count range

    // ═══════════════════════════════════════════
    // Utility methods - match DESIGN_CONTRACT.md formulas
    // ═══════════════════════════════════════════

    public float ComputeEnemyHP(int wave)
    {
        // A flat base, plus a linear per-wave term, plus a power term. At the defaults wave 1
        // gives 35 + 8 + 1 = 44, and wave 10 gives 35 + 80 + 10^1.3 ≈ 35 + 80 + 19.95 = 134.95.
        // Wave 0 gives 35, since 0^1.3 is 0. For a negative wave, Mathf.Pow returns NaN with this
        // non-integer exponent, so the whole result is NaN.
        return enemyHPBase + wave * enemyHPPerWave + Mathf.Pow(wave, enemyHPScalingPower);
    }

    public int ComputeEnemyHPInt(int wave)
    {
        // Rounds the float curve for callers that need whole HP: wave 10's 134.95 becomes 135.
        // Mathf.RoundToInt sends an exact .5 to the even neighbor, so a result of 44.5 would
        // become 44.
        return Mathf.RoundToInt(ComputeEnemyHP(wave));
    }

    public int ComputeEnemyXP(int wave)
    {
        // Pure int arithmetic with no rounding: wave 1 gives 10 + 3 = 13, and wave 20 gives 10 +
        // 60 = 70. There is no floor, so at the defaults any wave of −4 or lower gives negative
        // XP.
        return enemyXPBase + wave * enemyXPPerWave;
    }

    public float ComputeEnemySpeed(int wave)
    {
        // Square-root growth flattens out late: wave 1 gives 1 + 1 × 0.35 = 1.35, wave 16 gives 1
        // + 4 × 0.35 = 2.4, and wave 100 gives 1 + 10 × 0.35 = 4.5. Wave 0 returns the base 1, and
        // a negative wave gives NaN from Mathf.Sqrt.
        return enemySpeedBase + Mathf.Sqrt(wave) * enemySpeedScaling;
    }

    public float ComputeEnemyDamage(int wave)
    {
        // Purely linear with no cap: wave 1 gives 8 + 2 = 10, wave 50 gives 8 + 100 = 108, and
        // wave 0 returns the base 8.
        return enemyDmgBase + wave * enemyDmgPerWave;
    }
}
