/*
 * Sets its health from the balance config's wave-1 enemy HP and loses it to each positive hit,
 * showing a damage number and playing a hit sound. When health reaches zero it spawns one XP orb
 * and one monster core at ground level beneath it, taking them from the pool when one is available
 * and building new ones otherwise, then leaves a poof and destroys itself.
 */
using UnityEngine;

/// <summary>
/// Breakable block placed in front of the tree at the start of a run. Attacks wear it down like a
/// wave-1 slime, and when it breaks it drops what such a slime drops: an XP orb and a core.
/// </summary>
public class DestructibleObject : MonoBehaviour, IDamageable
{
    private const int LootWave = 1;

    private float currentHealth;

    public bool IsAlive => currentHealth > 0f;

    private void Awake()
    {
        var cfg = GameBalanceConfig.Instance;
        // Without a config, the fixed fallback health is used instead.
        currentHealth = cfg != null ? cfg.ComputeEnemyHP(LootWave) : 44f;
    }

    public void TakeDamage(float damage)
    {
        // A broken block or a zero or negative hit is ignored, so Break can run only once.
        if (!IsAlive || damage <= 0f) return;

        currentHealth = Mathf.Max(0f, currentHealth - damage);
        DamageNumbers.Spawn(transform.position + Vector3.up, damage, false, GetInstanceID());
        SFXManager.Instance?.Play(SFXType.BoxHit, 0.5f);

        if (currentHealth <= 0f) Break();
    }

    private void Break()
    {
        var cfg = GameBalanceConfig.Instance;
        int xp = cfg != null ? cfg.ComputeEnemyXP(LootWave) : 13;
        // Random.Range on ints excludes its upper bound, so the +1 makes coreDropMax reachable: a
        // min of 3 and a max of 5 yields 3, 4 or 5.
        int cores = cfg != null ? Random.Range(cfg.coreDropMin, cfg.coreDropMax + 1) : 5;

        // Height is flattened to zero so both drops start from the ground under the block rather
        // than from its centre.
        Vector3 origin = new Vector3(transform.position.x, 0f, transform.position.z);
        SpawnXPOrb(origin, xp);
        SpawnMonsterCore(origin, cores);

        HitEffectManager.Instance?.SpawnPoof(transform.position, 1f);
        Destroy(gameObject);
    }

    private static void SpawnXPOrb(Vector3 position, int xpValue)
    {
        GameObject pooled = PoolManager.Instance != null ? PoolManager.Instance.GetXPOrb() : null;
        if (pooled != null)
        {
            pooled.GetComponent<XPOrb>().ReinitFromPool(position, xpValue);
            // Activated only after the reinit, so the drop is enabled already holding its new
            // position and value.
            pooled.SetActive(true);
            return;
        }
        GameObject go = new GameObject("XPOrb");
        go.transform.position = position + Vector3.up * 0.5f;
        go.AddComponent<XPOrb>().SetXPValue(xpValue);
    }

    private static void SpawnMonsterCore(Vector3 position, int coreValue)
    {
        GameObject pooled = PoolManager.Instance != null ? PoolManager.Instance.GetMonsterCore() : null;
        if (pooled != null)
        {
            pooled.GetComponent<MonsterCore>().ReinitFromPool(position, coreValue);
            pooled.SetActive(true);
            return;
        }
        GameObject go = new GameObject("MonsterCore");
        go.transform.position = position + Vector3.up * 0.5f;
        go.AddComponent<MonsterCore>().SetCoreValue(coreValue);
    }
}
