using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Enemy physics: soft separation + knockback stun + smash launch.
/// Uses soft force-based separation so enemies drift apart instead of hard-blocking.
/// </summary>
public class EnemyPhysics : MonoBehaviour
{
    // Cached components
    BaseEnemyAI enemyAI;
    CapsuleCollider capsuleCollider;

    // Collider radius (cached)
    float colliderRadius;

    // Staggered batching: each enemy processes on a different frame to spread
    // neighbor scans over three frames.
    int staggerOffset;

    public bool isSolid;

    // Knockback tracking for death smash pass-up
    Vector3 registeredKnockbackDir;
    float registeredKnockbackSpeed;
    float registeredKnockbackTime;
    static readonly List<EnemyPhysics> activePhysics = new List<EnemyPhysics>();
    public static IReadOnlyList<EnemyPhysics> ActivePhysics => activePhysics;
    bool isSmashing;
    int trailEffectId;

    /// <summary>Collider radius scaled to world space.</summary>
    public float ColliderWorldRadius => colliderRadius * transform.lossyScale.x;

    public bool IsSmashing => isSmashing;

    void Awake()
    {
        enemyAI = GetComponent<BaseEnemyAI>();
        capsuleCollider = GetComponent<CapsuleCollider>();
        colliderRadius = capsuleCollider != null ? capsuleCollider.radius : 0.5f;
    }

    void OnEnable()
    {
        // The offset comes from the list size at enable time, so enemies spread over frames 0, 1
        // and 2 mod 3. Re-enabled enemies may share a slot.
        staggerOffset = activePhysics.Count % 3;
        if (!activePhysics.Contains(this)) activePhysics.Add(this);
    }

    void OnDisable()
    {
        activePhysics.Remove(this);
    }

    void Update()
    {
        if (isSmashing) return;
        if (enemyAI == null || !enemyAI.IsAlive()) return;
        // Skip enemies whose AI is held by an external effect
        if (enemyAI.aiSuppressedByExternal) return;
        // Each enemy separates only every third frame while using a single frame's deltaTime, so
        // the per-call push stays small.
        if (Time.frameCount % 3 != staggerOffset) return;
        ApplySoftSeparation();
    }

    /// <summary>
    /// Zeros all knockback state for pool reuse. Call from ResetForPool() so a
    /// pooled enemy doesn't inherit a queued death smash from its previous life.
    /// </summary>
    public void ResetForPool()
    {
        isSmashing = false;
        isSolid = false;
        registeredKnockbackDir = Vector3.zero;
        registeredKnockbackSpeed = 0f;
        registeredKnockbackTime = 0f;
    }

