using UnityEngine;

/// <summary>
/// Rock Shot — Earth-element mana bolt gun.
///
/// DESIGN NOTES
/// ─────────────
/// • Shoots a rock projectile with a random spin.
/// • Auto-targets the nearest enemy within range.
/// • The projectile is built from primitives (a squashed cube with two lumps).
/// • Projectile travels up to the attack range, then returns to the pool.
///   Target acquisition and direction are all in this file.
/// </summary>
public class RockShotAttack : BaseAttack
{
    private float projectileSpeed = 12f;

    private void Awake()
    {
        attackName   = "Rock Shot";
        description  = "Earth mana condenses into a stone projectile. Targets nearest enemy.";
        attackColor  = new Color(0.60f, 0.45f, 0.20f);

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.rockShotBaseDamage : 10f;
        cooldown   = cfg != null ? cfg.rockShotCooldown : 1.5f;
        range      = cfg != null ? cfg.rockShotRange : 7f;
        projectileSpeed = cfg != null ? cfg.rockShotProjectileSpeed : 12f;
    }

    protected override void Execute()
    {
        // Without a player there is no origin to aim from, so the shot is skipped and nothing is
        // spent from the pool.
        if (playerTransform == null) return;

        Transform target = FindNearest(playerTransform, GetRange());
        if (target == null) return;

        // Compute direction from actual target position, not forward.
        Vector3 direction = target.position - playerTransform.position;
        // Flattening to the ground plane keeps the rock level even when the enemy stands higher or
        // lower than the player.
        direction.y = 0f;
        // If the target overlaps the player, normalizing a near-zero vector would give no usable
        // heading, so no rock is fired.
        if (direction.magnitude < 0.01f) return;
        direction.Normalize();

        // Fire from chest height, one step ahead so it doesn't clip the player.
        Vector3 spawnPos = playerTransform.position + direction * 1.0f + Vector3.up * 0.3f;
        FireRock(spawnPos, direction);
    }

    private void FireRock(Vector3 position, Vector3 direction)
    {
        // When the pool is missing or empty the shot is dropped rather than built on the spot.
        GameObject rock = PoolManager.Instance != null ? PoolManager.Instance.GetRock() : null;

        if (rock == null) return;

        // Position and velocity are set before activation so the trigger never fires at the rock's
        // old pooled location.
        rock.transform.position = position;

        // Tumble around a random Y so each shot spins differently
        Transform body = rock.transform.Find("RockBody");
        if (body != null)
            body.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);

        Rigidbody rb = rock.GetComponent<Rigidbody>();
        if (rb != null)
            rb.linearVelocity = direction * projectileSpeed;

        RockProjectile proj = rock.GetComponent<RockProjectile>();
        // Activation must come before OnPoolSpawn, because StartCoroutine fails on an inactive
        // object and the lifetime timer would never start.
        rock.SetActive(true);
        proj.OnPoolSpawn();
        // Initialize runs after OnPoolSpawn and reads the same position, so startPosition ends up
        // at the spawn point and range is measured from there.
        proj.Initialize(GetDamage(), GetRange(), level);
    }

    /// <summary>
    /// Creates the rock projectile prefab from primitive shapes.
    /// </summary>
    public static GameObject BuildRockPrototype()
    {
        // s is the rock's overall size in world units, 0.7; each part scales from it, so the body
        // comes out 0.77 x 0.525 x 0.7.
        float s = 0.35f * 2f;

        GameObject go = new GameObject("RockProjectile");

        // ── Visual body: squashed cube ─────────────────────────────────────────
        GameObject body = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        body.name = "RockBody";
        body.transform.SetParent(go.transform);
        body.transform.localPosition = Vector3.zero;
        body.transform.localScale = new Vector3(s * 1.1f, s * 0.75f, s);
        Collider bodyCol = body.GetComponent<Collider>();
        // The visual parts lose their colliders so that only the root sphere trigger registers
        // hits.
        if (bodyCol) Object.Destroy(bodyCol);
        Renderer bodyRend = body.GetComponent<Renderer>();
        if (bodyRend)
            MaterialHelper.SetBaseColor(bodyRend, new Color(0.55f, 0.40f, 0.20f));

        // ── Lumps: two spheres for an uneven silhouette ────────────────────────
        GameObject lumpA = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        lumpA.transform.SetParent(go.transform);
        lumpA.transform.localPosition = new Vector3(s * 0.2f, s * 0.15f, 0f);
        lumpA.transform.localScale = Vector3.one * s * 0.5f;
        lumpA.transform.localRotation = Quaternion.Euler(25f, 40f, 15f);
        Collider lumpACol = lumpA.GetComponent<Collider>();
        if (lumpACol) Object.Destroy(lumpACol);
        Renderer lumpARend = lumpA.GetComponent<Renderer>();
        if (lumpARend)
            MaterialHelper.SetBaseColor(lumpARend, new Color(0.50f, 0.35f, 0.18f));

        GameObject lumpB = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        lumpB.transform.SetParent(go.transform);
        lumpB.transform.localPosition = new Vector3(-s * 0.15f, -s * 0.1f, s * 0.15f);
        lumpB.transform.localScale = Vector3.one * s * 0.4f;
        lumpB.transform.localRotation = Quaternion.Euler(-20f, 70f, -10f);
        Collider lumpBCol = lumpB.GetComponent<Collider>();
        if (lumpBCol) Object.Destroy(lumpBCol);
        Renderer lumpBRend = lumpB.GetComponent<Renderer>();
        if (lumpBRend)
            MaterialHelper.SetBaseColor(lumpBRend, new Color(0.60f, 0.45f, 0.25f));

        // ── Physics trigger ────────────────────────────────────────────────────
        SphereCollider col = go.AddComponent<SphereCollider>();
        col.isTrigger = true;
        // The trigger radius is 0.42, close to the body's half-width of about 0.385, so hits line
        // up with what the player sees.
        col.radius    = s * 0.6f;

        Rigidbody rb = go.AddComponent<Rigidbody>();
        // The rock flies straight at constant speed, and freezing rotation stops physics from
        // turning the root, so only RockBody spins.
        rb.useGravity     = false;
        rb.freezeRotation = true;

        go.AddComponent<RockProjectile>();
        // The prototype stays inactive so the pool's copies start dormant until FireRock turns
        // them on.
        go.SetActive(false);
        return go;
    }

    protected override SFXType GetAttackSFX() => SFXType.StoneHit;

    public override string GetStatsText()
    {
        return string.Format("Lv{0} | {1:F0} DMG | {2:F1}s | Earth Projectile",
            level, GetDamage(), GetCooldown());
    }
}
