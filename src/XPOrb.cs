using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// XP drop on the ground. DropCombiner merges nearby orbs into bigger ones; the player collects them.
/// </summary>
public class XPOrb : MonoBehaviour, IPoolable
{
    /// <summary>Orbs currently on the ground.</summary>
    public static readonly List<XPOrb> ActiveOrbs = new List<XPOrb>();

    private const float GroundY = 0.3f;
    private const float Gravity = 9.81f;

    /// <summary>Shared by every orb; searched again once the player it points at is gone.</summary>
    private static Transform cachedPlayer;

    private int xpValue;
    private float spawnTime;
    private int mergeCount;
    private bool reservedForCombiner;
    private bool inCombinerSuction;

    private bool launched;
    private bool hasLanded;
    private bool isCollected;
    private bool isMagneting;
    private Vector3 spawnVelocity;
    private Vector3 basePosition;
    private float landTime;

    private float vibrateUntil;
    private Vector3 vibrateAnchor;
    private float pulseStart = -1f;

    private Transform visual;
    private MeshFilter visualFilter;
    private MeshRenderer visualRenderer;
    private MaterialPropertyBlock mpb;
    private int shownTier;
    private int stage = 1;
    private float tierScale = 0.11f;

    /// <summary>True once the orb has merged often enough to stay put and only absorb loose drops.</summary>
    public bool IsStationary
    {
        get
        {
            var cfg = GameBalanceConfig.Instance;
            int merges = cfg != null ? cfg.combineMergesBeforeStationary : 2;
            return mergeCount >= merges;
        }
    }

    private void Awake()
    {
        BuildVisual();
        // An orb built without the pool starts where it was placed.
        if (!launched) Launch(transform.position);
    }

    private void OnEnable()
    {
        ActiveOrbs.Add(this);
        RefreshVisual();
    }

    private void OnDisable()
    {
        ActiveOrbs.Remove(this);
    }

    public void ReinitFromPool(Vector3 position, int value)
    {
        OnPoolSpawn();
        xpValue = value;
        // Spawns half a unit above the drop point so the bounce starts clear of the ground.
        Launch(position + Vector3.up * 0.5f);
    }

    public void OnPoolSpawn()
    {
        mergeCount = 0;
        reservedForCombiner = false;
        inCombinerSuction = false;
        isCollected = false;
        isMagneting = false;
        vibrateUntil = 0f;
        pulseStart = -1f;
    }

    public void OnPoolReturn()
    {
        // A returned orb counts as collected and holds nothing, so neither Update nor a merge that
        // claimed it earlier can count it again.
        isCollected = true;
        xpValue = 0;
    }

