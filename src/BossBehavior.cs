/*
 * Runs the boss as a phase machine advanced from Update. Each frame adds to phaseTime and calls
 * the current phase's step, and EnterPhase is the only place the phase changes. EnterPhase resets
 * the timer, sets the damage multiplier, and records what the next phase needs: the charge line
 * for Telegraph, or the slam spot for Slam. The ground marker belongs to the current phase, and
 * every transition destroys it first. The static helpers Flat, LandSlam and MakeGroundMarker take
 * no instance state, so another boss can share them.
 */
using UnityEngine;

/// <summary>
/// Boss pattern of the Mana Blight (circle, charge, slam), added next to its enemy AI by WaveManager.
/// It holds the AI and drives the body itself: the boss orbits the tree draining it; a player who
/// steps onto the orbit ahead of it draws a telegraphed charge; after the charge the boss is
/// vulnerable, then leaps and slams down where the player stood, recovers, and orbits again.
/// </summary>
public class BossBehavior : MonoBehaviour
{
    /// <summary>
    /// The normal cycle is Circle, Telegraph, Charge, Vulnerable, Slam, Recovery, then back to
    /// Circle. Circle is the only phase that can start a new cycle.
    /// </summary>
    private enum Phase { Circle, Telegraph, Charge, Vulnerable, Slam, Recovery }

    /// <summary>Red of the charge strip and the slam ring; SporeKingBehavior marks its slam with it too.</summary>
    public static readonly Color TelegraphColor = new Color(1f, 0.1f, 0.1f, 0.45f);

    private BaseEnemyAI bossAI;
    private Phase phase;
    /// <summary>
    /// Seconds since the last EnterPhase. Every timed phase compares this value against its own
    /// duration.
    /// </summary>
    private float phaseTime;

    private float circleRadius = 21f;
    /// <summary>
    /// Radians per second. The default of 2π/5 makes one full revolution every 5 seconds.
    /// </summary>
    private float circleSpeed = 2f * Mathf.PI / 5f;
    private float treeDrainPerSecond = 5f;
    private float moveSpeed = 12f;
    private float interceptionArc = 22f;
    private float interceptionTolerance = 2.5f;
    private float telegraphDuration = 1.5f;
    private float chargeDistance = 15f;
    private float chargeSpeed = 35f;
    private float chargeStripWidth = 4f;
    private float vulnerableDuration = 3.5f;
    private float vulnerableDamageMult = 1.5f;
    private float slamJumpHeight = 6f;
    private float slamHoverDuration = 1.5f;
    private float slamRadius = 8f;
    private float recoveryDuration = 1f;

    /// <summary>
    /// Radians around the tree, measured in the XZ plane. It matches the cos/sin placement in
    /// UpdateCircle.
    /// </summary>
    private float orbitAngle;
    /// <summary>
    /// Never reset by EnterPhase, so a partial second of drain carries over into the next orbit.
    /// </summary>
    private float drainAccumulator;
    private Vector3 chargeStart;
    private Vector3 chargeDirection;
    private bool chargeHitPlayer;
    private Vector3 slamTarget;
    /// <summary>
    /// Taken once in Start. Slam heights, orbit points and charge positions are all measured from
    /// this value.
    /// </summary>
    private float groundY;
    private GameObject marker;

    private void Awake()
    {
        bossAI = GetComponent<BaseEnemyAI>();
        LoadConfig();
    }

