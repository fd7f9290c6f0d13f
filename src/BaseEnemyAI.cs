using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every enemy (slimes, splitters, sporekin, bosses, portals): health, damage entry points,
/// the active-enemy registry, pooling hooks and the AI/visual/death hooks the subclasses override.
/// </summary>
public abstract class BaseEnemyAI : MonoBehaviour, IDamageable
{
    private static readonly List<BaseEnemyAI> activeEnemies = new List<BaseEnemyAI>();
    public static IReadOnlyList<BaseEnemyAI> ActiveEnemies => activeEnemies;

    /// <summary>Counts of hits that landed and hits that were blocked; attacks compare them around a hit.</summary>
    public static int DamageLandedCounter;
    public static int DamageBlockedCounter;

    private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
    private static readonly int ColorId = Shader.PropertyToID("_Color");
    private static readonly int DissolveId = Shader.PropertyToID("_DissolveAmount");

    // One colour band per ten waves: green, blue, purple, red, then gold from wave 41 on.
    private static readonly EnemyColorTier[] colorTiers =
    {
        new EnemyColorTier { bright = new Color(0.35f, 0.95f, 0.35f), dark = new Color(0.08f, 0.35f, 0.08f), emission = new Color(0.05f, 0.30f, 0.05f) },
        new EnemyColorTier { bright = new Color(0.35f, 0.65f, 1f), dark = new Color(0.08f, 0.18f, 0.45f), emission = new Color(0.05f, 0.15f, 0.40f) },
        new EnemyColorTier { bright = new Color(0.75f, 0.40f, 1f), dark = new Color(0.28f, 0.08f, 0.42f), emission = new Color(0.25f, 0.05f, 0.40f) },
        new EnemyColorTier { bright = new Color(1f, 0.35f, 0.30f), dark = new Color(0.42f, 0.08f, 0.06f), emission = new Color(0.40f, 0.05f, 0.03f) },
        new EnemyColorTier { bright = new Color(1f, 0.82f, 0.25f), dark = new Color(0.45f, 0.32f, 0.05f), emission = new Color(0.45f, 0.30f, 0.02f) },
    };

    public event Action<BaseEnemyAI> OnEnemyDeath;
    public event Action<BaseEnemyAI, float> OnEnemyDamaged;

    public int spawnPointIndex;
    public bool aiSuppressedByExternal;
    /// <summary>Multiplier on every hit taken; the boss behaviours raise it during their vulnerable windows.</summary>
    public float incomingDamageMult = 1f;

    protected EnemyColorTier colorTier;
    protected bool hasDestination;
    protected Transform currentTarget;
    protected float attackRange = 1.5f;
    protected float attackDamage;
    protected float maxHealth;
    protected float currentHealth;
    protected int waveNumber;
    protected bool isBoss;
    protected CapsuleCollider capsuleCollider;
    protected Renderer enemyRenderer;
    protected MaterialPropertyBlock mpb;
    protected float moveSpeed = 1f;

    private const float AttackCooldown = 1f;
    private Vector3 destination;
    private int xpValue;
    private float lastAttackTime = -999f;
    private float stunnedUntil;
    private float stunImmuneUntil;
    private float invulnerableUntil;
    private float lastHitDamage;
    private bool hasPoolKind;

    public EnemyState CurrentState { get; protected set; }
    public bool IsBoss => isBoss;
    public virtual bool IsImmovable => false;

    public static void RegisterActiveEnemy(BaseEnemyAI enemy)
    {
        if (enemy != null && !activeEnemies.Contains(enemy)) activeEnemies.Add(enemy);
    }

    public static void UnregisterActiveEnemy(BaseEnemyAI enemy)
    {
        activeEnemies.Remove(enemy);
    }

    public static EnemyColorTier GetTierForWave(int wave)
    {
        int index = Mathf.Clamp((wave - 1) / 10, 0, colorTiers.Length - 1);
        return colorTiers[index];
    }

