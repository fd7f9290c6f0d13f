using System;
using System.Collections;
using UnityEngine;

/// <summary>Animation of a sporekin body; the Spore King uses the boss visual profile.</summary>
public class SporekinAnimator : EnemyBodyAnimator
{
    private const float WaddleSpeed = 7f;
    private const float WaddleDegrees = 8f;
    private const float DeathDuration = 0.5f;

    private bool bossVisualProfile;
    private float waddleTime;

    /// <summary>The boss waddles half as wide and takes twice as long to die.</summary>
    public void SetBossVisualProfile(bool isBoss)
    {
        bossVisualProfile = isBoss;
    }

    // Runs after the movement has set the heading, so only the roll is added on top of it.
    private void LateUpdate()
    {
        if (dying) return;
        Vector3 euler = transform.localEulerAngles;
        float roll = 0f;
        if (moving)
        {
            waddleTime += Time.deltaTime;
            roll = Mathf.Sin(waddleTime * WaddleSpeed) * WaddleDegrees * (bossVisualProfile ? 0.5f : 1f);
        }
        else
        {
            waddleTime = 0f;
        }
        transform.localRotation = Quaternion.Euler(0f, euler.y, roll);
    }

    /// <summary>Shrinks into the ground, restores the scale, then calls onDone.</summary>
    protected override IEnumerator DeathRoutine(Action onDone)
    {
        Vector3 startScale = transform.localScale;
        float duration = DeathDuration * (bossVisualProfile ? 2f : 1f);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float k = Mathf.Clamp01(elapsed / duration);
            transform.localScale = startScale * (1f - k * k);
            yield return null;
        }
        transform.localScale = startScale;
        dying = false;
        moving = false;
        onDone?.Invoke();
    }
}
