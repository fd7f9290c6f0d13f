/*
 * Finds the nearest enemy in range and runs a coroutine that puts a pulsing sphere there. It
 * captures up to a capped number of the closest living enemies around that point and gives each a
 * fixed hex formation slot. Each frame it pushes the captured enemies toward their slots, and
 * every half second it damages them, dropping dead or destroyed entries. When the duration ends,
 * survivors take double damage and a one-second stun. The two list fields are reused from one well
 * to the next and are cleared when each well starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GravityWellAttack : BaseAttack
{
    /// <summary>
    /// Base length in seconds. WellEffect and GetStatsText both add 0.2 s per level above 1, so a
    /// level 3 well lasts 1.9 s.
    /// </summary>
    float wellDuration = 1.5f;

    readonly List<BaseEnemyAI> wellCandidates = new List<BaseEnemyAI>();
    /// <summary>
    /// Pairs each captured enemy with its world-space slot, fixed when the well starts.
    /// </summary>
    readonly List<(BaseEnemyAI ai, Vector3 offset)> wellGrabbed = new List<(BaseEnemyAI, Vector3)>();

    void Awake()
    {
        attackName = "Gravity Well";
        description = "Gravity mana creates a crushing vortex that drags enemies together.";
        attackColor = new Color(0.5f, 0.3f, 0.7f);
        var cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.gravityWellBaseDamage : 5f;
        cooldown = cfg != null ? cfg.gravityWellCooldown : 4f;
        range = cfg != null ? cfg.gravityWellRange : 7f;
    }

    protected override void Execute()
    {
        if (playerTransform == null) return;
        var target = WindSlashAttack.FindNearest(playerTransform.position, GetRange());
        if (target == null) return;
        StartCoroutine(WellEffect(target.position));
    }

    IEnumerator WellEffect(Vector3 center)
    {
        // Create the well visual
        var well = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        well.name = "GravityWell";
        well.AddComponent<CombatCleanupTag>();
        well.transform.position = center + Vector3.up * 0.5f;
        Collider c = well.GetComponent<Collider>();
        // The sphere's collider is removed so the visual takes no part in physics.
        if (c) Object.Destroy(c);

        Renderer rend = well.GetComponent<Renderer>();
        Color wellBase = new Color(0.4f, 0.1f, 0.6f, 0.5f);
        if (rend) MaterialHelper.SetBaseColor(rend, wellBase);

        float dur = wellDuration + (level - 1) * 0.2f;
        // Capture radius grows 0.5 per level, so it is 8 at level 3. It does not depend on
        // GetRange, which only picks the centre.
        float dist = 7f + (level - 1) * 0.5f;
        float dmg = GetDamage();
        float pullSpeed = 8f;

        // Formation pull: instead of dragging everyone to the exact center,
        // enemies arrive at evenly-spaced hex cells inside the well. Center-
        // sorted so the closest enemy gets the central slot.
        var cfg = GameBalanceConfig.Instance;
        int maxTargets = 5;
        if (cfg != null && cfg.gravWellMaxTargets != null && cfg.gravWellMaxTargets.Length > 0)
            maxTargets = cfg.gravWellMaxTargets[Mathf.Clamp(level - 1, 0, cfg.gravWellMaxTargets.Length - 1)];
        float formationSpacing = cfg != null ? cfg.gravWellFormationSpacing : 1.5f;

        wellCandidates.Clear();
        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            var e = enemies[i];
            if (e == null || !e.IsAlive()) continue;
            if (Vector3.Distance(center, e.transform.position) <= dist)
                wellCandidates.Add(e);
        }
        // Sorting nearest-first means trimming keeps the closest enemies, and index 0 gets the
        // centre slot (0,0).
        wellCandidates.Sort((a, b) =>
            Vector3.Distance(center, a.transform.position).CompareTo(
            Vector3.Distance(center, b.transform.position)));
        if (wellCandidates.Count > maxTargets)
            wellCandidates.RemoveRange(maxTargets, wellCandidates.Count - maxTargets);

        var formation = GenerateHexPositions(wellCandidates.Count, formationSpacing);
        wellGrabbed.Clear();
        for (int i = 0; i < wellCandidates.Count; i++)
        {
            Vector3 target = center + new Vector3(formation[i].x, 0f, formation[i].y);
            wellGrabbed.Add((wellCandidates[i], target));
        }

        float elapsed = 0f;
        float tickTimer = 0f;

        while (elapsed < dur)
        {
            // If the sphere is destroyed elsewhere, the coroutine ends here and no final crush
            // happens.
            if (well == null) yield break;
            elapsed += Time.deltaTime;
            tickTimer += Time.deltaTime;

            // pulse
            float pulse = 1f + Mathf.Sin(elapsed * 8f) * 0.2f;
            // Scale swings between 1.6 and 2.4 as the sine goes from -1 to 1.
            well.transform.localScale = Vector3.one * (2f * pulse);

            // Drag each grabbed enemy toward its formation slot (single pass
            // over the cached list).
            for (int i = wellGrabbed.Count - 1; i >= 0; i--)
            {
                var (e, target) = wellGrabbed[i];
                if (e == null || !e.IsAlive()) { wellGrabbed.RemoveAt(i); continue; }
                Vector3 flatTarget = new Vector3(target.x, e.transform.position.y, target.z);
                // The 0.2 tolerance leaves an enemy still once it is near its slot, rather than
                // pushing it back and forth.
                if (Vector3.Distance(flatTarget, e.transform.position) > 0.2f)
                {
                    Vector3 toward = flatTarget - e.transform.position;
                    toward.y = 0f;
                    // The brief stun is applied only when TryPush reports success.
                    if (e.TryPush(toward.normalized * pullSpeed * Time.deltaTime))
                        e.Stun(0.1f);
                }
            }

            // Tick damage ~2/sec — iterate captured set, no re-query
            if (tickTimer >= 0.5f)
            {
                // Reset to zero rather than reduced by 0.5, so leftover frame time is dropped and
                // ticks can come a little under twice a second.
                tickTimer = 0f;
                for (int i = wellGrabbed.Count - 1; i >= 0; i--)
                {
                    var (e, _) = wellGrabbed[i];
                    if (e == null || !e.IsAlive()) { wellGrabbed.RemoveAt(i); continue; }
                    e.TakeDamageNoVFX(dmg, true);
                }
            }

            // Alpha fades linearly from 0.5 to 0.1 over the well's duration.
            if (rend) MaterialHelper.SetBaseColor(rend, new Color(wellBase.r, wellBase.g, wellBase.b, Mathf.Lerp(0.5f, 0.1f, elapsed / dur)));

            yield return null;
        }

        // Final crush: use the captured set so enemies that drifted out of
        // the visual radius still take the finisher.
        for (int i = wellGrabbed.Count - 1; i >= 0; i--)
        {
            var e = wellGrabbed[i].ai;
            if (e == null || !e.IsAlive()) continue;
            e.TakeDamageFromMana(dmg * 2f, HitEffectType.Magic);
            e.Stun(1f);
        }
        Object.Destroy(well);
    }

    /// <summary>
    /// Returns count offsets: the centre first, then rings of 6·ring cells in cube coordinates (q,
    /// r, s), walked side by side and stopped as soon as count is reached. For example, count 5
    /// gives the centre plus the first four cells of ring 1.
    /// </summary>
    static List<Vector2> GenerateHexPositions(int count, float spacing)
    {
        var positions = new List<Vector2>();
        if (count <= 0) return positions;
        positions.Add(Vector2.zero);
        if (count == 1) return positions;

        // Hex rings around the central slot, kept tight so the well reads as a
        // crushing huddle.
        float hexSize = spacing / Mathf.Sqrt(3f);
        int[][] dirs = new int[][] {
            new int[]{1,0,-1}, new int[]{1,-1,0}, new int[]{0,-1,1},
            new int[]{-1,0,1}, new int[]{-1,1,0}, new int[]{0,1,-1}
        };

        int ring = 1;
        while (positions.Count < count)
        {
            // Each ring starts at cube corner (-ring, ring, 0).
            int q = -ring;
            int r = ring;
            int s = 0;

            for (int i = 0; i < 6 && positions.Count < count; i++)
            {
                for (int j = 0; j < ring && positions.Count < count; j++)
                {
                    // Maps cube coordinates to the plane so that neighbours lie spacing apart. For
                    // q=-1, s=0 the result is x ≈ -0.866·spacing and y = -0.5·spacing, a distance
                    // of exactly spacing.
                    float x = hexSize * 1.5f * q;
                    float y = spacing * (s + q * 0.5f);
                    positions.Add(new Vector2(x, y));

                    q += dirs[i][0];
                    r += dirs[i][1];
                    s += dirs[i][2];
                }
            }
            ring++;
        }
        return positions;
    }

    protected override SFXType GetAttackSFX() { return SFXType.AbilityHit; }

    public override string GetStatsText()
    {
        float duration = wellDuration + (level - 1) * 0.2f;
        // Shows the per-tick damage and the double-damage crush, with duration computed as in
        // WellEffect.
        return $"Lv{level} | {GetDamage():F0}/tick + {GetDamage()*2:F0} crush | {duration:F1}s";
    }
}
