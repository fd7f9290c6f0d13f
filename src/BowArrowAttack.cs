/*
 * Fires pooled arrows, either at the nearest living enemy visible on screen or in a given
 * direction. Both paths flatten the direction, turn the player, take an arrow from PoolManager and
 * pass it the level-scaled damage, range, speed, blast radius, cooldown and knockback values.
 * Stats come from GameBalanceConfig, with fixed fallbacks when it is absent. Targeting and range
 * checks use XZ distance to the edge of the enemy's collider and ignore enemies outside the camera
 * view.
 */
using System.Collections;
using UnityEngine;

public class BowArrowAttack : BaseAttack
{
    float arrowSpeed = 18f;
    float tickInterval = 0.25f;
    float stickDuration = 1f;
    bool isFiring;
    
    void Awake()
    {
        attackName = "Bow & Arrow";
        description = "Fire arrows that stick, burn, and explode on enemies.";
        attackColor = new Color(0.4f, 0.7f, 0.3f);

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Each stat falls back to a literal when no config exists, so the bow still works without
        // one.
        baseDamage = cfg != null ? cfg.bowBaseDamage : 10f;
        cooldown = cfg != null ? cfg.bowCooldown : 2.5f;
        range = cfg != null ? cfg.bowRange : 100f;
        arrowSpeed = cfg != null ? cfg.bowArrowSpeed : 35f;
    }

    protected override void Execute()
    {
        if (playerTransform == null || isFiring) return;
        // The coroutine ends with yield break and never yields before that. The whole sequence
        // therefore runs inside StartCoroutine, and isFiring is already false again when this
        // returns.
        StartCoroutine(FireSequence());
    }

    protected override void ExecuteDirectional(Vector3 direction)
    {
        if (playerTransform == null || isFiring) return;
        StartCoroutine(FireSequenceDirectional(direction));
    }

    IEnumerator FireSequence()
    {
        isFiring = true;

        Transform target = FindNearestOnScreen(playerTransform, GetRange());
        if (target != null)
        {
            Vector3 dir = target.position - playerTransform.position;
            dir.y = 0f;
            // An enemy within 0.1 units horizontally has no usable direction, so no arrow is
            // fired. lastFireTime is still set either way, including when no target is found.
            if (dir.magnitude > 0.1f)
            {
                dir.Normalize();
                playerTransform.rotation = Quaternion.LookRotation(dir);
                SpawnArrow(dir);
            }
        }

        lastFireTime = Time.time;
        isFiring = false;
        yield break;
    }

    IEnumerator FireSequenceDirectional(Vector3 direction)
    {
        isFiring = true;

        Vector3 dir = direction;
        dir.y = 0f;
        // A direction shorter than 0.1 units falls back to world forward, so LookRotation and
        // Normalize get a usable vector.
        if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
        dir.Normalize();

        playerTransform.rotation = Quaternion.LookRotation(dir);
        SpawnArrow(dir);

        lastFireTime = Time.time;
        isFiring = false;
        yield break;
    }

    float GetExplosionRadius()
    {
        var cfg = GameBalanceConfig.Instance;
        // Grows linearly from the level-1 base. For example, a base of 2 and 0.5 per level gives 3
        // at level 3. Without a config these getters use the config's default values.
        return (cfg != null ? cfg.bowExplosionRadiusBase : 3f) + (level - 1) * (cfg != null ? cfg.bowExplosionRadiusPerLevel : 0.3f);
    }

    float GetKnockbackDist()
    {
        var cfg = GameBalanceConfig.Instance;
        // Grows with level in the same way as the blast radius. For example, a base of 2 with 0.25
        // per level gives 3 at level 5. The stun below does not scale with level.
        return (cfg != null ? cfg.bowKnockbackBase : 2f) + (level - 1) * (cfg != null ? cfg.bowKnockbackPerLevel : 0.25f);
    }

    float GetKnockbackStun()
    {
        return GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.bowKnockbackStun : 0.3f;
    }

