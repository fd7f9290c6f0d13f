/*
 * Casts a water cone toward the nearest enemy, or along a given direction for directional casts.
 * Enemies inside the cone are damaged, knocked back and stunned, and a cube is animated stretching
 * out along the cone's axis. Both entry points flatten the direction onto the ground plane.
 * DoTidalWave then runs the hit scan and starts the visual.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Water element attack: wide forward cone blast in the direction of the nearest enemy.
/// Deals damage and pushes enemies back. Enemies are stunned on knockback
/// and follow a short parabolic arc. No jiggle — stun naturally overrides BobWhileMoving.
/// </summary>
public class WaterWaveAttack : BaseAttack
{
    private float coneAngle = 60f;
    private readonly System.Collections.Generic.HashSet<IDamageable> damaged = new System.Collections.Generic.HashSet<IDamageable>();

    void Awake()
    {
        attackName = "Tidal Wave";
        description = "Water mana crashes forward in a wide arc, pushing enemies back.";
        attackColor = new Color(0.2f, 0.6f, 1f);
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.waterBaseDamage : 8f;
        cooldown = cfg != null ? cfg.waterCooldown : 2.2f;
        range = cfg != null ? cfg.waterRange : 6f;
        coneAngle = cfg != null ? cfg.waterConeAngle : 60f;
    }

    protected override void Execute()
    {
        if (playerTransform == null) return;

        // Find the nearest enemy to determine wave direction
        Transform nearest = FindNearest(playerTransform, GetRange());
        if (nearest == null) return;

        Vector3 toTarget = nearest.position - playerTransform.position;
        toTarget.y = 0f;
        // Stops when the enemy is almost directly above or below the player, because the flattened
        // direction is then too short to normalize.
        if (toTarget.sqrMagnitude < 0.01f) return;
        toTarget.Normalize();

        DoTidalWave(toTarget);
    }

    protected override void ExecuteDirectional(Vector3 direction)
    {
        if (playerTransform == null) return;
        direction.y = 0f;
        // A near-zero direction is replaced with world forward, so a directional cast always
        // fires.
        if (direction.sqrMagnitude < 0.01f) direction = Vector3.forward;
        direction.Normalize();

        DoTidalWave(direction);
    }

    private void DoTidalWave(Vector3 fwd)
    {
        float r = GetRange();
        float dmg = GetDamage();

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float coneAnglePerLevel = cfg != null ? cfg.waterConeAnglePerLevel : 3f;
        // The cone widens with level. Example: coneAngle 60, level 3 and 3 degrees per level give
        // 30 + 6 = 36 degrees on each side of fwd.
        float halfCone = coneAngle * 0.5f + (level - 1) * coneAnglePerLevel;

        int count = PhysicsHelper.OverlapSphere(playerTransform.position, r);
        damaged.Clear();
        for (int i = 0; i < count; i++)
        {
            Collider col = PhysicsHelper.HitBuffer[i];
            IDamageable target = col.GetComponent<IDamageable>();
            if (target == null) target = col.GetComponentInParent<IDamageable>();
            // The set keeps a target with several colliders from being handled twice per cast.
            // Non-enemy damageables in the sphere are damaged without any cone check.
            if (target != null && target.IsAlive && damaged.Add(target))
            {
                BaseEnemyAI enemy = target as BaseEnemyAI;
                if (enemy != null)
                {
                    Vector3 toEnemy = enemy.transform.position - playerTransform.position;
                    toEnemy.y = 0f;
                    // An enemy standing on the player's position has no usable direction, so it is
                    // skipped.
                    if (toEnemy.sqrMagnitude < 0.01f) continue;
                    toEnemy.Normalize();
                    if (Vector3.Angle(fwd, toEnemy) > halfCone) continue;

                    // Knockback is registered before damage and stun are applied. It uses the same
                    // flattened direction and power that KnockbackCoroutine receives.
                    float power = BaseAttack.CalculateKnockbackSpeed(knockbackWeight);
                    EnemyPhysics phys = enemy.GetComponent<EnemyPhysics>();
                    if (phys != null) phys.RegisterKnockback(toEnemy, power);

                    enemy.TakeDamageFromMana(dmg, HitEffectType.Ice);
                    enemy.Stun(GameBalanceConfig.Instance != null
                        ? GameBalanceConfig.Instance.knockbackStunDuration : 0.4f);
                    StartCoroutine(KnockbackCoroutine(enemy, toEnemy, power));
                }
                else target.TakeDamage(dmg);
            }
        }

        StartCoroutine(WaveVFX(fwd, r));
    }

    IEnumerator WaveVFX(Vector3 dir, float range)
    {
        // The origin is captured once, so the wave stays where it was cast even if the player
        // moves.
        Vector3 origin = playerTransform.position;
        GameObject wave = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        wave.name = "TidalWave";
        wave.AddComponent<CombatCleanupTag>();
        Collider wCol = wave.GetComponent<Collider>();
        if (wCol) Destroy(wCol);

        Renderer rend = wave.GetComponent<Renderer>();
        Color waveBase = new Color(0.3f, 0.7f, 1f, 0.6f);
        if (rend) MaterialHelper.SetBaseColor(rend, waveBase);
        wave.transform.rotation = Quaternion.LookRotation(dir);

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float animDur = cfg != null ? cfg.waterWaveAnimDuration : 0.3f;
        float widthBase = cfg != null ? cfg.waterWaveBaseWidth : 3f;
        float widthPer = cfg != null ? cfg.waterWaveWidthPerLevel : 0.3f;
        float t = 0f;
        while (t < animDur)
        {
            // If the object was already destroyed elsewhere during the animation, the coroutine
            // exits without the final Destroy.
            if (wave == null) yield break;
            t += Time.deltaTime;
            float p = t / animDur;
            // Length grows from 1 to range, and the center sits half a length ahead so the back
            // edge stays at the origin. With range 6 at p = 0.5, len is 3.5 and the center is 1.75
            // ahead. Alpha fades from 0.6 to 0. On the last frame p can exceed 1, and Lerp clamps
            // it.
            float len = Mathf.Lerp(1f, range, p);
            wave.transform.localScale = new Vector3(widthBase + level * widthPer, 0.3f, len);
            wave.transform.position = origin + dir * (len * 0.5f) + Vector3.up * 0.5f;
            if (rend) MaterialHelper.SetBaseColor(rend, new Color(waveBase.r, waveBase.g, waveBase.b, Mathf.Lerp(waveBase.a, 0f, p)));
            yield return null;
        }
        Destroy(wave);
    }

    protected override SFXType GetAttackSFX() { return SFXType.WaterHit; }

    public override string GetStatsText()
    {
        return string.Format("Lv{0} | {1:F0} DMG | {2:F1}s | Cone + Push", level, GetDamage(), GetCooldown());
    }
}
