using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Perks taken this run, their stacks and the bonuses they give. Each stone adds the stat points of
/// GameBalanceConfig.perkStackPointCurve for its stacks to one stat (PlayerStats' Total*).
/// </summary>
public class PerkManager : MonoBehaviour
{
    public static PerkManager Instance { get; private set; }

    private static readonly Dictionary<PerkType, Sprite> iconCache = new Dictionary<PerkType, Sprite>();

    private readonly Dictionary<PerkType, int> stacks = new Dictionary<PerkType, int>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>The perk's icon from Resources "PerkIcons/&lt;perk&gt;", or null when there is no art.</summary>
    public static Sprite GetPerkIcon(PerkType perk)
    {
        if (!iconCache.TryGetValue(perk, out Sprite icon))
        {
            icon = Resources.Load<Sprite>("PerkIcons/" + perk);
            iconCache[perk] = icon;
        }
        return icon;
    }

    public int GetStacks(PerkType perk) => stacks.TryGetValue(perk, out int count) ? count : 0;

    /// <summary>Perks with at least one stack; each takes one perk slot.</summary>
    public int GetActivePerkCount() => stacks.Count;

    public bool IsMaxStacks(PerkType perk) => GetStacks(perk) >= GameBalanceConfig.Instance.maxPerkStacks;

    /// <summary>One more stack of the perk, up to maxPerkStacks.</summary>
    public void AddStack(PerkType perk)
    {
        if (IsMaxStacks(perk)) return;
        stacks[perk] = GetStacks(perk) + 1;
    }

    public void ClearPerks()
    {
        stacks.Clear();
    }

    /// <summary>No perk stuns bosses yet.</summary>
    public float GetBossStunEffectiveness() => 0f;

    /// <summary>No perk scales EVA XP yet.</summary>
    public float GetEVAXPMultiplier() => 1f;

    /// <summary>No perk scales FAVOR XP yet.</summary>
    public float GetFavorMultiplier() => 1f;

    public int GetGravityStonePoints() => GetStonePoints(PerkType.GravityStone);

    public int GetVitalityStonePoints() => GetStonePoints(PerkType.VitalityStone);

    public int GetQuickStonePoints() => GetStonePoints(PerkType.QuickStone);

    public int GetOmniStonePoints() => GetStonePoints(PerkType.OmniStone);

    public int GetEarthStonePoints() => GetStonePoints(PerkType.EarthStone);

    /// <summary>Sum of the point curve over the perk's stacks: with the default curve, 3 stacks give 3 points and 10 give 25.</summary>
    public static int GetPointsForStacks(int stackCount)
    {
        int[] curve = GameBalanceConfig.Instance.perkStackPointCurve;
        int points = 0;
        for (int i = 0; i < stackCount && i < curve.Length; i++) points += curve[i];
        return points;
    }

    private int GetStonePoints(PerkType perk) => GetPointsForStacks(GetStacks(perk));
}
