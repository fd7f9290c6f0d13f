using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Core (in-run currency) drop on the ground. DropCombiner merges nearby cores into bigger ones; the
/// player collects them.
/// </summary>
public class MonsterCore : MonoBehaviour
{
    /// <summary>Cores currently on the ground.</summary>
    public static readonly List<MonsterCore> ActiveCoins = new List<MonsterCore>();

    private int coreValue;
    private float spawnTime;
    private int mergeCount;
    private bool reservedForCombiner;
    private bool inCombinerSuction;

    /// <summary>Sum of the core values lying on the ground.</summary>
    public static int TotalActiveGroundValue() => 0;

    /// <summary>True once the core has landed and stopped moving.</summary>
    public bool IsStationary => false;

    public void ReinitFromPool(Vector3 position, int value)
    {
        coreValue = value;
    }

    public void SetSpawnVelocity(Vector3 velocity) { }

    public int GetCoreValue() => coreValue;

    public void SetCoreValue(int value)
    {
        coreValue = value;
    }

    public float GetSpawnTime() => spawnTime;

    public void SetSpawnTime(float time)
    {
        spawnTime = time;
    }

    /// <summary>Whether DropCombiner may merge this core now.</summary>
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

    /// <summary>Removes a core that was absorbed into another.</summary>
    public void DespawnFromCombiner() { }
}
