using UnityEngine;
using System.Collections;
using System;

public class PlayerHealth : MonoBehaviour
{
    public enum HealthState
    {
        Healthy,
        Damaged,
        Critical,
        Dead
    }

    private static PlayerHealth _cachedLocal;
    public static PlayerHealth Local
    {
        get
        {
            // Searches the scene only while the cache is empty or its object is destroyed, and
            // caches the first PlayerHealth found.
            if (_cachedLocal == null) _cachedLocal = FindFirstObjectByType<PlayerHealth>();
            return _cachedLocal;
        }
    }

    private float maxHealth = 100f;
    private float currentHealth;
    private float damageInvulnerabilityTime = 0.5f;
    
    [Header("Visual Feedback")]
    [SerializeField] private Renderer playerRenderer;
    [SerializeField] private ParticleSystem damageParticles;
    
    public HealthState CurrentState { get; private set; }
    private float lastDamageTime;
    private bool isInvulnerable;
    
    // Events
    /// <summary>
    /// Event fired when health changes. Parameters: (currentHealth, maxHealth)
    /// </summary>
    public Action<float, float> OnHealthChanged;
    
    /// <summary>
    /// Event fired when damage is taken. Parameter: damage amount (always positive).
    /// Only fires if damage was actually applied (not invulnerable, not dead, damage > 0).
    /// </summary>
    public Action<float> OnDamageTaken;
    
    /// <summary>
    /// Event fired when healing is applied. Parameter: healing amount (always positive, may be clamped to max health).
    /// Only fires if healing was actually applied (not dead, healing > 0).
    /// </summary>
    public Action<float> OnHealed;
    
    /// <summary>
    /// Event fired when the player dies. Always fires exactly once when health reaches 0 or below.
    /// No parameters.
    /// </summary>
    public Action OnPlayerDeath;
    
    // Floating heal number accumulator
    private float healNumberCooldown;
    private float healNumberAccumulator;
    private const float HEAL_NUMBER_INTERVAL = 1f;
    private float regenXPAccumulator;
    
    void Awake()
    {
        currentHealth = maxHealth;
        CurrentState = HealthState.Healthy;
        
        if (playerRenderer == null)
        {
            playerRenderer = GetComponentInChildren<Renderer>();
        }
    }
    
