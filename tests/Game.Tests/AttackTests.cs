using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>Attacks, experience and level-up, in a run started from the hub.</summary>
public class AttackTests : IDisposable
{
    // Each test gets the shipped config afresh, and the next one does too, whatever this one set.
    public AttackTests() => UnityEngine.Object.DestroyImmediate(GameBalanceConfig.Instance);

    /// <summary>
    /// Destroying the config again after the test means that a class which does not reset it, such
    /// as GuildTests, still starts from the shipped values.
    /// </summary>
    public void Dispose() => UnityEngine.Object.DestroyImmediate(GameBalanceConfig.Instance);

    [Fact]
    public void ThePunchHitsAnEnemyInRangeForItsDamage()
    {
        StartQuietRun();
        // Slot 0 holds the weapon a run starts with; with no test loadout set, that is the Punch.
        BaseAttack punch = AttackSlotManager.Instance.GetAttackInSlot(0);
        Assert.IsType<PunchAttack>(punch);

        Dummy enemy = PlaceDummy(2f);

        // RunUntil steps the loop until the Dummy reports a hit, and gives false if the 3-second
        // limit passes first.
        Assert.True(EngineLoop.RunUntil(() => enemy.hits > 0, 3f));
        // The loop stops on the first step with a hit, so damageTaken holds one hit's damage,
        // which must match GetDamage to three decimal places.
        Assert.Equal(punch.GetDamage(), enemy.damageTaken, 3);
        // A log line starting with "Exception" fails the test, so errors thrown inside engine
        // callbacks are not missed.
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void EnoughXPRaisesTheLevelAndShowsTheChoices()
    {
        StartQuietRun();
        ExperienceSystem xp = ExperienceSystem.Instance;
        // Level 1 needs 100 XP to reach level 2.
        Assert.Equal(100, xp.XPRequiredForNextLevel);

        xp.AddXPDirect(99);
        // Two frames let the level-up be processed and the panel built before the UI is read.
        EngineLoop.Step(2);
        Assert.Equal(1, xp.CurrentLevel);
        // At 99 of 100 XP there is no level-up, so the panel stays hidden and ShownCards gives an
        // empty array.
        Assert.Empty(ShownCards());

        xp.AddXPDirect(1);
        EngineLoop.Step(2);

        Assert.Equal(2, xp.CurrentLevel);
        Assert.Equal(2, PlayerStats.Instance.runLevel);
        // The bar grows by 20% per level: 100 × 1.2 = 120.
        Assert.Equal(120, xp.XPRequiredForNextLevel);
        // An open level-up panel pauses the game until a card is chosen.
        Assert.True(PauseManager.Instance.IsPaused);
        Assert.Equal("LEVEL 2!", ShownTitle());
        // At level 2 every card is a new mana attack while a mana slot is free.
        string[] cards = ShownCards();
        Assert.Equal(3, cards.Length);
        // Three distinct names, so no attack is offered twice on one panel.
        Assert.Equal(3, cards.Distinct().Count());
        Assert.All(cards, name => Assert.Contains(name, ManaAttackNames));
        // The skip stays hidden while a slot is still free;
        // SkipShowsOnceEveryAttackAndPerkSlotIsFullAndGrantsXP checks the other side.
        Assert.False(SkipShown());
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void ChoosingANewAttackEquipsItInTheNextFreeSlotAndResumes()
    {
        // From level 3 cards may roll perks, swaps and upgrades; this run rolls only new attacks.
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        cfg.cardPerkRollChance = 0f;
        cfg.cardPhysicalSwapChance = 0f;
        cfg.cardDupeBaseChance = 0f;
        cfg.cardDupeFavorScale = 0f;
        StartQuietRun();
        // The handler must be in place before the level-up, or the offer list would stay empty.
        List<LevelUpChoice> offer = CaptureOffers();

        Play.LevelUp();
        // offer is refilled in place, so offer[1] is the second card of the panel now shown.
        LevelUpChoice second = offer[1];
        Assert.Equal(LevelUpChoiceType.New, second.choiceType);
        // Choose(1) holds Digit2, the key for the second card.
        Choose(1);

        Assert.False(PauseManager.Instance.IsPaused);
        Assert.Empty(ShownCards());
        BaseAttack equipped = AttackSlotManager.Instance.GetAttackInSlot(1);
        Assert.Equal(second.displayName, equipped.attackName);
        Assert.Equal(1, equipped.level);
        // Slot 1 is filled first and slot 2 stays empty until the next new attack.
        Assert.Null(AttackSlotManager.Instance.GetAttackInSlot(2));

        Play.LevelUp();
        // An attack already equipped is not offered again as a new card.
        Assert.DoesNotContain(offer, c => c.displayName == second.displayName);
        string third = offer[0].displayName;
        Choose(0);
        Assert.Equal(third, AttackSlotManager.Instance.GetAttackInSlot(2).attackName);
        // Filling the mana slots leaves the slot-0 Punch in place.
        Assert.IsType<PunchAttack>(AttackSlotManager.Instance.GetAttackInSlot(0));
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void ChoosingAnUpgradeRaisesThatAttacksLevel()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // The test loadout fills both mana slots, with FireBurst in slot 1 and ShadowStrike in
        // slot 2.
        cfg.testLoadoutEnabled = true;
        cfg.testSlot1Attack = AttackType.FireBurst;
        cfg.testSlot2Attack = AttackType.ShadowStrike;
        StartQuietRun();
        List<LevelUpChoice> offer = CaptureOffers();

        // With both mana slots taken, the level-2 cards upgrade what is equipped.
        Play.LevelUp();
        Assert.All(offer, c => Assert.Equal(LevelUpChoiceType.Upgrade, c.choiceType));
        // Sorted, so only which cards appear is checked and not their order; the Punch in slot 0
        // is upgradable too.
        Assert.Equal(new[] { "Flame Burst", "Punch", "Shadow Strike" }, offer.Select(c => c.displayName).OrderBy(n => n));
        // FindIndex turns the wanted card into its position, and so into its number key.
        Choose(offer.FindIndex(c => c.displayName == "Flame Burst"));

        // Only the chosen Flame Burst in slot 1 gains a level; slots 0 and 2 stay at 1.
        Assert.Equal(2, AttackSlotManager.Instance.GetAttackInSlot(1).level);
        Assert.Equal(1, AttackSlotManager.Instance.GetAttackInSlot(0).level);
        Assert.Equal(1, AttackSlotManager.Instance.GetAttackInSlot(2).level);
        Assert.False(PauseManager.Instance.IsPaused);
    }

    [Fact]
    public void QueuedLevelUpsAreShownOneAtATime()
    {
        StartQuietRun();
        ExperienceSystem xp = ExperienceSystem.Instance;

        // 225 XP passes 100 for level 2 and then 120 for level 3, leaving 5 over.
        xp.AddXPDirect(100 + 120 + 5);
        EngineLoop.Step(2);
        Assert.Equal("LEVEL 2!", ShownTitle());
        // Level 2 is on screen and level 3 waits in the queue.
        Assert.Equal(1, xp.PendingLevelUps);

        Choose(0);
        // Choosing a card shows the queued level-up at once, so the game stays paused.
        Assert.True(PauseManager.Instance.IsPaused);
        Assert.Equal("LEVEL 3!", ShownTitle());
        Assert.Equal(3, xp.CurrentLevel);
        Assert.Equal(0, xp.PendingLevelUps);

        Choose(0);
        Assert.False(PauseManager.Instance.IsPaused);
        // With the queue empty, the game resumes; level 3 needs 120 × 1.2 = 144.
        Assert.Equal(144, xp.XPRequiredForNextLevel);
    }

    [Fact]
    public void SkipShowsOnceEveryAttackAndPerkSlotIsFullAndGrantsXP()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        cfg.testLoadoutEnabled = true;
        // WaterWave and WindSlash fill both mana slots, so only the perk slots are still open.
        cfg.testSlot1Attack = AttackType.WaterWave;
        cfg.testSlot2Attack = AttackType.WindSlash;
        StartQuietRun();
        List<LevelUpChoice> offer = CaptureOffers();
        ExperienceSystem xp = ExperienceSystem.Instance;

        Play.LevelUp();
        // The perk slots are still free at this first level-up, so no skip is offered.
        Assert.False(SkipShown());
        Choose(0);

        // Two distinct stones fill the perk slots.
        PerkManager.Instance.AddStack(PerkType.GravityStone);
        PerkManager.Instance.AddStack(PerkType.EarthStone);
        int strBefore = PlayerStats.Instance.TotalSTR;
        PerkManager.Instance.AddStack(PerkType.GravityStone);
        // A second GravityStone stack raises TotalSTR by exactly 1.
        Assert.Equal(strBefore + 1, PlayerStats.Instance.TotalSTR);

        Play.LevelUp();
        Assert.True(SkipShown());
        // Every perk slot is taken, so perk cards only stack the two owned stones.
        Assert.DoesNotContain(offer, c => c.isPerk && c.choiceType == LevelUpChoiceType.New);

        // Holding Shift+S for 1.6 seconds takes the skip and closes the panel.
        Play.Hold(1.6f, Key.LeftShift, Key.S);
        Assert.False(PauseManager.Instance.IsPaused);
        // Two level-ups have been taken, the first by a card and the second by the skip.
        Assert.Equal(3, xp.CurrentLevel);
        // The skip granted a tenth of the bar: the rest of it, and not one XP less, levels up.
        int granted = Mathf.RoundToInt(xp.XPRequiredForNextLevel * cfg.skipXPPercent);
        // With a bar of 144 and a tenth granted, RoundToInt(14.4) = 14; adding 144 − 14 − 1 = 129
        // leaves the bar one XP short.
        xp.AddXPDirect(xp.XPRequiredForNextLevel - granted - 1);
        Assert.Equal(0, xp.PendingLevelUps);
        xp.AddXPDirect(1);
        Assert.Equal(1, xp.PendingLevelUps);
    }

    /// <summary>
    /// One theory case for each AttackType other than None.
    /// </summary>
    public static IEnumerable<object[]> AllAttacks()
        => Enum.GetValues(typeof(AttackType)).Cast<AttackType>().Where(t => t != AttackType.None).Select(t => new object[] { t });

    [Theory]
    [MemberData(nameof(AllAttacks))]
    public void EachAttackInTheTestLoadoutDamagesAnEnemyInItsRange(AttackType type)
    {
        // These three weapons go in slot 0 and every other attack goes in mana slot 1.
        bool weapon = type == AttackType.Punch || type == AttackType.SwordShield || type == AttackType.BowArrow;
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        cfg.testLoadoutEnabled = true;
        cfg.testAttackLevel = 2;
        if (weapon) cfg.testSlot0Weapon = type;
        else cfg.testSlot1Attack = type;
        StartQuietRun();

        BaseAttack attack = AttackSlotManager.Instance.GetAttackInSlot(weapon ? 0 : 1);
        // The class name less "Attack" must equal the enum name, so FireBurst must be a
        // FireBurstAttack.
        Assert.Equal(type.ToString(), attack.GetType().Name.Replace("Attack", ""));
        Assert.Equal(2, attack.level);
        // Only the attack under test may hit: the slot-0 Punch stays idle beside a mana attack.
        if (!weapon) AttackSlotManager.Instance.GetAttackInSlot(0).enabled = false;

        Dummy enemy = PlaceDummy(2f);

        // The message names the attack, so a failing case shows which one dealt no damage.
        Assert.True(EngineLoop.RunUntil(() => enemy.damageTaken > 0f, 3f), type + " dealt no damage");
        Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void ANewLightBeamReachesAFartherEnemyFromItsFirstTick()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        cfg.testLoadoutEnabled = true;
        cfg.testAttackLevel = 2;
        cfg.testSlot1Attack = AttackType.LightBeam;
        StartQuietRun();
        // The Punch is turned off, so every hit counted comes from the beam.
        AttackSlotManager.Instance.GetAttackInSlot(0).enabled = false;

        // At level 2 the beam stops just past the third enemy in its path: here, close by.
        Dummy[] close = { PlaceDummy(2f), PlaceDummy(2.5f), PlaceDummy(3f) };
        // The loop waits for the beam's first hit and then runs 1.5 seconds more, so the beam's
        // ticks on the nearest Dummy are all counted.
        Assert.True(EngineLoop.RunUntil(() => close[0].hits > 0, 3f));
        EngineLoop.RunSeconds(1.5f);
        // Destroying them runs Dummy.OnDestroy, which takes them off the active enemy list before
        // the far target is placed.
        foreach (Dummy d in close) UnityEngine.Object.DestroyImmediate(d.gameObject);

        // The next beam hits its farther target on as many ticks as the first beam hit its nearest.
        Dummy far = PlaceDummy(6f);
        Assert.True(EngineLoop.RunUntil(() => far.hits > 0, 3f));
        EngineLoop.RunSeconds(1.5f);
        // The far Dummy must take as many ticks as the first beam's nearest one did.
        Assert.Equal(close[0].hits, far.hits);
    }

    // ─── Helpers ─────────────────────────────────

    private static readonly string[] ManaAttackNames =
    {
        "Rock Shot", "Flame Burst", "Chain Lightning", "Light Beam", "Gravity Well", "Healing Pulse",
        "Shadow Strike", "Tidal Wave", "Wind Slash",
    };

    /// <summary>A fresh run from the hub, its waves stopped before the first portal opens so only the test's targets are about.</summary>
    private static void StartQuietRun()
    {
        Play.StartRun();
        WaveManager.Instance.StopWaves();
    }

    /// <summary>
    /// The target goes the given distance from the player on the side away from the tree, on the
    /// player's height.
    /// </summary>
    private static Dummy PlaceDummy(float distance)
    {
        Vector3 player = GameObject.FindWithTag("Player").transform.position;
        Vector3 away = player - TreeHealth.Instance.transform.position;
        // Zeroing y keeps the offset flat, so the distance is measured along the ground.
        away.y = 0f;
        var go = new GameObject("TestSlime");
        go.transform.position = player + away.normalized * distance;
        // The collider is added before the Dummy because Dummy.Awake reads it with GetComponent.
        CapsuleCollider body = go.AddComponent<CapsuleCollider>();
        body.center = Vector3.up;
        return go.AddComponent<Dummy>();
    }

    private static List<LevelUpChoice> CaptureOffers()
    {
        var offer = new List<LevelUpChoice>();
        // Each offer clears and refills the same list, so the caller's reference always shows the
        // latest cards.
        AttackSlotManager.Instance.OnLevelUpChoicesReady += choices => { offer.Clear(); offer.AddRange(choices); };
        return offer;
    }

    /// <summary>Holds the card's number key as long as LevelUpUI asks (1.5 s), then lets go.</summary>
    private static void Choose(int card) => Play.Hold(1.6f, Key.Digit1 + card);

    // The level-up panel sits on the HUD canvas; these read the panel's own state.
    private static Transform Panel()
        => UnityEngine.Object.FindObjectsByType<RectTransform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Single(t => t.name == "LevelUpPanel");

    /// <summary>
    /// Gives an empty array while the panel is hidden, otherwise the titles of the active cards
    /// among Card_0 to Card_2.
    /// </summary>
    private static string[] ShownCards()
    {
        Transform panel = Panel();
        if (!panel.gameObject.activeSelf) return new string[0];
        return Enumerable.Range(0, 3).Select(i => panel.Find("Card_" + i)).Where(c => c.gameObject.activeSelf)
            .Select(c => c.Find("CardTitle").GetComponent<Text>().text).ToArray();
    }

    private static string ShownTitle() => Panel().Find("Title").GetComponent<Text>().text;

    /// <summary>
    /// The panel must be active as well, since the button can stay activeSelf under a hidden panel.
    /// </summary>
    private static bool SkipShown() => Panel().gameObject.activeSelf && Panel().Find("SkipButton").gameObject.activeSelf;

    /// <summary>A standing target: registered as enemies are, it keeps count of the damage it takes by any path.</summary>
    private sealed class Dummy : BaseEnemyAI
    {
        /// <summary>
        /// The sum of every hit, read by tests that check the damage dealt.
        /// </summary>
        public float damageTaken;
        /// <summary>
        /// How many hits landed; LightBeam compares these counts between two targets.
        /// </summary>
        public int hits;

        /// <summary>
        /// The base Awake is not called; the Dummy takes only its collider and enough health not to
        /// die in a test.
        /// </summary>
        protected override void Awake()
        {
            capsuleCollider = GetComponent<CapsuleCollider>();
            maxHealth = 100000f;
            currentHealth = maxHealth;
        }

        /// <summary>
        /// Registering in Start puts the Dummy on the list of active enemies, where attacks look
        /// for targets.
        /// </summary>
        protected override void Start() => RegisterActiveEnemy(this);

        /// <summary>
        /// Update and UpdateAI do nothing, so the Dummy neither moves nor attacks.
        /// </summary>
        protected override void Update() { }

        /// <summary>
        /// Unregistering keeps a destroyed Dummy off the list of targets for later steps.
        /// </summary>
        protected override void OnDestroy() => UnregisterActiveEnemy(this);

        protected override void UpdateAI() { }

        /// <summary>
        /// Stuns are ignored, and they count as no hit.
        /// </summary>
        public override void Stun(float duration) { }

        /// <summary>
        /// Every damage overload goes through Hit, so damage is counted whatever the path.
        /// </summary>
        public override void TakeDamage(float damageAmount) => Hit(damageAmount);

        public override void TakeDamage(float damageAmount, HitEffectType hitEffect) => Hit(damageAmount);

        public override void TakeDamageFromMana(float damageAmount) => Hit(damageAmount);

        public override void TakeDamageFromMana(float damageAmount, HitEffectType hitEffect) => Hit(damageAmount);

        public override void TakeDamageNoVFX(float damageAmount, bool isMana = false) => Hit(damageAmount);

        public override void TakeDamageNoAggro(float damageAmount) => Hit(damageAmount);

        private void Hit(float damageAmount)
        {
            damageTaken += damageAmount;
            hits++;
            // Health still falls, but from 100,000 it never reaches zero in these tests.
            currentHealth -= damageAmount;
        }
    }
}
