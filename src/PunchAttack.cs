using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PunchAttack : BaseAttack
{
    [Header("Punch Settings")]
    private float punchWidth = 2.5f;
    private float flashDuration = 0.15f;
    // Combo hits play faster than the single punch so multi-hit combos
    // arrive snappily.
    private float comboHitDuration = 0.10f;
    // The hook is the slowest hit by design.
    private float hookDuration = 0.13f;
    // Brief dead frame between combo hits so each hit reads as distinct
    // instead of running into the next.
    private float interHitPause = 0.04f;
    // Lateral offset of the shoulder strikes from the punch axis.
    private float shoulderLateral = 0.4f;
    // Hook sample window: lateral goes from one shoulder, through the body,
    // to the opposite side. 1.0 = one shoulder, -0.2 = slightly past the
    // axis on the other side. Sprite renders ON TOP of the player so passing
    // through the body is invisible.
    private float hookStartLateral = 1.0f;
    private float hookEndLateral = -0.2f;
    // Sinusoidal arc added along the lateral axis so the fist traces a
    // curve: max bulge in the middle of the hook, zero at both endpoints.
    private float hookArcAmount = 0.7f;
    // Visual scale of the setup punches. Damage / hitbox / range are not
    // scaled by this directly.
    private float setupHitScale = 0.75f;
    // Visual scale of the hook hits.
    private float finisherHitScale = 1.25f;
    // Multipliers applied when little of the aim direction is visible on
    // screen: the reach is extended and the width compressed.
    private float verticalReachMult = 1.7f;
    private float verticalWidthMult = 0.7f;
    // Multiplier on knockback speed for every non-hook hit. The hook uses
    // hookKnockbackMult instead.
    private float knockbackMult = 1.5f;
    // Knockback multiplier for the hook, used in place of knockbackMult.
    private float hookKnockbackMult = 2.5f;
    // Damage zone height. The box is centred at half this height, so it
    // spans from the ground up to this height.
    private float hitboxChestY = 1.6f;

    /// <summary>
    /// Enemies already struck by the current hit; cleared at the start of each hit so one swing
    /// damages each target at most once.
    /// </summary>
    private readonly HashSet<IDamageable> damaged = new HashSet<IDamageable>();

    // Cached "show-on-top" sprite material, built once.
    private static UnityEngine.Material onTopSpriteMaterialCache;

    // Builds a sprite material that renders on top: ZTest = Always plus a
    // high render queue so the sprite always wins the depth test.
    private static UnityEngine.Material GetOrCreateOnTopSpriteMaterial(UnityEngine.Material src)
    {
        // One material is shared by every punch instance; the source passed on later calls is
        // ignored.
        if (onTopSpriteMaterialCache != null) return onTopSpriteMaterialCache;

        // URP 2D sprite-unlit shader has a built-in _ZTest property; prefer
        // that path. Fall back to lit, then to a clone of the source material.
        UnityEngine.Shader spriteShader = UnityEngine.Shader.Find("Universal Render Pipeline/2D/Sprite-Unlit-Default")
                                           ?? UnityEngine.Shader.Find("Universal Render Pipeline/2D/Sprite-Lit-Default");

        UnityEngine.Material mat;
        if (spriteShader != null)
            mat = new UnityEngine.Material(spriteShader);
        else if (src != null)
            mat = new UnityEngine.Material(src);
        else
            return null;

        mat.name = "PunchSprite_OnTop";
        if (mat.HasProperty("_ZTest"))
            mat.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.Always);
        // Overlay minus 100 keeps the punch above transparent geometry while leaving the top
        // overlay slots free.
        mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Overlay - 100; // 3900
        onTopSpriteMaterialCache = mat;
        return mat;
    }

    private void Awake()
    {
        attackName = "Punch";
        description = "A quick strike toward the nearest enemy. Your basic survival tool.";
        attackColor = new Color(1f, 0.9f, 0.5f);

        // Load baseline stats from GameBalanceConfig
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Every field falls back to its own default when no GameBalanceConfig exists; some
        // fallbacks, like the hook arc and finisher scale, differ from the field initialisers
        // above.
        baseDamage = cfg != null ? cfg.punchBaseDamage : 10f;
        cooldown = cfg != null ? cfg.punchCooldown : 2f;
        range = cfg != null ? cfg.punchRange : 3.3f;
        punchWidth = cfg != null ? cfg.punchWidth : 2.5f;
        hitboxChestY = cfg != null ? cfg.attackHitboxChestHeight : 1.6f;
        flashDuration = cfg != null ? cfg.punchSingleHitDuration : 0.15f;
        comboHitDuration = cfg != null ? cfg.punchComboHitDuration : 0.10f;
        hookDuration = cfg != null ? cfg.punchHookDuration : 0.13f;
        interHitPause = cfg != null ? cfg.punchInterHitPause : 0.04f;
        shoulderLateral = cfg != null ? cfg.punchShoulderLateral : 0.4f;
        hookStartLateral = cfg != null ? cfg.punchHookStartLateral : 1.0f;
        hookEndLateral = cfg != null ? cfg.punchHookEndLateral : -0.2f;
        hookArcAmount = cfg != null ? cfg.punchHookArcAmount : 1.0f;
        setupHitScale = cfg != null ? cfg.punchSetupHitScale : 0.75f;
        finisherHitScale = cfg != null ? cfg.punchFinisherHitScale : 1.15f;
        verticalReachMult = cfg != null ? cfg.punchVerticalReachMult : 1.7f;
        verticalWidthMult = cfg != null ? cfg.punchVerticalWidthMult : 0.7f;
        knockbackMult = cfg != null ? cfg.punchKnockbackMult : 1.5f;
        hookKnockbackMult = cfg != null ? cfg.punchHookKnockbackMult : 2.5f;

        level = 1;

        activeKit = PunchKitRegistry.GetActiveKit();
        PunchKitRegistry.EnsureKitLoaded(activeKit);
        // Unsubscribed in OnDestroy; without that the static event would keep calling into a
        // destroyed component.
        PunchKitRegistry.OnActiveKitChanged += OnActiveKitChanged;

        CreatePunchVisual();
    }

    private void OnDestroy()
    {
        PunchKitRegistry.OnActiveKitChanged -= OnActiveKitChanged;
    }

    private void OnActiveKitChanged(string newId)
    {
        // If the new id has no kit, the current active kit is used instead.
        activeKit = PunchKitRegistry.GetKit(newId) ?? PunchKitRegistry.GetActiveKit();
        PunchKitRegistry.EnsureKitLoaded(activeKit);
        // Refresh the visible scale so kits with different native sizes stay
        // consistent in screen-space — bigger sprites need a smaller scale.
        if (punchVisual != null) punchVisual.transform.localScale = Vector3.one * activeKit.spriteScale;
    }

    private void CreatePunchVisual()
    {
        punchVisual = new GameObject("PunchFist");
        punchVisual.AddComponent<CombatCleanupTag>();
        punchVisual.transform.SetParent(transform);
        // Parented to the player at half the punch range forward and chest height; each hit
        // repositions it in world space anyway.
        punchVisual.transform.localPosition = Vector3.forward * (range * 0.5f) + Vector3.up * 0.8f;

        punchSprite = punchVisual.AddComponent<SpriteRenderer>();
        // Initial sprite is a placeholder; ApplyDirectionalBillboard swaps it
        // every frame of a punch based on the punch's screen angle.
        punchSprite.sprite = PunchKitRegistry.PickForAngle(activeKit, 0f).sprite;
        // Force the sprite to sort on top of the player regardless of world
        // Z so the punch always reads on top.
        punchSprite.sortingOrder = 100;
        punchSprite.color = Color.white;

        // Force sprite to render on top of world geometry via the on-top
        // material (ZTest = Always + high render queue).
        UnityEngine.Material src = punchSprite.sharedMaterial;
        if (src != null)
        {
            UnityEngine.Material onTop = GetOrCreateOnTopSpriteMaterial(src);
            if (onTop != null) punchSprite.sharedMaterial = onTop;
        }

        // Scale from the kit's own preferred value — different kits ship
        // sprites at different native resolutions, and we want them to look
        // the same on screen.
        punchVisual.transform.localScale = Vector3.one * activeKit.spriteScale;
        punchVisual.SetActive(false);
    }

    /// <summary>
    /// Aims at the nearest enemy and plays the level-based punch combo.
    /// </summary>
    protected override void Execute()
    {
        // isFlashing blocks a new punch while a combo or single punch is still playing.
        if (playerTransform == null || isFlashing) return;
        // Fallback path (no direction provided) — aim at nearest enemy.
        Vector3 dir = RotateTowardNearest(1.5f);
        StartCoroutine(PunchCombo(dir));
    }
    protected override void ExecuteDirectional(Vector3 direction)
    {
        if (playerTransform == null || isFlashing) return;
        direction.y = 0f;
        // A nearly zero flat input would give an undefined LookRotation, so world forward is used
        // instead.
        if (direction.sqrMagnitude < 0.01f) direction = Vector3.forward;
        direction.Normalize();
        // Snap rotation to the chosen direction so the hitbox matches the
        // player's body direction from the first frame.
        playerTransform.rotation = Quaternion.LookRotation(direction);
        StartCoroutine(SinglePunch(direction));
    }

    // Combo count = weapon level.
    //   LV1 → 1 punch (single)
    //   LV2 → 2 hits (shoulder → shoulder)
    //   LV3-9 → level hits (alternating shoulders, last hit is a hook)
    //   LV10 → infinite combo — fires until no enemies remain in range,
    //          rotating shoulder → shoulder → hook.
    private int GetComboHits()
    {
        // Any level of 10 or more returns -1, which PunchCombo reads as an infinite combo.
        if (level >= 10) return -1; // -1 = infinite marker
        return level;
    }
    private bool IsInfiniteCombo() => level >= 10;

    /// <summary>
    /// Combo: up to `hits` punches, each timed short with a brief dead pause
    /// between them.
    /// LV10+ infinite combo: keeps throwing punches until no enemy remains
    /// within range. Direction is re-aimed at the nearest enemy between hits.
    /// </summary>
    private IEnumerator PunchCombo(Vector3 direction)
    {
        if (punchVisual == null) yield break;
        isFlashing = true;

        int hits = GetComboHits();
        bool isInfinite = hits < 0;
        // Perpendicular to the aim on the ground plane; shoulder and hook offsets are measured
        // along it.
        Vector3 lateralDir = Vector3.Cross(Vector3.up, direction).normalized;
        // Range and damage are read once so a combo keeps the same values even if stats change
        // mid-combo.
        float currentRange = GetRange();
        float damage = GetDamage();

        try
        {
            for (int i = 0; ; i++)
            {
                // --- Infinite combo only: re-aim at living nearest enemy
                //     before each subsequent hit. Stop when none remain.
                if (isInfinite && i > 0)
                {
                    // Uses the live range, not currentRange, so the infinite combo stops once
                    // nothing is left within current reach.
                    Transform nearest = FindNearest(playerTransform, GetRange());
                    if (nearest == null) break;
                    Vector3 aim = nearest.position - playerTransform.position;
                    aim.y = 0f;
                    // An enemy standing on the player keeps the previous aim rather than producing
                    // an undefined rotation.
                    if (aim.sqrMagnitude > 0.01f)
                    {
                        aim.Normalize();
                        playerTransform.rotation = Quaternion.LookRotation(aim);
                        direction = aim;
                        lateralDir = Vector3.Cross(Vector3.up, direction).normalized;
                    }
                }

                if (!isInfinite && i >= hits) break;

                // Yielding the nested enumerator runs the whole hit animation before the loop
                // continues.
                yield return PunchOneHit(direction, lateralDir, i, hits, currentRange, damage);

                // Brief dead window between hits — gives the player a real
                // dodge gap between punches without slowing the combo.
                if (!isInfinite && i == hits - 1) /* no pause after last hit */ ;
                else yield return new WaitForSeconds(interHitPause);
            }
        }
        finally
        {
            // Always normalize visible state — if the combo is interrupted
            // we don't want a stuck-on punchVisual hanging off the player.
            if (punchVisual != null) punchVisual.SetActive(false);
            isFlashing = false;
        }
    }

    private IEnumerator SinglePunch(Vector3 direction)
    {
        if (punchVisual == null) yield break;
        isFlashing = true;
        Vector3 lateralDir = Vector3.Cross(Vector3.up, direction).normalized;
        float currentRange = GetRange();
        float damage = GetDamage();

        try
        {
            // Single punch — same per-hit animation, just one of them.
            yield return PunchOneHit(direction, lateralDir, 0, 1, currentRange, damage);
        }
        finally
        {
            if (punchVisual != null) punchVisual.SetActive(false);
            isFlashing = false;
        }
    }

    /// <summary>
    /// One punch: visual arc from start to end + per-frame AOE damage check.
    /// `hitIndex` is 0-based; `totalHits` lets us know if this is a finisher.
    /// </summary>
    private IEnumerator PunchOneHit(Vector3 direction, Vector3 lateralDir, int hitIndex, int totalHits, float currentRange, float damage)
    {
        // The last hit of a finite combo is the finisher.
        bool isFinisher = totalHits > 0 && hitIndex == totalHits - 1;

        // Pattern selector:
        //   0 = sample 3 (left shoulder)
        //   1 = sample 5 (right shoulder)
        //   2 = sample 7 (hook)
        int patternKind;
        // Selection order matters: a single punch is checked first, then infinite, then the
        // two-hit combo, and only then the finisher.
        if (totalHits == 1)              patternKind = 0;                         // L1 slam: forward punch
        else if (totalHits < 0)          patternKind = hitIndex % 3;              // L10 infinite: rotate 3-5-7
        else if (totalHits == 2)         patternKind = (hitIndex == 0) ? 0 : 1;   // L2: left, then right shoulder
        else if (isFinisher)             patternKind = 2;                         // L3+ finisher: hook
        else                             patternKind = (hitIndex % 2 == 0) ? 0 : 1; // setups alternate L/R

        // Hook hits: every finisher of a multi-hit combo AND every 3rd hit in
        // the infinite rotation.
        bool isHook = (totalHits != 1) && (isFinisher || patternKind == 2);

        // Per-kind shoulder/hook offsets and timing.
        Vector3 startLat = Vector3.zero;
        Vector3 endLat = Vector3.zero;
        float arcAmount = 0f;
        bool visuallyFlipped = false;

        float duration;
        if (totalHits == 1)
        {
            // L1 slam — short forward punch. No lateral offset.
            duration = flashDuration;
        }
        else if (patternKind == 0)
        {
            // Shoulder punch (sample 3), starting off one shoulder and
            // closing toward the punch axis. Not mirrored.
            duration = comboHitDuration;
            // Single punches keep zero offsets; combo hits move from a shoulder to the punch axis,
            // with endLat staying zero.
            startLat = lateralDir * -shoulderLateral;
            visuallyFlipped = false;
        }
        else if (patternKind == 1)
        {
            // Shoulder punch (sample 5) from the other shoulder, mirrored on X.
            duration = comboHitDuration;
            startLat = lateralDir * shoulderLateral;
            visuallyFlipped = true;
        }
        else
        {
            // HOOK. Trace from one shoulder through the body to the other
            // side, with a sinusoidal arc layered on top.
            duration = hookDuration;
            startLat = lateralDir * hookStartLateral;
            endLat   = lateralDir * hookEndLateral;
            arcAmount = hookArcAmount;
            visuallyFlipped = false;
        }

        // Aim compensation. 'verticalAimFactor' is the length of the aim
        // direction projected onto the camera's screen plane; the less of it
        // shows on screen, the further the punch reaches and the narrower
        // it gets.
        Camera playerCam = Camera.main;
        float verticalAimFactor = 1f;
        if (playerCam != null)
        {
            float screenX = Vector3.Dot(direction, playerCam.transform.right);
            float screenY = Vector3.Dot(direction, playerCam.transform.up);
            // Length of the aim projected on screen: 1 when it lies fully in the screen plane,
            // smaller when aimed along the camera's view.
            verticalAimFactor = Mathf.Sqrt(screenX * screenX + screenY * screenY);
        }

        // Linear ramp from no compensation to full compensation.
        float aimCompensation = Mathf.Clamp01((1f - verticalAimFactor) / 0.43f);
        float effReach = Mathf.Lerp(1f, verticalReachMult, aimCompensation);
        float effWidth = Mathf.Lerp(1f, verticalWidthMult, aimCompensation);

        // Visual scale: single punch at 1, hooks at finisherHitScale, other
        // combo hits at setupHitScale.
        float hitScale;
        if (totalHits == 1)
        {
            hitScale = 1f;
        }
        else if (isHook)
        {
            hitScale = finisherHitScale;
        }
        else
        {
            hitScale = setupHitScale;
        }
        float visualScale = activeKit.spriteScale * hitScale * effWidth;

        // The visual travels along the aim direction over the (possibly
        // extended) range, and the AOE follows it.
        float aoeRange = currentRange * effReach;

        // The fist travels from 20% to 95% of the adjusted reach, half a unit above the player's
        // feet.
        Vector3 pathStart = playerTransform.position + direction * (aoeRange * 0.2f)  + Vector3.up * 0.5f;
        Vector3 pathEnd   = playerTransform.position + direction * (aoeRange * 0.95f) + Vector3.up * 0.5f;
        Vector3 startPos = pathStart + startLat;
        Vector3 endPos   = pathEnd + endLat;
        Vector3 finalScale = Vector3.one * visualScale;
        // Negative X mirrors the right-shoulder hit, but ApplyDirectionalBillboard below resets
        // the X sign from the pick's flipX.
        finalScale.x *= visuallyFlipped ? -1f : 1f;
        punchVisual.transform.localScale = finalScale;
        if (punchSprite != null) punchSprite.color = Color.white;

        punchVisual.transform.position = startPos;
        ApplyDirectionalBillboard(direction);
        punchVisual.SetActive(true);

        // Hitbox in world space — computed once per hit, used by
        // PhysicsHelper.OverlapBox below. When this hit's animation ends,
        // the box is gone.
        // Sprite world dimensions after scale = authored size × |visualScale|.
        Vector3 spriteSize = punchSprite != null && punchSprite.sprite != null
            ? punchSprite.sprite.bounds.size
            : new Vector3(2f, 1f, 0f);
        // Abs because the sprite scale may be negative when mirrored, and box extents must be
        // positive.
        float boxWidth = spriteSize.x * Mathf.Abs(visualScale);
        float boxHeight = spriteSize.y * Mathf.Abs(visualScale);
        // Small floor only — kept short so the AOE doesn't reach too far
        // sideways.
        boxHeight = Mathf.Max(boxHeight, 0.6f);
        float halfY = hitboxChestY * 0.5f;
        // The sprite's height sets the box's X extent and its width sets Z, since the box is
        // turned to follow the sprite's right vector.
        Vector3 halfExtents = new Vector3(boxHeight * 0.5f, halfY, boxWidth * 0.5f);
        // Orient the box along the sprite's flattened right vector so the
        // box axes follow the sprite.
        Vector3 rightVec = punchVisual.transform.right;
        rightVec.y = 0f;
        // If the sprite's right vector is almost vertical, the flat projection vanishes and the
        // aim direction is used instead.
        Vector3 boxForward = rightVec.sqrMagnitude < 0.001f ? direction : rightVec.normalized;
        Quaternion boxRotation = Quaternion.LookRotation(boxForward);

        damaged.Clear();
        int hitCount = 0;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Clamped so the last frame ends exactly at endPos even when a frame overshoots the
            // duration.
            float t = Mathf.Clamp01(elapsed / duration);
            // Ease-out: t 0.5 gives 0.75, so the fist covers most of its path early and slows at
            // the end.
            float eased = 1f - (1f - t) * (1f - t); // ease-out
            Vector3 swing = Vector3.Lerp(startPos, endPos, eased);

            // Lateral arc — sin(π·t), zero at both ends, max in the middle.
            if (arcAmount != 0f)
            {
                float arcScale = Mathf.Sin(t * Mathf.PI) * arcAmount;
                swing += lateralDir * arcScale;
            }

            punchVisual.transform.position = swing;
            ApplyDirectionalBillboard(direction);

            // Per-frame AOE detection using OverlapBox — one broad-phase
            // query instead of per-enemy distance checks. Detected colliders
            // route through the shared GetDamageable helper.
            // Hitbox Y centered at half the hitbox height so the box starts
            // at the ground regardless of the sprite's height.
            Vector3 hitboxCenter = swing;
            // Only the box's X and Z follow the fist; its centre height is fixed so it always
            // reaches from the ground to hitboxChestY.
            hitboxCenter.y = halfY;
            int count = PhysicsHelper.OverlapBox(hitboxCenter, halfExtents, boxRotation);
            for (int i = 0; i < count; i++)
            {
                Collider col = PhysicsHelper.HitBuffer[i];
                IDamageable d = GetDamageable(col);
                if (d == null || !d.IsAlive) continue;
                // HashSet.Add returns false for targets already struck, so lingering in the box
                // gives no extra damage.
                if (!damaged.Add(d)) continue; // already hit this hit-instance
                // Per-enemy knockback — pushes AWAY from the player.
                if (d is BaseEnemyAI ai)
                {
                    GameBalanceConfig cfg = GameBalanceConfig.Instance;
                    Vector3 awayDir = ai.transform.position - playerTransform.position;
                    awayDir.y = 0f;
                    // An enemy almost on top of the player is pushed along the punch direction to
                    // avoid normalising a near-zero vector.
                    if (awayDir.magnitude > 0.1f) awayDir.Normalize();
                    else awayDir = direction;
                    // Hook (sample 7) uses hookKnockbackMult; all other
                    // samples use knockbackMult.
                    float sampleMult = patternKind == 2 ? hookKnockbackMult : knockbackMult;
                    float kbSpeed = CalculateKnockbackSpeed(knockbackWeight) * sampleMult;
                    // Knockback is applied before damage so it still takes effect if the damage
                    // kills the enemy.
                    ApplyKnockback(ai, awayDir, kbSpeed);
                    ai.TakeDamage(damage);
                    hitCount++;
                    ai.Stun(cfg != null ? cfg.knockbackStunDuration : 0.4f);
                    StartCoroutine(KnockbackCoroutine(ai, awayDir, kbSpeed));
                    if (PlayerStats.Instance != null) PlayerStats.Instance.AddStatXP((int)StatType.STR, cfg != null ? cfg.strXPPerHit : 5.6f);
                }
                else
                {
                    // Other damageables get damage only: no knockback, stun, XP, and they do not
                    // count toward the hit brightness.
                    d.TakeDamage(damage);
                }
            }

            // Visual cue: brighter sprite once this hit has landed.
            if (punchSprite != null)
            {
                punchSprite.color = hitCount > 0
                    ? new Color(1f, 1f, 0.85f, 1f)  // brighter on hit
                    : new Color(1f, 1f, 1f, 0.85f); // dim while traveling
            }

            yield return null;
        }
    }

    /// <summary>
    /// Picks the per-direction kit sprite for `direction`, swaps it into the
    /// active SpriteRenderer, and rotates the camera-facing billboard around
    /// its local Z axis so the sprite's default orientation lines up with the
    /// punch direction on screen. We subtract the pick's default angle so
    /// the sprite always lands on the chosen direction. If the pick has
    /// flipX set, we negate the local X scale to flip it on screen.
    /// </summary>
    private void ApplyDirectionalBillboard(Vector3 direction)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            // With no main camera the sprite just faces along the punch direction and keeps its
            // current sprite.
            punchVisual.transform.rotation = Quaternion.LookRotation(direction);
            return;
        }

        // Always face the camera — keeps the sprite reading as a flat sign.
        Quaternion camFacing = Quaternion.LookRotation(
            punchVisual.transform.position - cam.transform.position, cam.transform.up);

        // Punch-relative-to-camera angle: project the punch direction onto
        // the camera's screen plane (right = +X screen, up = +Y screen).
        // atan2 gives a -180..180 angle: 0 = punch going RIGHT on screen,
        // 90 = up, ±180 = left, -90 = down.
        float screenX = Vector3.Dot(direction, cam.transform.right);
        float screenY = Vector3.Dot(direction, cam.transform.up);
        float punchAngle = Mathf.Atan2(screenY, screenX) * Mathf.Rad2Deg;

        PunchKitRegistry.SpritePick pick = PunchKitRegistry.PickForAngle(activeKit, punchAngle);

        // Swap the sprite for the chosen direction.
        if (pick.sprite != null && punchSprite != null)
            punchSprite.sprite = pick.sprite;

        // Local Z rotation: align the sprite's default orientation with the
        // punch angle.
        float spinDeg = punchAngle - pick.postFlipDefaultAngle;
        // Subtracting the pick's default angle turns the authored pose so it points at punchAngle
        // on screen.
        punchVisual.transform.rotation = camFacing * Quaternion.AngleAxis(spinDeg, Vector3.forward);

        // Negating local X flips the frame on screen for picks authored mirrored.
        Vector3 scale = punchVisual.transform.localScale;
        // Keeps the magnitude from the per-hit scale and takes only the sign from the pick.
        scale.x = Mathf.Abs(scale.x) * (pick.flipX ? -1f : 1f);
        punchVisual.transform.localScale = scale;
    }

    protected override SFXType GetAttackSFX() => SFXType.PunchHit;

    // Punch is a Physical weapon.
    protected override bool IsPhysicalWeapon => true;

    /// <summary>Safe reset for loadout switches — just hide the visual and stop flashing.</summary>
    public void ResetVisual()
    {
        if (punchVisual != null)
            punchVisual.SetActive(false);
        isFlashing = false;
    }

    // Runtime state.
    private PunchKitDef activeKit;
    private GameObject punchVisual;
    private SpriteRenderer punchSprite;
    private bool isFlashing;

    public override string GetStatsText()
    {
        return $"Lv{level} | {GetDamage():F0} DMG | {GetCooldown():F1}s | Melee AoE";
    }
}
