using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Health of the great tree the player defends. It lives in the scene; its death ends the run.
/// </summary>
public class TreeHealth : MonoBehaviour
{
    public static TreeHealth Instance { get; private set; }

    public event Action OnTreeDeath;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void ResetHealth() { }

    public void ResetToStartingHealth() { }

    /// <summary>Two short visual pulses, played when the safe gap before a wave ends.</summary>
    public IEnumerator PulseTwice()
    {
        yield break;
    }

    public bool IsAlive() => false;

    public void TakeDamage(float amount) { }

    public void Heal(float amount) { }

    public bool CanAcceptHealing() => false;

    /// <summary>Planar (XZ) distance from a point to the trunk surface.</summary>
    public float DistanceToBark(Vector3 position) => 0f;

    public bool IsPlayerInHealingRange() => false;

    public float GetHealingRange() => 0f;
}
