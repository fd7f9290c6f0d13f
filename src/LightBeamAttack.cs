using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Light Beam — sustained laser that pierces through enemies, hitting multiple targets in a line.
/// Gold-white beam with a glowing tip marker.
/// Locks onto the nearest target and re-locks to the nearest enemy if the target dies.
///
/// Scaling is controlled by config rates:
///   Duration:  base + per-level rate
///   Tick rate: 4/s + 0.5/s per level
///   Width:     base + per-level rate
///   Hit radius: 1.0 + 0.06/level
///   Damage:    total beam damage scales by damagePerLevel, split across all ticks
///   Targets:   Lv1-7: 1 + level. Lv8+: unlimited
///
/// Hitstop behavior (from Lv4 on for ticks, always for the final crush):
///   - Normal enemies hit: hitstop
///   - Only boss hit: hitstop only with the boss stun perk
/// </summary>
public class LightBeamAttack : BaseAttack
{
    // ——————— Beam state ———————
    private bool isFiring;
    /// <summary>
    /// Beam stop distance cached between damage ticks; it is only recalculated after a tick or a
    /// new beam sets beamStopDirty, so on frames between ticks the beam keeps its last length even
    /// if enemies move.
    /// </summary>
    private float cachedBeamStopDist;
    private bool beamStopDirty = true;
    private int beamTickCounter;          // Gate VFX to every 3rd tick

    // Shared raycast buffers
    private static readonly RaycastHit[] beamHitBuffer = new RaycastHit[64];
    /// <summary>
    /// Static and shared by every LightBeamAttack instance; cleared at the start of each
    /// DoBeamDamage and beam stop scan, so it is only valid within one call.
    /// </summary>
    private static readonly HashSet<IDamageable> beamDamagedSet = new HashSet<IDamageable>();
    private static readonly BeamHitComparer beamHitComparer = new BeamHitComparer();

    /// <summary>
    /// Orders raycast hits nearest-first so the Nth enemy along the beam is counted in path order.
    /// SphereCastNonAlloc does not return hits sorted.
    /// </summary>
    private class BeamHitComparer : IComparer<RaycastHit>
    {
        public int Compare(RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance);
    }

    private void Awake()
    {
        attackName = "Light Beam";
        description = "Sustained laser pierces through enemies, dealing rapid tick damage.";
        attackColor = new Color(1f, 0.9f, 0.4f);
        var cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.lightBeamBaseDamage : 7f;
        cooldown = cfg != null ? cfg.lightBeamCooldown : 2.5f;
        range = cfg != null ? cfg.lightBeamRange : 7f;
    }

