/*
 * Keeps Orby's level and XP in PlayerPrefs, loading them in Awake and saving them after each gain,
 * and drives its in-run body. SpawnOrby builds a collider-less sphere beside the owner. Each
 * Update then rescans for the nearest living enemy, moves Orby to a standoff point off that enemy
 * or circles the owner when there is none, fires on a level-scaled cooldown and advances the
 * homing shots. A shot that reaches its target deals damage, then stuns and pushes a survivor or
 * grants one XP on a kill. AddXP applies level-ups and shows the PetLevelUpUI banner.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Orby companion: whether it is equipped (InventoryManager's pet slot), its permanent level and
/// XP, and its body in a run, which hovers beside the player and shoots the nearest enemy.
/// </summary>
public class PetSystem : MonoBehaviour
{
    public static PetSystem Instance { get; private set; }

    public bool IsOrbyEquipped => InventoryManager.Instance != null && InventoryManager.Instance.GetPetSlot() == ShopItemType.Orby;
    public int OrbyLevel { get; private set; }
    public int OrbyXP { get; private set; }
    public int PreRunOrbyLevel { get; private set; }
    public int PreRunOrbyXP { get; private set; }
    public int RunXPGained { get; private set; }

    private const string LevelKey = "pet_orby_level";
    private const string XPKey = "pet_orby_xp";

    private class Shot
    {
        public GameObject body;
        public BaseEnemyAI target;
        public float travelled;
    }

    private GameObject orby;
    private Transform owner;
    private BaseEnemyAI target;
    private float scanTimer;
    private float fireTimer;
    private float hoverAngle;
    private readonly List<Shot> shots = new List<Shot>();

    private void Awake()
    {
        Instance = this;
        // The stored level is clamped to at least 1, and a missing key gives level 1 with 0 XP.
        OrbyLevel = Mathf.Max(1, PlayerPrefs.GetInt(LevelKey, 1));
        OrbyXP = PlayerPrefs.GetInt(XPKey, 0);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>Puts Orby's body beside the owner when the pet slot holds Orby.</summary>
    public void SpawnOrby(Transform owner)
    {
        // Any earlier body and its shots are cleared first, so repeated calls never leave two
        // Orbys. A null owner or an unequipped pet ends with Orby despawned.
        DespawnOrby();
        if (owner == null || !IsOrbyEquipped) return;
        this.owner = owner;

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        float height = cfg != null ? cfg.petOrbyHoverHeight : 2f;
        orby = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        orby.name = "Orby";
        Collider col = orby.GetComponent<Collider>();
        // The collider is destroyed so the sphere takes no part in physics contacts.
        if (col != null) Destroy(col);
        orby.transform.localScale = Vector3.one * 0.6f;
        orby.transform.position = owner.position + new Vector3(1.5f, height, 0f);
        MaterialHelper.SetBaseAndEmission(orby.GetComponent<Renderer>(), new Color(1f, 0.85f, 0.3f), new Color(1f, 0.7f, 0.2f));
        fireTimer = 0f;
        scanTimer = 0f;
    }

    public void DespawnOrby()
    {
        foreach (Shot shot in shots)
        {
            if (shot.body != null) Destroy(shot.body);
        }
        shots.Clear();
        if (orby != null) Destroy(orby);
        orby = null;
        owner = null;
        target = null;
    }

    public void CapturePreRunSnapshot()
    {
        PreRunOrbyLevel = OrbyLevel;
        PreRunOrbyXP = OrbyXP;
        // From here RunXPGained counts up from 0, because AddXP adds each gain to it.
        RunXPGained = 0;
    }

    private void Update()
    {
        if (orby == null) return;
        if (owner == null)
        {
            // If the owner has been destroyed, Orby and its shots are torn down.
            DespawnOrby();
            return;
        }
        float dt = Time.deltaTime;
        // A zero delta, such as while Time.timeScale is 0, freezes Orby, its shots and its timers.
        if (dt <= 0f) return;

        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return;

        scanTimer -= dt;
        // A rescan happens on the interval, or at once when the current target is missing or dead.
        if (scanTimer <= 0f || target == null || !target.IsAlive())
        {
            scanTimer = cfg.petOrbyTargetScanInterval;
            target = FindTarget(cfg.petOrbyProjectileMaxRange);
        }

        Vector3 pos = orby.transform.position;
        Vector3 up = Vector3.up * cfg.petOrbyHoverHeight;
        if (target != null)
        {
            // Engage: close in to the standoff distance from the target, then hold there and fire.
            Vector3 away = pos - target.transform.position;
            away.y = 0f;
            // When Orby sits almost straight above the target, the flat offset is near zero and
            // cannot be normalized, so a fixed forward direction is used instead.
            if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
            Vector3 goal = target.transform.position + away.normalized * cfg.petOrbyAttackStandoff + up;
            orby.transform.position = Vector3.MoveTowards(pos, goal, cfg.petOrbyEngageSpeed * dt);
        }
        else
        {
            // Idle: drift slowly around the owner, following lazily.
            hoverAngle += dt * 0.8f;
            Vector3 goal = owner.position + new Vector3(Mathf.Cos(hoverAngle), 0f, Mathf.Sin(hoverAngle)) * cfg.petOrbyHoverRadius + up;
            // This smoothing does not depend on frame rate: the fraction moved is 1 -
            // e^(-damp*dt). For example, a damp of 5 at dt 0.02 moves about 9.5% of the way this
            // frame.
            orby.transform.position = Vector3.Lerp(pos, goal, 1f - Mathf.Exp(-cfg.petOrbyHoverFollowDamp * dt));
        }

        fireTimer -= dt;
        // fireTimer keeps counting down even with no target, so the first shot at a newly found
        // target can go out at once.
        if (target != null && fireTimer <= 0f)
        {
            Fire(target);
            fireTimer = FireCooldown(cfg);
        }
        MoveShots(cfg, dt);
    }

    private BaseEnemyAI FindTarget(float range)
    {
        BaseEnemyAI best = null;
        // The search starts at range squared, so only enemies within range of the owner, not of
        // Orby, count. The closest one wins, and a tie goes to the later entry because the test is
        // <=.
        float bestSqr = range * range;
        var enemies = BaseEnemyAI.ActiveEnemies;
        for (int i = 0; i < enemies.Count; i++)
        {
            BaseEnemyAI enemy = enemies[i];
            if (enemy == null || !enemy.IsAlive()) continue;
            float sqrDistance = (enemy.transform.position - owner.position).sqrMagnitude;
            if (sqrDistance <= bestSqr)
            {
                bestSqr = sqrDistance;
                best = enemy;
            }
        }
        return best;
    }

    private float FireCooldown(GameBalanceConfig cfg)
    {
        // The cooldown shrinks linearly with level but never drops below the minimum. For example,
        // with base 1.0, 0.05 per level and a minimum of 0.4, level 5 gives 0.8 and level 20 gives
        // max(0.4, 0.05) = 0.4.
        return Mathf.Max(cfg.petOrbyMinFireCooldown, cfg.petOrbyBaseFireCooldown - cfg.petOrbyFireCooldownPerLevel * (OrbyLevel - 1));
    }

    private void Fire(BaseEnemyAI at)
    {
        GameObject body = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        body.name = "OrbyShot";
        Collider col = body.GetComponent<Collider>();
        if (col != null) Destroy(col);
        body.transform.localScale = Vector3.one * 0.3f;
        body.transform.position = orby.transform.position;
        body.AddComponent<CombatCleanupTag>();
        MaterialHelper.SetBaseAndEmission(body.GetComponent<Renderer>(), new Color(1f, 0.9f, 0.4f), new Color(1f, 0.8f, 0.3f));
        shots.Add(new Shot { body = body, target = at });
    }

    // Shots home on their target and hit it when they come within the proximity radius.
    private void MoveShots(GameBalanceConfig cfg, float dt)
    {
        // The list is walked backwards so that RemoveAt does not skip the following shot.
        for (int i = shots.Count - 1; i >= 0; i--)
        {
            Shot shot = shots[i];
            // A shot is dropped without dealing damage once its body is gone, its target is gone
            // or dead, or it has flown past the maximum range.
            if (shot.body == null || shot.target == null || !shot.target.IsAlive() || shot.travelled > cfg.petOrbyProjectileMaxRange)
            {
                RemoveShot(i);
                continue;
            }
            Vector3 aim = shot.target.transform.position + Vector3.up * cfg.petOrbyProjectileGroundYOffset;
            Vector3 from = shot.body.transform.position;
            float step = cfg.petOrbyProjectileSpeed * dt;
            shot.body.transform.position = Vector3.MoveTowards(from, aim, step);
            shot.travelled += step;

            Vector3 flat = aim - shot.body.transform.position;
            flat.y = 0f;
            // The hit test ignores height and compares only the ground-plane distance to the aim
            // point, which is raised by the Y offset.
            if (flat.magnitude <= cfg.petOrbyProjectileProximityHitRadius)
            {
                // The knockback direction is the shot's motion this frame, from its previous
                // position to the aim point.
                Hit(shot.target, aim - from, cfg);
                RemoveShot(i);
            }
        }
    }

    private void Hit(BaseEnemyAI enemy, Vector3 direction, GameBalanceConfig cfg)
    {
        float playerStr = PlayerStats.Instance != null ? PlayerStats.Instance.TotalSTR : 0;
        // Damage is base plus player STR times influence. For example, base 10 with STR 20 and an
        // influence of 0.5 gives 20. Without PlayerStats only the base applies.
        enemy.TakeDamage(cfg.petOrbyBaseDamage + playerStr * cfg.petPlayerSTRInfluence);
        if (enemy.IsAlive())
        {
            direction.y = 0f;
            enemy.Stun(cfg.petOrbyKnockbackStun);
            enemy.TryPush(direction.normalized * cfg.petOrbyKnockbackDistance);
        }
        else
        {
            // Only a kill by an Orby shot earns XP, one point each.
            AddXP(1);
        }
    }

    private void RemoveShot(int index)
    {
        if (shots[index].body != null) Destroy(shots[index].body);
        shots.RemoveAt(index);
    }

    /// <summary>XP to go from this level to the next: base * level^power.</summary>
    private static int XPToNext(int level, GameBalanceConfig cfg)
    {
        // For example, with a base of 10 and a power of 1.5, level 4 needs round(10*8) = 80 XP.
        // The result is at least 1, so each pass of the level-up loop always consumes XP.
        return Mathf.Max(1, Mathf.RoundToInt(cfg.petOrbyBaseXP * Mathf.Pow(level, cfg.petOrbyXPPower)));
    }

    /// <summary>Orby earns one XP per enemy it kills; levels carry over and are kept.</summary>
    private void AddXP(int amount)
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        // Nothing is gained at maximum level or without a config, and RunXPGained stays unchanged.
        if (cfg == null || amount <= 0 || OrbyLevel >= cfg.petOrbyMaxLevel) return;
        OrbyXP += amount;
        RunXPGained += amount;
        bool leveled = false;
        // One gain can cross several levels; the XP left after each threshold carries into the
        // next.
        while (OrbyLevel < cfg.petOrbyMaxLevel && OrbyXP >= XPToNext(OrbyLevel, cfg))
        {
            OrbyXP -= XPToNext(OrbyLevel, cfg);
            OrbyLevel++;
            leveled = true;
        }
        // Once maximum level is reached, any leftover XP is discarded.
        if (OrbyLevel >= cfg.petOrbyMaxLevel) OrbyXP = 0;
        // Level and XP are written and saved immediately on every gain.
        PlayerPrefs.SetInt(LevelKey, OrbyLevel);
        PlayerPrefs.SetInt(XPKey, OrbyXP);
        PlayerPrefs.Save();
        if (leveled && PetLevelUpUI.Instance != null) PetLevelUpUI.Instance.Show(OrbyLevel);
    }
}
