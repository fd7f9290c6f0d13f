using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The player's attack and perk slots: builds the level-up choices and applies the one picked.</summary>
public class AttackSlotManager : MonoBehaviour
{
    public static AttackSlotManager Instance { get; private set; }

    public event Action<List<LevelUpChoice>> OnLevelUpChoicesReady;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>The attack in a slot, or null for an empty slot.</summary>
    public BaseAttack GetAttackInSlot(int slot) => null;

    public int GetPendingStatPoints() => 0;

    public int GetActiveAttackSlots() => 0;

    public int GetActivePerkSlots() => 0;

    public void ApplyChoice(LevelUpChoice choice) { }

    public void ClearForNewRun() { }
}
