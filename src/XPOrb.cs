using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// XP drop on the ground. DropCombiner merges nearby orbs into bigger ones; the player collects them.
/// </summary>
public class XPOrb : MonoBehaviour
{
    /// <summary>Orbs currently on the ground.</summary>
    public static readonly List<XPOrb> ActiveOrbs = new List<XPOrb>();

    private int xpValue;
    private float spawnTime;
    private int mergeCount;
    private bool reservedForCombiner;
    private bool inCombinerSuction;

    /// <summary>True once the orb has landed and stopped moving.</summary>
    public bool IsStationary => false;

    public void ReinitFromPool(Vector3 position, int value)
    {
        xpValue = value;
    }

    public void SetSpawnVelocity(Vector3 velocity) { }

    public int GetXPValue() => xpValue;

    public void SetXPValue(int value)
    {
        xpValue = value;
    }

    public float GetSpawnTime() => spawnTime;

    public void SetSpawnTime(float time)
    {
        spawnTime = time;
    }

    /// <summary>Whether DropCombiner may merge this orb now.</summary>
    public bool IsCombinable() => false;

    public void SetReservedForCombiner(bool reserved)
    {
        reservedForCombiner = reserved;
    }

    public void SetInCombinerSuction(bool inSuction)
    {
        inCombinerSuction = inSuction;
    }

    public void StartVibrating(float duration) { }

    public void IncrementMergeCount()
    {
        mergeCount++;
    }

    public void PulseOnGrow() { }

    /// <summary>Removes an orb that was absorbed into another.</summary>
    public void DespawnFromCombiner() { }
}