    /// <summary>Pushes a position out of the tree trunk, keeping a body of the given radius outside it.</summary>
    public static void ClampOutsideTree(ref Vector3 position, float radius)
    {
        TreeHealth tree = TreeHealth.Instance;
        if (tree == null) return;
        float gap = tree.DistanceToBark(position);
        if (gap >= radius) return;
        Vector3 away = position - tree.transform.position;
        away.y = 0f;
        // A point on the trunk's axis has no outward direction; it is pushed out toward -Z.
        away = away.sqrMagnitude > 1e-6f ? away.normalized : Vector3.back;
        position += away * (radius - gap);
    }

    protected virtual void Awake()
    {
        capsuleCollider = GetComponent<CapsuleCollider>();
        if (mpb == null) mpb = new MaterialPropertyBlock();
    }

    /// <summary>Registers bodies that were activated without a pool spawn (bosses, splitters).</summary>
    protected virtual void Start()
    {
        if (CurrentState != EnemyState.Dead && maxHealth > 0f) RegisterActiveEnemy(this);
    }

    protected virtual void Update()
    {
        if (CurrentState == EnemyState.Dead || aiSuppressedByExternal) return;
        if (Time.time < stunnedUntil) return;
        UpdateAI();
    }

    protected virtual void OnDestroy()
    {
        UnregisterActiveEnemy(this);
    }

    protected abstract void UpdateAI();

    /// <summary>One step toward the destination on the ground plane, kept outside the tree trunk.</summary>
    protected virtual void UpdateMovement()
    {
        Vector3 position = transform.position;
        Vector3 toDestination = destination - position;
        toDestination.y = 0f;
        float distance = toDestination.magnitude;
        if (distance < 0.05f)
        {
            hasDestination = false;
            CurrentState = EnemyState.Idle;
            return;
        }

        Vector3 direction = toDestination / distance;
        Vector3 next = position + direction * Mathf.Min(moveSpeed * Time.deltaTime, distance);
        ClampOutsideTree(ref next, GetXZColliderRadius());
        transform.position = next;
        transform.rotation = Quaternion.LookRotation(direction);
        CurrentState = EnemyState.Moving;
    }

    protected virtual void UpdateVisualState() { }

    /// <summary>Starts an attack on the target: the hit lands at once and the attacking state lasts half a second.</summary>
    protected virtual void Attack(GameObject target)
    {
        if (target == null) return;
        lastAttackTime = Time.time;
        CurrentState = EnemyState.Attacking;
        // Started before the hit: a hit that ends the run puts this body away at once.
        StartCoroutine(EndAttack());
        DealDamageTo(target);
    }

    private IEnumerator EndAttack()
    {
        yield return WaitCache.Half;
        if (CurrentState == EnemyState.Attacking) CurrentState = EnemyState.Idle;
    }

    /// <summary>
    /// The player gets the evasion roll and the DEF reduction here (PlayerHealth applies neither);
    /// the tree takes the hit as it is.
    /// </summary>
    protected virtual void DealDamageTo(GameObject target)
    {
        if (target == null) return;

        PlayerHealth player = target.GetComponent<PlayerHealth>();
        if (player != null)
        {
            float damage = attackDamage;
            PlayerStats stats = PlayerStats.Instance;
            if (stats != null)
            {
                // Evasion is a percentage; a dodged hit shows DODGE and feeds EVA.
                if (UnityEngine.Random.value * 100f < stats.GetEvasionChance())
                {
                    GameBalanceConfig cfg = GameBalanceConfig.Instance;
                    DamageNumbers.SpawnDodge(player.transform.position);
                    stats.AddStatXP((int)StatType.EVA, cfg != null ? cfg.evaXPPerDodge : 14f);
                    return;
                }
                // DEF gives a percentage off the hit.
                damage *= 1f - Mathf.Clamp01(stats.GetDamageReduction() / 100f);
            }
            player.TakeDamage(damage, transform);
            return;
        }

        TreeHealth tree = target.GetComponent<TreeHealth>();
        if (tree != null) tree.TakeDamage(attackDamage);
    }