    void Start()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg != null)
        {
            damageInvulnerabilityTime = cfg.playerIFrameDuration;
        }

        // Use PlayerStats for max health (base 100 + permanent upgrades)
        if (PlayerStats.Instance != null)
        {
            maxHealth = PlayerStats.Instance.GetMaxHealth();
            currentHealth = maxHealth;
        }
        
        CreateDamageParticles();
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }
    
    void Update()
    {
        // Update max health if it changed (e.g., from upgrade)
        if (PlayerStats.Instance != null)
        {
            float newMaxHealth = PlayerStats.Instance.GetMaxHealth();
            if (Mathf.Abs(newMaxHealth - maxHealth) > 0.01f)
            {
                // Keeps the same health fraction when max health changes: 50 of 100 becomes 75 of
                // 150. If max health was zero, the player refills to full.
                float ratio = maxHealth > 0 ? currentHealth / maxHealth : 1f;
                maxHealth = newMaxHealth;
                currentHealth = maxHealth * ratio;
                OnHealthChanged?.Invoke(currentHealth, maxHealth);
            }
        }
        
        UpdateHealthState();
        
        // Invulnerability ends a fixed time after the last applied hit. Because it is checked
        // here, it ends on the first frame at or past that time.
        if (isInvulnerable && Time.time >= lastDamageTime + damageInvulnerabilityTime)
            isInvulnerable = false;
        
        // Passive VIT regen
        if (CurrentState != HealthState.Dead && PlayerStats.Instance != null)
        {
            float regen = PlayerStats.Instance.GetRegenPerSec();
            if (regen > 0f && currentHealth < maxHealth)
            {
                float heal = regen * Time.deltaTime;
                currentHealth = Mathf.Min(currentHealth + heal, maxHealth);
                OnHealthChanged?.Invoke(currentHealth, maxHealth);
                GameBalanceConfig cfg = GameBalanceConfig.Instance;
                // Experience builds per second of actual regeneration and is only handed to VIT
                // once it reaches a whole point, so tiny per-frame amounts are not lost. When no
                // config exists, 0.8 per second is used, so the first payout comes after about
                // 1.25 seconds of regenerating.
                regenXPAccumulator += (cfg != null ? cfg.vitXPPerRegenTick : 0.8f) * Time.deltaTime;
                if (regenXPAccumulator >= 1f) { PlayerStats.Instance.AddStatXP((int)StatType.VIT, regenXPAccumulator); regenXPAccumulator = 0f; }
            }
        }
    }
    
    void CreateDamageParticles()
    {
        if (damageParticles == null)
        {
            GameObject particleObj = new GameObject("DamageParticles");
            particleObj.transform.SetParent(transform);
            particleObj.transform.localPosition = Vector3.up * 1f;
            
            damageParticles = particleObj.AddComponent<ParticleSystem>();
            var main = damageParticles.main;
            main.startLifetime = 0.5f;
            main.startSpeed = 3f;
            main.startSize = 0.2f;
            main.startColor = new Color(1, 0, 0); // Red
            main.maxParticles = 15;
            var emission = damageParticles.emission;
            emission.enabled = false;
            var shape = damageParticles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.5f;
        }
    }
    
    public void TakeDamage(float damageAmount, Transform attacker)
    {
        // A zero or negative hit, a dead player, or active invulnerability skips the shield check
        // entirely, so a blocked-but-ignored hit never reaches TryBlock.
        if (isInvulnerable || CurrentState == HealthState.Dead || damageAmount <= 0f) return;
        
        if (attacker != null && AttackSlotManager.Instance != null)
        {
            // Only a SwordShieldAttack in slot 0 can block. blockPercent 0.4 turns a 20 damage hit
            // into 12, and a value of 1 makes it 0, which the overload below then discards.
            var attack = AttackSlotManager.Instance.GetAttackInSlot(0) as SwordShieldAttack;
            if (attack != null)
            {
                float blockPercent = attack.TryBlock(attacker);
                if (blockPercent > 0f) damageAmount *= (1f - blockPercent);
            }
        }
        TakeDamage(damageAmount);
    }
    
    public void TakeDamage(float damageAmount)
    {
        // Checked again because this overload can be called directly, skipping the attacker path.
        if (isInvulnerable || CurrentState == HealthState.Dead || damageAmount <= 0) return;
        
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // God mode rejects the hit before health, invulnerability or any event changes, so no
        // effects or experience follow.
        if (cfg != null && cfg.godMode) return;
        
        currentHealth = Mathf.Max(0f, currentHealth - damageAmount);
        lastDamageTime = Time.time;
        // Set on every applied hit, so rapid hits within the window after the first are ignored,
        // not stacked.
        isInvulnerable = true;
        
        // Visual feedback — fires for every hit including the killing blow
        TriggerDamageEffects(damageAmount);
        DamageNumbers.SpawnPlayerDamage(transform.position, damageAmount);
        OnDamageTaken?.Invoke(damageAmount);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        RunLedger.Instance?.NoteDamageTaken(damageAmount);
        if (PlayerStats.Instance != null)
        {
            // Damage taken feeds DEF and VIT with fixed amounts per hit, whatever the damage
            // size; the fallbacks apply when no config exists.
            PlayerStats.Instance.AddStatXP((int)StatType.DEF, cfg != null ? cfg.defXPPerDamageTaken : 4.2f);
            PlayerStats.Instance.AddStatXP((int)StatType.VIT, cfg != null ? cfg.vitXPPerDamageTaken : 3f);   // VIT grows over the whole fight, not just at the end
        }
        
        // Die runs after all hit events, so listeners see the killing blow before the death event.
        // Later hits return early on the Dead state, so this runs once.
        if (currentHealth <= 0)
            Die();
    }
    
    public void Heal(float healAmount)
    {
        if (CurrentState == HealthState.Dead || healAmount <= 0) return;
        
        // Capped to the missing health first, then boosted by 2% per VIT point and capped again,
        // so healing never pushes past max. With 10 VIT, a 10 heal on 5 missing gives 5, then 6,
        // then 5.
        float actual = Mathf.Min(healAmount, maxHealth - currentHealth);
        if (PlayerStats.Instance != null)
        {
            float healBonus = 1f + PlayerStats.Instance.TotalVIT * 0.02f;
            actual *= healBonus;
            actual = Mathf.Min(actual, maxHealth - currentHealth);
        }

        if (actual > 0f)
        {
            currentHealth += actual;
            healNumberAccumulator += actual;
            
            // The cooldown only ticks down while heals are arriving, so with continuous heals,
            // numbers appear about once a second and show the summed amount. Heals that fall
            // between shows are kept in the accumulator for the next one.
            healNumberCooldown -= Time.deltaTime;
            if (healNumberCooldown <= 0f && healNumberAccumulator > 0.05f)
            {
                DamageNumbers.SpawnHeal(transform.position + Vector3.up * 2.5f, healNumberAccumulator);
                healNumberAccumulator = 0f;
                healNumberCooldown = HEAL_NUMBER_INTERVAL;
                
                // Give small VIT XP per heal tick
                if (PlayerStats.Instance != null)
                {
                    GameBalanceConfig bal = GameBalanceConfig.Instance;
                    PlayerStats.Instance.AddStatXP((int)StatType.VIT, bal != null ? bal.vitXPPerHealTick : 4.5f);
                }
            }
            
            OnHealed?.Invoke(actual);
            OnHealthChanged?.Invoke(currentHealth, maxHealth);
        }
    }
    
    void Die()
    {
        CurrentState = HealthState.Dead;
        TriggerDeathEffects();
        if (QuestSystem.Instance != null) QuestSystem.Instance.OnPlayerDeath();
        
        OnPlayerDeath?.Invoke();
    }
    
    void TriggerDamageEffects(float damage)
    {
        if (damageParticles != null)
        {
            // About one particle per 5 damage, capped at 20. Hits under 2.5 round to zero
            // particles.
            int particleCount = Mathf.RoundToInt(damage / 5f);
            damageParticles.Emit(Mathf.Min(particleCount, 20));
        }
        StartCoroutine(DamageFlashEffect());
    }
    
    void TriggerDeathEffects()
    {
        if (damageParticles != null)
        {
            damageParticles.Emit(30);
        }
        
        if (playerRenderer != null)
        {
            MaterialHelper.SetBaseColor(playerRenderer, new Color(0.5f, 0.5f, 0.5f));
        }
    }
    
    void UpdateHealthState()
    {
        // Thresholds are inclusive: exactly 25% counts as Critical and exactly 60% as Damaged.
        // Because Update recalculates this every frame, a healed player returns to a living state.
        if (currentHealth <= 0)
            CurrentState = HealthState.Dead;
        else if (currentHealth <= maxHealth * 0.25f)
            CurrentState = HealthState.Critical;
        else if (currentHealth <= maxHealth * 0.6f)
            CurrentState = HealthState.Damaged;
        else
            CurrentState = HealthState.Healthy;
    }
    
    IEnumerator DamageFlashEffect()
    {
        if (playerRenderer == null) yield break;
        MaterialHelper.SetBaseColor(playerRenderer, new Color(1, 0, 0));
        yield return WaitCache.Tenth;
        // A killing blow's flash leaves the grey that Die set.
        if (CurrentState != HealthState.Dead) MaterialHelper.SetBaseColor(playerRenderer, Color.white);
    }
    
    // Public getters
    public float GetHealthPercentage() => maxHealth > 0 ? currentHealth / maxHealth : 0f;
    public float GetCurrentHealth() => currentHealth;
    public float GetMaxHealth() => maxHealth;
    public bool IsAlive() => CurrentState != HealthState.Dead;
    public bool IsInvulnerable() => isInvulnerable;
    
    /// <summary>
    /// Clears death and invulnerability so TakeDamage and Heal accept input again. The renderer is
    /// reset to white because death leaves it grey.
    /// </summary>
    public void ResetHealth()
    {
        // Use PlayerStats max health for consistency with Awake/Start initialization
        if (PlayerStats.Instance != null)
        {
            maxHealth = PlayerStats.Instance.GetMaxHealth();
        }
        // Otherwise maxHealth stays at 100f (default or last value)
        currentHealth = maxHealth;
        CurrentState = HealthState.Healthy;
        isInvulnerable = false;
        
        if (playerRenderer != null) MaterialHelper.SetBaseColor(playerRenderer, Color.white);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }
}