    // Per-level scaling — these create the Lv2-Lv10 upgrade choices
    private float GetBeamDuration() {
        var cfg = GameBalanceConfig.Instance;
        float baseVal = cfg != null ? cfg.lightBeamDurationBase : 1f;
        float perLvl = cfg != null ? cfg.lightBeamDurationPerLevel : 0.15f;
        return baseVal + (level - 1) * perLvl;
    }
    private float GetTickRate() {
        var cfg = GameBalanceConfig.Instance;
        float baseVal = cfg != null ? cfg.lightBeamTicksPerSecondBase : 4f;
        float perLvl = cfg != null ? cfg.lightBeamTicksPerSecondPerLevel : 0.5f;
        // Returns seconds per tick, not ticks per second. With defaults at Lv1: 1 / 4 = 0.25 s; at
        // Lv3: 1 / (4 + 2 * 0.5) = 0.2 s.
        return 1f / (baseVal + (level - 1) * perLvl);
    }
    private float GetTickDamage() {
        // Total beam damage scales with level and is split evenly across all ticks.
        var cfg = GameBalanceConfig.Instance;
        float baseTicksPerSec = cfg != null ? cfg.lightBeamTicksPerSecondBase : 4f;
        float perLvlTicksPerSec = cfg != null ? cfg.lightBeamTicksPerSecondPerLevel : 0.5f;
        float damagePerLevel = cfg != null ? cfg.lightBeamDamagePerLevel : 0.15f;
        float baseTotalDmg = GetDamage();
        float duration = GetBeamDuration();
        float tickRate = baseTicksPerSec + (level - 1) * perLvlTicksPerSec;
        float totalTicks = duration * tickRate;
        float damageMultiplier = 1f + (level - 1) * damagePerLevel;
        // Example with defaults at Lv3 and damage 7: duration 1.3 s, 5 ticks/s, 6.5 ticks,
        // multiplier 1.3, so 9.1 / 6.5 = 1.4 per tick. Whole ticks actually fired depend on frame
        // timing and may differ from this fractional count.
        return (baseTotalDmg * damageMultiplier) / totalTicks;
    }
    private float GetCrushDamage() {
        // Below the crush min level = no crush. From then on the beam ends with a crush hit.
        var cfg = GameBalanceConfig.Instance;
        int crushMinLevel = cfg != null ? cfg.lightBeamCrushMinLevel : 3;
        if (level < crushMinLevel) return 0f;
        float multiplier = cfg != null ? cfg.lightBeamCrushMultiplierBase : 0.5f;
        float perLevel = cfg != null ? cfg.lightBeamCrushMultiplierPerLevel : 0.20f;
        // At the crush min level the multiplier is the base value. With defaults at Lv5: 7 * (0.5
        // + 2 * 0.2) = 6.3.
        return GetDamage() * (multiplier + (level - crushMinLevel) * perLevel);
    }
    public override float GetRange() {
        var cfg = GameBalanceConfig.Instance;
        float minRange = cfg != null ? cfg.lightBeamRange : 7f;
        float maxRange = cfg != null ? cfg.lightBeamMaxRange : 22f;
        // Smooth transition: Lv1 = minRange, Lv10 = maxRange, linearly across 10 levels
        float levelFraction = (level - 1) / 9f;  // 0f at Lv1, 1f at Lv10
        // Lerp clamps the fraction, so levels above 10 stay at max range. With defaults at Lv4: 7
        // + (22 - 7) * 3/9 = 12.
        return Mathf.Lerp(minRange, maxRange, levelFraction);
    }
    private float GetBeamWidth() {
        var cfg = GameBalanceConfig.Instance;
        float baseVal = cfg != null ? cfg.lightBeamWidthBase : 0.25f;
        float perLvl = cfg != null ? cfg.lightBeamWidthPerLevel : 0.04f;
        return baseVal + (level - 1) * perLvl;
    }
    private float GetHitRadius() {
        var cfg = GameBalanceConfig.Instance;
        float baseVal = cfg != null ? cfg.lightBeamHitRadiusBase : 1f;
        float perLvl = cfg != null ? cfg.lightBeamHitRadiusPerLevel : 0.06f;
        return baseVal + (level - 1) * perLvl;
    }
    private bool HasTickHitstop() {
        // Tick hitstop unlocks at level 4+
        return level >= 4;
    }
    private int GetMaxTargets() {
        // Lv1-7: 1 + level enemies pierced (capped at 8)
        // Lv8+: unlimited enemies pierced along the line
        if (level < 8) {
            // Lv1 hits 2 enemies and Lv7 hits 8.
            return 1 + level;
        }
        // 999 is treated as unlimited. In practice the 64-entry raycast buffer caps hits first.
        return 999;  // Lv8+ = unlimited, effectively beam hits all enemies in path
    }

    protected override void Execute() {
        // Only one beam at a time. While one is firing, later Execute calls do nothing, even if
        // the cooldown has elapsed.
        if (playerTransform == null || isFiring) return;
        var target = WindSlashAttack.FindNearest(playerTransform.position, GetRange());
        if (target == null) return;
        StartCoroutine(SustainedBeam(target));
    }