    protected virtual void Die()
    {
        if (CurrentState == EnemyState.Dead) return;
        CurrentState = EnemyState.Dead;
        hasDestination = false;
        UnregisterActiveEnemy(this);

        OnEnemyDeath?.Invoke(this);
        if (GameManager.Instance != null) GameManager.Instance.AddEnemyKilled();
        DropLoot();
        TriggerDeathEffects();

        // A body knocked back by the killing blow flies off as a death smash, which plays the death
        // animation and returns it itself.
        EnemyPhysics physics = GetComponent<EnemyPhysics>();
        if (physics == null || !physics.TryStartDeathSmash(lastHitDamage))
            StartDeathSequence();
    }

    /// <summary>An XP orb worth the wave's XP, a core worth a roll between the config's bounds, and maybe a potion.</summary>
    protected virtual void DropLoot()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        Vector3 origin = transform.position;
        origin.y = 0f;

        if (xpValue > 0) SpawnXPOrb(origin, xpValue);

        int coreValue = cfg != null ? UnityEngine.Random.Range(cfg.coreDropMin, cfg.coreDropMax + 1) : 5;
        if (coreValue > 0) SpawnMonsterCore(origin, coreValue);

        if (UnityEngine.Random.value < GetPotionDropChance()) PotionPickup.SpawnAt(origin);

