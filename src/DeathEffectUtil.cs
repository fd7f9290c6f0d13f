using System;
using System.Collections;
using UnityEngine;

/// <summary>Fallback death effect for objects without an enemy animator: a poof and a quick shrink.</summary>
public static class DeathEffectUtil
{
    private const float ShrinkDuration = 0.25f;

    /// <summary>
    /// Plays the effect on a coroutine of one of the target's own behaviours, then calls onDone.
    /// With no active behaviour to run it, onDone is called at once.
    /// </summary>
    public static void Play(GameObject target, Action onDone)
    {
        MonoBehaviour runner = target != null && target.activeInHierarchy ? FindRunner(target) : null;
        if (runner == null)
        {
            onDone?.Invoke();
            return;
        }
        HitEffectManager.Instance?.SpawnPoof(target.transform.position, Mathf.Max(0.5f, target.transform.localScale.x));
        runner.StartCoroutine(Shrink(target.transform, onDone));
    }

    private static MonoBehaviour FindRunner(GameObject target)
    {
        foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
        {
            if (mb != null && mb.isActiveAndEnabled) return mb;
        }
        return null;
    }

    private static IEnumerator Shrink(Transform t, Action onDone)
    {
        Vector3 startScale = t.localScale;
        float elapsed = 0f;
        while (elapsed < ShrinkDuration)
        {
            elapsed += Time.deltaTime;
            float k = Mathf.Clamp01(elapsed / ShrinkDuration);
            t.localScale = startScale * (1f - k * k);
            yield return null;
        }
        // Restored before onDone, so a pooled object comes back at its own size.
        t.localScale = startScale;
        onDone?.Invoke();
    }
}