    private IEnumerator SustainedBeam(Transform lockedTarget) {
        isFiring = true;

        // Use cached per-level stats
        float maxRange = GetRange();
        float width = GetBeamWidth();
        float duration = GetBeamDuration();
        float tickRate = GetTickRate();
        float tickDmg = GetTickDamage();
        bool tickHitstop = HasTickHitstop();
        float crushDmg = GetCrushDamage();
        float hitRadius = GetHitRadius();

        // Lock direction at start
        Vector3 origin = playerTransform.position + Vector3.up * 0.3f;
        Vector3 lastValidDir = playerTransform.forward;
        // Falls back to the player's facing if no enemy can be found.
        Vector3 dir = GetLockedDir(origin, ref lockedTarget, ref lastValidDir);

        // Beam stops after the Nth enemy along its path; a new beam measures its own stop distance.
        beamStopDirty = true;
        float beamLength = FindBeamStopDistance(origin, dir, maxRange, hitRadius);

        // Create beam visual
        GameObject beam = UIHelper.CreatePrimitive(PrimitiveType.Cylinder);
        beam.name = "LightBeam";
        beam.AddComponent<CombatCleanupTag>();
        Collider beamCol = beam.GetComponent<Collider>();
        if (beamCol) Destroy(beamCol);
        Renderer rend = beam.GetComponent<Renderer>();
        // Gold-white luminous cylinder, see-through to avoid blocking player's view.
        Color beamBase = new Color(1f, 0.95f, 0.6f, 0.8f);
        if (rend) MaterialHelper.SetBaseColor(rend, beamBase);

        // Tip marker — gold sphere at end
        GameObject tip = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        tip.name = "BeamTip";
        tip.AddComponent<CombatCleanupTag>();
        Collider tipCol = tip.GetComponent<Collider>();
        if (tipCol) Destroy(tipCol);
        Renderer tipRend = tip.GetComponent<Renderer>();
        Color tipBase = new Color(1f, 1f, 0.7f, 0.9f);
        if (tipRend) MaterialHelper.SetBaseColor(tipRend, tipBase);

        // Extend beam outward
        float extendTime = 0.15f;
        float extendElapsed = 0f;
        while (extendElapsed < extendTime) {
            // Aborting here clears isFiring and removes any beam or tip that still exists.
            if (beam == null || playerTransform == null) { if (beam != null) Destroy(beam); if (tip != null) Destroy(tip); isFiring = false; yield break; }
            extendElapsed += Time.deltaTime;
            float p = Mathf.Clamp01(extendElapsed / extendTime);

            // Keep updating origin + stop distance during extend
            origin = playerTransform.position + Vector3.up * 0.3f;
            dir = GetLockedDir(origin, ref lockedTarget, ref lastValidDir);
            beamLength = FindBeamStopDistance(origin, dir, maxRange, hitRadius);
            float extendedLength = beamLength * p;

            beam.transform.rotation = Quaternion.LookRotation(dir);
            beam.transform.position = origin + dir * (extendedLength * 0.5f);
            beam.transform.localScale = new Vector3(width, width, extendedLength);
            tip.transform.position = origin + dir * extendedLength;
            tip.transform.localScale = Vector3.one * width * 2f;
            yield return null;
        }

        // Beam FULLY EXTENDED — tick damage phase
        // Crush hit only fires at the END of the animation before beam retracts
        float elapsed = 0f;
        float tickTimer = 0f;
        while (elapsed < duration) {
            // A break here still runs the crush and fade steps below, and they null-check
            // separately.
            if (beam == null || playerTransform == null) break;
            elapsed += Time.deltaTime;
            tickTimer += Time.deltaTime;

            // Update origin + direction to track player movement + target
            origin = playerTransform.position + Vector3.up * 0.3f;
            dir = GetLockedDir(origin, ref lockedTarget, ref lastValidDir);
            beamLength = FindBeamStopDistance(origin, dir, maxRange, hitRadius);

            // Update beam mesh pulse (subtle width oscillation +-10%, remains visible)
            float pulse = 1f + Mathf.Sin(elapsed * 20f) * 0.1f;
            float curWidth = width * pulse;

            beam.transform.rotation = Quaternion.LookRotation(dir);
            beam.transform.position = origin + dir * (beamLength * 0.5f);
            beam.transform.localScale = new Vector3(curWidth, curWidth, beamLength);
            tip.transform.position = origin + dir * beamLength;
            tip.transform.localScale = Vector3.one * curWidth * 2f;

            // Process ticks
            if (tickTimer >= tickRate) {
                // Subtracting instead of zeroing carries leftover time over, which keeps the tick
                // count steady across uneven frames. Only one tick can fire per frame.
                tickTimer -= tickRate;
                // Forces the next FindBeamStopDistance call to rescan, so the beam shortens or
                // lengthens as enemies die after this tick's damage.
                beamStopDirty = true;
                DoBeamDamage(origin, dir, beamLength, hitRadius, tickDmg, tickHitstop);
            }
            yield return null;
        }

        // END OF ANIMATION — crush hit along a wider beam path.
        // Visual: beam bursts WIDE with bright gold flash.
        if (crushDmg > 0f && playerTransform != null) {
            origin = playerTransform.position + Vector3.up * 0.3f;

            // Crush damage with 1.5x hit radius, always allowing hitstop
            DoBeamDamage(origin, dir, beamLength, hitRadius * 1.5f, crushDmg, true);
            HitJuice.Shake(0.25f, 0.15f);  // Crush is a big moment - extra shake
            // If normal enemies are alive, trigger hitstop for the big punch
            bool anyNormalEnemyAlive = false;
            // Checks whether any normal enemy is alive anywhere, not whether the crush hit one.
            var activeEnemies = BaseEnemyAI.ActiveEnemies;
            for (int i = 0; i < activeEnemies.Count; i++)
                if (activeEnemies[i] != null && activeEnemies[i].IsAlive() && !activeEnemies[i].IsBoss) { anyNormalEnemyAlive = true; break; }
            // Hitstop when normal enemies are alive or the boss stun perk is active.
            if (anyNormalEnemyAlive || (PerkManager.Instance != null && PerkManager.Instance.GetBossStunEffectiveness() > 0f))
                HitJuice.HitStop(0.06f);

            // Beam WIDENS dramatically for the crush (2.5x base width)
            if (beam != null) {
                beam.transform.localScale = new Vector3(width * 2.5f, width * 2.5f, beamLength);
                // VFX: bright gold→white flash for impact
                if (rend) MaterialHelper.SetBaseColor(rend, new Color(1f, 1f, 0.8f, 1f));
            }
            yield return WaitCache.EightHundredths;
        }

        // Beam fades out
        float fadeTime = 0.15f;
        float fadeElapsed = 0f;
        while (fadeElapsed < fadeTime) {
            if (beam == null) break;
            fadeElapsed += Time.deltaTime;
            float alpha = Mathf.Lerp(0.8f, 0f, fadeElapsed / fadeTime);
            if (rend) MaterialHelper.SetBaseColor(rend, new Color(beamBase.r, beamBase.g, beamBase.b, alpha));
            if (tipRend) MaterialHelper.SetBaseColor(tipRend, new Color(tipBase.r, tipBase.g, tipBase.b, alpha));
            yield return null;
        }

        if (beam != null) Destroy(beam);
        if (tip != null) Destroy(tip);
        isFiring = false;
    }

