using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Object pools for enemies, pickups, projectiles and effects, sized once at boot by GameManager and
/// WaveManager. A pooled object is free while it is inactive: a getter hands out the first free one
/// (still inactive, the caller places and activates it) and returns null when its pool has nothing to
/// give, and callers then build a fresh object. Pools never grow past the size they were given.
/// </summary>
public class PoolManager : MonoBehaviour
{
    public static PoolManager Instance { get; private set; }

    private readonly Dictionary<EnemySlotKind, List<GameObject>> enemyPools = new Dictionary<EnemySlotKind, List<GameObject>>();
    private readonly List<GameObject> xpOrbPool = new List<GameObject>();
    private readonly List<GameObject> corePool = new List<GameObject>();
    private readonly List<GameObject> potionPool = new List<GameObject>();
    private readonly List<GameObject> deathShardPool = new List<GameObject>();
    private readonly List<GameObject> biteVFXPool = new List<GameObject>();
    private readonly List<GameObject> arrowPool = new List<GameObject>();
    private readonly List<GameObject> rockPool = new List<GameObject>();
    private readonly List<GameObject> boomerangPool = new List<GameObject>();
    private readonly List<GameObject> orbyProjectilePool = new List<GameObject>();

    /// <summary>True while any pooled pickup (XP orb, core, potion) is out in the world.</summary>
    public bool AnyLootActive => AnyActive(xpOrbPool) || AnyActive(corePool) || AnyActive(potionPool);

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void InitEnemyPool(EnemySlotKind kind, GameObject prefab, int size)
    {
        if (prefab == null) return;
        if (!enemyPools.TryGetValue(kind, out List<GameObject> pool))
        {
            pool = new List<GameObject>(size);
            enemyPools[kind] = pool;
        }
        Fill(pool, size, () =>
        {
            GameObject enemy = Instantiate(prefab);
            enemy.SetActive(false);
            return enemy;
        });
    }

    public void InitPickupPools(int xpOrbCount, int coreCount, int potionCount)
    {
        Fill(xpOrbPool, xpOrbCount, () => MakeInactive("XPOrb", typeof(XPOrb)));
        Fill(corePool, coreCount, () => MakeInactive("MonsterCore", typeof(MonsterCore)));
        Fill(potionPool, potionCount, () =>
        {
            GameObject potion = MakeInactive("PotionPickup", typeof(PotionPickup));
            potion.GetComponent<PotionPickup>().BuildVisualAndLayer();
            return potion;
        });
    }

    public void InitDeathShardPool(int size)
    {
        Fill(deathShardPool, size, () => MakeVisual("DeathShard", PrimitiveType.Cube, Vector3.one * 0.15f));
    }

    public void InitBiteVFXPool(int size)
    {
        Fill(biteVFXPool, size, () => MakeVisual("BiteVFX", PrimitiveType.Sphere, Vector3.one * 0.4f));
    }

    public void InitArrowPool(int size)
    {
        Fill(arrowPool, size, () =>
        {
            GameObject arrow = MakeInactive("ArrowProjectile", typeof(ArrowProjectile));
            GameObject shaft = MakeVisual("Shaft", PrimitiveType.Cylinder, new Vector3(0.04f, 0.35f, 0.04f));
            shaft.transform.SetParent(arrow.transform, false);
            // The cylinder's long axis is turned onto Z so the shaft points where the arrow faces.
            shaft.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            shaft.SetActive(true);
            SphereCollider col = arrow.AddComponent<SphereCollider>();
            col.isTrigger = true;
            col.radius = 0.15f;
            return arrow;
        });
    }

    public void InitRockPool(int size)
    {
        Fill(rockPool, size, RockShotAttack.BuildRockPrototype);
    }

    public void InitBoomerangPool(int size)
    {
        Fill(boomerangPool, size, () => MakeVisual("BoomerangProjectile", PrimitiveType.Cube, new Vector3(0.6f, 0.08f, 0.2f)));
    }

    public void InitOrbyProjectilePool(int size)
    {
        Fill(orbyProjectilePool, size, () => MakeVisual("OrbyProjectile", PrimitiveType.Sphere, Vector3.one * 0.25f));
    }

    public GameObject GetEnemy(EnemySlotKind kind)
    {
        return enemyPools.TryGetValue(kind, out List<GameObject> pool) ? Take(pool) : null;
    }

    public GameObject GetXPOrb() => Take(xpOrbPool);

    public GameObject GetMonsterCore() => Take(corePool);

    public GameObject GetPotion() => Take(potionPool);

    public void ReturnXPOrb(GameObject orb)
    {
        Return(xpOrbPool, orb);
    }

    public void ReturnMonsterCore(GameObject core)
    {
        Return(corePool, core);
    }

    public void ReturnPotion(GameObject potion)
    {
        Return(potionPool, potion);
    }

    public GameObject GetArrow() => Take(arrowPool);

    public GameObject GetRock() => Take(rockPool);

    public void ReturnRock(GameObject rock)
    {
        Return(rockPool, rock);
    }

    public void ReturnAllPickups()
    {
        ReturnAll(xpOrbPool);
        ReturnAll(corePool);
        ReturnAll(potionPool);
    }

    public void ReturnAllHitEffects()
    {
        ReturnAll(biteVFXPool);
    }

    public void ReturnAllDeathShards()
    {
        ReturnAll(deathShardPool);
    }

    public void ReturnAllProjectiles()
    {
        ReturnAll(arrowPool);
        ReturnAll(rockPool);
        ReturnAll(boomerangPool);
        ReturnAll(orbyProjectilePool);
    }

    /// <summary>Tops the pool up to its size with inactive objects; entries destroyed elsewhere are dropped first.</summary>
    private static void Fill(List<GameObject> pool, int size, Func<GameObject> create)
    {
        pool.RemoveAll(go => go == null);
        while (pool.Count < size) pool.Add(create());
    }

    private static GameObject Take(List<GameObject> pool)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            GameObject go = pool[i];
            if (go != null && !go.activeSelf) return go;
        }
        return null;
    }

    /// <summary>Deactivates a pooled object after its IPoolable hooks; an object the pool does not own is destroyed.</summary>
    private static void Return(List<GameObject> pool, GameObject go)
    {
        if (go == null) return;
        if (!pool.Contains(go))
        {
            Destroy(go);
            return;
        }
        if (!go.activeSelf) return;
        foreach (IPoolable poolable in go.GetComponents<IPoolable>()) poolable.OnPoolReturn();
        go.SetActive(false);
    }

    private static void ReturnAll(List<GameObject> pool)
    {
        for (int i = 0; i < pool.Count; i++) Return(pool, pool[i]);
    }

    private static bool AnyActive(List<GameObject> pool)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] != null && pool[i].activeSelf) return true;
        }
        return false;
    }

    /// <summary>An inactive object with the component added, so its Awake waits for the first spawn.</summary>
    private static GameObject MakeInactive(string name, Type component)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent(component);
        return go;
    }

    /// <summary>An inactive visual-only primitive: the collider is removed.</summary>
    private static GameObject MakeVisual(string name, PrimitiveType type, Vector3 scale)
    {
        GameObject go = UIHelper.CreatePrimitive(type);
        go.SetActive(false);
        go.name = name;
        go.transform.localScale = scale;
        Collider col = go.GetComponent<Collider>();
        if (col != null) Destroy(col);
        return go;
    }
}