        QuestSampleType sample = GetSampleType();
        if (QuestSystem.Instance != null && UnityEngine.Random.value < QuestSystem.Instance.GetSampleDropChance(sample))
            EnemySamplePickup.SpawnAt(origin, sample);
    }

    protected virtual float GetPotionDropChance() => 0f;

    /// <summary>The quest sample this enemy can drop for an active contract.</summary>
    protected virtual QuestSampleType GetSampleType() => isBoss ? QuestSampleType.BossSlimeSample : QuestSampleType.SlimeSample;

    protected virtual void TriggerDeathEffects()
    {
        if (capsuleCollider != null) capsuleCollider.enabled = false;
    }

    /// <summary>Plays the enemy animator's death, or the fallback shrink, then returns the body.</summary>
    protected virtual void StartDeathSequence()
    {
        IEnemyAnimator animator = GetComponentInChildren<IEnemyAnimator>();
        if (animator != null) animator.PlayDeath(ReturnToPool);
        else DeathEffectUtil.Play(gameObject, ReturnToPool);
    }

    /// <summary>Marks the body as one of the pooled kinds, so ReturnToPool keeps it for reuse.</summary>
    public void SetPoolKind(EnemySlotKind kind)
    {
        hasPoolKind = true;
    }

    /// <summary>Places the body for a new life and clears what the previous one left (state, stun, smash).</summary>
    public virtual void ReinitFromPool(Vector3 position, float scale)
    {
        transform.position = position;
        transform.localScale = Vector3.one * scale;
        CurrentState = EnemyState.Idle;
        isBoss = false;
        hasDestination = false;
        currentTarget = null;
        aiSuppressedByExternal = false;
        incomingDamageMult = 1f;
        lastAttackTime = -999f;
        stunnedUntil = 0f;
        stunImmuneUntil = 0f;
        invulnerableUntil = 0f;

        CapsuleCollider capsule = GetComponent<CapsuleCollider>();
        if (capsule != null) capsule.enabled = true;
        if (enemyRenderer != null && mpb != null)
        {
            mpb.Clear();
            enemyRenderer.SetPropertyBlock(mpb);
        }
        EnemyPhysics physics = GetComponent<EnemyPhysics>();
        if (physics != null) physics.ResetForPool();
    }

    /// <summary>Health, speed, damage and XP from GameBalanceConfig's curves for the wave.</summary>
    public virtual void InitializeForWave(int wave)
    {
        waveNumber = wave;
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        maxHealth = cfg != null ? cfg.ComputeEnemyHP(wave) : 35f;
        currentHealth = maxHealth;
        moveSpeed = cfg != null ? cfg.ComputeEnemySpeed(wave) : 1f;
        attackDamage = cfg != null ? cfg.ComputeEnemyDamage(wave) : 8f;
        xpValue = cfg != null ? cfg.ComputeEnemyXP(wave) : 10;
    }

    /// <summary>The wave's stats times the config's boss multipliers.</summary>
    public void InitializeAsBoss(int wave)
    {
        InitializeForWave(wave);
        isBoss = true;
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        maxHealth *= cfg != null ? cfg.bossHPMultiplier : 10f;
        currentHealth = maxHealth;
        moveSpeed *= cfg != null ? cfg.bossSpeedMultiplier : 0.7f;
        attackDamage *= cfg != null ? cfg.bossDamageMultiplier : 1.5f;
        xpValue *= cfg != null ? cfg.bossXPMultiplier : 10;
    }

    public virtual void SetColorTier(EnemyColorTier tier)
    {
        colorTier = tier;
        // A body that has not woken yet gets its material in Start.
        if (enemyRenderer != null) SetupSlimeMaterial(tier.bright, tier.emission);
    }

    public virtual void OnPoolSpawn()
    {
        RegisterActiveEnemy(this);
    }

    /// <summary>Fades the body in and keeps it from taking damage while it comes out of the portal.</summary>
    public void BeginPortalSpawn(float dissolveDuration, float invulnerableDuration)
    {
        SetEjectInvulnerability(invulnerableDuration);
        if (isActiveAndEnabled) StartCoroutine(SpawnDissolve(dissolveDuration));
    }

    private IEnumerator SpawnDissolve(float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            SetDissolve(Mathf.Clamp01(elapsed / Mathf.Max(0.01f, duration)));
            yield return null;
        }
        SetDissolve(1f);
    }

    private void SetDissolve(float amount)
    {
        if (enemyRenderer == null || mpb == null) return;
        enemyRenderer.GetPropertyBlock(mpb);
        mpb.SetFloat(DissolveId, amount);
        enemyRenderer.SetPropertyBlock(mpb);
    }

    public bool IsAlive() => CurrentState != EnemyState.Dead && currentHealth > 0f;

    bool IDamageable.IsAlive => IsAlive();

    public float GetHealthPercentage() => maxHealth > 0f ? Mathf.Clamp01(currentHealth / maxHealth) : 0f;

    public int GetWaveNumber() => waveNumber;

    public float GetAttackDamage() => attackDamage;

    /// <summary>Points the enemy back at the tree.</summary>
    public void RunSanityCheck()
    {
        if (CurrentState == EnemyState.Dead) return;
        TreeHealth tree = TreeHealth.Instance;
        if (tree == null) return;
        currentTarget = tree.transform;
        MoveTo(tree.transform.position);
    }

    /// <summary>Leaves the world: pooled kinds are deactivated for reuse, everything else is destroyed.</summary>
    public void ReturnToPool()
    {
        UnregisterActiveEnemy(this);
        if (!hasPoolKind)
        {
            Destroy(gameObject);
            return;
        }
        gameObject.SetActive(false);
    }

    public void SetEjectInvulnerability(float duration)
    {
        invulnerableUntil = Mathf.Max(invulnerableUntil, Time.time + duration);
    }

    /// <summary>
    /// Holds the AI for the duration (capped by the config); a stun cannot land again until a short
    /// immunity after it has passed.
    /// </summary>
    public virtual void Stun(float duration)
    {
        if (CurrentState == EnemyState.Dead || duration <= 0f) return;
        if (Time.time < stunImmuneUntil) return;
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float maxStun = cfg != null ? cfg.maxStunDuration : 5f;
        float immunity = isBoss
            ? (cfg != null ? cfg.bossStunIframeDuration : 1f)
            : (cfg != null ? cfg.stunIframeDuration : 0.5f);
        stunnedUntil = Mathf.Max(stunnedUntil, Time.time + Mathf.Min(duration, maxStun));
        stunImmuneUntil = stunnedUntil + immunity;
        hasDestination = false;
    }

    /// <summary>Moves the body on the ground plane; false when it cannot move or the tree stopped the push.</summary>
    public bool TryPush(Vector3 displacement)
    {
        if (CurrentState == EnemyState.Dead || IsImmovable) return false;
        Vector3 wanted = transform.position + new Vector3(displacement.x, 0f, displacement.z);
        Vector3 next = wanted;
        ClampOutsideTree(ref next, GetXZColliderRadius());
        transform.position = next;
        return (next - wanted).sqrMagnitude < 1e-6f;
    }

    public float GetXZColliderRadius()
    {
        Vector3 worldScale = transform.lossyScale;
        float scale = Mathf.Max(Mathf.Abs(worldScale.x), Mathf.Abs(worldScale.z));
        CapsuleCollider capsule = capsuleCollider != null ? capsuleCollider : GetComponent<CapsuleCollider>();
        if (capsule != null) return capsule.radius * scale;
        SphereCollider sphere = GetComponent<SphereCollider>();
        if (sphere != null) return sphere.radius * scale;
        return 0.5f * scale;
    }

    /// <summary>Point on the body's surface where hit effects spawn: the side facing the player.</summary>
    public Vector3 GetHitEffectSurfacePosition()
    {
        Vector3 center = transform.position;
        PlayerHealth player = PlayerHealth.Local;
        if (player == null) return center;
        Vector3 toPlayer = player.transform.position - center;
        toPlayer.y = 0f;
        if (toPlayer.sqrMagnitude < 1e-6f) return center;
        return center + toPlayer.normalized * GetXZColliderRadius();
    }

    public virtual void TakeDamage(float damageAmount)
    {
        ApplyDamage(damageAmount, false, HitEffectType.Heavy, true);
    }

    public virtual void TakeDamage(float damageAmount, HitEffectType hitEffect)
    {
        ApplyDamage(damageAmount, false, hitEffect, true);
    }

    public virtual void TakeDamageFromMana(float damageAmount)
    {
        ApplyDamage(damageAmount, true, HitEffectType.Magic, true);
    }

    public virtual void TakeDamageFromMana(float damageAmount, HitEffectType hitEffect)
    {
        ApplyDamage(damageAmount, true, hitEffect, true);
    }

    public virtual void TakeDamageNoVFX(float damageAmount, bool isMana = false)
    {
        ApplyDamage(damageAmount, isMana, HitEffectType.Heavy, false);
    }

    public virtual void TakeDamageNoAggro(float damageAmount)
    {
        ApplyDamage(damageAmount, false, HitEffectType.Heavy, true);
    }

    /// <summary>
    /// The one damage path: a hit during spawn or eject invulnerability is counted as blocked;
    /// a landed hit shows its number (and effect), raises OnEnemyDamaged, and kills at zero.
    /// </summary>
    private void ApplyDamage(float amount, bool isMana, HitEffectType hitEffect, bool showEffect)
    {
        if (CurrentState == EnemyState.Dead || amount <= 0f) return;
        if (Time.time < invulnerableUntil)
        {
            DamageBlockedCounter++;
            return;
        }

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        amount *= incomingDamageMult;
        if (cfg != null && cfg.oneShotKills) amount = Mathf.Max(amount, currentHealth);
        currentHealth = Mathf.Max(0f, currentHealth - amount);
        lastHitDamage = amount;
        DamageLandedCounter++;

        if (showEffect && HitEffectManager.Instance != null)
            HitEffectManager.Instance.SpawnHit(GetHitEffectSurfacePosition(), hitEffect, 1f);
        DamageNumbers.Spawn(transform.position + Vector3.up * (1f + transform.lossyScale.y), amount, false, GetInstanceID());
        OnEnemyDamaged?.Invoke(this, amount);

        if (currentHealth <= 0f)
        {
            // A kill by mana damage trains INT.
            if (isMana && PlayerStats.Instance != null)
                PlayerStats.Instance.AddStatXP((int)StatType.INT, cfg != null ? cfg.intXPPerManaKill : 27f);
            Die();
        }
    }

    protected Transform FindPlayer()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        return player != null ? player.transform : null;
    }

    /// <summary>The body's mesh renderer (skinned or plain), the one the slime colours go on.</summary>
    protected void FindSlimeBodyRenderer()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            if (r is SkinnedMeshRenderer || r is MeshRenderer)
            {
                enemyRenderer = r;
                return;
            }
        }
    }

    protected void SetupSlimeMaterial(Color bright, Color emission)
    {
        if (enemyRenderer == null) return;
        MaterialHelper.SetBaseAndEmission(enemyRenderer, bright, emission);
        SetBaseColor(bright);
    }

    /// <summary>Per-frame tint through the property block, so no material instance is made.</summary>
    protected void SetBaseColor(Color color)
    {
        if (enemyRenderer == null) return;
        if (mpb == null) mpb = new MaterialPropertyBlock();
        enemyRenderer.GetPropertyBlock(mpb);
        mpb.SetColor(BaseColorId, color);
        mpb.SetColor(ColorId, color);
        enemyRenderer.SetPropertyBlock(mpb);
    }

    protected void MoveTo(Vector3 target)
    {
        destination = target;
        hasDestination = true;
    }

    /// <summary>Planar gap between this body's surface and the target's.</summary>
    protected float DistanceToSurface(Transform target)
    {
        if (target == null) return float.MaxValue;
        Vector3 toTarget = target.position - transform.position;
        toTarget.y = 0f;
        float targetRadius = 0f;
        CapsuleCollider targetCapsule = target.GetComponent<CapsuleCollider>();
        if (targetCapsule != null) targetRadius = targetCapsule.radius * Mathf.Abs(target.lossyScale.x);
        return Mathf.Max(0f, toTarget.magnitude - GetXZColliderRadius() - targetRadius);
    }

    protected bool CanAttack()
    {
        return CurrentState != EnemyState.Dead && Time.time >= lastAttackTime + AttackCooldown;
    }

    /// <summary>A pooled orb when the pool has one, else a fresh one; either pops out of the body.</summary>
    private static void SpawnXPOrb(Vector3 position, int value)
    {
        GameObject pooled = PoolManager.Instance != null ? PoolManager.Instance.GetXPOrb() : null;
        XPOrb orb;
        if (pooled != null)
        {
            orb = pooled.GetComponent<XPOrb>();
            orb.ReinitFromPool(position, value);
            pooled.SetActive(true);
        }
        else
        {
            GameObject go = new GameObject("XPOrb");
            go.transform.position = position + Vector3.up * 0.5f;
            orb = go.AddComponent<XPOrb>();
            orb.SetXPValue(value);
        }
        orb.SetSpawnVelocity(RandomPopVelocity());
    }

    private static void SpawnMonsterCore(Vector3 position, int value)
    {
        GameObject pooled = PoolManager.Instance != null ? PoolManager.Instance.GetMonsterCore() : null;
        MonsterCore core;
        if (pooled != null)
        {
            core = pooled.GetComponent<MonsterCore>();
            core.ReinitFromPool(position, value);
            pooled.SetActive(true);
        }
        else
        {
            GameObject go = new GameObject("MonsterCore");
            go.transform.position = position + Vector3.up * 0.5f;
            core = go.AddComponent<MonsterCore>();
            core.SetCoreValue(value);
        }
        core.SetSpawnVelocity(RandomPopVelocity());
    }

    private static Vector3 RandomPopVelocity()
    {
        Vector2 side = UnityEngine.Random.insideUnitCircle * 2f;
        return new Vector3(side.x, UnityEngine.Random.Range(3f, 4.5f), side.y);
    }
}
