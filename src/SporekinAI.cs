using UnityEngine;

/// <summary>
/// Mushroom enemy: a tanky tree-puncher that walks to the tree and hits it. Its body and animator
/// come from the Sporekin prefab or WaveManager's runtime fallback.
/// </summary>
public class SporekinAI : BaseEnemyAI
{
    private SporekinAnimator sporekinAnimator;

    protected override void Awake()
    {
        base.Awake();
        sporekinAnimator = GetComponentInChildren<SporekinAnimator>();
        FindSlimeBodyRenderer();
    }

    protected override void Start()
    {
        base.Start();
        SetupSlimeMaterial(colorTier.bright, colorTier.emission);
    }

    protected override void UpdateAI()
    {
        TreeHealth tree = TreeHealth.Instance;
        if (tree == null || !tree.IsAlive()) return;

        currentTarget = tree.transform;
        // The bark gap less the body's own radius: zero once the body touches the trunk.
        float gap = tree.DistanceToBark(transform.position) - GetXZColliderRadius();
        if (gap <= attackRange)
        {
            hasDestination = false;
            if (CurrentState != EnemyState.Attacking) CurrentState = EnemyState.Idle;
            if (sporekinAnimator != null) sporekinAnimator.SetMoving(false);
            if (CanAttack()) Attack(tree.gameObject);
        }
        else
        {
            MoveTo(tree.transform.position);
            if (sporekinAnimator != null) sporekinAnimator.SetMoving(true);
        }

        if (hasDestination && CurrentState != EnemyState.Attacking) UpdateMovement();
        UpdateVisualState();
    }

    protected override QuestSampleType GetSampleType() => isBoss ? QuestSampleType.BossSlimeSample : QuestSampleType.SporekinSample;

    protected override void UpdateVisualState()
    {
        if (enemyRenderer == null) return;
        SetBaseColor(Color.Lerp(colorTier.dark, colorTier.bright, GetHealthPercentage()));
    }
}
