/*
 * Fills in the GroundDrop hooks for XP drops. It keeps a static list of orbs on the ground, reads
 * motion tuning, stage maxima and per-tier scales from GameBalanceConfig, falling back to built-in
 * numbers when there is no config, and sends a collected value to ExperienceSystem. It also hands
 * its object back to PoolManager's XP orb pool.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// XP drop on the ground. DropCombiner merges nearby orbs into bigger ones; the player collects them.
/// </summary>
public class XPOrb : GroundDrop
{
    /// <summary>Orbs currently on the ground.</summary>
    public static readonly List<XPOrb> ActiveOrbs = new List<XPOrb>();

    /// <summary>
    /// The XP amount is the base class's drop value, set through SetDropValue.
    /// </summary>
    public int GetXPValue() => DropValue;

    public void SetXPValue(int value)
    {
        SetDropValue(value);
    }

    protected override void AddToActiveList()
    {
        // This pair of overrides is the only code here that changes ActiveOrbs.
        ActiveOrbs.Add(this);
    }

    protected override void RemoveFromActiveList()
    {
        ActiveOrbs.Remove(this);
    }

    protected override DropTuning ReadTuning(GameBalanceConfig cfg)
    {
        // Each field falls back to its own literal when cfg is null, such as a magnet range of 4
        // and a collect range of 0.6.
        return new DropTuning
        {
            spawnBounceForce = cfg != null ? cfg.xpOrbSpawnBounceForce : 3.5f,
            bobSpeed = cfg != null ? cfg.xpOrbBobSpeed : 3f,
            bobHeight = cfg != null ? cfg.xpOrbBobHeight : 0.2f,
            magnetRange = cfg != null ? cfg.xpOrbMagnetRange : 4f,
            magnetSpeed = cfg != null ? cfg.xpOrbMagnetSpeed : 14f,
            collectRange = cfg != null ? cfg.xpOrbCollectRange : 0.6f,
            spinSpeed = cfg != null ? cfg.xpOrbSpinSpeed : 200f,
        };
    }

    protected override int[] ReadStageMaxima(GameBalanceConfig cfg)
    {
        // Eight values in the order of the config fields T1S1 to T3S2; the fallback values rise
        // from 100 to 4000.
        return cfg != null
            ? new[] { cfg.xpOrbT1S1Max, cfg.xpOrbT1S2Max, cfg.xpOrbT1S3Max, cfg.xpOrbT2S1Max, cfg.xpOrbT2S2Max,
                      cfg.xpOrbT2S3Max, cfg.xpOrbT3S1Max, cfg.xpOrbT3S2Max }
            : new[] { 100, 200, 300, 600, 1000, 1500, 2500, 4000 };
    }

    protected override float ReadTierLook(GameBalanceConfig cfg, int tier, out Color color)
    {
        // Only tiers 1 and 2 are matched; any other number, including 0, gets the third colour and
        // scale.
        if (tier == 1)
        {
            color = new Color(0.15f, 0.3f, 0.9f);
            return cfg != null ? cfg.xpOrbTier1Scale : 0.11f;
        }
        if (tier == 2)
        {
            color = new Color(0.3f, 0.6f, 1f);
            return cfg != null ? cfg.xpOrbTier2Scale : 0.18f;
        }
        color = new Color(0.3f, 1f, 1f);
        return cfg != null ? cfg.xpOrbTier3Scale : 0.28f;
    }

    protected override Mesh TierOneMesh() => DropMeshHelper.GetBuiltinSphere();

    protected override void Credit(int value)
    {
        // With no ExperienceSystem instance the value is dropped and nothing is credited.
        if (ExperienceSystem.Instance != null)
            ExperienceSystem.Instance.AddXPDirect(value);
    }

    protected override void ReturnToPool(PoolManager pool)
    {
        pool.ReturnXPOrb(gameObject);
    }
}
