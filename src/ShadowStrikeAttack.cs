/*
 * Each cast collects living active enemies whose collider edge lies within range on the ground
 * plane. It then strikes a level-based number of them, picked at random without repeats, with
 * shadow mana damage. Each strike spawns a purple sphere at the enemy's position that grows and
 * fades over 0.3 seconds before it is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shadow Strike — shadow mana reaches out and strikes targets instantly.
/// Picks random enemies in range, singling them out from the crowd.
/// Visual: dark purple expanding burst on each target.
/// </summary>
public class ShadowStrikeAttack : BaseAttack
{
    /// <summary>
    /// Candidate list reused across casts and cleared at the start of each; picked enemies are
    /// removed so none is struck twice in one cast.
    /// </summary>
    private readonly List<BaseEnemyAI> targets = new List<BaseEnemyAI>();

    private void Awake()
    {
        attackName = "Shadow Strike";
        description = "Shadow mana reaches through darkness to strike instantly.";
        attackColor = new Color(0.35f, 0.2f, 0.5f);
        var cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.shadowStrikeBaseDamage : 14f;
        cooldown = cfg != null ? cfg.shadowStrikeCooldown : 2f;
        range = cfg != null ? cfg.shadowStrikeRange : 7f;
    }

    protected override void Execute()
    {
        if (playerTransform == null) return;

        targets.Clear();
        float rng = GetRange();
        Vector3 playerPos = playerTransform.position;
        // XZ distance to enemy EDGE: range plus per-enemy collider radius
        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++) {
            var e = enemies[i];
            if (e == null || !e.IsAlive()) continue;
            Vector3 ePos = e.transform.position;
            // Squared horizontal distance is compared with squared reach, where reach adds the
            // enemy's collider radius; with range 7, radius 1.5 and offset (6, 5), 61 <= 72.25, so
            // the enemy is a candidate.
            float dx = playerPos.x - ePos.x; float dz = playerPos.z - ePos.z;
            float eRad = e.GetXZColliderRadius();
            float reach = rng + eRad;  // reach to the enemy's collider edge
            if (dx * dx + dz * dz <= reach * reach)
                targets.Add(e);
        }
        if (targets.Count == 0) return;

        // Integer division gives 1 target at levels 1 and 2, 2 at level 3, 3 at level 5 and 5 at
        // level 10.
        int count = 1 + (level - 1) / 2;
        float dmg = GetDamage();
        // Stops early when candidates run out, so fewer enemies than count means each one is
        // struck once.
        for (int i = 0; i < count && targets.Count > 0; i++)
        {
            // The integer overload of Random.Range excludes its upper bound, so idx is always a
            // valid index.
            int idx = UnityEngine.Random.Range(0, targets.Count);
            var target = targets[idx];
            target.TakeDamageFromMana(dmg, HitEffectType.Shadow);
            // The position is captured at strike time, so the mark stays put if the enemy moves.
            StartCoroutine(StrikeVFX(target.transform.position));
            targets.RemoveAt(idx);
        }
    }

    private IEnumerator StrikeVFX(Vector3 pos)
    {
        GameObject mark = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        mark.name = "ShadowMark";
        mark.AddComponent<CombatCleanupTag>();
        mark.transform.position = pos + Vector3.up * 1f;
        mark.transform.localScale = Vector3.one * 0.8f;
        Collider markCol = mark.GetComponent<Collider>();
        if (markCol) Destroy(markCol);
        Renderer rend = mark.GetComponent<Renderer>();
        // Shadow mark — deep purple glow
        Color markBase = new Color(0.3f, 0f, 0.5f, 0.8f);
        if (rend) MaterialHelper.SetBaseColor(rend, markBase);

        float elapsed = 0f;
        while (elapsed < 0.3f)
        {
            // Ends quietly if the mark was destroyed elsewhere mid-animation.
            if (mark == null) yield break;
            elapsed += Time.deltaTime;
            float t = elapsed / 0.3f;
            // Mathf.Lerp clamps t, so an overshoot on the last frame holds scale at 2 and alpha at
            // 0.
            mark.transform.localScale = Vector3.one * Mathf.Lerp(0.8f, 2f, t);
            if (rend) MaterialHelper.SetBaseColor(rend, new Color(markBase.r, markBase.g, markBase.b, Mathf.Lerp(0.8f, 0f, t)));
            yield return null;
        }
        Destroy(mark);
    }

    protected override SFXType GetAttackSFX() => SFXType.AbilityHit;

    public override string GetStatsText()
    {
        // Uses the same formula as Execute, but it shows the cap, not how many enemies are
        // actually in range.
        int count = 1 + (level - 1) / 2;
        return $"Lv{level} | {GetDamage():F0} DMG | {GetCooldown():F1}s | {count} Target(s)";
    }
}
