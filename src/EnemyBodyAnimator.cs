using System;
using System.Collections;
using UnityEngine;

/// <summary>Base of the enemy body animators: the moving flag and a death animation run as a coroutine.</summary>
public abstract class EnemyBodyAnimator : MonoBehaviour, IEnemyAnimator
{
    protected bool moving;
    protected bool dying;

    public void SetMoving(bool isMoving)
    {
        moving = isMoving;
    }

    /// <summary>Plays the death animation, then calls onDone.</summary>
    public void PlayDeath(Action onDone)
    {
        // An inactive body cannot run the animation; it is done at once.
        if (!isActiveAndEnabled)
        {
            onDone?.Invoke();
            return;
        }
        dying = true;
        StartCoroutine(DeathRoutine(onDone));
    }

    /// <summary>Animates the death, leaves the body as it was with dying and moving cleared, then calls onDone.</summary>
    protected abstract IEnumerator DeathRoutine(Action onDone);
}
