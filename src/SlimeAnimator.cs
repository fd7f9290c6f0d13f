using System;
using UnityEngine;

/// <summary>Squash-and-stretch animation of a slime body, on a child of the enemy.</summary>
public class SlimeAnimator : MonoBehaviour, IEnemyAnimator
{
    public void SetMoving(bool moving) { }

    /// <summary>Plays the death animation, then calls onDone.</summary>
    public void PlayDeath(Action onDone) { }

    public void PlayHitReaction() { }
}
