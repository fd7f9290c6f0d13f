using UnityEngine;

/// <summary>Pooled arrow fired by BowArrowAttack: flies, sticks, burns and explodes.</summary>
public class ArrowProjectile : MonoBehaviour
{
    public int attackLevel;

    public void OnPoolSpawn() { }

    public void Initialize(float damage, float range, float speed, float tickInterval, float stickDuration,
        float explosionRadius, float cooldown, float knockbackDist, float knockbackStun) { }
}
