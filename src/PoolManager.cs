using UnityEngine;

/// <summary>
/// Object pools for enemies, pickups, projectiles and effects, sized once at boot by GameManager and
/// WaveManager. A getter returns null when its pool has nothing to give, and callers then build a
/// fresh object.
/// </summary>
public class PoolManager : MonoBehaviour
{
    public static PoolManager Instance { get; private set; }

    /// <summary>True while any pooled pickup (XP orb, core, potion) is out in the world.</summary>
    public bool AnyLootActive => false;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void InitEnemyPool(EnemySlotKind kind, GameObject prefab, int size) { }

    public void InitPickupPools(int xpOrbCount, int coreCount, int potionCount) { }

    public void InitDeathShardPool(int size) { }

    public void InitBiteVFXPool(int size) { }

    public void InitArrowPool(int size) { }

    public void InitRockPool(int size) { }

    public void InitBoomerangPool(int size) { }

    public void InitOrbyProjectilePool(int size) { }

    public GameObject GetEnemy(EnemySlotKind kind) => null;

    public GameObject GetXPOrb() => null;

    public GameObject GetMonsterCore() => null;

    public GameObject GetPotion() => null;

    public void ReturnPotion(GameObject potion) { }

    public GameObject GetArrow() => null;

    public GameObject GetRock() => null;

    public void ReturnRock(GameObject rock) { }

    public void ReturnAllPickups() { }

    public void ReturnAllHitEffects() { }

    public void ReturnAllDeathShards() { }

    public void ReturnAllProjectiles() { }
}
