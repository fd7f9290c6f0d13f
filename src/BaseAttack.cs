using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

/// <summary>
/// Subclasses supply Execute; this base handles cooldown gating, input or proximity triggering,
/// stat scaling and targeting.
/// </summary>
public abstract class BaseAttack : MonoBehaviour
{
    [Header("Attack Identity")]
    public string attackName = "Attack";
    public string description = "";
    public Color attackColor = Color.white;

    [Header("Attack Stats")]
    public float baseDamage = 10f;
    public float cooldown = 2f;
    public float range = 4f;
    public int   level = 1;

    public int knockbackWeight = 1;

    protected Transform playerTransform;
    /// <summary>
    /// Starts far in the past so a fresh attack passes CanFire on its first frame.
    /// </summary>
    protected float lastFireTime = -999f;
    /// <summary>
    /// -1 means not equipped; only slot 0 responds to the attack input.
    /// </summary>
    protected int slotIndex = -1;
    protected bool isEquipped = false;

    public System.Action<BaseAttack> OnAttackFired;
    public System.Action<BaseAttack, int> OnLevelUp;

    // ─── Abstract ────────────────────────────────
    protected abstract void Execute();

    // ─── Lifecycle ────────────────────────────────

    // Enhanced Touch must be enabled or Touch.activeTouches stays silent — touch-only input.
    protected virtual void OnEnable()
    {
        EnhancedTouchSupport.Enable();
    }

    protected virtual void OnDisable()
    {
        // Each enable pairs with one disable, so touch support is released when this attack is
        // disabled.
        EnhancedTouchSupport.Disable();
    }

    public virtual void Initialize(Transform player, int slot)
    {
        playerTransform = player;
        slotIndex = slot;
        isEquipped = true;
        // Resets the cooldown so a newly equipped attack can fire at once.
        lastFireTime = -999f;
    }

    public virtual void Unequip()
    {
        isEquipped = false;
        slotIndex = -1;
    }

    // ─── Auto-fire ────────────────────────────────
    // Stand still and the player's equipped attacks fire on their own, cycling
    // through attacks as cooldowns line up — the standard hack & slash auto-attack.
    protected virtual void Update()
    {
        if (!isEquipped || playerTransform == null) return;
        if (PauseManager.Instance != null && PauseManager.Instance.IsPaused) return;
        // The cooldown gate comes before input polling, so a tap during cooldown is dropped, not
        // queued.
        if (!CanFire()) return;

        bool wantsAttack = false;

        // Joystick attack intent (keyboard Space or the on-screen attack button) —
        // the single deliberate-attack input.
        GameInputManager gameInput = GameInputManager.Instance;
        if (gameInput != null) wantsAttack = gameInput.AttackPressed;

        // Fallback: a tap on the right half of the screen also fires. Mouse buttons
        // are intentionally excluded so desktop testing matches mobile exactly.
        if (!wantsAttack)
        {
            var touches = Touch.activeTouches;
            for (int i = 0; i < touches.Count; i++)
            {
                var touch = touches[i];
                // Only the frame a touch begins counts, so holding a finger down does not keep
                // firing.
                if (touch.phase != UnityEngine.InputSystem.TouchPhase.Began) continue;
                if (touch.screenPosition.x <= Screen.width * 0.5f) continue;
                // Touches over UI are skipped so pressing a button never also fires an attack.
                if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(touch.touchId)) continue;
                wantsAttack = true;
                break;
            }
        }

        // Only the primary attack (slot 0) reacts to the attack input. Directional
        // attacks always shoot in the DIRECTION THE PLAYER IS FACING — the input
        // only gates WHETHER the shot is triggered at all.
        if (wantsAttack && slotIndex == 0)
        {
            // The aim is read before firing so the cast follows the heading at the moment of
            // input.
            Vector3 fireDir = GetAimDirection();
            // Snapshot the hit counters BEFORE firing so the SFX check below can
            // tell whether THIS cast actually connected with an enemy.
            int landedBefore  = BaseEnemyAI.DamageLandedCounter;
            int blockedBefore = BaseEnemyAI.DamageBlockedCounter;
            ExecuteDirectional(fireDir);
            // The cooldown starts after execution, so Execute code that calls CanFire still sees
            // the previous time.
            lastFireTime = Time.time;
            OnAttackFired?.Invoke(this);
            PlayCastSFX(landedBefore, blockedBefore);
            // Returning here keeps one Update from both firing on input and auto-firing.
            return;
        }