    Transform FindNearestOnScreen(Transform origin, float maxDist)
    {
        Camera cam = Camera.main;
        if (cam == null) return FindNearest(origin, maxDist);

        // Starting from maxDist means only enemies whose collider edge is closer than the range
        // can be chosen. If the camera is missing, the inherited search is used instead.
        float best = maxDist;
        Transform result = null;
        Vector3 originPos = origin.position;

        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            BaseEnemyAI e = enemies[i];
            if (e == null || !e.IsAlive()) continue;
            if (!IsOnScreen(e, cam)) continue;

            Vector3 enemyPos = e.transform.position;
            float dx = originPos.x - enemyPos.x;
            float dz = originPos.z - enemyPos.z;
            // This measures distance to the collider's edge, not its centre. An enemy 10 units
            // away with a radius of 1.5 scores 8.5, and the score can go negative when the player
            // is inside the radius.
            float dist = Mathf.Sqrt(dx * dx + dz * dz) - e.GetXZColliderRadius();
            if (dist < best) { best = dist; result = e.transform; }
        }
        return result;
    }

    protected override bool IsEnemyInRange()
    {
        Camera cam = Camera.main;
        if (cam == null) return base.IsEnemyInRange();

        float range = GetRange();
        Vector3 p = playerTransform.position;
        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            BaseEnemyAI e = enemies[i];
            if (e == null || !e.IsAlive()) continue;
            if (!IsOnScreen(e, cam)) continue;

            Vector3 enemyPos = e.transform.position;
            float dx = p.x - enemyPos.x;
            float dz = p.z - enemyPos.z;
            // Adding the radius matches the edge distance used in FindNearestOnScreen. Comparing
            // squared values avoids a square root, for example 101 squared is 10201 for a range of
            // 100 and a radius of 1.
            float reach = range + e.GetXZColliderRadius();
            if (dx * dx + dz * dz <= reach * reach) return true;
        }
        return false;
    }

    static bool IsOnScreen(BaseEnemyAI e, Camera cam)
    {
        Vector3 vp = cam.WorldToViewportPoint(e.transform.position);
        // A positive z means the enemy is in front of the camera. Only the enemy's pivot is
        // tested, so an enemy that is partly visible but has its pivot off screen is skipped.
        return vp.z > 0f && vp.x >= 0f && vp.x <= 1f && vp.y >= 0f && vp.y <= 1f;
    }

    void SpawnArrow(Vector3 dir)
    {
        GameObject go = PoolManager.Instance != null ? PoolManager.Instance.GetArrow() : null;
        // With no pool or no free arrow, nothing is fired.
        if (go == null) return;

        // The arrow spawns 1 unit ahead of the player and 0.55 units up. Scale is reset because
        // pooled objects may have been resized.
        go.transform.position = playerTransform.position + dir * 1f + Vector3.up * 0.55f;
        go.transform.rotation = Quaternion.LookRotation(dir);
        go.transform.localScale = Vector3.one;

        ArrowProjectile arrow = go.GetComponent<ArrowProjectile>();

        // Activate before resetting and initializing the pooled arrow.
        go.SetActive(true);

        arrow.OnPoolSpawn();
        // The level is set before Initialize so the arrow has it while it is being configured.
        arrow.attackLevel = level;
        arrow.Initialize(
            GetDamage(),
            GetRange(),
            arrowSpeed,
            tickInterval,
            stickDuration,
            GetExplosionRadius(),
            GetCooldown(),
            GetKnockbackDist(),
            GetKnockbackStun()
        );
    }

    protected override SFXType GetAttackSFX() { return SFXType.LightHit; }
    protected override bool IsPhysicalWeapon { get { return true; } }

    public override float GetDamage()
    {
        var cfg = GameBalanceConfig.Instance;
        // For example, a base of 10 at level 3 with 0.28 per level gives 15.6. Adding half of STR
        // 4 and DEX 6 gives 20.6, before any mana multiplier is applied.
        float d = baseDamage * (1f + (level - 1) * (cfg != null ? cfg.attackDamagePerLevel : 0.28f));
        if (PlayerStats.Instance != null)
        {
            d += PlayerStats.Instance.TotalSTR * 0.5f;
            d += PlayerStats.Instance.TotalDEX * 0.5f;
        }
        return ApplyManaMultIfEligible(d);
    }

    public override string GetStatsText()
    {
        // For example, level 3 with 20.6 damage, a 2.5 second cooldown and a radius of 4 prints
        // "Lv3 | 21 DMG | 2.5s | R4.0 Blast", because F0 rounds the damage.
        return string.Format("Lv{0} | {1:F0} DMG | {2:F1}s | R{3:F1} Blast",
            level, GetDamage(), GetCooldown(), GetExplosionRadius());
    }
}
