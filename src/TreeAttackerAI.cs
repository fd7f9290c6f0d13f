/*
 * Drives a slime enemy that walks to the shared tree and damages it, then switches to chasing the
 * player once enough player hits land, until pool reuse resets it. Every player-damage override
 * funnels through ApplyAggroFromPlayerHit, which pauses tree touches and counts hits toward a
 * wave-dependent threshold. UpdateAI reads that state each tick to choose between the tree branch
 * and UpdatePlayerChase. Tree and player references are fetched in Awake, fetched again when
 * missing, and reset in ReinitFromPool along with the aggro counters. Colours are dimmed to 65%
 * and tinted by health and aggro.
 */
using UnityEngine;

public class TreeAttackerAI : BaseEnemyAI
{
    /// <summary>
    /// InitializeForWave overwrites this, so the value 2 only holds until that call.
    /// </summary>
    private int hitsToAggro = 2;
    private float attackerTreeCooldown = 3f;

    private Transform treeTransform;
    private TreeHealth treeHealth;
    private Transform playerTransform;
    private SlimeAnimator slimeAnimator;
    /// <summary>
    /// Once true, UpdateAI skips the tree branch entirely; only ReinitFromPool clears it.
    /// </summary>
    private bool aggroedOnPlayer;
    private int playerHitCount;
    /// <summary>
    /// Time.time of the last proximity touch on the tree, compared against attackerTreeCooldown.
    /// </summary>
    private float lastTreeTouchTime;
    /// <summary>
    /// Time.time before which proximity touches are blocked; each player hit pushes it four seconds
    /// out.
    /// </summary>
    private float treeAttackPauseUntil;

    protected override void Awake()
    {
        base.Awake();

        TreeHealth tree = TreeHealth.Instance;
        if (tree != null)
        {
            treeTransform = tree.transform;
            treeHealth = tree;
        }

        playerTransform = FindPlayer();
        slimeAnimator = GetComponentInChildren<SlimeAnimator>();
        FindSlimeBodyRenderer();
    }

    public override void InitializeForWave(int wave)
    {
        base.InitializeForWave(wave);
        // Waves 1 to 10 switch to the player on the first hit, later waves need two; e.g. wave 11
        // gives 2.
        hitsToAggro = wave <= 10 ? 1 : 2;
    }

    protected override void Start()
    {
        base.Start();
        // Dims both shades to 65%; SetColorTier applies the same factor, so a tier that passed
        // through it first ends up near 0.42 of its value.
        colorTier.bright *= 0.65f;
        colorTier.dark *= 0.65f;
        SetupSlimeMaterial(colorTier.bright, colorTier.emission);
    }

    private void OnSlimeHit(BaseEnemyAI enemy, float damage)
    {
        if (slimeAnimator != null)
            slimeAnimator.PlayHitReaction();
    }

    // Player-only attacks: cast hit, active cast skill, or melee swing
    public override void TakeDamage(float damageAmount)
    {
        ApplyAggroFromPlayerHit();
        base.TakeDamage(damageAmount);
    }

    public override void TakeDamage(float damageAmount, HitEffectType hitEffect)
    {
        ApplyAggroFromPlayerHit();
        base.TakeDamage(damageAmount, hitEffect);
    }

    /// <summary>
    /// Skips ApplyAggroFromPlayerHit, so this damage neither pauses tree touches nor counts toward
    /// aggro.
    /// </summary>
    public override void TakeDamageNoAggro(float damageAmount)
    {
        if (CurrentState == EnemyState.Dead) return;
        base.TakeDamage(damageAmount);
    }

    public override void TakeDamageFromMana(float damageAmount)
    {
        ApplyAggroFromPlayerHit();
        base.TakeDamageFromMana(damageAmount);
    }

    public override void TakeDamageFromMana(float damageAmount, HitEffectType hitEffect)
    {
        ApplyAggroFromPlayerHit();
        base.TakeDamageFromMana(damageAmount, hitEffect);
    }

