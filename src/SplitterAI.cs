/*
 * Drives a splitting slime: a body is first set up for its wave and then scaled by its tier's
 * balance multipliers. Each frame it picks a target by tier, attacks within range or else moves
 * toward the target. When it dies it clones itself into the smaller tiers before the base death
 * runs, and each child is given the parent's wave and spawn point and handed to WaveManager, so
 * the wave keeps counting it.
 */
using UnityEngine;

/// <summary>
/// Slime that breaks into smaller slimes when it dies; the king splitter spawns from a wave portal.
/// A King leaves a Medium and a Small, a Medium two Smalls; Smalls do not split. Kings and Mediums
/// chase the player, Smalls go for the tree.
/// </summary>
public class SplitterAI : BaseEnemyAI
{
    /// <summary>
    /// Set only by InitializeAsSplitter; a body never passed through it keeps the enum's default
    /// value.
    /// </summary>
    private SplitterTier tier;

    protected override void Awake()
    {
        base.Awake();
        FindSlimeBodyRenderer();
    }

    protected override void Start()
    {
        base.Start();
        SetupSlimeMaterial(colorTier.bright, colorTier.emission);
    }

    /// <summary>The wave's stats scaled by the tier's multipliers, and the tier's body size.</summary>
    public void InitializeAsSplitter(int wave, SplitterTier splitterTier)
    {
        tier = splitterTier;
        // Must come first, because the tier multipliers below scale the stats this call sets for
        // the wave.
        InitializeForWave(wave);

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Without a config the body keeps the plain wave stats, though its tier is already
        // recorded.
        if (cfg == null) return;
        // King values are the default, so any tier other than Medium or Small is sized as a King.
        float scale = cfg.splitterKingScale;
        float hpMult = cfg.splitterKingHPMult;
        float speedMult = cfg.splitterKingSpeedMult;
        float speedPerWave = 0f;
        float damageMult = cfg.splitterKingDmgMult;
        if (tier == SplitterTier.Medium)
        {
            scale = cfg.splitterMediumScale;
            hpMult = cfg.splitterMediumHPMult;
            speedMult = cfg.splitterMediumSpeedMult;
            speedPerWave = cfg.splitterMediumSpeedBonusPerWave;
            damageMult = cfg.splitterMediumDmgMult;
        }
        else if (tier == SplitterTier.Small)
        {
            scale = cfg.splitterSmallScale;
            hpMult = cfg.splitterSmallHPMult;
            speedMult = cfg.splitterSmallSpeedMult;
            speedPerWave = cfg.splitterSmallSpeedBonusPerWave;
            damageMult = cfg.splitterSmallDmgMult;
        }

        maxHealth *= hpMult;
        currentHealth = maxHealth;
        // Only Medium and Small gain speed per wave: base 4, multiplier 1.5, bonus 0.1 at wave 10
        // gives 4 × 1.5 + 0.1 × 10 = 7.
        moveSpeed = moveSpeed * speedMult + speedPerWave * wave;
        attackDamage *= damageMult;
        transform.localScale = Vector3.one * scale;
    }

    protected override void UpdateAI()
    {
        Transform target;
        float gap;
        if (tier == SplitterTier.Small)
        {
            TreeHealth tree = TreeHealth.Instance;
            if (tree == null) return;
            target = tree.transform;
            // The gap is taken from the body's edge rather than its centre, so larger tiers reach
            // the bark sooner.
            gap = tree.DistanceToBark(transform.position) - GetXZColliderRadius();
        }
        else
        {
            target = FindPlayer();
            if (target == null) return;
            gap = DistanceToSurface(target);
        }

        currentTarget = target;
        if (gap <= attackRange)
        {
            hasDestination = false;
            // An attack already under way is not cut short.
            if (CurrentState != EnemyState.Attacking) CurrentState = EnemyState.Idle;
            if (CanAttack()) Attack(target.gameObject);
        }
        else
        {
            MoveTo(target.position);
        }

        if (hasDestination && CurrentState != EnemyState.Attacking) UpdateMovement();
        UpdateVisualState();
    }

    protected override QuestSampleType GetSampleType() => QuestSampleType.SplitterSample;

    protected override void UpdateVisualState()
    {
        if (enemyRenderer == null) return;
        // Fades from the dark colour at zero health to the bright one at full.
        SetBaseColor(Color.Lerp(colorTier.dark, colorTier.bright, GetHealthPercentage()));
    }

    protected override void Die()
    {
        // Without this guard, a second Die call would spawn a second set of children.
        if (CurrentState == EnemyState.Dead) return;
        if (tier == SplitterTier.King)
        {
            // Side -1 and 1 place the two children left and right of the parent.
            SpawnChild(SplitterTier.Medium, -1f);
            SpawnChild(SplitterTier.Small, 1f);
        }
        else if (tier == SplitterTier.Medium)
        {
            SpawnChild(SplitterTier.Small, -1f);
            SpawnChild(SplitterTier.Small, 1f);
        }
        base.Die();
    }

    /// <summary>
    /// A copy of this body, set up as the smaller tier beside it, counted in the wave through
    /// WaveManager and reported to it when it dies.
    /// </summary>
    private void SpawnChild(SplitterTier childTier, float side)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float offset = cfg != null ? cfg.splitterChildSpawnOffset : 1.5f;
        Vector3 position = transform.position + transform.right * (side * offset);

        // The clone copies this body's field values as well, so InitializeAsSplitter has to
        // overwrite the stats and tier.
        GameObject child = Instantiate(gameObject, position, transform.rotation);
        child.name = $"{childTier}Splitter_W{waveNumber}";
        SplitterAI ai = child.GetComponent<SplitterAI>();
        // Keeping the parent's spawn index lets the spawn-edge arrow go on tracking the children.
        ai.spawnPointIndex = spawnPointIndex;
        ai.InitializeAsSplitter(waveNumber, childTier);
        Vector3 clamped = child.transform.position;
        // Runs after InitializeAsSplitter, so the child's own scaled radius is the one kept clear
        // of the tree.
        ClampOutsideTree(ref clamped, ai.GetXZColliderRadius());
        child.transform.position = clamped;
        ai.SetColorTier(GetTierForWave(waveNumber));

        if (WaveManager.Instance != null)
        {
            // Without a WaveManager, the child lives on but is neither counted in the wave nor
            // reported when it dies.
            ai.OnEnemyDeath += WaveManager.Instance.OnDynamicEnemyDefeated;
            WaveManager.Instance.RegisterSplitterChild(child);
        }
    }
}
