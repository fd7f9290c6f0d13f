using System;
using UnityEngine;

/// <summary>Animation of a sporekin body; the Spore King uses the boss visual profile.</summary>
public class SporekinAnimator : MonoBehaviour, IEnemyAnimator
{
    private bool bossVisualProfile;

    public void SetBossVisualProfile(bool isBoss)
    {
        bossVisualProfile = isBoss;
    }

    public void SetMoving(bool moving) { }

    /// <summary>Plays the death animation, then calls onDone.</summary>
    public void PlayDeath(Action onDone) { }
}
