/*
 * Gives the player a sword-and-shield weapon. Equipping it builds a textured shield slab on the
 * player and slows movement; unequipping or destroying it restores full speed. Each attack faces a
 * direction and runs a coroutine that sweeps a sword sprite and tip trail through a 180-degree arc
 * over 0.22 seconds, testing an oriented box along the blade every frame. A per-swing set of
 * already-hit targets limits each target to one hit per swing. Enemy code calls TryBlock
 * separately, which returns a reduction only for attackers inside the frontal shield cone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Melee/ranged weapon attacks with visual VFX.
/// Each attack is self-contained: visual + hitbox + damage + cleanup.
/// </summary>

// ============================================================
// Sword & Shield — Sweeping slash + frontal shield block
// ============================================================
public class SwordShieldAttack : BaseAttack
{
    /// <summary>
    /// Colour of the untextured shield, and the colour ShieldFlash restores when no shield texture
    /// was loaded.
    /// </summary>
    private readonly Color shieldBaseColor = new Color(0.5f, 0.5f, 0.6f, 0.8f);

    /// <summary>
    /// Full width of the block cone in degrees, centred on the player's facing; TryBlock compares
    /// against half of it, so the default 120 accepts attackers within 60 degrees either side.
    /// </summary>
    private float shieldArc => GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.shieldBlockArc : 120f;

    private static readonly string ShieldSpritePath = "WeaponArt/ShieldGreen";
    private static readonly string SwordSpritePath = "WeaponArt/SwordGreen";
    private GameObject shieldVisual;
    private Material cachedShieldMat;

    /// <summary>
    /// Fills the base-class stats from the balance config, falling back to 10 damage, 1.8 s
    /// cooldown and range 5 when no config instance exists.
    /// </summary>
    private void Awake()
    {
        attackName = "Sword & Shield";
        description = "Slash in a cone and block frontal attacks with your shield.";
        attackColor = new Color(0.7f, 0.7f, 0.8f);
        var cfg = GameBalanceConfig.Instance;
        baseDamage = cfg != null ? cfg.swordBaseDamage : 10f;
        cooldown = cfg != null ? cfg.swordCooldown : 1.8f;
        range = cfg != null ? cfg.swordRange : 5f;
    }

    /// <summary>
    /// The base call runs first so playerTransform is set before CreateShieldVisual parents the
    /// slab to it; the player is then slowed (0.85 by default) for as long as this weapon is held.
    /// </summary>
    public override void Initialize(Transform player, int slot)
    {
        base.Initialize(player, slot);
        CreateShieldVisual();
        if (PlayerController3D.Instance != null)
        {
            PlayerController3D.Instance.SetSpeedMultiplier(
                GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.shieldWalkSpeedMult : 0.85f);
        }
    }

    /// <summary>
    /// Restores normal speed; Unequip does not remove the shield slab, which OnDestroy handles.
    /// </summary>
    public override void Unequip()
    {
        base.Unequip();
        if (PlayerController3D.Instance != null) PlayerController3D.Instance.SetSpeedMultiplier(1f);
    }

    /// <summary>
    /// Undoes everything Initialize created: the speed multiplier, the shield object and the
    /// material made for it.
    /// </summary>
    private void OnDestroy()
    {
        if (PlayerController3D.Instance != null) PlayerController3D.Instance.SetSpeedMultiplier(1f);
        if (shieldVisual != null) Destroy(shieldVisual);
        if (cachedShieldMat != null) Destroy(cachedShieldMat);
    }

    /// <summary>Builds a thin shield slab in front of the player, textured with the shield PNG when available.</summary>
    private void CreateShieldVisual()
    {
        // Without a player there is nothing to attach to, so no shield exists and ShieldFlash
        // later exits early.
        if (playerTransform == null) return;

        shieldVisual = UIHelper.CreatePrimitive(PrimitiveType.Cube);
        shieldVisual.name = "ShieldVisual";
        shieldVisual.AddComponent<PersistentCombatCleanupTag>(); // NEVER auto-expires — attack component owns lifecycle
        shieldVisual.transform.SetParent(playerTransform);
        shieldVisual.transform.localRotation = Quaternion.identity;

        var shieldSprite = WeaponSpriteUtil.LoadEdgeKeyedSprite(ShieldSpritePath);
        // Width follows the texture's aspect ratio; without a usable texture 0.75 is used, giving
        // a slab 1.85 high and about 1.39 wide.
        float shieldAspect = shieldSprite != null && shieldSprite.texture != null && shieldSprite.texture.height > 0
            ? (float)shieldSprite.texture.width / shieldSprite.texture.height
            : 0.75f;
        // Shield height in world units.
        const float shieldWorldHeight = 1.85f;
        float shieldWorldWidth = shieldWorldHeight * shieldAspect;
        shieldVisual.transform.localScale = new Vector3(shieldWorldWidth, shieldWorldHeight, 0.05f);
        shieldVisual.transform.localPosition = new Vector3(0f, 0.7f, 0.85f);

        var col = shieldVisual.GetComponent<Collider>();
        // The slab is purely cosmetic, so its primitive collider is removed and it takes no part
        // in physics.
        if (col != null) Destroy(col);

        var rend = shieldVisual.GetComponent<Renderer>();
        if (rend == null) return;

        if (shieldSprite != null && shieldSprite.texture != null)
        {
            // URP Unlit is preferred, with the legacy transparent unlit shader as the fallback
            // when URP is not present.
            var urpUnlit = Shader.Find("Universal Render Pipeline/Unlit");
            var legacyUnlit = Shader.Find("Unlit/Transparent");
            var shieldMat = new Material(urpUnlit != null ? urpUnlit : legacyUnlit);
            shieldMat.mainTexture = shieldSprite.texture;
            // These properties switch the URP material to alpha-blended transparency with depth
            // writes off; queue 3000 is the transparent queue.
            shieldMat.SetFloat("_Surface", 1f);
            shieldMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            shieldMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            shieldMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            shieldMat.SetInt("_ZWrite", 0);
            shieldMat.SetOverrideTag("RenderType", "Transparent");
            shieldMat.renderQueue = 3000;
            rend.material = shieldMat;
            // Kept so OnDestroy can free this material and so ShieldFlash knows to restore white
            // rather than shieldBaseColor.
            cachedShieldMat = shieldMat;
            return;
        }

        MaterialHelper.SetBaseColor(rend, shieldBaseColor);
    }

    protected override void Execute()
    {
        if (playerTransform == null) return;
        // The auto-aim path turns the player toward the nearest target, using 2 as the search
        // argument, and swings along the direction it returns.
        var dir = RotateTowardNearest(2f);
        StartCoroutine(SlashSwingAndDamage(dir));
    }

    /// <summary>Auto-sword: hit in the direction of the target, not player.forward (fixes side/back attacks missing).</summary>
    protected override void ExecuteDirectional(Vector3 direction)
    {
        if (playerTransform == null) return;
        // The direction is flattened to the ground plane; one shorter than 0.1 units is replaced
        // by world forward before normalising, so LookRotation always gets a valid vector.
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.01f) direction = Vector3.forward;
        direction.Normalize();
        playerTransform.rotation = Quaternion.LookRotation(direction);
        StartCoroutine(SlashSwingAndDamage(direction));
    }

    private IEnumerator SlashSwingAndDamage(Vector3 forward)
    {
        // Damage is read once, so the whole swing deals the same amount even if level or STR
        // changes mid-swing.
        float dmg = GetDamage();

        // Slash: weapon sprite swept along the arc.
        var slash = WeaponSpriteUtil.CreateSpriteVisual(
            "SwordSlash", SwordSpritePath,
            null, scale: 1f, sortingOrder: 110);
        slash.AddComponent<CombatCleanupTag>();

        var slashSr = slash.GetComponent<SpriteRenderer>();
        if (slashSr != null) slashSr.color = Color.white;

        // Tip trail — fades from bright at sword tip to transparent, follows blade
        var tipTrail = new GameObject("SwordTipTrail");
        tipTrail.AddComponent<CombatCleanupTag>();
        var tr = tipTrail.AddComponent<TrailRenderer>();
        tr.time = 0.2f; tr.startWidth = 0.45f; tr.endWidth = 0f;
        tr.minVertexDistance = 0.04f;
        tr.alignment = LineAlignment.View;
        tr.startColor = new Color(0.75f, 0.92f, 1f, 1f);
        tr.endColor = new Color(0.75f, 0.92f, 1f, 0f);
        var trailShader = Shader.Find("Universal Render Pipeline/Unlit");
        if (trailShader == null) trailShader = Shader.Find("Sprites/Default");
        Material trMat = null;
        if (trailShader != null)
        {
            trMat = new Material(trailShader);
            trMat.SetFloat("_Surface", 1f);
            trMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            trMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            trMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.One); // additive
            trMat.SetInt("_ZWrite", 0);
            trMat.SetOverrideTag("RenderType", "Transparent");
            trMat.renderQueue = 3000;
            trMat.color = Color.white;
            tr.material = trMat;
        }

        Vector3 sourceSize = slashSr != null && slashSr.sprite != null ? slashSr.sprite.bounds.size : new Vector3(1f, 5f, 0f);
        float sourceLength = Mathf.Max(0.01f, sourceSize.y);
        // The sprite is scaled so that its long side spans 4 world units; with the fallback size
        // of 1 by 5 the scale is 0.8 and the blade width 0.8.
        float worldScale = 4f / sourceLength;
        slash.transform.localScale = Vector3.one * worldScale;

        float bladeWidth = Mathf.Max(0.25f, sourceSize.x * worldScale);

        // Resets the per-swing hit set so targets struck by the previous swing can be hit again.
        damaged.Clear();

        int hitCount = 0;

        float slashTime = 0.22f;
        float t = 0f;

        try
        {
            while (t < slashTime)
            {
                t += Time.deltaTime;
                float p = Mathf.Clamp01(t / slashTime);
                // Smoothstep easing starts and ends the swing slowly; at p = 0.5 it gives 0.5, so
                // both angles pass through 0 and point straight along forward.
                float eased = p * p * (3f - 2f * p);
                float hiltAngle = Mathf.Lerp(-65f, 65f, eased);
                float bladeAngle = Mathf.Lerp(-90f, 90f, eased);
                Vector3 hiltDir = Quaternion.AngleAxis(hiltAngle, Vector3.up) * forward;
                Vector3 swingDir = Quaternion.AngleAxis(bladeAngle, Vector3.up) * forward;
                // The hilt orbits 1.5 units from the player at a height of 1 while the blade turns
                // further than the hilt, so the sprite centre sits 2 units out along the blade and
                // the trail sits at its 4-unit tip.
                Vector3 heroHilt = playerTransform.position + hiltDir * 1.5f + Vector3.up;
                Vector3 pos = heroHilt + swingDir * 2f;
                slash.transform.position = pos;

                // Billboard the blade along the swing direction.
                WeaponSpriteUtil.ApplyDirectionalBillboard(slash.transform, swingDir, 0f);

                if (tipTrail != null)
                    tipTrail.transform.position = heroHilt + swingDir * 4f;

                Quaternion rot = Quaternion.LookRotation(swingDir);
                // The box half-extents of 2 along the swing direction make it 4 long, matching the
                // scaled blade, and it is centred on the sprite.
                Vector3 hitHalf = new Vector3(bladeWidth * 0.5f, 1f, 2f);
                int count = PhysicsHelper.OverlapBox(pos, hitHalf, rot);
                for (int i = 0; i < count; i++)
                {
                    var col = PhysicsHelper.HitBuffer[i];
                    IDamageable damageable = GetDamageable(col);
                    // HashSet.Add returns false for a target already struck this swing, which
                    // keeps each target to one hit across all frames.
                    if (damageable == null || !damageable.IsAlive || !damaged.Add(damageable))
                        continue;
                    if (damageable is BaseEnemyAI enemy)
                    {
                        var cfg = GameBalanceConfig.Instance;
                        Vector3 away = enemy.transform.position - playerTransform.position;
                        away.y = 0f;
                        // Enemies are pushed directly away from the player; one standing almost on
                        // top of the player is pushed along the swing's forward instead.
                        Vector3 kbDir = away.sqrMagnitude > 0.01f ? away.normalized : forward;
                        float kbSpeed = CalculateKnockbackSpeed(knockbackWeight);
                        ApplyKnockback(enemy, kbDir, kbSpeed);
                        enemy.TakeDamage(dmg, HitEffectType.SwordSlash);
                        hitCount++;
                        enemy.Stun(cfg != null ? cfg.knockbackStunDuration : 0.4f);
                        StartCoroutine(KnockbackCoroutine(enemy, kbDir, kbSpeed));
                        if (PlayerStats.Instance != null)
                            PlayerStats.Instance.AddStatXP((int)StatType.STR, cfg != null ? cfg.strXPPerHit : 5.6f);
                    }
                    else
                        damageable.TakeDamage(dmg);
                }

                yield return null;
            }
        }
        finally
        {
            if (slash != null)
            {
                Destroy(slash);
            }
            if (tipTrail != null)
            {
                // The trail outlives the blade by its 0.2 s fade time plus 0.05 s, so the streak
                // finishes fading instead of vanishing with the sword.
                Destroy(tipTrail, (tr != null ? tr.time : 0.2f) + 0.05f);
            }
            // The material made for this swing's trail goes with the trail.
            if (trMat != null) Destroy(trMat, (tr != null ? tr.time : 0.2f) + 0.05f);
        }
    }

    /// <summary>
    /// Called by EnemyAI when attacking player.
    /// Shield only negates if attacker is within shield cone (shieldArc).
    /// Returns damage multiplier (0.2 at level 1, 0.85 at level 10).
    /// </summary>
    public float TryBlock(Transform attacker)
    {
        // A return of 0 means no block. Otherwise the result is a reduction from 0.2 at level 1 to
        // 0.85 at level 10, held at those ends outside that range; level 5 gives about 0.49.
        if (playerTransform == null || attacker == null) return 0f;

        // Direction from player TO attacker
        var toAttacker = attacker.position - playerTransform.position;
        toAttacker.y = 0;
        // Attackers closer than 0.1 units on the ground plane have no usable direction and are not
        // blocked.
        if (toAttacker.magnitude < 0.1f) return 0f; // attacker at same position, don't block

        // Player's forward direction
        var fwd = playerTransform.forward;
        fwd.y = 0;
        if (fwd.magnitude < 0.1f) return 0f; // invalid facing
        fwd.Normalize();

        // Check if attacker is in shield cone
        float angle = Vector3.Angle(fwd, toAttacker.normalized);
        if (angle > shieldArc * 0.5f) return 0f; // outside block cone — full damage!

        // Attacker is in front — block applies
        float reduction = Mathf.Lerp(0.2f, 0.85f, (level - 1) / 9f);
        var enemy = attacker.GetComponent<BaseEnemyAI>();
        if (enemy != null && enemy.IsAlive())
        {
            var cfg = GameBalanceConfig.Instance;
            float kbSpeed = CalculateKnockbackSpeed(knockbackWeight);
            enemy.Stun(cfg != null ? cfg.knockbackStunDuration : 0.4f);
            // A blocked enemy is stunned and pushed along the player-to-attacker direction, away
            // from the shield.
            StartCoroutine(KnockbackCoroutine(enemy, toAttacker.normalized, kbSpeed));
        }
        StartCoroutine(ShieldFlash());
        if (PlayerStats.Instance != null)
        {
            var cfg = GameBalanceConfig.Instance;
            PlayerStats.Instance.AddStatXP((int)StatType.DEF, cfg != null ? cfg.defXPPerShieldBlock : 8.5f);
        }
        DamageNumbers.SpawnDodge(playerTransform.position); // reuse dodge popup for blocked attacks
        return reduction;
    }

    /// <summary>
    /// Only the renderer's base colour is changed, so the texture stays in place during the flash.
    /// </summary>
    private IEnumerator ShieldFlash()
    {
        // Brief yellow tint on the shield, then back to its base color.
        if (shieldVisual == null) yield break;
        var rend = shieldVisual.GetComponent<Renderer>();
        if (rend == null) yield break;
        MaterialHelper.SetBaseColor(rend, new Color(1f, 1f, 0.5f, 1f));
        yield return WaitCache.Fifteenth;
        // The renderer is checked again because the shield may be destroyed during the wait. The
        // textured shield returns to the untinted white it was built with.
        if (rend != null) MaterialHelper.SetBaseColor(rend, cachedShieldMat != null ? Color.white : shieldBaseColor);
    }
    protected override SFXType GetAttackSFX()
    {
        return SFXType.SwordHit;
    }

    protected override bool IsPhysicalWeapon => true;

    /// <summary>
    /// The level scales base damage linearly and STR is then added flat. For example, base 10 at
    /// level 3 with the default 0.28 per level gives 10 × 1.56 = 15.6 before STR.
    /// </summary>
    public override float GetDamage()
    {
        var cfg = GameBalanceConfig.Instance;
        float dmg = baseDamage * (1f + (level - 1) * (cfg != null ? cfg.attackDamagePerLevel : 0.28f));
        if (PlayerStats.Instance != null)
            dmg += PlayerStats.Instance.TotalSTR;
        return ApplyManaMultIfEligible(dmg);
    }

    /// <summary>
    /// F0 rounds damage to a whole number, so 15.6 shows as 16.
    /// </summary>
    public override string GetStatsText()
    {
        return $"Lv{level} | {GetDamage():F0} DMG | {GetCooldown():F1}s | Cone + Shield Block";
    }

    /// <summary>
    /// Targets already damaged by the current swing; cleared at the start of each
    /// SlashSwingAndDamage.
    /// </summary>
    private readonly HashSet<IDamageable> damaged = new HashSet<IDamageable>();
}
