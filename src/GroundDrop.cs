using UnityEngine;

/// <summary>
/// Pooled drop on the ground (XP orb, monster core): it bounces out and lands, bobs and spins,
/// is merged by DropCombiner, and is pulled in and collected by the player in range. The kinds
/// differ in the list they are kept in, their config numbers and look, and what a pickup credits.
/// </summary>
public abstract class GroundDrop : MonoBehaviour, IPoolable
{
    private const float GroundY = 0.3f;
    private const float Gravity = 9.81f;

    /// <summary>Shared by every drop; searched again once the player it points at is gone.</summary>
    private static Transform cachedPlayer;

    private int dropValue;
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
    private float tierScale;

    /// <summary>The config numbers of one kind of drop.</summary>
    protected struct DropTuning
    {
        public float spawnBounceForce;
        public float bobSpeed;
        public float bobHeight;
        public float magnetRange;
        public float magnetSpeed;
        public float collectRange;
        public float spinSpeed;
    }

    protected int DropValue => dropValue;

    protected bool IsCollected => isCollected;

    /// <summary>True once the drop has merged often enough to stay put and only absorb loose drops.</summary>
    public bool IsStationary
    {
        get
        {
            var cfg = GameBalanceConfig.Instance;
            int merges = cfg != null ? cfg.combineMergesBeforeStationary : 2;
            return mergeCount >= merges;
        }
    }

    /// <summary>Adds the drop to its kind's list of drops on the ground.</summary>
    protected abstract void AddToActiveList();

    protected abstract void RemoveFromActiveList();

    /// <summary>This kind's numbers from the config, or its defaults when there is none.</summary>
    protected abstract DropTuning ReadTuning(GameBalanceConfig cfg);

    /// <summary>The highest value of each of the first eight stages (three tiers of three stages).</summary>
    protected abstract int[] ReadStageMaxima(GameBalanceConfig cfg);

    /// <summary>The scale of a tier (1 to 3) and its colour.</summary>
    protected abstract float ReadTierLook(GameBalanceConfig cfg, int tier, out Color color);

    protected abstract Mesh TierOneMesh();

    /// <summary>Credits the player with the value of a collected drop.</summary>
    protected abstract void Credit(int value);

    protected abstract void ReturnToPool(PoolManager pool);

    private void Awake()
    {
        BuildVisual();
        // A drop built without the pool starts where it was placed.
        if (!launched) Launch(transform.position);
    }

    private void OnEnable()
    {
        AddToActiveList();
        RefreshVisual();
    }

    private void OnDisable()
    {
        RemoveFromActiveList();
    }

    public void ReinitFromPool(Vector3 position, int value)
    {
        OnPoolSpawn();
        dropValue = value;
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
        // A returned drop counts as collected and holds nothing, so neither Update nor a merge that
        // claimed it earlier can count it again.
        isCollected = true;
        dropValue = 0;
    }