    // Player-only AoE ticks (sword, arrow, etc.)
    public override void TakeDamageNoVFX(float damageAmount, bool isMana = false)
    {
        ApplyAggroFromPlayerHit();
        base.TakeDamageNoVFX(damageAmount, isMana);
    }

    private void ApplyAggroFromPlayerHit()
    {
        // Dead slimes neither count hits nor refresh the pause.
        if (CurrentState == EnemyState.Dead) return;

        // Refreshed on every hit, even after aggro; e.g. a hit at 10 s blocks proximity touches
        // until 14 s, and another at 12 s extends that to 16 s.
        treeAttackPauseUntil = Time.time + 4f;

        if (aggroedOnPlayer) return;

        // With hitsToAggro 2, the first hit sets the count to 1 and the second sets
        // aggroedOnPlayer; after that, hits stop counting.
        playerHitCount++;
        if (playerHitCount >= hitsToAggro)
            aggroedOnPlayer = true;
    }

    /// <summary>Planar (XZ) distance to the bark — used for aggro and AI, ignores Y.</summary>
    private float FlatDistanceToTree()
    {
        // 999 keeps every range test false while no tree is known.
        if (treeHealth == null) return 999f;
        return treeHealth.DistanceToBark(transform.position);
    }

    protected override void UpdateAI()
    {
        // Looked up again each tick, so a slime spawned before the player or tree still finds them
        // later.
        if (playerTransform == null)
            playerTransform = FindPlayer();

        if (treeTransform == null)
        {
            TreeHealth tree = TreeHealth.Instance;
            if (tree != null)
            {
                treeTransform = tree.transform;
                treeHealth = tree;
            }
        }

        if (aggroedOnPlayer && playerTransform != null)
        {
            UpdatePlayerChase();
            return;
        }

        // With no tree, a present player becomes the permanent target; with neither, the slime
        // heads for world point (0,1,0).
        if (treeTransform == null)
        {
            if (playerTransform != null)
            {
                aggroedOnPlayer = true;
                UpdatePlayerChase();
                return;
            }

            MoveTo(Vector3.up);
            if (hasDestination && CurrentState != EnemyState.Attacking)
                UpdateMovement();
            return;
        }

        float distToTree = FlatDistanceToTree();
        currentTarget = treeTransform;

        // A touch needs the hit pause expired, the cooldown passed and a living tree; e.g. a touch
        // at 20 s allows the next at 23 s.
        bool canTouchTree = Time.time >= treeAttackPauseUntil
            && Time.time >= lastTreeTouchTime + attackerTreeCooldown
            && treeHealth != null && treeHealth.IsAlive();

        // Uses a band 2 units wider than attackRange and runs alongside the regular Attack path
        // below, which also reaches the tree through DealDamageTo.
        if (distToTree <= attackRange + 2f && canTouchTree)
        {
            treeHealth.TakeDamage(attackDamage);
            lastTreeTouchTime = Time.time;
        }

        // Inside attackRange the slime stops and CanAttack gates swings; outside it keeps walking
        // toward the tree's position.
        if (distToTree <= attackRange)
        {
            hasDestination = false;
            if (CurrentState != EnemyState.Attacking)
                CurrentState = EnemyState.Idle;
            if (slimeAnimator != null)
                slimeAnimator.SetMoving(false);
            if (CanAttack())
                Attack(treeTransform.gameObject);
        }
        else
        {
            MoveTo(treeTransform.position);
            if (slimeAnimator != null)
                slimeAnimator.SetMoving(true);
        }

        // Movement is skipped while attacking so the slime holds position during a swing.
        if (hasDestination && CurrentState != EnemyState.Attacking)
            UpdateMovement();

        UpdateVisualState();
    }

