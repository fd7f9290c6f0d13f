/*
 * Turns each level-up into a set of cards and carries out the card picked. HandleLevelUp, fed by
 * ExperienceSystem's OnLevelUp, works out the stat points, builds an offer from what is free,
 * upgradable or stackable, and raises OnLevelUpChoicesReady; the picked LevelUpChoice comes back
 * through ApplyChoice. The offeredAttacks map, refilled on every offer, is the only link from an
 * attack card back to its AttackType, so ApplyChoice needs a card from the latest offer. Attacks
 * live as components on this object and are kept in the slots array, which only Equip and Remove
 * change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's attack and perk slots: builds the level-up choices and applies the one picked.
/// Slot 0 holds the physical weapon (the Punch by default, or the Sword & Shield or the Bow through
/// a swap); slots 1 and up hold mana attacks. The number of open slots comes from PlayerStats.
/// </summary>
public class AttackSlotManager : MonoBehaviour
{
    public static AttackSlotManager Instance { get; private set; }

    /// <summary>
    /// Listeners get the cards built for the new level; the card picked has to be handed back to
    /// ApplyChoice as the same object, since attack cards are looked up by it.
    /// </summary>
    public event Action<List<LevelUpChoice>> OnLevelUpChoicesReady;

    private const int CardCount = 3;

    /// <summary>
    /// Slot 0 candidates; a swap card can only offer one of these that is not already equipped, so
    /// with the Punch in slot 0 the swaps are the Sword &amp; Shield and the Bow.
    /// </summary>
    private static readonly AttackType[] PhysicalWeapons =
    {
        AttackType.Punch, AttackType.SwordShield, AttackType.BowArrow,
    };

    /// <summary>
    /// The only attacks a New card can put into slots 1 and up.
    /// </summary>
    private static readonly AttackType[] ManaAttacks =
    {
        AttackType.RockShot, AttackType.FireBurst, AttackType.LightningChain, AttackType.LightBeam,
        AttackType.GravityWell, AttackType.HealingPulse, AttackType.ShadowStrike, AttackType.WaterWave,
        AttackType.WindSlash,
    };

    /// <summary>
    /// Every PerkType value, in declaration order; each is sorted into the new or the stack pool
    /// per offer.
    /// </summary>
    private static readonly PerkType[] Perks = (PerkType[])Enum.GetValues(typeof(PerkType));

    /// <summary>
    /// Length fixed at Awake from maxSlots; index 0 is the physical weapon, and only the first
    /// GetActiveAttackSlots entries are filled by New cards.
    /// </summary>
    private BaseAttack[] slots;
    private int pendingStatPoints;
    /// <summary>The attack behind each attack card of the offer on screen.</summary>
    private readonly Dictionary<LevelUpChoice, AttackType> offeredAttacks = new Dictionary<LevelUpChoice, AttackType>();

    private void Awake()
    {
        Instance = this;
        // GameBalanceConfig.Instance is read without a null check here, so it must exist before
        // this component is added.
        slots = new BaseAttack[GameBalanceConfig.Instance.maxSlots];
    }

    private void Start()
    {
        // Without an ExperienceSystem at Start, level-ups never reach this manager and no cards
        // are ever offered.
        if (ExperienceSystem.Instance != null)
            ExperienceSystem.Instance.OnLevelUp += HandleLevelUp;
        // Skipped when slot 0 is already filled, for example by a ClearForNewRun that ran before
        // Start.
        if (slots[0] == null) Equip(AttackType.Punch, 0);
    }

    private void OnDestroy()
    {
        if (ExperienceSystem.Instance != null)
            ExperienceSystem.Instance.OnLevelUp -= HandleLevelUp;
        if (Instance == this) Instance = null;
    }

    /// <summary>The attack in a slot, or null for an empty slot.</summary>
    public BaseAttack GetAttackInSlot(int slot) => slot >= 0 && slot < slots.Length ? slots[slot] : null;

    /// <summary>Stat points the level-up on screen is worth: 2 on every levelPointDoubleInterval-th level, else 1.</summary>
    public int GetPendingStatPoints() => pendingStatPoints;

    public int GetActiveAttackSlots()
    {
        // Capped at the array length so callers never index past slots; e.g. PlayerStats allowing
        // 5 with maxSlots 4 gives 4.
        int open = PlayerStats.Instance != null ? PlayerStats.Instance.GetMaxAttackSlots() : GameBalanceConfig.Instance.baseAttackSlots;
        return Mathf.Min(open, slots.Length);
    }

    public int GetActivePerkSlots()
    {
        return PlayerStats.Instance != null ? PlayerStats.Instance.GetMaxPerkSlots() : GameBalanceConfig.Instance.basePerkSlots;
    }

    public void ApplyChoice(LevelUpChoice choice)
    {
        // Perk cards never enter offeredAttacks; they go straight to PerkManager as one more
        // stack.
        if (choice.isPerk)
        {
            if (PerkManager.Instance != null) PerkManager.Instance.AddStack(choice.perkType);
            return;
        }
        // The Skip card and any card from an older offer are not in the map, so they do nothing.
        if (!offeredAttacks.TryGetValue(choice, out AttackType type)) return;

        if (choice.isWeaponSwap)
        {
            // The old weapon is removed and unequipped before the new one is added to slot 0.
            Remove(0);
            Equip(type, 0);
        }
        else if (choice.choiceType == LevelUpChoiceType.New)
        {
            // No free mana slot left means the pick is not applied.
            int slot = GetFreeManaSlot();
            if (slot >= 0) Equip(type, slot);
        }
        else
        {
            BaseAttack attack = FindEquipped(type);
            if (attack != null) attack.LevelUpAttack();
        }
    }

    /// <summary>
    /// Drops every attack and perk and equips the run's starting loadout: the Punch in slot 0, or
    /// GameBalanceConfig's test loadout when it is enabled.
    /// </summary>
    public void ClearForNewRun()
    {
        // Slot 0 is cleared too, so every branch below equips a weapon there again.
        for (int i = 0; i < slots.Length; i++) Remove(i);
        offeredAttacks.Clear();
        pendingStatPoints = 0;
        if (PerkManager.Instance != null) PerkManager.Instance.ClearPerks();

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (!cfg.testLoadoutEnabled)
        {
            Equip(AttackType.Punch, 0);
            return;
        }

        // None in slot 0 keeps the Punch; None in a mana slot leaves it empty.
        if (cfg.testSlot0Weapon != AttackType.None) EquipForTest(cfg.testSlot0Weapon, 0, cfg.testAttackLevel);
        else Equip(AttackType.Punch, 0);
        // Test attacks go straight into slots 1 and 2, without checking how many slots PlayerStats
        // opens.
        if (cfg.testSlot1Attack != AttackType.None) EquipForTest(cfg.testSlot1Attack, 1, cfg.testAttackLevel);
        if (cfg.testSlot2Attack != AttackType.None) EquipForTest(cfg.testSlot2Attack, 2, cfg.testAttackLevel);
    }

    private void HandleLevelUp(int newLevel)
    {
        int interval = GameBalanceConfig.Instance.levelPointDoubleInterval;
        // With an interval of 5, level 10 is worth 2 points and level 7 is worth 1; an interval of
        // 0 or less always gives 1.
        pendingStatPoints = interval > 0 && newLevel % interval == 0 ? 2 : 1;
        OnLevelUpChoicesReady?.Invoke(BuildChoices(newLevel));
    }

    // ─── Choices ─────────────────────────────────

    /// <summary>
    /// Up to three cards, no two alike. Below level 3 every card is an attack: a new one while a mana
    /// slot is free, else an upgrade. From level 3 each card may roll a weapon swap (one per offer), a
    /// perk, and an upgrade or stack instead of something new (more likely with FAVOR). A card whose
    /// roll finds nothing takes whatever is left; with nothing left at all, one NO ROLL card shows.
    /// </summary>
    private List<LevelUpChoice> BuildChoices(int level)
    {
        // Cards from the previous offer stop mapping to attacks from here on.
        offeredAttacks.Clear();
        GameBalanceConfig cfg = GameBalanceConfig.Instance;

        var newAttacks = new List<AttackType>();
        // With every open mana slot filled, no New attack card can appear.
        if (GetFreeManaSlot() >= 0)
            foreach (AttackType t in ManaAttacks)
                if (FindEquipped(t) == null) newAttacks.Add(t);

        var upgrades = new List<AttackType>();
        // The slot 0 weapon counts too, so it can be upgraded like any mana attack.
        for (int i = 0; i < slots.Length; i++)
            if (slots[i] != null && !slots[i].IsMaxLevel()) upgrades.Add(TypeOf(slots[i]));

        var swaps = new List<AttackType>();
        foreach (AttackType t in PhysicalWeapons)
            if (FindEquipped(t) == null) swaps.Add(t);

        var newPerks = new List<PerkType>();
        var stackPerks = new List<PerkType>();
        PerkManager perks = PerkManager.Instance;
        if (perks != null)
        {
            // A new perk needs a free perk slot; stacking a perk already held does not.
            bool perkSlotFree = perks.GetActivePerkCount() < GetActivePerkSlots();
            foreach (PerkType p in Perks)
            {
                if (perks.GetStacks(p) == 0) { if (perkSlotFree) newPerks.Add(p); }
                else if (!perks.IsMaxStacks(p)) stackPerks.Add(p);
            }
        }

        bool rolls = level >= 3;
        // FAVOR as a share of maxStatPoints, capped at 1; e.g. 25 of 100 gives 0.25, so dupeChance
        // is the base chance plus a quarter of the FAVOR scale.
        float favor = PlayerStats.Instance != null ? Mathf.Clamp01((float)PlayerStats.Instance.TotalFAVOR / cfg.maxStatPoints) : 0f;
        float dupeChance = cfg.cardDupeBaseChance + cfg.cardDupeFavorScale * favor;
        bool swapOffered = false;

        var choices = new List<LevelUpChoice>();
        for (int card = 0; card < CardCount; card++)
        {
            LevelUpChoice choice = null;
            // swapOffered turns true only when a swap card was actually made, so with an empty
            // swap pool later cards keep rolling for one.
            if (rolls && !swapOffered && UnityEngine.Random.value < cfg.cardPhysicalSwapChance)
            {
                choice = TakeAttack(swaps, a => MakeAttackCard(a, LevelUpChoiceType.New, true));
                swapOffered = choice != null;
            }
            if (choice == null && rolls && UnityEngine.Random.value < cfg.cardPerkRollChance)
            {
                // The dupe roll only picks which pool is tried first; the other pool is the
                // fallback.
                choice = UnityEngine.Random.value < dupeChance
                    ? TakePerk(stackPerks, LevelUpChoiceType.Upgrade) ?? TakePerk(newPerks, LevelUpChoiceType.New)
                    : TakePerk(newPerks, LevelUpChoiceType.New) ?? TakePerk(stackPerks, LevelUpChoiceType.Upgrade);
            }
            if (choice == null)
            {
                // Below level 3 dupe is always false, so a new attack comes before an upgrade.
                bool dupe = rolls && UnityEngine.Random.value < dupeChance;
                choice = dupe
                    ? TakeUpgrade(upgrades) ?? TakeAttack(newAttacks, a => MakeAttackCard(a, LevelUpChoiceType.New, false))
                    : TakeAttack(newAttacks, a => MakeAttackCard(a, LevelUpChoiceType.New, false)) ?? TakeUpgrade(upgrades);
            }
            // This fallback has no level check, so perks can fill cards below level 3 once the
            // attack pools are empty.
            if (choice == null)
                choice = TakePerk(newPerks, LevelUpChoiceType.New) ?? TakePerk(stackPerks, LevelUpChoiceType.Upgrade);
            // Pools only shrink, so once a card finds nothing every later card would too.
            if (choice == null) break;
            choices.Add(choice);
        }

        if (choices.Count == 0)
        {
            // The Skip card is neither a perk nor in offeredAttacks, so ApplyChoice ignores it.
            choices.Add(new LevelUpChoice
            {
                choiceType = LevelUpChoiceType.Skip,
                displayName = "Nothing left",
                description = "Every attack and perk is maxed.",
                color = Color.gray,
            });
        }
        return choices;
    }

    private LevelUpChoice TakeAttack(List<AttackType> pool, Func<AttackType, LevelUpChoice> make)
    {
        if (pool.Count == 0) return null;
        // Drawing and removing at random keeps each attack to at most one card per offer.
        int i = UnityEngine.Random.Range(0, pool.Count);
        AttackType type = pool[i];
        pool.RemoveAt(i);
        LevelUpChoice choice = make(type);
        // Stores the card's attack for ApplyChoice.
        offeredAttacks[choice] = type;
        return choice;
    }

    private LevelUpChoice TakeUpgrade(List<AttackType> pool) => TakeAttack(pool, MakeUpgradeCard);

    private LevelUpChoice TakePerk(List<PerkType> pool, LevelUpChoiceType kind)
    {
        if (pool.Count == 0) return null;
        int i = UnityEngine.Random.Range(0, pool.Count);
        PerkType perk = pool[i];
        pool.RemoveAt(i);

        // No null check is needed: the perk pools are only filled when PerkManager.Instance
        // exists.
        int stacks = PerkManager.Instance.GetStacks(perk);
        // The points one more stack adds; e.g. at 2 stacks it is GetPointsForStacks(3) minus
        // GetPointsForStacks(2).
        int gained = PerkManager.GetPointsForStacks(stacks + 1) - PerkManager.GetPointsForStacks(stacks);
        string stat = PerkStat(perk);
        return new LevelUpChoice
        {
            choiceType = kind,
            isPerk = true,
            perkType = perk,
            displayName = PerkName(perk),
            description = perk == PerkType.GravityStone ? $"+{gained} {stat} and harder knockback" : $"+{gained} {stat}",
            statsPreview = $"Stack {stacks} → {stacks + 1}",
            color = PerkColor(perk),
        };
    }

    /// <summary>A card for an attack not yet equipped; its text comes from a throwaway instance of the attack.</summary>
    private LevelUpChoice MakeAttackCard(AttackType type, LevelUpChoiceType kind, bool isSwap)
    {
        GameObject probeObject = new GameObject("AttackCardProbe");
        // AddComponent on the new, active object runs the attack's Awake, so the fields read below
        // can be filled there.
        BaseAttack probe = (BaseAttack)probeObject.AddComponent(ComponentType(type));
        var choice = new LevelUpChoice
        {
            choiceType = kind,
            isWeaponSwap = isSwap,
            displayName = probe.attackName,
            description = probe.description,
            statsPreview = probe.GetStatsText(),
            color = probe.attackColor,
        };
        // DestroyImmediate removes the probe at once, so it never reaches Start or Update as a
        // live attack.
        DestroyImmediate(probeObject);
        return choice;
    }

    /// <summary>An upgrade card; the preview shows the equipped attack's stats one level up.</summary>
    private LevelUpChoice MakeUpgradeCard(AttackType type)
    {
        // Never null: upgrade pools hold only equipped attacks.
        BaseAttack attack = FindEquipped(type);
        // The level is raised only to render the next level's stats and is restored at once, so
        // the equipped attack is unchanged.
        attack.level++;
        string preview = attack.GetStatsText();
        attack.level--;
        return new LevelUpChoice
        {
            choiceType = LevelUpChoiceType.Upgrade,
            displayName = attack.attackName,
            description = attack.description,
            statsPreview = preview,
            color = attack.attackColor,
        };
    }

    private static string PerkName(PerkType perk)
    {
        switch (perk)
        {
            case PerkType.GravityStone: return "Gravity Stone";
            case PerkType.VitalityStone: return "Vitality Stone";
            case PerkType.QuickStone: return "Quick Stone";
            case PerkType.OmniStone: return "Omni Stone";
            // Any other PerkType falls to the Earth Stone name, stat and colour in these three
            // switches.
            default: return "Earth Stone";
        }
    }

    /// <summary>The stat each stone feeds, as PlayerStats adds the stone points.</summary>
    private static string PerkStat(PerkType perk)
    {
        switch (perk)
        {
            case PerkType.GravityStone: return "STR";
            case PerkType.VitalityStone: return "VIT";
            case PerkType.QuickStone: return "SPD";
            case PerkType.OmniStone: return "INT";
            default: return "DEF";
        }
    }

    private static Color PerkColor(PerkType perk)
    {
        switch (perk)
        {
            case PerkType.GravityStone: return new Color(0.55f, 0.35f, 0.85f);
            case PerkType.VitalityStone: return new Color(0.9f, 0.3f, 0.35f);
            case PerkType.QuickStone: return new Color(0.35f, 0.9f, 0.9f);
            case PerkType.OmniStone: return new Color(0.35f, 0.5f, 1f);
            default: return new Color(0.65f, 0.5f, 0.3f);
        }
    }

    // ─── Slots ───────────────────────────────────

    private void Equip(AttackType type, int slot)
    {
        // Overwrites the slot without unequipping what was there; callers Remove first or pass an
        // empty slot.
        BaseAttack attack = (BaseAttack)gameObject.AddComponent(ComponentType(type));
        attack.Initialize(transform, slot);
        slots[slot] = attack;
    }

    private void EquipForTest(AttackType type, int slot, int level)
    {
        Equip(type, slot);
        // Level starts at 1, so level 3 means two LevelUpAttack calls.
        for (int i = 1; i < level; i++) slots[slot].LevelUpAttack();
    }

    private void Remove(int slot)
    {
        BaseAttack attack = slots[slot];
        if (attack == null) return;
        // The slot is emptied before Unequip runs; Destroy then takes the component away at the
        // end of the frame.
        slots[slot] = null;
        attack.Unequip();
        if (attack is PunchAttack punch) punch.ResetVisual();
        Destroy(attack);
    }

    /// <summary>The first open mana slot (1 and up) with no attack, or -1.</summary>
    private int GetFreeManaSlot()
    {
        int open = GetActiveAttackSlots();
        // Starts at 1 to skip the weapon slot; e.g. with 3 open slots and slot 1 filled it returns
        // 2.
        for (int i = 1; i < open; i++)
            if (slots[i] == null) return i;
        return -1;
    }

    private BaseAttack FindEquipped(AttackType type)
    {
        Type component = ComponentType(type);
        // Matches the exact component type, so a subclass of an attack does not count as that
        // attack.
        foreach (BaseAttack attack in slots)
            if (attack != null && attack.GetType() == component) return attack;
        return null;
    }

    private static AttackType TypeOf(BaseAttack attack)
    {
        // Linear scan of the enum; None maps to no component type, so an attack of no listed type
        // gives None.
        foreach (AttackType t in Enum.GetValues(typeof(AttackType)))
            if (ComponentType(t) == attack.GetType()) return t;
        return AttackType.None;
    }

    private static Type ComponentType(AttackType type)
    {
        switch (type)
        {
            case AttackType.Punch: return typeof(PunchAttack);
            case AttackType.SwordShield: return typeof(SwordShieldAttack);
            case AttackType.BowArrow: return typeof(BowArrowAttack);
            case AttackType.RockShot: return typeof(RockShotAttack);
            case AttackType.FireBurst: return typeof(FireBurstAttack);
            case AttackType.LightningChain: return typeof(LightningChainAttack);
            case AttackType.LightBeam: return typeof(LightBeamAttack);
            case AttackType.GravityWell: return typeof(GravityWellAttack);
            case AttackType.HealingPulse: return typeof(HealingPulseAttack);
            case AttackType.ShadowStrike: return typeof(ShadowStrikeAttack);
            case AttackType.WaterWave: return typeof(WaterWaveAttack);
            case AttackType.WindSlash: return typeof(WindSlashAttack);
            default: return null;
        }
    }
}
