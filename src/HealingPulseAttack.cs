/*
 * Each cast heals the player by an amount that grows with level. It also heals the Great Tree, but
 * only when the tree is within range on the ground plane, or from any distance at max level. It
 * then deals damage without hit effects, once per target, to every living damageable collider
 * inside a sphere around the player. Last, it spawns a leaf effect scaled to a quarter of the
 * range.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Healing Pulse — healing mana radiates outward, restoring the player and Great Tree.
/// Green pulse, 360 degree AoE.
/// Visual: healing leaves around the player, heals player + tree.
/// </summary>
public class HealingPulseAttack : BaseAttack
{
    /// <summary>
    /// Player heal at level 1; Execute and GetStatsText both add 2 per level above 1, so level 3
    /// heals 8 + 2 * 2 = 12.
    /// </summary>
    private float healAmount = 8f;
    /// <summary>
    /// Tree heal at level 1, plus 1.5 per level above 1, so level 3 heals 5 + 3 = 8.
    /// </summary>
    private float treeHealAmount = 5f;
    /// <summary>
    /// Cleared before each sphere scan so an enemy with several colliders in range takes damage
    /// only once per pulse.
    /// </summary>
    private readonly HashSet<IDamageable> damaged = new HashSet<IDamageable>();

    private void Awake()
    {
        attackName = "Healing Pulse";
        description = "Healing mana restores you and the Great Tree, weakening nearby corruption.";
        attackColor = new Color(0.4f, 0.9f, 0.4f);
        var cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.healingPulseBaseDamage : 4f;
        cooldown = cfg != null ? cfg.healingPulseCooldown : 3f;
        range = cfg != null ? cfg.healingPulseRange : 6f;
    }

    protected override void Execute()
    {
        if (playerTransform == null) return;

        float rng = GetRange();
        float dmg = GetDamage();

        var ph = playerTransform.GetComponent<PlayerHealth>();
        if (ph != null) ph.Heal(healAmount + (level - 1) * 2f);
        var tree = TreeHealth.Instance;
        if (tree != null)
        {
            bool inReach;
            // Below max level, the check compares squared horizontal distance with squared range,
            // with height ignored; with range 6 and a tree offset of (3, 5), 9 + 25 = 34 <= 36, so
            // the tree is healed.
            if (level >= MAX_LEVEL) inReach = true;
            else
            {
                Vector3 toTree = tree.transform.position - playerTransform.position;
                toTree.y = 0f;
                inReach = toTree.sqrMagnitude <= rng * rng;
            }
            if (inReach)
                tree.Heal(treeHealAmount + (level - 1) * 1.5f);
        }

        // Only the first hits entries of PhysicsHelper.HitBuffer belong to this scan.
        int hits = PhysicsHelper.OverlapSphere(playerTransform.position, rng);
        damaged.Clear();
        for (int i = 0; i < hits; i++)
        {
            var col = PhysicsHelper.HitBuffer[i];
            var enemy = col.GetComponent<IDamageable>();
            // Falls back to a parent so colliders on child objects still resolve to their
            // damageable.
            if (enemy == null) enemy = col.GetComponentInParent<IDamageable>();
            if (enemy != null && enemy.IsAlive && damaged.Add(enemy))
            {
                // Use NoVFX damage: the pulse is weakening, not a visible hit.
                var baseEnemy = enemy as BaseEnemyAI;
                if (baseEnemy != null) baseEnemy.TakeDamageNoVFX(dmg, true);
                else                  enemy.TakeDamage(dmg);
            }
        }

        StartCoroutine(HealVFX());
    }

    private IEnumerator HealVFX()
    {
        if (HitEffectManager.Instance != null)
        {
            // With range 6 the leaves spread over radius 1.5.
            float leafRange = GetRange() / 4f;  // leaves radiate at modest portion of attack range (not full AoE)
            HitEffectManager.Instance.SpawnHealLeaves(playerTransform.position + Vector3.up * 0.3f, leafRange);
        }
        yield return null;
    }

    protected override SFXType GetAttackSFX() => SFXType.AbilityHit;

    public override string GetStatsText()
    {
        float playerHeal = healAmount + (level - 1) * 2f;
        return $"Lv{level} | +{playerHeal:F0} HP | {GetDamage():F0} DMG | {GetCooldown():F1}s";
    }
}
