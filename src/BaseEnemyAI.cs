using System;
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

    public event Action<BaseEnemyAI> OnEnemyDeath;
    public event Action<BaseEnemyAI, float> OnEnemyDamaged;

    public int spawnPointIndex;
    public bool aiSuppressedByExternal;

    protected EnemyColorTier colorTier;
    protected bool hasDestination;
    protected Transform currentTarget;
    protected float attackRange;
    protected float attackDamage;
    protected float maxHealth;
    protected float currentHealth;
    protected int waveNumber;
    protected bool isBoss;
    protected CapsuleCollider capsuleCollider;
    protected Renderer enemyRenderer;
    protected MaterialPropertyBlock mpb;

    private EnemySlotKind poolKind;

    public EnemyState CurrentState { get; protected set; }
    public bool IsBoss => isBoss;
    public virtual bool IsImmovable => false;

    public static void RegisterActiveEnemy(BaseEnemyAI enemy) { }

    public static void UnregisterActiveEnemy(BaseEnemyAI enemy) { }

    public static EnemyColorTier GetTierForWave(int wave) => default;

    /// <summary>Pushes a position out of the tree trunk, keeping a body of the given radius outside it.</summary>
    public static void ClampOutsideTree(ref Vector3 position, float radius) { }

    protected virtual void Awake() { }

    protected virtual void Start() { }

    protected virtual void Update() { }

    protected virtual void OnDestroy() { }

    protected abstract void UpdateAI();

    protected virtual void UpdateMovement() { }

    protected virtual void UpdateVisualState() { }

    protected virtual void Attack(GameObject target) { }

    protected virtual void DealDamageTo(GameObject target) { }

    protected virtual void Die() { }

    protected virtual void DropLoot() { }

    protected virtual float GetPotionDropChance() => 0f;

    protected virtual void TriggerDeathEffects() { }

    protected virtual void StartDeathSequence() { }

    public void SetPoolKind(EnemySlotKind kind)
    {
        poolKind = kind;
    }

    public virtual void ReinitFromPool(Vector3 position, float scale) { }

    public virtual void InitializeForWave(int wave)
    {
        waveNumber = wave;
    }

    public void InitializeAsBoss(int wave)
    {
        isBoss = true;
        waveNumber = wave;
    }

    public virtual void SetColorTier(EnemyColorTier tier)
    {
        colorTier = tier;
    }

    public virtual void OnPoolSpawn() { }

    public void BeginPortalSpawn(float dissolveDuration, float invulnerableDuration) { }

    public bool IsAlive() => false;

    bool IDamageable.IsAlive => IsAlive();

    public float GetHealthPercentage() => 0f;

    public int GetWaveNumber() => waveNumber;

    public void RunSanityCheck() { }

    public void ReturnToPool() { }

    public void SetEjectInvulnerability(float duration) { }

    public virtual void Stun(float duration) { }

    public bool TryPush(Vector3 displacement) => false;

    public float GetXZColliderRadius() => 0f;

    /// <summary>Point on the body's surface where hit effects spawn.</summary>
    public Vector3 GetHitEffectSurfacePosition() => transform.position;

    public virtual void TakeDamage(float damageAmount) { }

    public virtual void TakeDamage(float damageAmount, HitEffectType hitEffect) { }

    public virtual void TakeDamageFromMana(float damageAmount) { }

    public virtual void TakeDamageFromMana(float damageAmount, HitEffectType hitEffect) { }

    public virtual void TakeDamageNoVFX(float damageAmount, bool isMana = false) { }

    public virtual void TakeDamageNoAggro(float damageAmount) { }

    protected Transform FindPlayer() => null;

    protected void FindSlimeBodyRenderer() { }

    protected void SetupSlimeMaterial(Color bright, Color emission) { }

    protected void SetBaseColor(Color color) { }

    protected void MoveTo(Vector3 destination) { }

    protected float DistanceToSurface(Transform target) => 0f;

    protected bool CanAttack() => false;
}
