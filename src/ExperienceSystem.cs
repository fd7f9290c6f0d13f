using System;
using UnityEngine;

/// <summary>
/// Run XP and run level; queues level-ups and replays them one at a time. Each replay raises
/// OnLevelUp, which PlayerStats and AttackSlotManager (the level-up choices) answer.
/// </summary>
public class ExperienceSystem : MonoBehaviour
{
    public static ExperienceSystem Instance { get; private set; }

    public event Action<int> OnLevelUp;

    /// <summary>The level replayed so far; it rises by one as each queued level-up is shown.</summary>
    public int CurrentLevel { get; private set; } = 1;

    /// <summary>XP the bar needs for the level after every queued one.</summary>
    public int XPRequiredForNextLevel => GetXPRequired(CurrentLevel + PendingLevelUps);

    /// <summary>Levels the XP has already reached that have not been replayed yet.</summary>
    public int PendingLevelUps { get; private set; }

    private int currentXP;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    // Level-ups earned while the game is paused (the level-up screen itself, the pause menu, the
    // run's end) wait here; LevelUpUI.Hide replays the queued ones while it still holds its pause.
    private void Update()
    {
        if (PendingLevelUps > 0 && (PauseManager.Instance == null || !PauseManager.Instance.IsPaused))
            ProcessNextPendingLevelUp();
    }

    /// <summary>Run XP formula: runXPBaseRequired * runXPScalingPower^(level-1), rounded.</summary>
    private static int GetXPRequired(int level)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        return Mathf.RoundToInt(cfg.runXPBaseRequired * Mathf.Pow(cfg.runXPScalingPower, level - 1));
    }

    /// <summary>Adds XP; every full bar queues one level-up and the remainder carries over.</summary>
    public void AddXPDirect(int amount)
    {
        currentXP += amount;
        int required = XPRequiredForNextLevel;
        while (currentXP >= required)
        {
            currentXP -= required;
            PendingLevelUps++;
            required = XPRequiredForNextLevel;
        }
    }

    public void ProcessNextPendingLevelUp()
    {
        if (PendingLevelUps <= 0) return;
        PendingLevelUps--;
        CurrentLevel++;
        OnLevelUp?.Invoke(CurrentLevel);
    }

    public void ResetProgression()
    {
        CurrentLevel = 1;
        PendingLevelUps = 0;
        currentXP = 0;
    }
}
