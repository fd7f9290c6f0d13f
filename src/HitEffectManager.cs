/*
 * Keeps one scene-wide HitEffectManager and turns each effect request into a SpawnBurstVFX.Burst
 * call with a name, a primitive shape, a tint, two scales and a final float. Hit tints come from
 * ColorFor by HitEffectType; the other effects use fixed colours.
 */
using UnityEngine;

/// <summary>Spawns the short hit, explosion, heal and spawn-poof visuals at world positions.</summary>
public class HitEffectManager : MonoBehaviour
{
    public static HitEffectManager Instance { get; private set; }

    private void Awake()
    {
        // The first instance becomes Instance; a later one destroys its whole GameObject, along
        // with anything else on it.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Cleared only by the registered instance, so a destroyed duplicate can't null the live
        // one.
        if (Instance == this) Instance = null;
    }

    public void SpawnHit(Vector3 position, HitEffectType type, float scale)
    {
        // The name carries the type, e.g. HitEffect_Fire; scale 2 gives scales 0.6 and 2.4.
        SpawnBurstVFX.Burst("HitEffect_" + type, PrimitiveType.Sphere, position, ColorFor(type),
            Vector3.one * 0.3f * scale, Vector3.one * 1.2f * scale, 0.2f);
    }

    /// <summary>An orange fireball about 8 × scale across.</summary>
    public void SpawnFireExplosion(Vector3 position, float scale)
    {
        SpawnBurstVFX.Burst("FireExplosion", PrimitiveType.Sphere, position, new Color(1f, 0.45f, 0.1f, 0.6f),
            Vector3.one * scale, Vector3.one * 8f * scale, 0.35f);
    }

    /// <summary>A green ring spreading out to the heal range.</summary>
    public void SpawnHealLeaves(Vector3 position, float range)
    {
        // Only X and Z grow, to range * 2, so range 3 reaches 6 across; Y stays 0.02, a flat disc.
        SpawnBurstVFX.Burst("HealLeaves", PrimitiveType.Cylinder, position, new Color(0.35f, 0.95f, 0.4f, 0.55f),
            new Vector3(0.5f, 0.02f, 0.5f), new Vector3(range * 2f, 0.02f, range * 2f), 0.5f);
    }

    public void SpawnPoof(Vector3 position, float scale)
    {
        SpawnBurstVFX.Burst("Poof", PrimitiveType.Sphere, position, new Color(0.85f, 0.85f, 0.9f, 0.5f),
            Vector3.one * 0.4f * scale, Vector3.one * 1.5f * scale, 0.3f);
    }

    private static Color ColorFor(HitEffectType type)
    {
        switch (type)
        {
            case HitEffectType.Fire: return new Color(1f, 0.5f, 0.1f, 0.8f);
            case HitEffectType.Ice: return new Color(0.6f, 0.9f, 1f, 0.8f);
            case HitEffectType.Lightning: return new Color(1f, 1f, 0.4f, 0.9f);
            case HitEffectType.Magic: return new Color(0.7f, 0.4f, 1f, 0.8f);
            case HitEffectType.Shadow: return new Color(0.3f, 0f, 0.5f, 0.8f);
            case HitEffectType.Heavy: return new Color(0.8f, 0.65f, 0.45f, 0.8f);
            // SwordSlash and any unlisted value get white.
            default: return new Color(1f, 1f, 1f, 0.8f);
        }
    }
}