    private void UpdatePlayerChase()
    {
        // Uses DistanceToSurface where the tree branch uses bark distance, but the same
        // attackRange threshold.
        float distToSurface = DistanceToSurface(playerTransform);
        currentTarget = playerTransform;

        if (distToSurface <= attackRange)
        {
            hasDestination = false;
            if (CurrentState != EnemyState.Attacking)
                CurrentState = EnemyState.Idle;
            if (slimeAnimator != null)
                slimeAnimator.SetMoving(false);
            if (CanAttack())
                Attack(playerTransform.gameObject);
        }
        else
        {
            MoveTo(playerTransform.position);
            if (slimeAnimator != null)
                slimeAnimator.SetMoving(true);
        }

        if (hasDestination && CurrentState != EnemyState.Attacking)
            UpdateMovement();

        UpdateVisualState();
    }

    protected override void DealDamageTo(GameObject target)
    {
        // Hits on the tree go straight to TreeHealth with attackDamage; any other target takes the
        // base damage path.
        if (treeHealth != null && target == treeTransform.gameObject)
        {
            treeHealth.TakeDamage(attackDamage);
            return;
        }

        base.DealDamageTo(target);
    }

    protected override float GetPotionDropChance()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Falls back to a 3% drop chance when no balance config exists.
        return cfg != null ? cfg.treeAttackerPotionDropChance : 0.03f;
    }

    protected override void TriggerDeathEffects()
    {
        // Replaces the base death effects with only disabling the collider.
        if (capsuleCollider != null)
            capsuleCollider.enabled = false;
    }

    protected override void StartDeathSequence()
    {
        if (slimeAnimator != null)
        {
            slimeAnimator.SetMoving(false);
            // The death animation calls ReturnToPool when it finishes; without an animator the
            // base sequence runs instead.
            slimeAnimator.PlayDeath(ReturnToPool);
        }
        else
            base.StartDeathSequence();
    }

    public override void SetColorTier(EnemyColorTier tier)
    {
        // Dims both shades to 65% before the base stores the tier.
        tier.bright *= 0.65f;
        tier.dark *= 0.65f;
        base.SetColorTier(tier);
    }

    public override void OnPoolSpawn()
    {
        base.OnPoolSpawn();
        // Subscribes on each pool spawn after removing the previous spawn's subscription, so one
        // stays for OnDestroy to remove.
        if (slimeAnimator != null)
        {
            OnEnemyDamaged -= OnSlimeHit;
            OnEnemyDamaged += OnSlimeHit;
        }
    }

    public override void ReinitFromPool(Vector3 position, float scale)
    {
        base.ReinitFromPool(position, scale);
        // Clears per-spawn state so a reused slime targets the tree again; zeroed timers allow a
        // proximity touch once Time.time reaches 3 s.
        aggroedOnPlayer = false;
        playerHitCount = 0;
        lastTreeTouchTime = 0f;
        treeAttackPauseUntil = 0f;
        playerTransform = FindPlayer();
        TreeHealth tree = TreeHealth.Instance;
        if (tree != null)
        {
            treeTransform = tree.transform;
            treeHealth = tree;
        }
    }

    protected override void UpdateVisualState()
    {
        if (enemyRenderer == null) return;

        // Lerps from the dark shade at zero health to the tint at full; e.g. 50% health gives
        // their midpoint, and aggro lightens the full-health tint 30% toward white.
        float healthPercent = currentHealth / maxHealth;
        Color aggroTint = aggroedOnPlayer
            ? Color.Lerp(colorTier.bright, Color.white, 0.3f)
            : colorTier.bright;
        Color baseEnemyColor = Color.Lerp(colorTier.dark, aggroTint, healthPercent);

        switch (CurrentState)
        {
            case EnemyState.Idle:
            case EnemyState.Moving:
                SetBaseColor(baseEnemyColor);
                break;
            case EnemyState.Attacking:
                // Attacking overrides the health colour with fixed orange; any other state leaves
                // the colour unchanged.
                SetBaseColor(new Color(1f, 0.6f, 0f, 1f));
                break;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnEnemyDamaged -= OnSlimeHit;
    }
}
