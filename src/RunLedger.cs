using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The current run's record (kills, token drops, damage taken, seed, inventory before and after),
/// the extract submit built from it, and the pending submit kept on disk until the server answers.
/// </summary>
public class RunLedger : MonoBehaviour
{
    public static RunLedger Instance { get; private set; }

    public static bool HasPending => false;

    public string CurrentRunId { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public static string LoadPending() => null;

    public static void RemovePendingByRunId(string runId) { }

    public static void ClearPending() { }

    public void SavePending(string json) { }

    public string BuildSubmitJson(string wallet) => null;

    public void ResetForNewRun() { }

    public void SetRunSeedHex(string seedHex) { }

    public void SnapshotForExtract(int wave, int kills, int cores, bool extracted, int buildStage, bool survived, int carriedCores) { }

    public void CapturePreRunInventory(Dictionary<ShopItemType, int> inventory) { }

    public Dictionary<ShopItemType, int> GetPreRunInventory() => new Dictionary<ShopItemType, int>();

    public void SetPostRunInventory(Dictionary<ShopItemType, int> inventory) { }

    public void LogKill(string name, EnemyType type, int wave, string killer) { }

    public void LogTokenDrop(int wave, int amount, string source) { }

    public void NoteDamageTaken(float amount) { }
}
