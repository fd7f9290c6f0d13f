using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The current run's record (kills, token drops, damage taken, seed, inventory before and after),
/// the extract submit built from it, and the pending submits kept on disk until the server answers.
/// </summary>
public class RunLedger : MonoBehaviour
{
    public static RunLedger Instance { get; private set; }

    /// <summary>The body of POST submit-extract, as the server reads it.</summary>
    [Serializable]
    private class SubmitBody
    {
        public string run_id;
        public string wallet_address;
        public int wave_reached;
        public int cores_claimed;
        public int total_kills;
        public bool extracted;
        public int build_level;
        public float client_run_seconds;
        public string utc_end_time;
        public SampleEntry[] samples;
        public bool proving_quest_complete;
    }

    [Serializable]
    private class SampleEntry
    {
        public string item_id;
        public int count;
    }

    // One submit body per line, oldest first.
    private const string PendingFileName = "pending_submits.jsonl";

    private static string PendingPath => Path.Combine(Application.persistentDataPath, PendingFileName);

    public static bool HasPending => ReadPending().Count > 0;

    public string CurrentRunId { get; private set; }

    private string runSeedHex;
    private float runStartTime;
    private int killsLogged;
    private int tokensDropped;
    private float damageTaken;
    private Dictionary<QuestSampleType, int> preRunSamples = new Dictionary<QuestSampleType, int>();
    private Dictionary<ShopItemType, int> preRunInventory = new Dictionary<ShopItemType, int>();
    private Dictionary<ShopItemType, int> postRunInventory = new Dictionary<ShopItemType, int>();

    // The run's end as captured by SnapshotForExtract; null until the run has ended.
    private SubmitBody snapshot;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>The oldest submit still waiting for the server's answer, or null.</summary>
    public static string LoadPending()
    {
        List<string> pending = ReadPending();
        return pending.Count > 0 ? pending[0] : null;
    }

    /// <summary>
    /// Drops the submits of that run; the others stay. Once the server has accepted them (delivered),
    /// the samples they carried leave the local pool, as the server now holds them.
    /// </summary>
    public static void RemovePendingByRunId(string runId, bool delivered = false)
    {
        List<string> pending = ReadPending();
        List<string> sent = pending.FindAll(line => RunIdOf(line) == runId);
        if (sent.Count == 0) return;
        if (delivered) sent.ForEach(line => TakeFromPool(JsonUtility.FromJson<SubmitBody>(line).samples));
        pending.RemoveAll(sent.Contains);
        WritePending(pending);
    }

    public static void ClearPending()
    {
        if (File.Exists(PendingPath)) File.Delete(PendingPath);
    }

    /// <summary>Keeps the submit until the server answers it; a newer body for the same run replaces the older.</summary>
    public void SavePending(string json)
    {
        if (string.IsNullOrEmpty(json)) return;
        string runId = RunIdOf(json);
        List<string> pending = ReadPending();
        pending.RemoveAll(line => RunIdOf(line) == runId);
        pending.Add(json);
        WritePending(pending);
    }

    /// <summary>The submit-extract body for the ended run; null before a run has ended.</summary>
    public string BuildSubmitJson(string wallet)
    {
        if (snapshot == null || string.IsNullOrEmpty(snapshot.run_id)) return null;
        snapshot.wallet_address = wallet;
        return JsonUtility.ToJson(snapshot);
    }

    public void ResetForNewRun()
    {
        CurrentRunId = Guid.NewGuid().ToString();
        runSeedHex = null;
        runStartTime = Time.time;
        killsLogged = 0;
        tokensDropped = 0;
        damageTaken = 0f;
        snapshot = null;
        preRunSamples = InventoryManager.Instance != null
            ? InventoryManager.Instance.GetQuestSampleSnapshot()
            : new Dictionary<QuestSampleType, int>();
        preRunInventory = new Dictionary<ShopItemType, int>();
        postRunInventory = new Dictionary<ShopItemType, int>();
    }