    void ApplySoftSeparation()
    {
        var cfg = GameBalanceConfig.Instance;
        if (cfg == null) return;

        float sepRadiusFactor = cfg.enemySoftSepRadius;
        float sepForce = cfg.enemySoftSepForce;

        float myRadius = ColliderWorldRadius;
        Vector3 myPos = transform.position;

        Vector3 pushDir = Vector3.zero;

        // Iterate the cached physics list
        for (int i = 0; i < activePhysics.Count; i++)
        {
            EnemyPhysics other = activePhysics[i];
            if (other == this || other == null || other.enemyAI == null) continue;
            if (!other.enemyAI.IsAlive()) continue;

            Vector3 diff = myPos - other.transform.position;
            diff.y = 0f;
            float dist = diff.magnitude;

            // sepRadiusFactor shrinks the overlap distance, e.g. radii 0.5 + 0.5 with factor 0.2
            // start pushing below 0.8 units apart.
            float combined = (myRadius + other.ColliderWorldRadius) * (1f - sepRadiusFactor);
            // The 0.001 floor avoids normalizing a near-zero vector; colocated enemies get a
            // weaker random nudge instead.
            if (dist < combined && dist > 0.001f)
            {
                // Push this enemy away in proportion to the overlap
                float overlap = combined - dist;
                pushDir += diff.normalized * overlap * sepForce * Time.deltaTime;
            }
            else if (dist <= 0.001f)
            {
                // Exactly colocated: nudge in a random direction
                Vector3 jitter = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f)).normalized;
                pushDir += jitter * sepForce * 0.1f * Time.deltaTime;
            }
        }

        // Cap total displacement to prevent enemies from being launched by
        // densely-packed hordes.
        if (pushDir.sqrMagnitude > 0f)
        {
            float maxDisp = sepForce * Time.deltaTime;
            // Total movement per call never exceeds sepForce * deltaTime, however many neighbours
            // overlap.
            if (pushDir.magnitude > maxDisp) pushDir = pushDir.normalized * maxDisp;
            Vector3 target = transform.position + pushDir;
            target.y = transform.position.y;
            // Clamping after the cap keeps separation from pushing an enemy into a tree.
            BaseEnemyAI.ClampOutsideTree(ref target, ColliderWorldRadius);
            transform.position = target;
        }
    }

    /// <summary>
    /// Records the current knockback for later death-smash check.
    /// </summary>
    public void RegisterKnockback(Vector3 direction, float speed)
    {
        registeredKnockbackDir = direction.normalized;
        registeredKnockbackSpeed = speed;
        registeredKnockbackTime = Time.time;
    }

    /// <summary>
    /// Starts the death smash.
    /// Gate: knockback must be recent (within 0.1s window).
    /// </summary>
    public bool TryStartDeathSmash(float killingBlowDamage)
    {
        // Only launch if knockback was recent
        if (Time.time - registeredKnockbackTime > 0.1f) return false;
        if (registeredKnockbackSpeed <= 0f) return false;

        // Turn enemy grey immediately so player sees they're dead
        var rend = GetComponentInChildren<Renderer>();
        if (rend != null)
        {
            // A property block greys only this renderer without creating a material instance.
            var pb = new MaterialPropertyBlock();
            pb.SetColor(Shader.PropertyToID("_BaseColor"), new Color(0.4f, 0.4f, 0.4f, 1f));
            rend.SetPropertyBlock(pb);
        }

        LaunchAsDeathProjectile(registeredKnockbackDir, registeredKnockbackSpeed, killingBlowDamage);
        return true;
    }

    /// <summary>
    /// Launch the enemy as a projectile.
    /// </summary>
    public void LaunchAsProjectile(Vector3 direction, float speed, float damage)
    {
        StartCoroutine(DeathSmashCoroutine(direction, speed, damage));
    }

    /// <summary>
    /// Launch as a death smash weapon: collider enabled, flies in direction.
    /// Can hit other enemies = friendly fire. After N seconds or off-field, plays death anim.
    /// </summary>
    public void LaunchAsDeathProjectile(Vector3 direction, float speed, float killingBlowDamage)
    {
        StartCoroutine(DeathSmashCoroutine(direction, speed, killingBlowDamage));
    }

    IEnumerator DeathSmashCoroutine(Vector3 direction, float speed, float killingBlowDamage)
    {
        // Set first so Update stops applying separation while the enemy flies.
        isSmashing = true;
        var anim = GetComponentInChildren<IEnemyAnimator>();
        if (anim != null) anim.SetMoving(false);

        // Scaling constants
        var cfg = GameBalanceConfig.Instance;
        float flySpeed = speed * (cfg != null ? cfg.smashFlySpeedMult : 1.2f);
        float collideDamageMult = cfg != null ? cfg.smashCollideDamageMult : 0.2f;
        // Each victim multiplies the damage by this factor, e.g. 100 killing-blow damage with mult
        // 0.2 and decay 0.9 deals 20, 18, 16.2...
        float decayPerHit = cfg != null ? cfg.smashDecayPerHit : 0.9f;
        float hitstopDur = cfg != null ? cfg.smashHitstopDuration : 0.15f;
        float maxDuration = cfg != null ? cfg.smashMaxDuration : 1.0f;
        float impactHitstopBase = cfg != null ? cfg.smashImpactHitstopBase : 0.04f;
        float impactHitstopMin = cfg != null ? cfg.smashImpactHitstopMin : 0.008f;

        // Collider enabled at spawn
        if (capsuleCollider != null) capsuleCollider.enabled = true;

        // Trail
        GameObject trail = CreateTrailEffect();

        float elapsed = 0f;
        // The first victim takes the killing blow scaled by the collide multiplier;
        // each further victim takes less.
        float currentDamage = killingBlowDamage * collideDamageMult;
        // Track hit enemies to avoid double damage
        var alreadyHit = new HashSet<BaseEnemyAI>();

        // Flight ends after maxDuration or on leaving the ±49 square, whichever comes first.
        while (elapsed < maxDuration)
        {
            float dt = Time.deltaTime;
            elapsed += dt;

            var newPos = transform.position + direction * flySpeed * dt;
            newPos.y = transform.position.y;
            // Keep out of trees
            BaseEnemyAI.ClampOutsideTree(ref newPos, ColliderWorldRadius);
            transform.position = newPos;

            if (Mathf.Abs(newPos.x) > 49f || Mathf.Abs(newPos.z) > 49f)
                break;

            // Distance-based hit detection: check if we hit another enemy
            float hitRange = ColliderWorldRadius * 1.5f;
            var activeEnemies = BaseEnemyAI.ActiveEnemies;
            for (int i = activeEnemies.Count - 1; i >= 0; i--)
            {
                // Guards against the enemy list shrinking during the loop when a victim dies from
                // the damage.
                if (i >= activeEnemies.Count) continue;
                var target = activeEnemies[i];
                // Each enemy can be hit once per flight, so a slow projectile overlapping a victim
                // for several frames deals damage once.
                if (target == null || target == enemyAI || !target.IsAlive() || alreadyHit.Contains(target)) continue;
                float dist = Vector3.Distance(transform.position, target.transform.position);
                var targetCol = target.GetComponent<CapsuleCollider>();
                float targetRadius = targetCol != null ? targetCol.radius * target.transform.lossyScale.x : 0.5f;
                // Hit test is distance between centres against 1.5× own radius plus the target's
                // radius, with no collider query.
                if (dist < hitRange + targetRadius)
                {
                    target.TakeDamage(currentDamage);
                    alreadyHit.Add(target);

                    // Stun the victim briefly when this enemy connects
                    target.Stun(hitstopDur);

                    // Damage decay each hit
                    currentDamage *= decayPerHit;

                    // Impact hitstop on the world: global pause lasting
                    // `smashImpactHitstopBase × clamp01(victimScale)`. Heavier
                    // victim → deeper stop. Threshold-gated so small fodder
                    // doesn't stack micro-pauses.
                    float victimMass = Mathf.Clamp01(target.transform.localScale.x);
                    // Scales in 0–1 clamp, so a victim at scale 0.5 gives 0.04 * 0.5 = 0.02s of
                    // hitstop, above the 0.008 minimum.
                    float impactHitstop = impactHitstopBase * victimMass;
                    if (impactHitstop >= impactHitstopMin) HitJuice.HitStop(impactHitstop);

                    // Smaller victims get a higher value, larger ones a lower one.
                    float smashPitch = Mathf.Lerp(1.15f, 0.85f, victimMass);
                    SFXManager.Instance?.PlayPitched(SFXType.BoxHit, 0.5f, smashPitch);
                }
            }

            yield return null;
        }

        if (trail != null)
        {
            // The trail's material was made for this flight, so it is destroyed with the trail.
            TrailRenderer trailRenderer = trail.GetComponent<TrailRenderer>();
            if (trailRenderer != null && trailRenderer.sharedMaterial != null) Destroy(trailRenderer.sharedMaterial);
            Destroy(trail);
        }

        // The collider is enabled only for the flight.
        if (capsuleCollider != null) capsuleCollider.enabled = false;

        // Use IEnemyAnimator if present, else fallback death effect
        if (anim != null)
        {
            anim.PlayDeath(() =>
            {
                // Pooled enemies go back to the pool; objects without an AI are destroyed instead.
                if (enemyAI != null) enemyAI.ReturnToPool();
                else Destroy(gameObject);
            });
        }
        else
        {
            DeathEffectUtil.Play(gameObject, () =>
            {
                if (enemyAI != null) enemyAI.ReturnToPool();
                else Destroy(gameObject);
            });
        }
    }

    /// <summary>Assigns the ID used when spawning the trail effect.</summary>
    public void SetTrailEffectId(int id) { trailEffectId = id; }

    /// <summary>Override hook for spawning a trail — subclasses dispatch by ID.</summary>
    protected virtual GameObject CreateTrailEffect()
    {
        var trailObj = new GameObject("SmashTrail");
        trailObj.transform.SetParent(transform, false);
        trailObj.transform.localPosition = Vector3.zero;

        var tr = trailObj.AddComponent<TrailRenderer>();
        tr.time = 0.4f;
        tr.startWidth = ColliderWorldRadius;
        tr.endWidth = 0.05f;
        tr.minVertexDistance = 0.1f;

        var trailShader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        if (trailShader != null)
            tr.material = new Material(trailShader);

        // Unknown IDs fall back to the white trail.
        switch (trailEffectId)
        {
            case 0: // white trail
                tr.startColor = new Color(1f, 1f, 1f, 0.8f);
                tr.endColor = new Color(1f, 1f, 1f, 0f);
                break;
            case 1: // orange trail
                tr.startColor = new Color(1f, 0.5f, 0.1f, 0.9f);
                tr.endColor = new Color(1f, 0.1f, 0f, 0f);
                break;
            default:
                tr.startColor = new Color(1f, 1f, 1f, 0.8f);
                tr.endColor = new Color(1f, 1f, 1f, 0f);
                break;
        }

        return trailObj;
    }
}
