/*
 * Damages each live damageable within range of the player once per cast, then spawns a fire
 * explosion centered on the player. Awake reads the stats from GameBalanceConfig and uses built-in
 * defaults when no config exists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fire element attack: AoE burst around the player.
/// Deals fixed damage to all enemies within range.
/// </summary>
public class FireBurstAttack : BaseAttack
{
    void Awake()
    {
        attackName = "Flame Burst";
        description = "Fire mana erupts outward, scorching all nearby enemies.";
        attackColor = new Color(1f, 0.4f, 0.1f);
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.fireBaseDamage : 12f;
        cooldown = cfg != null ? cfg.fireCooldown : 2.5f;
        range = cfg != null ? cfg.fireRange : 5f;
    }

    private readonly HashSet<IDamageable> damaged = new HashSet<IDamageable>();

    protected override void Execute()
    {
        if (playerTransform == null) return;

        float r = GetRange();
        float dmg = GetDamage();

        // OverlapSphere fills the shared PhysicsHelper.HitBuffer and returns how many entries are
        // valid, so only the first count entries are read.
        int count = PhysicsHelper.OverlapSphere(playerTransform.position, r);
        damaged.Clear();
        for (int i = 0; i < count; i++)
        {
            Collider col = PhysicsHelper.HitBuffer[i];
            IDamageable target = col.GetComponent<IDamageable>();
            if (target == null) target = col.GetComponentInParent<IDamageable>();
            // The set keeps a target that has several colliders from being damaged more than once
            // per cast. It is cleared before each scan.
            if (target != null && target.IsAlive && damaged.Add(target))
            {
                BaseEnemyAI enemy = target as BaseEnemyAI;
                if (enemy != null)
                {
                    enemy.TakeDamageNoVFX(dmg, true);
                    if (HitEffectManager.Instance != null)
                        HitEffectManager.Instance.SpawnHit(enemy.GetHitEffectSurfacePosition(), HitEffectType.Fire, 0.5f);
                }
                else
                    target.TakeDamage(dmg);
            }
        }

        if (HitEffectManager.Instance != null)
            HitEffectManager.Instance.SpawnFireExplosion(playerTransform.position + Vector3.up * 0.2f, r / 4f);
    }

    protected override SFXType GetAttackSFX() { return SFXType.FireHit; }

    public override string GetStatsText()
    {
        return string.Format("Lv{0} | {1:F0} DMG | {2:F1}s | AoE Burst", level, GetDamage(), GetCooldown());
    }
}
