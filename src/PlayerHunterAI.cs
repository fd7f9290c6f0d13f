/*
 * Enemy AI that chases the player: while no player can be found it heads for the tree's position,
 * or for Vector3.up when there is no tree either, and otherwise it either walks toward the player
 * or stops within attackRange and attacks whenever CanAttack allows. When a SlimeAnimator child
 * exists it drives the walk, hit and death animations. Without one, death falls back to the base
 * sequence. Only bosses drop potions.
 */
using UnityEngine;

public class PlayerHunterAI : BaseEnemyAI
{
    private Transform playerTransform;
    private SlimeAnimator slimeAnimator;

    protected override void Awake()
    {
        base.Awake();
        playerTransform = FindPlayer();
        slimeAnimator = GetComponentInChildren<SlimeAnimator>();
        FindSlimeBodyRenderer();
    }

    protected override void Start()
    {
        base.Start();
        SetupSlimeMaterial(colorTier.bright, colorTier.emission);
    }

    private void OnSlimeHit(BaseEnemyAI enemy, float damage)
    {
        if (slimeAnimator != null) slimeAnimator.PlayHitReaction();
    }

    // Distance measured from the capsule surface, not the hunter's center, so attackRange is
    // how close the hunter actually gets.
    protected override void UpdateAI()
    {
        if (playerTransform == null)
        {
            // The player is looked up again on every frame while the reference is null, so the
            // hunter switches from the fallback target as soon as a player appears.
            playerTransform = FindPlayer();

            if (playerTransform == null)
            {
                TreeHealth tree = TreeHealth.Instance;
                if (tree != null)
                {
                    MoveTo(tree.transform.position);
                    if (hasDestination && CurrentState != EnemyState.Attacking) UpdateMovement();
                }
                else
                {
                    MoveTo(Vector3.up);
                    if (hasDestination && CurrentState != EnemyState.Attacking) UpdateMovement();
                }
                return;
            }
        }

        float dist = DistanceToSurface(playerTransform);
        currentTarget = playerTransform;

        if (dist <= attackRange)
        {
            hasDestination = false;
            // An attack already in progress keeps its Attacking state; movement is also skipped
            // while Attacking.
            if (CurrentState != EnemyState.Attacking) CurrentState = EnemyState.Idle;
            if (slimeAnimator != null) slimeAnimator.SetMoving(false);
            if (CanAttack()) Attack(playerTransform.gameObject);
        }
        else
        {
            MoveTo(playerTransform.position);
            if (slimeAnimator != null) slimeAnimator.SetMoving(true);
        }

        if (hasDestination && CurrentState != EnemyState.Attacking) UpdateMovement();
        UpdateVisualState();
    }

    protected override void TriggerDeathEffects()
    {
        // Replaces the base death effects without calling base; only the collider is switched off.
        if (capsuleCollider != null) capsuleCollider.enabled = false;
    }

    protected override void StartDeathSequence()
    {
        if (slimeAnimator != null)
        {
            slimeAnimator.SetMoving(false);
            // ReturnToPool is handed to the animator's death animation in place of the base death
            // sequence.
            slimeAnimator.PlayDeath(ReturnToPool);
        }
        else
        {
            base.StartDeathSequence();
        }
    }

    public override void OnPoolSpawn()
    {
        base.OnPoolSpawn();
        // Subscribed on every pool spawn, after removing the previous spawn's subscription, so
        // one stays for OnDestroy to remove.
        if (slimeAnimator != null)
        {
            OnEnemyDamaged -= OnSlimeHit;
            OnEnemyDamaged += OnSlimeHit;
        }
    }

    public override void ReinitFromPool(Vector3 position, float scale)
    {
        base.ReinitFromPool(position, scale);
        // A reused pooled hunter looks the player up again rather than keeping the reference from
        // its previous spawn.
        playerTransform = FindPlayer();
    }

    protected override void UpdateVisualState()
    {
        if (enemyRenderer == null) return;

        // Health-fraction tint blends between the color tier's dark/bright endpoints.
        float healthPercent = currentHealth / maxHealth;
        // With healthPercent 0.5 the tint sits midway between dark and bright; states other than
        // Idle, Moving and Attacking leave the color as it is.
        Color healthyColor = Color.Lerp(colorTier.dark, colorTier.bright, healthPercent);

        switch (CurrentState)
        {
            case EnemyState.Idle:
            case EnemyState.Moving:
                SetBaseColor(healthyColor);
                break;
            case EnemyState.Attacking:
                SetBaseColor(new Color(1, 0.7f, 0.2f));
                break;
        }
    }

    protected override float GetPotionDropChance()
    {
        // The boss flag or a BossBehavior component counts as a boss; bosses use 0.5 when no
        // config exists, and other hunters use 0.
        if (isBoss || GetComponent<BossBehavior>() != null)
        {
            GameBalanceConfig cfg = GameBalanceConfig.Instance;
            return cfg != null ? cfg.bossPotionDropChance : 0.5f;
        }
        return 0f;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removing a handler that is not subscribed does nothing in C#, so this holds even if
        // OnPoolSpawn never ran.
        OnEnemyDamaged -= OnSlimeHit;
    }
}
