using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Health of the great tree the player defends. It lives in the scene; its death ends the run.
/// The player standing within the healing range is healed over time.
/// </summary>
public class TreeHealth : MonoBehaviour
{
    public static TreeHealth Instance { get; private set; }

    public event Action OnTreeDeath;

    [SerializeField] private float healingRange = 8f;
    [SerializeField] private float playerHealPerSecond = 5f;
    // Used when the tree has no capsule collider to read the trunk from.
    [SerializeField] private float trunkRadius = 1.5f;

    private float currentHealth;
    private float maxHealth;
    private float lastDamageTime = -999f;
    private bool isDead;
    private CapsuleCollider trunk;

    private void Awake()
    {
        Instance = this;
        trunk = GetComponent<CapsuleCollider>();
        ResetToStartingHealth();
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Update()
    {
        if (isDead) return;
        PlayerHealth player = PlayerHealth.Local;
        if (player != null && player.IsAlive() && IsPlayerInHealingRange())
            player.Heal(playerHealPerSecond * Time.deltaTime);
    }

    /// <summary>Checkpoint runs: the tree comes back at its full (capped) health.</summary>
    public void ResetHealth()
    {
        maxHealth = GetMaxHP();
        currentHealth = maxHealth;
        isDead = false;
        lastDamageTime = -999f;
    }

    /// <summary>Fresh runs: the tree starts at the configured starting health and can be healed up to the cap.</summary>
    public void ResetToStartingHealth()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        maxHealth = GetMaxHP();
        currentHealth = Mathf.Min(maxHealth, cfg != null ? cfg.treeStartingHP : 76f);
        isDead = false;
        lastDamageTime = -999f;
    }

    /// <summary>Two short visual pulses, played when the safe gap before a wave ends.</summary>
    public IEnumerator PulseTwice()
    {
        Vector3 baseScale = transform.localScale;
        const float pulseDuration = 0.3f;
        for (int pulse = 0; pulse < 2; pulse++)
        {
            float elapsed = 0f;
            while (elapsed < pulseDuration)
            {
                elapsed += Time.deltaTime;
                // Swells by up to 8% and back, following half a sine wave.
                float k = Mathf.Sin(Mathf.Clamp01(elapsed / pulseDuration) * Mathf.PI);
                transform.localScale = baseScale * (1f + 0.08f * k);
                yield return null;
            }
            transform.localScale = baseScale;
        }
    }

    public bool IsAlive() => !isDead;

    public void TakeDamage(float amount)
    {
        if (isDead || amount <= 0f) return;
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg != null && cfg.treeGodMode) return;
        // Hits inside the cooldown after the last one are ignored, so one enemy frame cannot stack hits.
        float cooldown = cfg != null ? cfg.treeDamageCooldown : 0.25f;
        if (Time.time < lastDamageTime + cooldown) return;
        lastDamageTime = Time.time;

        currentHealth = Mathf.Max(0f, currentHealth - amount);
        DamageNumbers.SpawnTreeDamage(transform.position + Vector3.up * 4f, amount, GetInstanceID());

        if (currentHealth <= 0f)
        {
            isDead = true;
            OnTreeDeath?.Invoke();
        }
    }

    public void Heal(float amount)
    {
        if (!CanAcceptHealing() || amount <= 0f) return;
        float healed = Mathf.Min(amount, maxHealth - currentHealth);
        currentHealth += healed;
        DamageNumbers.SpawnTreeHeal(transform.position + Vector3.up * 4f, healed, GetInstanceID());
    }

    public bool CanAcceptHealing() => !isDead && currentHealth < maxHealth;

    public float GetCurrentHealth() => currentHealth;

    /// <summary>Planar (XZ) distance from a point to the trunk surface; negative inside the trunk.</summary>
    public float DistanceToBark(Vector3 position)
    {
        Vector3 d = position - transform.position;
        d.y = 0f;
        return d.magnitude - GetTrunkRadius();
    }

    public bool IsPlayerInHealingRange()
    {
        PlayerHealth player = PlayerHealth.Local;
        if (player == null) return false;
        Vector3 d = player.transform.position - transform.position;
        d.y = 0f;
        return d.magnitude <= GetHealingRange();
    }

    public float GetHealingRange() => healingRange;

    private float GetTrunkRadius()
    {
        if (trunk == null) return trunkRadius;
        Vector3 s = transform.lossyScale;
        return trunk.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
    }

    private float GetMaxHP()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        return cfg != null ? cfg.treeMaxHP : 500f;
    }
}
