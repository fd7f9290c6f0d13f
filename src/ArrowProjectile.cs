using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled arrow fired by BowArrowAttack: flies along its forward, sticks in the first live
/// damageable it meets (full damage and DEX XP), burns it every tick while stuck, then explodes,
/// damaging, stunning and knocking back everything within the explosion radius. It sweeps its own
/// path, so it needs no collider; when done it deactivates, which hands it back to the pool.
/// </summary>
public class ArrowProjectile : MonoBehaviour, IPoolable
{
    public int attackLevel;

    /// <summary>Share of the arrow's damage the burn deals over the whole stick.</summary>
    private const float BurnShare = 0.5f;
    private const float HitRadius = 0.3f;

    private static readonly RaycastHit[] hitBuffer = new RaycastHit[32];

    private float damage;
    private float range;
    private float speed;
    private float tickInterval;
    private float stickDuration;
    private float explosionRadius;
    private float cooldown;
    private float knockbackDist;
    private float knockbackStun;

    private Vector3 startPosition;
    private bool flying;
    private readonly HashSet<IDamageable> exploded = new HashSet<IDamageable>();

    private void Awake()
    {
        if (GetComponentInChildren<Renderer>() == null) BuildVisual();
    }

    public void OnPoolSpawn()
    {
        StopAllCoroutines();
        flying = false;
    }

    public void OnPoolReturn()
    {
        StopAllCoroutines();
        flying = false;
    }

    public void Initialize(float damage, float range, float speed, float tickInterval, float stickDuration,
        float explosionRadius, float cooldown, float knockbackDist, float knockbackStun)
    {
        this.damage = damage;
        this.range = range;
        this.speed = speed;
        this.tickInterval = tickInterval;
        this.stickDuration = stickDuration;
        this.explosionRadius = explosionRadius;
        this.cooldown = cooldown;
        this.knockbackDist = knockbackDist;
        this.knockbackStun = knockbackStun;
        startPosition = transform.position;
        flying = true;
    }

    private void Update()
    {
        if (!flying) return;

        Vector3 dir = transform.forward;
        float step = speed * Time.deltaTime;
        IDamageable target = SweepForTarget(transform.position, dir, step, out Transform targetTransform);
        if (target != null)
        {
            flying = false;
            StartCoroutine(StickBurnExplode(target, targetTransform));
            return;
        }

        transform.position += dir * step;
        // Past its range without a hit, the arrow just drops out.
        if ((transform.position - startPosition).sqrMagnitude > range * range)
        {
            flying = false;
            Finish();
        }
    }

    /// <summary>The nearest live damageable along this frame's path, or null.</summary>
    private IDamageable SweepForTarget(Vector3 origin, Vector3 dir, float distance, out Transform targetTransform)
    {
        targetTransform = null;
        int hits = Physics.SphereCastNonAlloc(origin, HitRadius, dir, hitBuffer, distance);
        IDamageable best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < hits; i++)
        {
            Collider col = hitBuffer[i].collider;
            IDamageable d = col.GetComponent<IDamageable>();
            if (d == null) d = col.GetComponentInParent<IDamageable>();
            if (d == null || !d.IsAlive || hitBuffer[i].distance >= bestDist) continue;
            best = d;
            bestDist = hitBuffer[i].distance;
            targetTransform = ((Component)d).transform;
        }
        return best;
    }

    private IEnumerator StickBurnExplode(IDamageable target, Transform targetTransform)
    {
        Vector3 stickOffset = transform.position - targetTransform.position;
        BaseEnemyAI enemy = target as BaseEnemyAI;

        if (enemy != null) enemy.TakeDamage(damage);
        else target.TakeDamage(damage);
        // Bow is the ranged weapon: each landed arrow trains DEX by the weapon's cooldown.
        if (PlayerStats.Instance != null) PlayerStats.Instance.AddDexXP(cooldown);

        int ticks = Mathf.Max(1, Mathf.RoundToInt(stickDuration / tickInterval));
        float burnPerTick = damage * BurnShare / ticks;
        for (int tick = 0; tick < ticks && IsStuckIn(target, targetTransform); tick++)
        {
            for (float waited = 0f; waited < tickInterval && IsStuckIn(target, targetTransform); waited += Time.deltaTime)
            {
                transform.position = targetTransform.position + stickOffset;
                yield return null;
            }
            if (!IsStuckIn(target, targetTransform)) break;

            if (enemy != null)
            {
                enemy.TakeDamageNoVFX(burnPerTick);
                if (HitEffectManager.Instance != null)
                    HitEffectManager.Instance.SpawnHit(enemy.GetHitEffectSurfacePosition(), HitEffectType.Fire, 0.3f);
            }
            else target.TakeDamage(burnPerTick);
        }

        Explode(transform.position);
        Finish();
    }

    private static bool IsStuckIn(IDamageable target, Transform targetTransform) => targetTransform != null && target.IsAlive;

    private void Explode(Vector3 center)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float pushDuration = cfg != null ? cfg.knockbackDuration : 0.3f;
        // The knockback coroutine fades its push linearly to zero, covering speed * duration / 2.
        float pushSpeed = 2f * knockbackDist / Mathf.Max(0.01f, pushDuration);

        exploded.Clear();
        int count = PhysicsHelper.OverlapSphere(center, explosionRadius);
        for (int i = 0; i < count; i++)
        {
            Collider col = PhysicsHelper.HitBuffer[i];
            IDamageable d = col.GetComponent<IDamageable>();
            if (d == null) d = col.GetComponentInParent<IDamageable>();
            if (d == null || !d.IsAlive || !exploded.Add(d)) continue;

            BaseEnemyAI e = d as BaseEnemyAI;
            if (e == null)
            {
                d.TakeDamage(damage);
                continue;
            }
            Vector3 away = e.transform.position - center;
            away.y = 0f;
            away = away.sqrMagnitude > 0.01f ? away.normalized : transform.forward;
            e.TakeDamage(damage, HitEffectType.Fire);
            e.Stun(knockbackStun);
            // Run on the enemy, since this arrow deactivates right after the blast.
            if (e.isActiveAndEnabled) e.StartCoroutine(BaseAttack.KnockbackCoroutine(e, away, pushSpeed, pushDuration));
        }

        if (HitEffectManager.Instance != null)
            HitEffectManager.Instance.SpawnFireExplosion(center, explosionRadius / 4f);
    }

    private void Finish()
    {
        gameObject.SetActive(false);
    }

    private void BuildVisual()
    {
        GameObject shaft = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        shaft.name = "ArrowShaft";
        shaft.transform.SetParent(transform, false);
        shaft.transform.localScale = new Vector3(0.06f, 0.06f, 0.9f);
        Collider col = shaft.GetComponent<Collider>();
        if (col) Destroy(col);
        MaterialHelper.SetBaseColor(shaft.GetComponent<Renderer>(), new Color(0.55f, 0.4f, 0.2f));
    }
}
