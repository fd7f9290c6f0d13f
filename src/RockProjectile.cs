using System.Collections;
using UnityEngine;

/// <summary>
/// RockProjectile — Earth-element projectile.
/// • Returns to the pool when it travels beyond its range, hits enough enemies, or times out.
/// • Collision ignores the player, ground, trees, spawns and other projectiles.
/// • Pierce increases at higher levels.
/// </summary>
public class RockProjectile : MonoBehaviour, IPoolable
{
    private float damage;
    private float maxRange;
    private int   attackLevel;
    private Vector3 startPosition;
    private int   pierceCount;
    private int   maxPierces;
    private bool  consumed;
    private Coroutine lifetimeCoroutine;

    public void Initialize(float dmg, float range, int level)
    {
        damage        = dmg;
        maxRange      = range;
        attackLevel   = level;
        // Pierce budget is fixed per shot from the level at fire time.
        maxPierces    = GetMaxPierces(level);
        startPosition = transform.position;
    }

    public void OnPoolSpawn()
    {
        consumed      = false;
        pierceCount   = 0;
        startPosition = transform.position;
        // A rock reused before its timer ran out would otherwise have two timers, and the older
        // one would return it early.
        if (lifetimeCoroutine != null)
            StopCoroutine(lifetimeCoroutine);
        lifetimeCoroutine = StartCoroutine(LifetimeReturn());
    }

    public void OnPoolReturn()
    {
        if (lifetimeCoroutine != null)
        {
            StopCoroutine(lifetimeCoroutine);
            lifetimeCoroutine = null;
        }

        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null && !rb.isKinematic)
            rb.linearVelocity = Vector3.zero;
        // Marking the rock consumed stops both Update and OnTriggerEnter from acting while it sits
        // in the pool.
        consumed = true;
    }

    private IEnumerator LifetimeReturn()
    {
        // Safety return so projectiles never outlive their flight.
        yield return WaitCache.Four;
        // This fires about four seconds after spawn, which catches rocks that are stopped or too
        // slow to ever pass maxRange.
        ReturnSelf();
    }

    private void ReturnSelf()
    {
        if (PoolManager.Instance != null)
        {
            PoolManager.Instance.ReturnRock(gameObject);
            return;
        }

        Destroy(gameObject);
    }

    private static int GetMaxPierces(int level)
    {
        // From level 10 the pierce count is effectively unlimited; from 3 to 9 it is level minus
        // 2, so level 3 passes through 1 extra enemy and level 9 through 7.
        if (level >= 10) return 999;
        if (level >= 3)  return level - 2;
        return 0;
    }

    private void Update()
    {
        if (consumed) return;
        if (Vector3.Distance(startPosition, transform.position) > maxRange)
        {
            consumed = true;
            ReturnSelf();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (consumed) return;

        // Check enemy first — only damage things that implement IDamageable.
        IDamageable target = other.GetComponent<IDamageable>();
        if (target == null)
            target = other.GetComponentInParent<IDamageable>();
        if (target != null && target.IsAlive)
        {
            // Stun brief so heavy rock shots push back.
            BaseEnemyAI enemyAI = target as BaseEnemyAI;
            if (enemyAI != null)
            {
                enemyAI.TakeDamageFromMana(damage, HitEffectType.Heavy);
                enemyAI.Stun(0.1f);
            }
            else
            {
                target.TakeDamage(damage);
            }

            pierceCount++;
            // The first hit is free, so maxPierces 0 means the rock is spent after exactly one
            // enemy.
            if (pierceCount > maxPierces)
            {
                consumed = true;
                ReturnSelf();
            }
            return;
        }

        // Ignore the player entirely — always passes through.
        if (other.CompareTag("Player")) return;

        // Check if this is a static world object by name.
        string otherName = other.name;
        if (otherName.Contains("Ground") || otherName.Contains("Plane"))  return;
        if (otherName.Contains("Tree") || otherName.Contains("Spawn"))    return;
        if (otherName.Contains("Projectile") || otherName.Contains("Rock")) return; // no self-collision
    }
}
