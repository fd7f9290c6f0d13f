/*
 * Supplies the core-specific pieces that GroundDrop asks for: movement tuning, stage maxima, tier
 * colour and scale, the tier-one mesh, crediting and pool return. The static ActiveCoins list is
 * filled and emptied through the AddToActiveList and RemoveFromActiveList overrides, and
 * TotalActiveGroundValue sums it. Credit adds a value to ResourceManager's cores, and ReturnToPool
 * hands the object back to PoolManager's core pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Core (in-run currency) drop on the ground. DropCombiner merges nearby cores into bigger ones; the
/// player collects them.
/// </summary>
public class MonsterCore : GroundDrop
{
    /// <summary>Cores currently on the ground.</summary>
    public static readonly List<MonsterCore> ActiveCoins = new List<MonsterCore>();

    /// <summary>Sum of the core values lying on the ground.</summary>
    public static int TotalActiveGroundValue()
    {
        int total = 0;
        for (int i = 0; i < ActiveCoins.Count; i++)
        {
            MonsterCore core = ActiveCoins[i];
            // Null entries and already-collected cores are skipped, so a core that is picked up
            // but not yet removed from the list adds nothing.
            if (core != null && !core.IsCollected) total += core.DropValue;
        }
        return total;
    }

    public int GetCoreValue() => DropValue;

    public void SetCoreValue(int value)
    {
        SetDropValue(value);
    }

    protected override void AddToActiveList()
    {
        ActiveCoins.Add(this);
    }

    protected override void RemoveFromActiveList()
    {
        ActiveCoins.Remove(this);
    }

    protected override DropTuning ReadTuning(GameBalanceConfig cfg)
    {
        // Each field falls back to a built-in default when no config exists, for example a magnet
        // range of 3 and a collect range of 0.5.
        return new DropTuning
        {
            spawnBounceForce = cfg != null ? cfg.coreSpawnBounceForce : 3f,
            bobSpeed = cfg != null ? cfg.coreBobSpeed : 2f,
            bobHeight = cfg != null ? cfg.coreBobHeight : 0.15f,
            magnetRange = cfg != null ? cfg.coreMagnetRange : 3f,
            magnetSpeed = cfg != null ? cfg.coreMagnetSpeed : 12f,
            collectRange = cfg != null ? cfg.coreCollectRange : 0.5f,
            spinSpeed = cfg != null ? cfg.coreSpinSpeed : 360f,
        };
    }

    protected override int[] ReadStageMaxima(GameBalanceConfig cfg)
    {
        // Without a config, a fallback table of eight ascending values is used in place of the
        // eight config fields.
        return cfg != null
            ? new[] { cfg.coreT1S1Max, cfg.coreT1S2Max, cfg.coreT1S3Max, cfg.coreT2S1Max, cfg.coreT2S2Max,
                      cfg.coreT2S3Max, cfg.coreT3S1Max, cfg.coreT3S2Max }
            : new[] { 50, 150, 300, 500, 750, 1000, 1500, 2500 };
    }

    protected override float ReadTierLook(GameBalanceConfig cfg, int tier, out Color color)
    {
        // Tier 1 is green and tier 2 is blue. Every other tier value, including anything above 3
        // or below 1, is purple and takes the tier 3 scale.
        if (tier == 1)
        {
            color = new Color(0.3f, 0.95f, 0.4f);
            return cfg != null ? cfg.coreTier1Scale : 0.055f;
        }
        if (tier == 2)
        {
            color = new Color(0.3f, 0.55f, 1f);
            return cfg != null ? cfg.coreTier2Scale : 0.09f;
        }
        color = new Color(0.7f, 0.35f, 1f);
        return cfg != null ? cfg.coreTier3Scale : 0.14f;
    }

    protected override Mesh TierOneMesh() => DropMeshHelper.GetOctahedron();

    protected override void Credit(int value)
    {
        // With no ResourceManager the value is simply dropped and nothing is credited.
        if (ResourceManager.Instance != null)
            ResourceManager.Instance.AddCores(value);
    }

    protected override void ReturnToPool(PoolManager pool)
    {
        pool.ReturnMonsterCore(gameObject);
    }
}
