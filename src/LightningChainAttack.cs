/*
 * Hits the enemy nearest the player, then keeps jumping to the nearest enemy not yet hit around
 * the last target. Each hop deals less damage and draws a short-lived bolt for that link. Up to 2
 * + level enemies are hit, and damage is multiplied by hopFalloff after each hop.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// Lightning element attack: fast instant-damage chaining across multiple enemies.
/// Instant target acquisition, reduced damage per hop, visible chain VFX.
/// </summary>
public class LightningChainAttack : BaseAttack
{
    private readonly List<BaseEnemyAI> chainHit = new List<BaseEnemyAI>();
    private float chainRange = 5f;
    private float hopFalloff = 0.8f;

    void Awake()
    {
        attackName = "Chain Lightning";
        description = "Lightning arcs between enemies, chaining from one to the next.";
        attackColor = new Color(1f, 0.95f, 0.3f);
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.chainLightningBaseDamage : 9f;
        cooldown = cfg != null ? cfg.chainLightningCooldown : 1.8f;
        range = cfg != null ? cfg.chainLightningRange : 7f;
        if (cfg != null)
        {
            chainRange = cfg.chainLightningHopRange;
            hopFalloff = cfg.chainLightningHopFalloff;
        }
    }

    protected override void Execute()
    {
        if (playerTransform == null) return;
        BaseEnemyAI firstTarget = FindNearestEnemy(playerTransform.position, GetRange(), null);
        if (firstTarget == null) return;

        // Example at level 1 with base damage 9 and falloff 0.8: up to 3 targets take 9, 7.2 and
        // 5.76. The chain ends early when no unhit enemy is within chainRange of the last target.
        int maxTargets = 2 + level;
        float currentDamage = GetDamage();
        chainHit.Clear();

        BaseEnemyAI target = firstTarget;
        for (int i = 0; i < maxTargets && target != null; i++)
        {
            target.TakeDamageFromMana(currentDamage, HitEffectType.Lightning);
            chainHit.Add(target);

            // chainHit gains exactly one entry per iteration, so chainHit[i - 1] is the previous
            // target. Each bolt therefore starts where the last one ended, one unit up.
            Vector3 from = (i == 0) ? playerTransform.position + Vector3.up : chainHit[i - 1].transform.position + Vector3.up;
            StartCoroutine(BoltVFX(from, target.transform.position + Vector3.up));

            currentDamage *= hopFalloff;
            target = FindNearestEnemy(target.transform.position, chainRange, chainHit);
        }
    }

    private BaseEnemyAI FindNearestEnemy(Vector3 from, float range, List<BaseEnemyAI> exclude)
    {
        // Because minDist starts at range, only enemies strictly closer than range qualify. If
        // none do, the method returns null.
        float minDist = range;
        BaseEnemyAI nearest = null;
        IReadOnlyList<BaseEnemyAI> actives = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < actives.Count; i++)
        {
            BaseEnemyAI ai = actives[i];
            if (ai == null || !ai.IsAlive()) continue;
            if (exclude != null && exclude.Contains(ai)) continue;
            float dist = Vector3.Distance(from, ai.transform.position);
            if (dist < minDist) { minDist = dist; nearest = ai; }
        }
        return nearest;
    }

    IEnumerator BoltVFX(Vector3 from, Vector3 to)
    {
        // A unit cube placed at the midpoint, facing along the line and stretched on Z to the
        // distance spans exactly from one point to the other. Its collider is removed so the bolt
        // has no physical presence.
        GameObject bolt = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        bolt.name = "LightningBolt";
        bolt.AddComponent<CombatCleanupTag>();
        Collider bCol = bolt.GetComponent<Collider>();
        if (bCol) Destroy(bCol);

        Vector3 mid = (from + to) * 0.5f;
        bolt.transform.position = mid;
        bolt.transform.rotation = Quaternion.LookRotation(to - from);
        bolt.transform.localScale = new Vector3(0.1f, 0.1f, Vector3.Distance(from, to));

        Renderer rend = bolt.GetComponent<Renderer>();
        if (rend) MaterialHelper.SetBaseColor(rend, new Color(1f, 1f, 0.4f, 0.9f));

        yield return WaitCache.Fifteenth;
        Destroy(bolt);
    }

    protected override SFXType GetAttackSFX() { return SFXType.LightningHit; }

    public override string GetStatsText()
    {
        return string.Format("Lv{0} | {1:F0} DMG | {2:F1}s | Chain {3}x", level, GetDamage(), GetCooldown(), 2 + level);
    }
}
