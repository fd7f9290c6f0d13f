using UnityEngine;

/// <summary>Perks taken this run, their stacks and the bonuses they give.</summary>
public class PerkManager : MonoBehaviour
{
    public static PerkManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public static Sprite GetPerkIcon(PerkType perk) => null;

    public int GetStacks(PerkType perk) => 0;

    public int GetActivePerkCount() => 0;

    public float GetBossStunEffectiveness() => 0f;

    public float GetEVAXPMultiplier() => 1f;

    public float GetFavorMultiplier() => 1f;

    public int GetGravityStonePoints() => 0;

    public int GetVitalityStonePoints() => 0;

    public int GetQuickStonePoints() => 0;

    public int GetOmniStonePoints() => 0;

    public int GetEarthStonePoints() => 0;
}
