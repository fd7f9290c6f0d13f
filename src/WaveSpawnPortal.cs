/*
 * A fixed spawn portal that counts as an active enemy but never moves, attacks or reacts to stun;
 * its only role is to absorb damage. Initialize pins it at its current position, adds a kinematic
 * body, a trigger sphere and a hidden health bar, and seeds the XP and core pools, which AddHealth
 * can later grow. Every TakeDamage variant funnels into DealPortalDamage. Reaching zero health
 * runs Die once, which unregisters the portal, notifies OnPortalDestroyed and scatters the pooled
 * loot in a ring. It then hands the object to WaveManager's death sequence, or destroys it when
 * there is no WaveManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WaveSpawnPortal : BaseEnemyAI
{
    private WorldSpaceHealthBar healthBar;
    /// <summary>
    /// Total XP released on death, split across several orbs by DropConcentratedLoot.
    /// </summary>
    private int xpPool;
    private int corePool;
    /// <summary>
    /// Raised from Die with this portal, after it is marked dead and unregistered and before its
    /// loot drops.
    /// </summary>
    public Action<WaveSpawnPortal> OnPortalDestroyed;
    private bool firstDamageTaken;
    /// <summary>
    /// Re-applied every frame while non-zero; Die sets it to zero to end the pinning.
    /// </summary>
    private Vector3 frozenPosition;

    public override bool IsImmovable => true;

    public override void Stun(float duration) { }

    /// <summary>
    /// Sets up only the property block and the idle state; the portal has no AI to prepare.
    /// </summary>
    protected override void Awake()
    {
        mpb = new MaterialPropertyBlock();
        CurrentState = EnemyState.Idle;
    }

    protected override void Start()
    {
        // Makes the portal count among active enemies from its first frame; Die and OnDestroy both
        // unregister it.
        BaseEnemyAI.RegisterActiveEnemy(this);
    }

    protected override void Update()
    {
        if (frozenPosition != Vector3.zero)
        {
            transform.position = frozenPosition;
        }
    }

    protected override void UpdateAI() { }
    protected override void UpdateMovement() { }
    protected override void UpdateVisualState() { }
    protected override void Attack(GameObject target) { }

    /// <summary>
    /// Must run after the portal is placed, because frozenPosition is taken from the current
    /// transform. An initialHP of 0 or less becomes 1.
    /// </summary>
    public void Initialize(int spawnIdx, int initialHP, int initialXPPool, int initialCorePool, int wave)
    {
        spawnPointIndex = spawnIdx;
        waveNumber = wave;
        maxHealth = Mathf.Max(1, initialHP);
        currentHealth = maxHealth;
        xpPool = initialXPPool;
        corePool = initialCorePool;

        frozenPosition = transform.position;

        // A kinematic body with all motion frozen keeps physics from pushing the portal, while the
        // trigger below still reports overlaps.
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezeAll;

        var cfg = GameBalanceConfig.Instance;
        SphereCollider sc = gameObject.AddComponent<SphereCollider>();
        // Without a config, the trigger defaults to radius 2.5, centered 1.5 units up.
        sc.radius = cfg != null ? cfg.portalTriggerRadius : 2.5f;
        sc.center = new Vector3(0f, cfg != null ? cfg.portalTriggerCenterY : 1.5f, 0f);
        sc.isTrigger = true;

        float barYOffset = cfg != null ? cfg.portalBarYOffset : 7f;
        float barWidth = cfg != null ? cfg.portalBarWidth : 2.5f;
        float barHeight = cfg != null ? cfg.portalBarHeight : 0.3f;
        healthBar = WorldSpaceHealthBar.Attach(transform, barYOffset, barWidth, barHeight);
        if (healthBar != null)
        {
            healthBar.SetSolidColor(new Color(0.85f, 0.18f, 0.18f, 1f));
            healthBar.SetHealth(currentHealth, maxHealth);
            // The bar stays hidden until the first hit shows it in DealPortalDamage.
            healthBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Raises max and current health by the same amount, so damage already taken is kept: at 40 of
    /// 100, adding 50 gives 90 of 150. Ignored once dead.
    /// </summary>
    public void AddHealth(int bonusHP, int bonusXP, int bonusCores)
    {
        if (CurrentState == EnemyState.Dead) return;
        maxHealth += bonusHP;
        currentHealth += bonusHP;
        xpPool += bonusXP;
        corePool += bonusCores;
        if (healthBar != null) healthBar.SetHealth(currentHealth, maxHealth);
    }

    public override void TakeDamage(float damageAmount)
    {
        DealPortalDamage(damageAmount);
    }

    public override void TakeDamage(float damageAmount, HitEffectType hitEffect)
    {
        DealPortalDamage(damageAmount);
    }

    public override void TakeDamageFromMana(float damageAmount)
    {
        DealPortalDamage(damageAmount);
    }

    public override void TakeDamageFromMana(float damageAmount, HitEffectType hitEffect)
    {
        DealPortalDamage(damageAmount);
    }

    public override void TakeDamageNoVFX(float damageAmount, bool isMana = false)
    {
        DealPortalDamage(damageAmount);
    }

    public override void TakeDamageNoAggro(float damageAmount)
    {
        DealPortalDamage(damageAmount);
    }

    private void DealPortalDamage(float damageAmount)
    {
        if (CurrentState == EnemyState.Dead) return;
        if (damageAmount <= 0f) return;

        // Damage is rounded to a whole number of at least 1, so 0.4 deals 1 and 3.6 deals 4.
        // Non-positive damage was already ignored above.
        int intDamage = Mathf.Max(1, Mathf.RoundToInt(damageAmount));
        currentHealth = Mathf.Max(0f, currentHealth - intDamage);
        if (healthBar != null)
        {
            if (!healthBar.gameObject.activeSelf) healthBar.gameObject.SetActive(true);
            healthBar.SetHealth(currentHealth, maxHealth);
            healthBar.Flash();
        }

        DamageNumbers.Spawn(transform.position + Vector3.up * 2f, intDamage, false, GetInstanceID());
        SFXManager.Instance?.Play(SFXType.StoneHit, 0.5f);

        if (!firstDamageTaken) firstDamageTaken = true;

        if (currentHealth <= 0f)
        {
            Die();
        }
    }

    protected override void Die()
    {
        // Returning early once dead stops a second call from repeating the notification, the loot
        // and the death sequence.
        if (CurrentState == EnemyState.Dead) return;
        CurrentState = EnemyState.Dead;

        BaseEnemyAI.UnregisterActiveEnemy(this);

        // Read before the OnPortalDestroyed listeners and the loot run, then passed to the death
        // sequence.
        int pendingAtDeath = WaveManager.Instance != null ? WaveManager.Instance.GetPendingEnemyCount(spawnPointIndex) : 0;

        OnPortalDestroyed?.Invoke(this);

        if (healthBar != null) Destroy(healthBar.gameObject);

        DropConcentratedLoot();

        // Update no longer re-applies the old position after this.
        frozenPosition = Vector3.zero;

        if (WaveManager.Instance != null)
        {
            WaveManager.Instance.RunPortalDeathSequence(this, pendingAtDeath);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    protected override void OnDestroy()
    {
        BaseEnemyAI.UnregisterActiveEnemy(this);
        base.OnDestroy();
    }

    protected override void DropLoot()
    {
        DropConcentratedLoot();
    }

    /// <summary>
    /// Portals have no potion drops.
    /// </summary>
    protected override float GetPotionDropChance() => 0f;

    private void DropConcentratedLoot()
    {
        var cfg = GameBalanceConfig.Instance;
        // Drops are split evenly between XP and cores, so the default of 12 gives 6 orbs and 6
        // cores. Each kind gets at least one drop, so a maximum of 1 still yields one of each.
        int maxDropCount = cfg != null ? cfg.portalKillMaxDropCount : 12;

        int totalXP = Mathf.Max(0, xpPool);
        int totalCores = Mathf.Max(0, corePool);

        int xpCount = Mathf.Clamp(maxDropCount / 2, 1, maxDropCount);
        int coreCount = Mathf.Clamp(maxDropCount - xpCount, 1, maxDropCount);

        Vector3 origin = transform.position;

        if (totalXP > 0)
        {
            // Integer division, floored at 1 per drop: 100 XP over 6 orbs gives 16 each, and 3 XP
            // over 6 orbs gives 1 each.
            int perDrop = Mathf.Max(1, totalXP / xpCount);
            for (int i = 0; i < xpCount; i++)
            {
                ScatterXPOrb(origin, perDrop, i, xpCount);
            }
        }

        if (totalCores > 0)
        {
            int perDrop = Mathf.Max(1, totalCores / coreCount);
            for (int i = 0; i < coreCount; i++)
            {
                // Core indices continue after the XP indices, so all drops share one ring of
                // evenly spaced angles.
                ScatterMonsterCore(origin, perDrop, xpCount + i, xpCount + coreCount);
            }
        }
    }

    /// <summary>
    /// Places the drop's index evenly around a full circle and adds up to ±0.35 rad of jitter.
    /// Pairs a horizontal speed of 1.5 to 3.5 with an upward push of 3 to 4.5.
    /// </summary>
    private Vector3 ComputeScatterVelocity(int index, int total)
    {
        float baseAngle = ((float)index / Mathf.Max(1, total)) * Mathf.PI * 2f;
        float jitterAngle = UnityEngine.Random.Range(-0.35f, 0.35f);
        float finalAngle = baseAngle + jitterAngle;
        float speed = UnityEngine.Random.Range(1.5f, 3.5f);
        float upThrust = UnityEngine.Random.Range(3f, 4.5f);
        return new Vector3(Mathf.Cos(finalAngle) * speed, upThrust, Mathf.Sin(finalAngle) * speed);
    }

    private void ScatterXPOrb(Vector3 origin, int xpValue, int index, int total)
    {
        // The spawner returns nothing, so the new orb is found afterwards in XPOrb.ActiveOrbs.
        // Scanning from the end, the first orb within 0.1 units of origin plus 0.5 up gets the
        // scatter velocity, and the search stops there.
        SpawnXPOrb(origin, xpValue);
        List<XPOrb> active = XPOrb.ActiveOrbs;
        for (int i = active.Count - 1; i >= 0; i--)
        {
            if (active[i] == null) continue;
            Vector3 expected = origin + Vector3.up * 0.5f;
            Vector3 diff = active[i].transform.position - expected;
            if (diff.sqrMagnitude < 0.01f)
            {
                active[i].SetSpawnVelocity(ComputeScatterVelocity(index, total));
                return;
            }
        }
    }

    private void ScatterMonsterCore(Vector3 origin, int coreValue, int index, int total)
    {
        // Same lookup as ScatterXPOrb, over MonsterCore.ActiveCoins.
        SpawnMonsterCore(origin, coreValue);
        List<MonsterCore> active = MonsterCore.ActiveCoins;
        for (int i = active.Count - 1; i >= 0; i--)
        {
            if (active[i] == null) continue;
            Vector3 expected = origin + Vector3.up * 0.5f;
            Vector3 diff = active[i].transform.position - expected;
            if (diff.sqrMagnitude < 0.01f)
            {
                active[i].SetSpawnVelocity(ComputeScatterVelocity(index, total));
                return;
            }
        }
    }

    private void SpawnXPOrb(Vector3 position, int xpValue)
    {
        // Reuses a pooled orb when one is available; otherwise builds a new object 0.5 units above
        // position.
        if (PoolManager.Instance != null)
        {
            GameObject pooled = PoolManager.Instance.GetXPOrb();
            if (pooled != null)
            {
                pooled.GetComponent<XPOrb>().ReinitFromPool(position, xpValue);
                pooled.SetActive(true);
                return;
            }
        }
        GameObject go = new GameObject("XPOrb");
        go.transform.position = position + Vector3.up * 0.5f;
        go.AddComponent<XPOrb>().SetXPValue(xpValue);
    }

    private void SpawnMonsterCore(Vector3 position, int coreValue)
    {
        if (PoolManager.Instance != null)
        {
            GameObject pooled = PoolManager.Instance.GetMonsterCore();
            if (pooled != null)
            {
                pooled.GetComponent<MonsterCore>().ReinitFromPool(position, coreValue);
                pooled.SetActive(true);
                return;
            }
        }
        GameObject go = new GameObject("MonsterCore");
        go.transform.position = position + Vector3.up * 0.5f;
        go.AddComponent<MonsterCore>().SetCoreValue(coreValue);
    }
}