    public void SetRunSeedHex(string seedHex)
    {
        runSeedHex = seedHex;
    }

    /// <summary>Captures the run's end while the world still holds it. Samples gathered this run are carried out only by an extract.</summary>
    public void SnapshotForExtract(int wave, int kills, int cores, bool extracted, int buildLevel, bool survived, int carriedCores)
    {
        snapshot = new SubmitBody
        {
            run_id = CurrentRunId,
            wave_reached = wave,
            cores_claimed = Mathf.Max(0, cores),
            total_kills = kills,
            extracted = extracted,
            build_level = buildLevel,
            client_run_seconds = Time.time - runStartTime,
            utc_end_time = TimeUtil.NowIsoUtc(),
            samples = extracted ? SamplesGathered() : new SampleEntry[0],
            proving_quest_complete = QuestSystem.Instance != null && QuestSystem.Instance.ProvingState == QuestSystem.ProvingQuestState.Complete,
        };
        // Without an extract, the samples gathered are lost with the run.
        if (!extracted) TakeFromPool(SamplesGathered());
    }

    private SampleEntry[] SamplesGathered()
    {
        var gathered = new List<SampleEntry>();
        if (InventoryManager.Instance == null) return gathered.ToArray();
        foreach (var kv in InventoryManager.Instance.GetQuestSampleSnapshot())
        {
            preRunSamples.TryGetValue(kv.Key, out int before);
            string key = InventoryKeys.ToServerKey(kv.Key);
            if (key != null && kv.Value > before)
                gathered.Add(new SampleEntry { item_id = key, count = kv.Value - before });
        }
        return gathered.ToArray();
    }

    private static void TakeFromPool(SampleEntry[] samples)
    {
        if (InventoryManager.Instance == null || samples == null) return;
        foreach (SampleEntry entry in samples)
        {
            QuestSampleType type = InventoryKeys.QuestSampleFromServerKey(entry.item_id);
            InventoryManager.Instance.SetQuestSampleAbsolute(type, InventoryManager.Instance.GetQuestSampleCount(type) - entry.count);
        }
    }

    public void CapturePreRunInventory(Dictionary<ShopItemType, int> inventory)
    {
        preRunInventory = inventory != null ? new Dictionary<ShopItemType, int>(inventory) : new Dictionary<ShopItemType, int>();
    }

    public Dictionary<ShopItemType, int> GetPreRunInventory()
    {
        return new Dictionary<ShopItemType, int>(preRunInventory);
    }

    public void SetPostRunInventory(Dictionary<ShopItemType, int> inventory)
    {
        postRunInventory = inventory != null ? new Dictionary<ShopItemType, int>(inventory) : new Dictionary<ShopItemType, int>();
    }

    public void LogKill(string name, EnemyType type, int wave, string killer)
    {
        killsLogged++;
    }

    public void LogTokenDrop(int wave, int amount, string source)
    {
        tokensDropped += amount;
    }

    public void NoteDamageTaken(float amount)
    {
        damageTaken += amount;
    }

    private static List<string> ReadPending()
    {
        var lines = new List<string>();
        if (!File.Exists(PendingPath)) return lines;
        foreach (string line in File.ReadAllLines(PendingPath))
        {
            if (!string.IsNullOrWhiteSpace(line)) lines.Add(line.Trim());
        }
        return lines;
    }

    private static void WritePending(List<string> lines)
    {
        if (lines.Count == 0)
        {
            ClearPending();
            return;
        }
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllLines(PendingPath, lines);
    }

    /// <summary>The wave a submit body reached; 0 when it can't be read.</summary>
    public static int WaveReachedOf(string json) => BodyOf(json)?.wave_reached ?? 0;

    public static string RunIdOf(string json) => BodyOf(json)?.run_id;

    private static SubmitBody BodyOf(string json)
    {
        try
        {
            return JsonUtility.FromJson<SubmitBody>(json);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
