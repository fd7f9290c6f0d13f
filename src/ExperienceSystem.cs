using System;
using UnityEngine;

/// <summary>Run XP and run level; queues level-ups and replays them one at a time.</summary>
public class ExperienceSystem : MonoBehaviour
{
    public static ExperienceSystem Instance { get; private set; }

    public event Action<int> OnLevelUp;

    public int CurrentLevel { get; private set; } = 1;
    public int XPRequiredForNextLevel { get; private set; }
    public int PendingLevelUps { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void AddXPDirect(int amount) { }

    public void ProcessNextPendingLevelUp() { }

    public void ResetProgression() { }
}
