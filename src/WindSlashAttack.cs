/*
 * Fires one spinning four-bladed star from just in front of the player toward the nearest enemy.
 * The attack puts visual blades, a single trigger sphere and a gravity-free Rigidbody on a root
 * object. WindSlashProjectile then handles damage, pierce limits, range and lifetime, while
 * WindStarSpin rotates the star.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wind element attack: single spinning 4-blade star aimed at the nearest enemy.
/// The whole star (root GameObject's CombatCleanupTag) is destroyed when its pierces
/// run out, past its range or after lifetime — individual blade children don't need the tag.
/// </summary>
public class WindSlashAttack : BaseAttack
{
    private float slashSpeed = 15f;
    private float bladeSizeBase = 1f;
    private float bladeSizePerLevel = 0.06f;
    private float colliderRatio = 0.55f;
    private float spinSpeed = 180f;
    private float lifetime = 3f;

    void Awake()
    {
        attackName = "Wind Slash";
        description = "A spinning wind blade that cuts through enemies in its path.";
        attackColor = new Color(0.7f, 0.95f, 0.8f);
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.windSlashBaseDamage : 6f;
        cooldown = cfg != null ? cfg.windSlashCooldown : 2.5f;
        range = cfg != null ? cfg.windSlashRange : 7f;
        if (cfg != null)
        {
            slashSpeed = cfg.windSlashProjectileSpeed;
            bladeSizeBase = cfg.windSlashBladeSizeBase;
            bladeSizePerLevel = cfg.windSlashBladeSizePerLevel;
            colliderRatio = cfg.windSlashColliderRatio;
            spinSpeed = cfg.windSlashSpinSpeed;
            lifetime = cfg.windSlashLifetime;
        }
    }

    protected override void Execute()
    {
        if (playerTransform == null) return;
        Transform target = FindNearest(playerTransform.position, GetRange());
        if (target == null) return;
        // The direction is flattened after it is normalized, so a target almost straight above or
        // below leaves a near-zero vector and the cast is skipped.
        Vector3 dir = (target.position - playerTransform.position).normalized;
        dir.y = 0f;
        if (dir.magnitude < 0.01f) return;
        dir.Normalize();

        // Example: a base of 1 and 0.06 per level give a blade length of 1.3 at level 5.
        float bladeLength = bladeSizeBase + level * bladeSizePerLevel;
        GameObject root = new GameObject("WindStar");
        root.AddComponent<CombatCleanupTag>();
        root.transform.position = playerTransform.position + dir * 1f + Vector3.up * 0.3f;

        for (int i = 0; i < 4; i++)
        {
            GameObject blade = UIHelper.CreatePrimitive(PrimitiveType.Cube);
            blade.name = "Blade" + i;
            blade.transform.SetParent(root.transform);
            blade.transform.localPosition = Vector3.zero;
            // The four blades sit 90 degrees apart, offset by 15 degrees. Their own colliders are
            // removed so that only the root's sphere detects hits.
            blade.transform.localRotation = Quaternion.Euler(0f, 90f * i + 15f, 0f);
            blade.transform.localScale = new Vector3(bladeLength, 0.06f, 0.15f);
            Collider col = blade.GetComponent<Collider>();
            if (col) Destroy(col);
            Renderer rend = blade.GetComponent<Renderer>();
            if (rend) MaterialHelper.SetBaseColor(rend, new Color(0.7f, 1f, 0.85f, 0.8f));
        }

        SphereCollider sc = root.AddComponent<SphereCollider>();
        sc.isTrigger = true;
        // The trigger radius is a fraction of blade length, so it grows with level along with the
        // visual.
        sc.radius = bladeLength * colliderRatio;
        Rigidbody rb = root.AddComponent<Rigidbody>();
        // With gravity off, the Rigidbody carries the star in a straight line at slashSpeed and
        // launch height.
        rb.useGravity = false;
        rb.linearVelocity = dir * slashSpeed;

        root.AddComponent<WindSlashProjectile>().Initialize(GetDamage(), GetRange(), level, lifetime);
        root.AddComponent<WindStarSpin>().spinSpeed = spinSpeed;
    }

    protected override SFXType GetAttackSFX() { return SFXType.WindHit; }

    public override string GetStatsText()
    {
        return string.Format("Lv{0} | {1:F0} DMG | {2:F1}s | Piercing", level, GetDamage(), GetCooldown());
    }

    /// <summary>
    /// Only live enemies strictly closer than range count. Null means none qualify.
    /// </summary>
    public static Transform FindNearest(Vector3 from, float range)
    {
        float minDist = range;
        Transform nearest = null;
        IReadOnlyList<BaseEnemyAI> actives = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < actives.Count; i++)
        {
            BaseEnemyAI ai = actives[i];
            if (ai == null || !ai.IsAlive()) continue;
            float dist = Vector3.Distance(from, ai.transform.position);
            if (dist < minDist)
            {
                minDist = dist;
                nearest = ai.transform;
            }
        }
        return nearest;
    }
}

/// <summary>
/// Wind star projectile — damages each enemy it passes through; the number of pierces grows with level.
/// </summary>
public class WindSlashProjectile : MonoBehaviour
{
    private float damage;
    private float maxRange;
    private Vector3 start;
    private int pierceCount;
    private int maxPierces = 999;

    public void Initialize(float dmg, float range, int level = 10, float lifetime = 3f)
    {
        damage = dmg;
        maxRange = range;
        // The number of allowed pierces grows with level: 0 below level 3, level minus 2 from
        // level 3 to 9, and 999 from level 10. Level 10 is also the default when no level is
        // passed.
        maxPierces = level >= 10 ? 999 : (level >= 3 ? level - 2 : 0);
        start = transform.position;
        // The lifetime timer destroys the star even if it never travels past maxRange.
        Destroy(gameObject, lifetime);
    }

    void Update()
    {
        // Range is the straight-line distance from the spawn point.
        if (Vector3.Distance(start, transform.position) > maxRange) Destroy(gameObject);
    }

    void OnTriggerEnter(Collider other)
    {
        IDamageable target = other.GetComponent<IDamageable>();
        if (target == null) target = other.GetComponentInParent<IDamageable>();
        if (target == null || !target.IsAlive) return;

        BaseEnemyAI enemy = target as BaseEnemyAI;
        if (enemy != null)
            enemy.TakeDamageFromMana(damage, HitEffectType.SwordSlash);
        else
            target.TakeDamage(damage);

        // Each trigger entry by a live damageable counts as one pierce, and the star is destroyed
        // once the count exceeds maxPierces. At level 5 maxPierces is 3, so the fourth hit
        // destroys it; below level 3 the first hit does.
        pierceCount++;
        if (pierceCount > maxPierces)
            Destroy(gameObject);
    }
}

/// <summary>Continuous Y-axis spin for wind star projectile.</summary>
public class WindStarSpin : MonoBehaviour
{
    public float spinSpeed = 180f;

    void Update()
    {
        // Rotates spinSpeed degrees per second around the object's own up axis. The rate is scaled
        // by frame time, so the speed does not depend on frame rate.
        transform.Rotate(Vector3.up, spinSpeed * Time.deltaTime);
    }
}
