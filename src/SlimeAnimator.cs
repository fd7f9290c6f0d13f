using System;
using System.Collections;
using UnityEngine;

/// <summary>Squash-and-stretch animation of a slime body, on a child of the enemy.</summary>
public class SlimeAnimator : EnemyBodyAnimator
{
    private const float HopSpeed = 9f;
    private const float HopSquash = 0.12f;
    private const float HitDuration = 0.15f;
    private const float HitSquash = 0.25f;
    private const float DeathDuration = 0.35f;

    private Vector3 baseScale;
    private float hopTime;
    private float hitTimer;

    private void Awake()
    {
        baseScale = transform.localScale;
    }

    public void PlayHitReaction()
    {
        if (!dying) hitTimer = HitDuration;
    }

    private void LateUpdate()
    {
        if (dying) return;
        float squash = 0f;
        if (moving)
        {
            hopTime += Time.deltaTime;
            squash += Mathf.Abs(Mathf.Sin(hopTime * HopSpeed)) * HopSquash;
        }
        else
        {
            hopTime = 0f;
        }
        if (hitTimer > 0f)
        {
            hitTimer -= Time.deltaTime;
            squash += HitSquash * Mathf.Clamp01(hitTimer / HitDuration);
        }
        ApplySquash(squash);
    }

    /// <summary>Flattens the body into the ground, restores its shape, then calls onDone.</summary>
    protected override IEnumerator DeathRoutine(Action onDone)
    {
        float elapsed = 0f;
        while (elapsed < DeathDuration)
        {
            elapsed += Time.deltaTime;
            ApplySquash(Mathf.Clamp01(elapsed / DeathDuration));
            yield return null;
        }
        // Back in shape before onDone, so a pooled body comes back as it was.
        ApplySquash(0f);
        dying = false;
        moving = false;
        hitTimer = 0f;
        onDone?.Invoke();
    }

    /// <summary>Lower and wider by the squash amount, so the volume looks about the same.</summary>
    private void ApplySquash(float squash)
    {
        float widen = 1f + squash * 0.5f;
        transform.localScale = new Vector3(baseScale.x * widen, baseScale.y * (1f - squash), baseScale.z * widen);
    }
}