    private void LoadConfig()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return;
        circleRadius = cfg.bossCircleRadius;
        // The 0.1 floor keeps a zero or negative revolution time from dividing by zero. It caps
        // the orbit at 20π rad/s.
        circleSpeed = 2f * Mathf.PI / Mathf.Max(0.1f, cfg.bossCircleRevolutionTime);
        treeDrainPerSecond = cfg.bossTreeDrainPerSecond;
        moveSpeed = cfg.bossMoveSpeed;
        interceptionArc = cfg.bossInterceptionArcDegrees;
        interceptionTolerance = cfg.bossInterceptionRadialTolerance;
        telegraphDuration = cfg.bossTelegraphDuration;
        chargeDistance = cfg.bossChargeDistance;
        chargeSpeed = cfg.bossChargeSpeed;
        chargeStripWidth = cfg.bossChargeStripWidth;
        vulnerableDuration = cfg.bossVulnerableDuration;
        vulnerableDamageMult = cfg.bossVulnerableDamageMult;
        slamJumpHeight = cfg.bossSlamJumpHeight;
        slamHoverDuration = cfg.bossSlamHoverDuration;
        slamRadius = cfg.bossSlamRadius;
        recoveryDuration = cfg.bossRecoveryDuration;
    }

    private void Start()
    {
        if (bossAI == null) return;
        groundY = transform.position.y;
        Vector3 fromTree = transform.position - TreePosition();
        // Atan2(z, x) gives the angle the boss already has around the tree, so the first orbit
        // point is where it stands instead of a jump.
        orbitAngle = Mathf.Atan2(fromTree.z, fromTree.x);
        EnterPhase(Phase.Circle);
    }

    private void Update()
    {
        if (bossAI == null || !bossAI.IsAlive())
        {
            ClearMarker();
            // Turning the component off stops Update from running again, so a dead boss keeps no
            // marker and takes no further steps.
            enabled = false;
            return;
        }
        bossAI.aiSuppressedByExternal = true;
        phaseTime += Time.deltaTime;

        switch (phase)
        {
            case Phase.Circle: UpdateCircle(); break;
            case Phase.Telegraph: UpdateTelegraph(); break;
            case Phase.Charge: UpdateCharge(); break;
            case Phase.Vulnerable:
                if (phaseTime >= vulnerableDuration) EnterPhase(Phase.Slam);
                break;
            case Phase.Slam: UpdateSlam(); break;
            case Phase.Recovery:
                if (phaseTime >= recoveryDuration) EnterPhase(Phase.Circle);
                break;
        }
    }

    private void OnDestroy()
    {
        ClearMarker();
    }

    private void EnterPhase(Phase next)
    {
        ClearMarker();
        phase = next;
        phaseTime = 0f;
        // The multiplier is reset to 1 on every other transition. For example, it is 1.5 only
        // between entering Vulnerable and entering Slam.
        bossAI.incomingDamageMult = next == Phase.Vulnerable ? vulnerableDamageMult : 1f;

        Transform player = PlayerTransform();
        if (next == Phase.Telegraph && player != null)
        {
            chargeStart = transform.position;
            chargeDirection = Flat(player.position - transform.position).normalized;
            // If the player stands exactly on the boss, the flattened vector normalizes to zero,
            // and the current facing is used as the charge line.
            if (chargeDirection == Vector3.zero) chargeDirection = transform.forward;
            transform.rotation = Quaternion.LookRotation(chargeDirection);
            // The red strip shows the charge path for the whole telegraph.
            marker = MakeGroundMarker("BossTelegraph", PrimitiveType.Cube,
                chargeStart + chargeDirection * (chargeDistance * 0.5f),
                new Vector3(chargeStripWidth, 0.02f, chargeDistance), Quaternion.LookRotation(chargeDirection),
                TelegraphColor);
        }
        else if (next == Phase.Charge)
        {
            chargeHitPlayer = false;
        }
        else if (next == Phase.Slam)
        {
            // With no live player, the slam lands on the boss's own flattened spot.
            slamTarget = player != null ? Flat(player.position) : Flat(transform.position);
            BaseEnemyAI.ClampOutsideTree(ref slamTarget, bossAI.GetXZColliderRadius());
            // The spot is flattened and clamped before its height is set back to ground level, so
            // the clamp works only in XZ.
            slamTarget.y = groundY;
            marker = MakeGroundMarker("BossTelegraph", PrimitiveType.Cylinder,
                new Vector3(slamTarget.x, 0.05f, slamTarget.z),
                new Vector3(slamRadius * 2f, 0.02f, slamRadius * 2f), Quaternion.identity, TelegraphColor);
        }
    }

    /// <summary>Orbits the tree, draining it each second, and commits to a charge when the player is lined up.</summary>
    private void UpdateCircle()
    {
        Vector3 tree = TreePosition();
        orbitAngle += circleSpeed * Time.deltaTime;
        // With radius 21 and angle 0, the point is 21 units along +X from the tree.
        Vector3 orbitPoint = tree + new Vector3(Mathf.Cos(orbitAngle), 0f, Mathf.Sin(orbitAngle)) * circleRadius;
        orbitPoint.y = groundY;
        Vector3 previous = transform.position;
        // The boss catches up at whichever is faster: moveSpeed, or 1.5 times the orbit's
        // tangential speed. With the defaults that is about 39.6 against 12, so it can rejoin the
        // circle after a charge moves it away.
        transform.position = Vector3.MoveTowards(previous, orbitPoint, Mathf.Max(moveSpeed, circleSpeed * circleRadius * 1.5f) * Time.deltaTime);
        Vector3 heading = Flat(transform.position - previous);
        if (heading.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(heading.normalized);

        // The boss counts as on the orbit only within 1 unit of the radius. While it is returning
        // to the circle, it neither drains the tree nor starts a charge.
        bool onOrbit = Mathf.Abs(Flat(transform.position - tree).magnitude - circleRadius) < 1f;
        if (onOrbit && TreeHealth.Instance != null)
        {
            // Drained in whole seconds' worth, so the tree's hit cooldown does not swallow small ticks.
            drainAccumulator += Time.deltaTime;
            if (drainAccumulator >= 1f)
            {
                drainAccumulator -= 1f;
                // With the default of 5 per second, the tree takes 5 damage once for each full
                // second the boss spends on the orbit.
                TreeHealth.Instance.TakeDamage(treeDrainPerSecond);
            }
        }

        Transform player = PlayerTransform();
        if (!onOrbit || player == null) return;
        Vector3 toPlayer = Flat(player.position - transform.position);
        float playerOrbitOffset = Mathf.Abs(Flat(player.position - tree).magnitude - circleRadius);
        // All three conditions must hold. For example, a player 10 units away, 1 unit off the
        // circle and 10° from the boss's facing starts a Telegraph. The same player at 30° does
        // not.
        if (toPlayer.magnitude <= chargeDistance
            && playerOrbitOffset <= interceptionTolerance
            && Vector3.Angle(transform.forward, toPlayer) <= interceptionArc)
            EnterPhase(Phase.Telegraph);
    }

    private void UpdateTelegraph()
    {
        if (phaseTime >= telegraphDuration) EnterPhase(Phase.Charge);
    }

    /// <summary>Dashes along the telegraphed strip; the player inside the strip is hit once.</summary>
    private void UpdateCharge()
    {
        // Distance comes from elapsed time instead of per-frame steps. With the defaults, 15 units
        // at 35 per second finishes in about 0.43 seconds.
        float travelled = Mathf.Min(chargeDistance, phaseTime * chargeSpeed);
        Vector3 position = chargeStart + chargeDirection * travelled;
        position.y = groundY;
        // The clamp can hold the boss short of the line near the tree, but the hit test below
        // still uses the unclamped travelled distance.
        BaseEnemyAI.ClampOutsideTree(ref position, bossAI.GetXZColliderRadius());
        transform.position = position;

        PlayerHealth player = PlayerHealth.Local;
        if (!chargeHitPlayer && player != null)
        {
            // The test measures from chargeStart, so a player anywhere in the strip already swept
            // is hit, not only one touching the boss. With a width of 4, the player must be within
            // 2 units of the line.
            Vector3 toPlayer = Flat(player.transform.position - chargeStart);
            float along = Vector3.Dot(toPlayer, chargeDirection);
            float across = (toPlayer - chargeDirection * along).magnitude;
            if (along >= 0f && along <= travelled && across <= chargeStripWidth * 0.5f)
            {
                chargeHitPlayer = true;
                player.TakeDamage(bossAI.GetAttackDamage(), transform);
            }
        }

        // The boss always becomes Vulnerable after a charge, whether or not it hit the player.
        if (travelled >= chargeDistance) EnterPhase(Phase.Vulnerable);
    }

    /// <summary>Rises, hovers over the marked spot, then crashes down on it.</summary>
    private void UpdateSlam()
    {
        // With the default hover of 1.5 seconds, the slam lasts 0.4 + 1.5 + 0.2 = 2.1 seconds
        // before it lands.
        const float riseDuration = 0.4f;
        const float fallDuration = 0.2f;
        Vector3 position = transform.position;
        if (phaseTime < riseDuration)
        {
            position.y = groundY + slamJumpHeight * (phaseTime / riseDuration);
        }
        else if (phaseTime < riseDuration + slamHoverDuration)
        {
            Vector3 above = slamTarget;
            above.y = groundY + slamJumpHeight;
            // During the hover, the boss slides toward the point above the target at twice
            // moveSpeed, 24 per second by default.
            position = Vector3.MoveTowards(position, above, moveSpeed * 2f * Time.deltaTime);
        }
        else if (phaseTime < riseDuration + slamHoverDuration + fallDuration)
        {
            // k runs from 0 to 1 across the fall. At k = 0.5 the boss is 3 units up with the
            // default jump height of 6.
            float k = (phaseTime - riseDuration - slamHoverDuration) / fallDuration;
            position = new Vector3(slamTarget.x, groundY + slamJumpHeight * (1f - k), slamTarget.z);
        }
        else
        {
            // The landing runs once. The return skips the position write, so LandSlam's snap to
            // the target is not overwritten.
            LandSlam(transform, slamTarget, slamRadius, bossAI.GetAttackDamage(), 0.4f, 0.3f);
            EnterPhase(Phase.Recovery);
            return;
        }
        transform.position = position;
    }

    private Vector3 TreePosition()
    {
        // Without a tree, the world origin is used as the orbit centre.
        return TreeHealth.Instance != null ? Flat(TreeHealth.Instance.transform.position) : Vector3.zero;
    }

    private static Transform PlayerTransform()
    {
        PlayerHealth player = PlayerHealth.Local;
        // A dead player is treated as absent, so Circle starts no charge and Slam falls back to
        // the boss's spot.
        return player != null && player.IsAlive() ? player.transform : null;
    }

    /// <summary>The vector with its height dropped; also used by SporeKingBehavior.</summary>
    public static Vector3 Flat(Vector3 v)
    {
        v.y = 0f;
        return v;
    }

    /// <summary>Sets the boss down on the slam spot, hits the player within the radius and shakes the camera.</summary>
    public static void LandSlam(Transform boss, Vector3 target, float radius, float damage,
        float shakeIntensity, float shakeDuration)
    {
        boss.position = target;
        PlayerHealth player = PlayerHealth.Local;
        // Only horizontal distance counts, so the player's height does not change whether they are
        // hit.
        if (player != null && Flat(player.transform.position - target).magnitude <= radius)
            player.TakeDamage(damage, boss);
        HitJuice.Shake(shakeIntensity, shakeDuration);
    }

    /// <summary>A flat ground marker without a collider, cleared with the run's combat debris.</summary>
    public static GameObject MakeGroundMarker(string name, PrimitiveType shape, Vector3 position, Vector3 scale,
        Quaternion rotation, Color color)
    {
        GameObject go = UIHelper.CreatePrimitive(shape);
        go.name = name;
        Collider col = go.GetComponent<Collider>();
        // DestroyImmediate removes the collider at once, so the marker never blocks or triggers
        // anything, even in the frame it is made.
        if (col != null) DestroyImmediate(col);
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.transform.localScale = scale;
        go.AddComponent<CombatCleanupTag>();
        Renderer rend = go.GetComponent<Renderer>();
        if (rend != null) MaterialHelper.SetBaseColor(rend, color);
        return go;
    }

    private void ClearMarker()
    {
        // The field is cleared even when the marker was already destroyed elsewhere, so the next
        // phase starts with no marker.
        if (marker != null) Destroy(marker);
        marker = null;
    }
}