    private Vector3 GetLockedDir(Vector3 origin, ref Transform target, ref Vector3 lastValidDir) {
        // Clear locked target if enemy died — prevents beam from freezing on a dead body
        if (target != null) {
            var ai = target.GetComponent<BaseEnemyAI>();
            if (ai == null || !ai.IsAlive()) target = null;
        }
        // Re-lock to nearest enemy if we lost our target
        if (target == null)
            target = WindSlashAttack.FindNearest(origin, GetRange());
        if (target == null)
            return lastValidDir;
        Vector3 diff = target.position - origin;
        diff.y = 0;
        // Skips near-zero offsets when the target is on top of the origin, where normalized would
        // be unstable.
        if (diff.magnitude > 0.01f) {
            lastValidDir = diff.normalized;
        }
        return lastValidDir;
    }

    // Find where the beam should stop (Nth enemy in path)
    // Cached — only recalculates when beamStopDirty (set on every damage tick and each new beam)
    private float FindBeamStopDistance(Vector3 origin, Vector3 dir, float maxRange, float hitRadius) {
        if (!beamStopDirty) return cachedBeamStopDist;
        beamStopDirty = false;

        // Sort hits by distance and stop at the Nth enemy hit
        int hits = Physics.SphereCastNonAlloc(origin, hitRadius, dir, beamHitBuffer, maxRange);
        // Only the first 'hits' entries are valid. Later buffer slots hold stale data from earlier
        // casts.
        System.Array.Sort(beamHitBuffer, 0, hits, beamHitComparer);

        int maxTargets = GetMaxTargets();
        int enemyHits = 0;
        beamDamagedSet.Clear();

        for (int i = 0; i < hits; i++) {
            // Check for enemies by walking up parent hierarchy (Collider is often on child)
            BaseEnemyAI hitEnemy = beamHitBuffer[i].collider.GetComponentInParent<BaseEnemyAI>();
            // An enemy with several colliders counts once.
            if (hitEnemy != null && hitEnemy.IsAlive() && beamDamagedSet.Add(hitEnemy)) {
                enemyHits++;
                // Stop beam AFTER the Nth enemy has passed through
                if (enemyHits >= maxTargets) {
                    // 1.5 units past the Nth enemy's hit point lets the beam visibly pass through
                    // it.
                    cachedBeamStopDist = beamHitBuffer[i].distance + 1.5f; // Pass through + beam end
                    return cachedBeamStopDist;
                }
            }
        }

        // No enemy hit or not enough enemies — full range
        cachedBeamStopDist = maxRange;
        return cachedBeamStopDist;
    }