    private void Launch(Vector3 start)
    {
        transform.position = start;
        spawnTime = Time.time;
        hasLanded = false;
        launched = true;
        var cfg = GameBalanceConfig.Instance;
        float bounce = cfg != null ? cfg.xpOrbSpawnBounceForce : 3.5f;
        spawnVelocity = new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(2f, bounce), Random.Range(-1.5f, 1.5f));
    }

    public void SetSpawnVelocity(Vector3 velocity)
    {
        spawnVelocity = velocity;
        hasLanded = false;
    }

    public int GetXPValue() => xpValue;

    public void SetXPValue(int value)
    {
        xpValue = value;
        RefreshVisual();
    }

    public float GetSpawnTime() => spawnTime;

    public void SetSpawnTime(float time)
    {
        spawnTime = time;
    }

    /// <summary>Whether DropCombiner may merge this orb now.</summary>
    public bool IsCombinable()
    {
        return isActiveAndEnabled && hasLanded && !isCollected && !isMagneting
            && !reservedForCombiner && !inCombinerSuction;
    }

    public void SetReservedForCombiner(bool reserved)
    {
        reservedForCombiner = reserved;
    }

    public void SetInCombinerSuction(bool inSuction)
    {
        inCombinerSuction = inSuction;
    }

    public void StartVibrating(float duration)
    {
        vibrateAnchor = transform.position;
        vibrateUntil = Time.time + duration;
    }

    public void IncrementMergeCount()
    {
        mergeCount++;
    }

    public void PulseOnGrow()
    {
        pulseStart = Time.time;
        RefreshVisual();
    }

    /// <summary>Removes an orb that was absorbed into another.</summary>
    public void DespawnFromCombiner()
    {
        isCollected = true;
        Despawn();
    }

    private void Update()
    {
        // The combiner moves the orb itself while pulling it in.
        if (isCollected || inCombinerSuction) return;

        var cfg = GameBalanceConfig.Instance;
        float dt = Time.deltaTime;

        if (!hasLanded)
        {
            spawnVelocity.y -= Gravity * dt;
            transform.position += spawnVelocity * dt;
            if (transform.position.y <= GroundY)
            {
                Vector3 pos = transform.position;
                pos.y = GroundY;
                transform.position = pos;
                basePosition = pos;
                landTime = Time.time;
                hasLanded = true;
            }
        }
        else if (Time.time < vibrateUntil)
        {
            float amp = cfg != null ? cfg.dropVibrationJitterAmplitude : 0.11f;
            transform.position = vibrateAnchor + new Vector3(Random.Range(-amp, amp), 0f, Random.Range(-amp, amp));
        }
        else if (!reservedForCombiner && UpdateMagnet(cfg))
        {
            return;
        }
        else
        {
            float bobSpeed = cfg != null ? cfg.xpOrbBobSpeed : 3f;
            float bobHeight = cfg != null ? cfg.xpOrbBobHeight : 0.2f;
            float t = (Time.time - landTime) * bobSpeed * DropMeshHelper.GetStageMotion(stage);
            transform.position = basePosition + Vector3.up * (Mathf.Sin(t) * bobHeight);
        }

        AnimateVisual(cfg, dt);
    }

    /// <summary>Pulls the orb toward a player in range and collects it on contact; false when the player is out of range.</summary>
    private bool UpdateMagnet(GameBalanceConfig cfg)
    {
        Transform player = FindPlayer();
        if (player == null) return false;

        float range = cfg != null ? cfg.xpOrbMagnetRange : 4f;
        float speed = cfg != null ? cfg.xpOrbMagnetSpeed : 14f;
        float collectRange = cfg != null ? cfg.xpOrbCollectRange : 0.6f;

        Vector3 target = player.position;
        if (Vector3.Distance(transform.position, target) > range)
        {
            if (isMagneting)
            {
                // The player got away: the orb drops back to the ground where it is.
                isMagneting = false;
                spawnVelocity = Vector3.zero;
                hasLanded = false;
            }
            return false;
        }

        isMagneting = true;
        float dist = MagnetMover.Step(transform, target, range, speed);
        if (dist <= collectRange) Collect();
        return true;
    }

    private void Collect()
    {
        if (isCollected) return;
        isCollected = true;
        if (ExperienceSystem.Instance != null)
            ExperienceSystem.Instance.AddXPDirect(xpValue);
        Despawn();
    }

    /// <summary>Pooled orbs go back to the pool; orbs built without it are destroyed.</summary>
    private void Despawn()
    {
        if (PoolManager.Instance != null)
            PoolManager.Instance.ReturnXPOrb(gameObject);
        else
            Destroy(gameObject);
    }

    private static Transform FindPlayer()
    {
        if (cachedPlayer == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null) cachedPlayer = player.transform;
        }
        return cachedPlayer;
    }

    private void BuildVisual()
    {
        GameObject go = new GameObject("Visual");
        go.transform.SetParent(transform, false);
        visual = go.transform;
        visualFilter = go.AddComponent<MeshFilter>();
        visualRenderer = go.AddComponent<MeshRenderer>();
        visualRenderer.sharedMaterial = DropMeshHelper.GetSharedDropShineMaterial();
        mpb = new MaterialPropertyBlock();
    }

    /// <summary>Picks the mesh, colour, size and brightness for the orb's value: three tiers of three stages.</summary>
    private void RefreshVisual()
    {
        if (visual == null) return;
        var cfg = GameBalanceConfig.Instance;
        int[] stageMax = cfg != null
            ? new[] { cfg.xpOrbT1S1Max, cfg.xpOrbT1S2Max, cfg.xpOrbT1S3Max, cfg.xpOrbT2S1Max, cfg.xpOrbT2S2Max,
                      cfg.xpOrbT2S3Max, cfg.xpOrbT3S1Max, cfg.xpOrbT3S2Max }
            : new[] { 100, 200, 300, 600, 1000, 1500, 2500, 4000 };
        int step = 0;
        while (step < stageMax.Length && xpValue > stageMax[step]) step++;
        int tier = step / 3 + 1;
        stage = step % 3 + 1;

        Color color;
        if (tier == 1)
        {
            tierScale = cfg != null ? cfg.xpOrbTier1Scale : 0.11f;
            color = new Color(0.15f, 0.3f, 0.9f);
        }
        else if (tier == 2)
        {
            tierScale = cfg != null ? cfg.xpOrbTier2Scale : 0.18f;
            color = new Color(0.3f, 0.6f, 1f);
        }
        else
        {
            tierScale = cfg != null ? cfg.xpOrbTier3Scale : 0.28f;
            color = new Color(0.3f, 1f, 1f);
        }

        if (tier != shownTier)
        {
            shownTier = tier;
            visualFilter.sharedMesh = tier == 1 ? DropMeshHelper.GetBuiltinSphere()
                : tier == 2 ? DropMeshHelper.GetIcosahedron()
                : DropMeshHelper.GetStellatedIcosahedron();
        }

        mpb.SetColor("_BaseColor", color);
        mpb.SetColor("_EmissionColor", color * DropMeshHelper.GetStageEmission(stage));
        visualRenderer.SetPropertyBlock(mpb);
        visual.localScale = Vector3.one * tierScale * 2f;
    }

    private void AnimateVisual(GameBalanceConfig cfg, float dt)
    {
        if (visual == null) return;
        float spin = cfg != null ? cfg.xpOrbSpinSpeed : 200f;
        visual.Rotate(Vector3.up, spin * DropMeshHelper.GetStageMotion(stage) * dt, Space.World);

        if (pulseStart < 0f) return;
        float duration = cfg != null ? cfg.dropGrowPulseDuration : 0.25f;
        float amount = cfg != null ? cfg.dropGrowPulseScaleAmount : 0.3f;
        float p = duration > 0f ? (Time.time - pulseStart) / duration : 1f;
        if (p >= 1f)
        {
            pulseStart = -1f;
            p = 1f;
        }
        visual.localScale = Vector3.one * tierScale * 2f * (1f + amount * Mathf.Sin(p * Mathf.PI));
    }
}