    private void Launch(Vector3 start)
    {
        transform.position = start;
        spawnTime = Time.time;
        hasLanded = false;
        launched = true;
        float bounce = ReadTuning(GameBalanceConfig.Instance).spawnBounceForce;
        spawnVelocity = new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(2f, bounce), Random.Range(-1.5f, 1.5f));
    }

    public void SetSpawnVelocity(Vector3 velocity)
    {
        spawnVelocity = velocity;
        hasLanded = false;
    }

    protected void SetDropValue(int value)
    {
        dropValue = value;
        RefreshVisual();
    }

    public float GetSpawnTime() => spawnTime;

    public void SetSpawnTime(float time)
    {
        spawnTime = time;
    }

    /// <summary>Whether DropCombiner may merge this drop now.</summary>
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

    /// <summary>Removes a drop that was absorbed into another.</summary>
    public void DespawnFromCombiner()
    {
        isCollected = true;
        Despawn();
    }

    private void Update()
    {
        // The combiner moves the drop itself while pulling it in.
        if (isCollected || inCombinerSuction) return;

        var cfg = GameBalanceConfig.Instance;
        DropTuning tuning = ReadTuning(cfg);
        float dt = Time.deltaTime;

        if (!hasLanded)
        {
            hasLanded = Fall(transform, ref spawnVelocity, ref basePosition, ref landTime, dt);
        }
        else if (Time.time < vibrateUntil)
        {
            float amp = cfg != null ? cfg.dropVibrationJitterAmplitude : 0.11f;
            transform.position = vibrateAnchor + new Vector3(Random.Range(-amp, amp), 0f, Random.Range(-amp, amp));
        }
        else if (!reservedForCombiner && UpdateMagnet(tuning))
        {
            return;
        }
        else
        {
            float t = (Time.time - landTime) * tuning.bobSpeed * DropMeshHelper.GetStageMotion(stage);
            transform.position = basePosition + Vector3.up * (Mathf.Sin(t) * tuning.bobHeight);
        }

        AnimateVisual(cfg, tuning, dt);
    }

    /// <summary>
    /// Moves a falling drop one frame under gravity. On reaching the ground it is set down there, its
    /// resting position and landing time are recorded, and true is returned.
    /// </summary>
    public static bool Fall(Transform drop, ref Vector3 velocity, ref Vector3 restPosition, ref float landTime, float dt)
    {
        velocity.y -= Gravity * dt;
        drop.position += velocity * dt;
        if (drop.position.y <= GroundY)
        {
            Vector3 pos = drop.position;
            pos.y = GroundY;
            drop.position = pos;
            restPosition = pos;
            landTime = Time.time;
            return true;
        }
        return false;
    }

    /// <summary>Pulls the drop toward a player in range and collects it on contact; false when the player is out of range.</summary>
    private bool UpdateMagnet(DropTuning tuning)
    {
        Transform player = FindPlayer();
        if (player == null) return false;

        Vector3 target = player.position;
        if (Vector3.Distance(transform.position, target) > tuning.magnetRange)
        {
            if (isMagneting)
            {
                // The player got away: the drop falls back to the ground where it is.
                isMagneting = false;
                spawnVelocity = Vector3.zero;
                hasLanded = false;
            }
            return false;
        }

        isMagneting = true;
        float dist = MagnetMover.Step(transform, target, tuning.magnetRange, tuning.magnetSpeed);
        if (dist <= tuning.collectRange) Collect();
        return true;
    }

    private void Collect()
    {
        if (isCollected) return;
        isCollected = true;
        Credit(dropValue);
        Despawn();
    }

    /// <summary>Pooled drops go back to the pool; drops built without it are destroyed.</summary>
    private void Despawn()
    {
        if (PoolManager.Instance != null)
            ReturnToPool(PoolManager.Instance);
        else
            Destroy(gameObject);
    }

    /// <summary>The player drops are pulled toward; null while there is none.</summary>
    public static Transform FindPlayer()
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

    /// <summary>Picks the mesh, colour, size and brightness for the drop's value: three tiers of three stages.</summary>
    private void RefreshVisual()
    {
        if (visual == null) return;
        var cfg = GameBalanceConfig.Instance;
        int[] stageMax = ReadStageMaxima(cfg);
        int step = 0;
        while (step < stageMax.Length && dropValue > stageMax[step]) step++;
        int tier = step / 3 + 1;
        stage = step % 3 + 1;

        tierScale = ReadTierLook(cfg, tier, out Color color);

        if (tier != shownTier)
        {
            shownTier = tier;
            visualFilter.sharedMesh = tier == 1 ? TierOneMesh()
                : tier == 2 ? DropMeshHelper.GetIcosahedron()
                : DropMeshHelper.GetStellatedIcosahedron();
        }

        mpb.SetColor("_BaseColor", color);
        mpb.SetColor("_EmissionColor", color * DropMeshHelper.GetStageEmission(stage));
        visualRenderer.SetPropertyBlock(mpb);
        visual.localScale = Vector3.one * tierScale * 2f;
    }

    private void AnimateVisual(GameBalanceConfig cfg, DropTuning tuning, float dt)
    {
        if (visual == null) return;
        visual.Rotate(Vector3.up, tuning.spinSpeed * DropMeshHelper.GetStageMotion(stage) * dt, Space.World);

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
