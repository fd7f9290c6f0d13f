using System;

/// <summary>Enemy visual driver; PlayDeath calls onDone when the death animation ends.</summary>
public interface IEnemyAnimator
{
    void SetMoving(bool moving);
    void PlayDeath(Action onDone);
}