    // Hit enemies in beam path up to beam length and max targets
    // Returns actual beam end distance
    // hitstop param: when true, applies HitStop for normal enemy hits or with the boss stun perk
    private float DoBeamDamage(Vector3 origin, Vector3 dir, float range, float width, float dmg, bool hitstop) {
        // The 'width' parameter is used as the sphere-cast radius. Callers pass the hit radius,
        // not the visual beam width.
        int hits = Physics.SphereCastNonAlloc(origin, width, dir, beamHitBuffer, range);
        int maxTargets = GetMaxTargets();
        beamTickCounter++;

        // Sort hits by distance — must walk enemies in order along beam
        System.Array.Sort(beamHitBuffer, 0, hits, beamHitComparer);

        beamDamagedSet.Clear();
        int hitCount = 0;
        float actualBeamLength = range;  // default = full range, shrinks when enemies blocked
        bool anyEnemyHit = false;
        bool normalEnemyHit = false;

        // Skip VFX on some ticks to reduce particle FX alloc (only play every 3rd tick)
        bool allowVFX = (beamTickCounter % 3 == 0);

        for (int i = 0; i < hits; i++) {
            if (hitCount >= maxTargets) break;

            ref var hit = ref beamHitBuffer[i];
            // The collider may sit on a child object, so the parent chain is checked if the
            // collider's own object has no IDamageable.
            var dmgTarget = hit.collider.GetComponent<IDamageable>();
            if (dmgTarget == null) dmgTarget = hit.collider.GetComponentInParent<IDamageable>();
            // The set ensures a target with several colliders takes damage only once per tick.
            if (dmgTarget != null && dmgTarget.IsAlive && beamDamagedSet.Add(dmgTarget)) {
                anyEnemyHit = true;
                // Use mana hit variant (Magic color).
                // Skip VFX on off-ticks to reduce particle allocation pressure.
                var baseEnemy = dmgTarget as BaseEnemyAI;
                if (baseEnemy != null) {
                    // Only every 3rd tick plays the hit VFX. Other ticks deal the same damage
                    // without effects.
                    if (allowVFX)
                        baseEnemy.TakeDamageFromMana(dmg, HitEffectType.Magic);
                    else
                        baseEnemy.TakeDamageNoVFX(dmg, true);
                    // Non-BaseEnemyAI targets take damage but do not count toward maxTargets.
                    hitCount++;
                    if (!baseEnemy.IsBoss) normalEnemyHit = true;
                    if (hitCount >= maxTargets) {
                        // Beam stops at Nth enemy
                        actualBeamLength = hit.distance + 1.5f; // +0.75 entry + 0.75 pass-through
                    }
                } else {
                    // Non-BaseEnemyAI target (plants, doors, etc.) — generic damage
                    dmgTarget.TakeDamage(dmg);
                    normalEnemyHit = true;
                }
            }
        }

        // Hitstop rules:
        // - Boss stun perk active: hitstop for any hit.
        // - Normal enemies hit: hitstop.
        // - Boss only, no stun perk: no hitstop.
        if (anyEnemyHit) {
            bool hasBossStunPerk = PerkManager.Instance != null && PerkManager.Instance.GetBossStunEffectiveness() > 0f;
            if (hitstop && (normalEnemyHit || hasBossStunPerk)) {
                HitJuice.HitStop(0.02f);
            }
            // Light hit SFX (10% volume on VFX ticks, 5% otherwise)
            SFXManager.Instance?.Play(SFXType.LightHit, allowVFX ? 0.10f : 0.05f);
        }

        // The return value is not used by the shown callers.
        return Mathf.Min(actualBeamLength, range);
    }

    protected override SFXType GetAttackSFX() => SFXType.BeamFire;

    // Stats: Total damage replaces DPS — directly readable for build decisions
    public override string GetStatsText() {
        var cfg = GameBalanceConfig.Instance;
        float baseTicksPerSec = cfg != null ? cfg.lightBeamTicksPerSecondBase : 4f;
        float perLvlTicksPerSec = cfg != null ? cfg.lightBeamTicksPerSecondPerLevel : 0.5f;
        float duration = GetBeamDuration();
        float ticksPerSec = baseTicksPerSec + (level - 1) * perLvlTicksPerSec;
        float totalTicks = duration * ticksPerSec;
        float totalDamage = GetTickDamage() * totalTicks;
        // Uses a fixed level 3 for the label, while GetCrushDamage uses the config's
        // crushMinLevel. If the config differs, the label and the damage can disagree.
        string crushStr = level >= 3 ? $" + {GetCrushDamage():F0} Crush" : "";
        return $"Lv{level} | {totalDamage:F0} Total DMG | {duration:F1}s Beam{crushStr}";
    }
}