        // Any attack not handled above auto-fires the moment something is in range.
        if (IsEnemyInRange())
        {
            int landedBefore  = BaseEnemyAI.DamageLandedCounter;
            int blockedBefore = BaseEnemyAI.DamageBlockedCounter;
            Execute();
            lastFireTime = Time.time;
            OnAttackFired?.Invoke(this);
            PlayCastSFX(landedBefore, blockedBefore);
        }
    }

    // Play this attack's cast SFX only if the cast actually did something:
    // landed at least one hit, OR nothing was blocked (a valid no-enemy-in-
    // range outcome stays audible). If the cast was only blocked and landed
    // nothing, it's considered a whiff and stays silent.
    private void PlayCastSFX(int landedBefore, int blockedBefore)
    {
        bool landed  = BaseEnemyAI.DamageLandedCounter  > landedBefore;
        bool blocked = BaseEnemyAI.DamageBlockedCounter > blockedBefore;
        // Silent only when blocking rose and landing did not; an empty swing with neither still
        // plays.
        if (!landed && blocked) return;
        SFXManager.Instance?.Play(GetAttackSFX(), 0.5f);
    }

    // XZ-plane distance — sqrMagnitude on the raw 3D vector counts the
    // terrain height delta as range. The threshold is padded by the enemy's
    // own XZ collider radius so a large enemy registers as "in range" once
    // its body, not just its origin, is within reach.
    protected virtual bool IsEnemyInRange()
    {
        // The range is computed once per check, not once per enemy.
        float rng = GetRange();
        Vector3 p = playerTransform.position;
        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            var e = enemies[i];
            if (e == null || !e.IsAlive()) continue;
            Vector3 ep = e.transform.position;
            float dx = p.x - ep.x;
            float dz = p.z - ep.z;
            // Example: range 4 and radius 1.5 give a threshold of 5, compared squared as 25 to
            // avoid a square root.
            float threshold = rng + e.GetXZColliderRadius();
            if (dx * dx + dz * dz <= threshold * threshold) return true;
        }
        return false;
    }

    public bool CanFire()
    {
        // Equality counts as ready, so a cooldown of exactly zero fires every frame.
        return Time.time >= lastFireTime + GetCooldown();
    }

    public float GetCooldownProgress()
    {
        float elapsed = Time.time - lastFireTime;
        float cd = GetCooldown();
        // Clamp01 keeps the fraction in 0–1, so the value from the -999 start time reads as full.
        return Mathf.Clamp01(elapsed / cd);
    }

    // Per-weapon cast SFX. Default covers the melee family; other attacks
    // override this with their own sound.
    protected virtual SFXType GetAttackSFX() { return SFXType.LightHit; }

    // Per-attack hook for directional attacks that need to know which way the player is
    // facing rather than just "go" — default ignores direction and fires the plain
    // Execute().
    protected virtual void ExecuteDirectional(Vector3 direction) { Execute(); }

    // Player's current heading — prefers PlayerController3D.GetMoveDirection()
    // (only non-zero while actually moving) and falls back to the player root's
    // own forward, flattened onto the XZ plane.
    protected Vector3 GetAimDirection()
    {
        if (PlayerController3D.Instance != null)
        {
            Vector3 move = PlayerController3D.Instance.GetMoveDirection();
            // A threshold of 0.01 squared magnitude (0.1 length) ignores joystick noise before
            // normalizing.
            if (move.sqrMagnitude > 0.01f) return move.normalized;
        }

        if (playerTransform != null)
        {
            Vector3 forward = playerTransform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude > 0.01f) return forward.normalized;
        }

        // World forward is the last resort when the transform faces straight up or down.
        return Vector3.forward;
    }

    // The mana damage multiplier applies to every attack; physical weapons
    // only receive it once the attack is at or past the configured unlock level.
    protected virtual bool IsPhysicalWeapon => false;
    protected float ApplyManaMultIfEligible(float dmg)
    {
        if (PlayerStats.Instance == null) return dmg;
        if (IsPhysicalWeapon)
        {
            GameBalanceConfig balance = GameBalanceConfig.Instance;
            // Without a config, physical weapons unlock the multiplier at level 5.
            int unlockLevel = balance != null ? balance.physicalWeaponManaMultUnlockLevel : 5;
            if (level < unlockLevel) return dmg;
        }
        return dmg * PlayerStats.Instance.GetManaDamageMult();
    }

    // ─── Stat helpers ─────────────────────────────
    public virtual float GetDamage()
    {
        GameBalanceConfig balance = GameBalanceConfig.Instance;
        // Example: base 10, level 3 and 0.1 per level give 10 * 1.2 = 12 before STR is added.
        float dmg = baseDamage * (1f + (level - 1) * (balance != null ? balance.attackDamagePerLevel : 0.28f));
        // Flat STR is added before the mana multiplier, so the multiplier scales it too.
        if (PlayerStats.Instance != null) dmg += PlayerStats.Instance.TotalSTR; // a default stat, not an attack-wide bonus — see PlayerStats.TotalSTR.
        return ApplyManaMultIfEligible(dmg);
    }

    public virtual float GetCooldown()
    {
        GameBalanceConfig balance = GameBalanceConfig.Instance;
        // Example: 2s cooldown, level 6 and 0.1 per level give 2 * 0.5 = 1s; the 0.2s floor stops
        // high levels from going to zero or negative.
        float cd = Mathf.Max(0.2f, cooldown * (1f - (level - 1) * (balance != null ? balance.attackCooldownReductionPerLevel : 0.055f)));
        // One flat, attack-agnostic divisor from the player's stats.
        if (PlayerStats.Instance != null) cd /= PlayerStats.Instance.GetAttackSpeedMult();
        // A second floor after the speed divisor keeps stat stacking from going below the config
        // minimum.
        return Mathf.Max(balance != null ? balance.minAttackCooldown : 0.15f, cd);
    }

    public virtual float GetRange()
    {
        GameBalanceConfig balance = GameBalanceConfig.Instance;
        // Unlike the cooldown, range has no cap and grows linearly with level.
        return range * (1f + (level - 1) * (balance != null ? balance.attackRangePerLevel : 0.05f));
    }

    public static int MAX_LEVEL
    {
        get
        {
            // Falls back to 10 when no config is loaded.
            return GameBalanceConfig.Instance != null
                ? GameBalanceConfig.Instance.maxAttackLevel
                : 10;
        }
    }

    public virtual void LevelUpAttack()
    {
        // Calls at max level leave the level unchanged and raise no event.
        if (level >= MAX_LEVEL) return;
        level++;
        OnLevelUp?.Invoke(this, level);
    }

    public bool IsMaxLevel() { return level >= MAX_LEVEL; }

    public virtual string GetStatsText()
    {
        return $"Lv{level} | {GetDamage():F0} DMG | {GetCooldown():F1}s CD";
    }

    // ─── Shared targeting helpers ─────────────────
    // XZ-only distance from the origin to each enemy's body edge (origin
    // distance minus the enemy's XZ collider radius), so terrain height
    // doesn't count as distance and large enemies are measured by their edge.
    protected Transform FindNearest(Transform origin, float maxDist)
    {
        // Starting at maxDist means an enemy must be strictly closer to count; none in reach
        // returns null.
        float minDist = maxDist;
        Transform nearest = null;
        Vector3 op = origin.position;
        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            var e = enemies[i];
            if (e == null || !e.IsAlive()) continue;
            Vector3 ep = e.transform.position;
            float dx = op.x - ep.x;
            float dz = op.z - ep.z;
            // Can be negative when the origin is inside an enemy's radius, which still ranks as
            // nearest.
            float d = Mathf.Sqrt(dx * dx + dz * dz) - e.GetXZColliderRadius();
            if (d < minDist) { minDist = d; nearest = e.transform; }
        }
        return nearest;
    }

    // Same measure as FindNearest, but returns the enemy itself rather than
    // its transform.
    protected BaseEnemyAI FindNearestEnemy(Transform origin, float maxDist)
    {
        float minDist = maxDist;
        BaseEnemyAI nearest = null;
        Vector3 op = origin.position;
        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            var e = enemies[i];
            if (e == null || !e.IsAlive()) continue;
            Vector3 ep = e.transform.position;
            float dx = op.x - ep.x;
            float dz = op.z - ep.z;
            float d = Mathf.Sqrt(dx * dx + dz * dz) - e.GetXZColliderRadius();
            if (d < minDist) { minDist = d; nearest = e; }
        }
        return nearest;
    }

    protected BaseEnemyAI GetEnemy(Collider col)
    {
        BaseEnemyAI e = col.GetComponent<BaseEnemyAI>();
        // Falls back to the parent for colliders on child objects of an enemy.
        if (e == null) e = col.GetComponentInParent<BaseEnemyAI>();
        return e;
    }

    // Returns any damageable target on the collider or one of its parents.
    protected IDamageable GetDamageable(Collider col)
    {
        IDamageable d = col.GetComponent<IDamageable>();
        if (d == null) d = col.GetComponentInParent<IDamageable>();
        return d;
    }

    protected void ApplyKnockback(BaseEnemyAI enemy, Vector3 direction, float speed)
    {
        if (enemy == null) return;
        EnemyPhysics body = enemy.GetComponent<EnemyPhysics>();
        // Enemies without EnemyPhysics get no knockback.
        if (body != null) body.RegisterKnockback(direction, speed);
    }

    protected Vector3 RotateTowardNearest(float rangeMultiplier = 1.5f)
    {
        Vector3 dir = playerTransform.forward;
        dir.y = 0;
        // Searches 1.5x range by default so the player turns toward enemies just beyond reach.
        Transform nearest = FindNearest(playerTransform, GetRange() * rangeMultiplier);
        if (nearest != null)
        {
            Vector3 toEnemy = nearest.position - playerTransform.position;
            toEnemy.y = 0;
            // Enemies almost on top of the player are ignored so LookRotation never gets a
            // near-zero vector.
            if (toEnemy.magnitude > 0.1f)
            {
                dir = toEnemy.normalized;
                // A side effect: this turns the player itself, not only the returned direction.
                playerTransform.rotation = Quaternion.LookRotation(dir);
            }
        }
        // Covers a forward that was vertical, which becomes near zero once flattened.
        if (dir.magnitude < 0.1f) dir = Vector3.forward;
        return dir.normalized;
    }

    // ─── Knockback ────────────────────────────────
    public static float GetKnockbackMultiplier()
    {
        GameBalanceConfig balance = GameBalanceConfig.Instance;
        if (balance == null) return 1f;

        float stMult = 0f;
        if (PlayerStats.Instance != null)
            stMult = PlayerStats.Instance.TotalSTR * balance.knockbackSTRScale;

        float gravMult = 0f;
        if (PerkManager.Instance != null)
            gravMult = PerkManager.Instance.GetStacks(PerkType.GravityStone) * balance.knockbackPerkPerStack;

        // Additive bonuses: for example, STR 10 at 0.02 plus 2 stacks at 0.1 gives 1 + 0.2 + 0.2 =
        // 1.4.
        return 1f + stMult + gravMult;
    }

    public static float CalculateKnockbackSpeed(int weight)
    {
        GameBalanceConfig balance = GameBalanceConfig.Instance;
        float knockbackSpeed = balance != null ? balance.baseKnockbackSpeed : 9.5f;
        // Weight scales linearly; weight 0 gives no knockback at all.
        return weight * knockbackSpeed * GetKnockbackMultiplier();
    }

    public static IEnumerator KnockbackCoroutine(BaseEnemyAI enemy, Vector3 dir, float speed)
    {
        GameBalanceConfig balance = GameBalanceConfig.Instance;
        float duration = balance != null ? balance.knockbackDuration : 0.3f;
        return KnockbackCoroutine(enemy, dir, speed, duration);
    }

    public static IEnumerator KnockbackCoroutine(BaseEnemyAI enemy, Vector3 dir, float speed, float duration)
    {
        if (enemy == null || enemy.IsImmovable) yield break;
        // A minimum duration prevents division by zero when computing t.
        float dur = Mathf.Max(0.01f, duration);
        float elapsed = 0f;
        while (elapsed < dur && enemy != null && enemy.IsAlive())
        {
            elapsed += Time.deltaTime;
            // Push strength fades linearly from full to zero across the duration.
            float t = 1f - Mathf.Clamp01(elapsed / dur);
            // Stops early if a push is refused, so a blocked enemy is not pushed again.
            if (!enemy.TryPush(dir * speed * t * Time.deltaTime)) yield break;
            yield return null;
        }
    }
}
