/*
 * SpawnAt creates a quest sample of a given type, and Awake gives it a random upward bounce. Each
 * frame it falls under GroundDrop.Fall until it lands. After that it is pulled toward the player
 * when the player is within range, and bobs in place otherwise. Its sphere spins the whole time.
 * On contact the sample is added to the inventory, a pickup label is shown, and the object is
 * destroyed; it is never pooled.
 */
using UnityEngine;

/// <summary>Enemy sample dropped on the ground, picked up into the bag for guild quests.</summary>
public class EnemySamplePickup : MonoBehaviour
{
    private QuestSampleType sampleType;
    private Color color;
    private Transform visual;
    private Vector3 spawnVelocity;
    private Vector3 basePosition;
    private float landTime;
    private bool hasLanded;
    private bool isCollected;

    /// <summary>Drops a sample of the given type that bounces out from the position.</summary>
    public static void SpawnAt(Vector3 position, QuestSampleType type)
    {
        GameObject go = new GameObject("EnemySamplePickup");
        go.transform.position = position + Vector3.up * 0.5f;
        // AddComponent runs Awake immediately, so the bounce velocity exists before the type is
        // set; BuildVisual must come after the type, since it reads it.
        EnemySamplePickup pickup = go.AddComponent<EnemySamplePickup>();
        pickup.sampleType = type;
        pickup.BuildVisual();
    }

    private void Awake()
    {
        var cfg = GameBalanceConfig.Instance;
        float bounce = cfg != null ? cfg.questSampleSpawnBounceForce : 3.4f;
        // Sideways speed is random between -1 and 1 on each ground axis; the upward speed comes
        // from the config.
        spawnVelocity = new Vector3(Random.Range(-1f, 1f), bounce, Random.Range(-1f, 1f));
    }

    private void BuildVisual()
    {
        var cfg = GameBalanceConfig.Instance;
        float scale;
        // Boss, dragon and splitter samples have their own looks; every other type falls to the
        // default slime look.
        switch (sampleType)
        {
            case QuestSampleType.BossSlimeSample:
                scale = cfg != null ? cfg.questBossSampleScale : 0.46f;
                color = cfg != null ? cfg.questHudBossColor : new Color(1f, 0.78f, 0.32f);
                break;
            case QuestSampleType.DragonScale:
                scale = cfg != null ? cfg.questDragonScaleVisualScale : 0.42f;
                color = cfg != null ? cfg.questHudDragonColor : new Color(1f, 0.32f, 0.18f);
                break;
            case QuestSampleType.SplitterSample:
                // Splitter samples share the base scale with the default case and differ only in
                // colour.
                scale = cfg != null ? cfg.questSampleBaseScale : 0.32f;
                color = cfg != null ? cfg.questHudSplitterColor : new Color(0.45f, 0.95f, 1f);
                break;
            default:
                scale = cfg != null ? cfg.questSampleBaseScale : 0.32f;
                color = cfg != null ? cfg.questHudSlimeColor : new Color(0.55f, 1f, 0.4f);
                break;
        }

        GameObject body = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        body.name = "Visual";
        body.transform.SetParent(transform, false);
        body.transform.localScale = Vector3.one * scale;
        Collider col = body.GetComponent<Collider>();
        // The primitive's collider is removed because pickup is decided by distance, not by
        // physics.
        if (col != null) Destroy(col);
        // The same colour is kept in the field for the collect label.
        MaterialHelper.SetBaseColor(body.GetComponent<Renderer>(), color);
        visual = body.transform;
    }

    private void Update()
    {
        // Once collected the object does nothing more while Destroy waits for the end of the
        // frame.
        if (isCollected) return;

        var cfg = GameBalanceConfig.Instance;
        float dt = Time.deltaTime;

        if (!hasLanded)
        {
            // Fall records the rest position and the landing time at the moment the sample lands.
            hasLanded = GroundDrop.Fall(transform, ref spawnVelocity, ref basePosition, ref landTime, dt);
        }
        else if (!UpdateMagnet(cfg))
        {
            float bobSpeed = cfg != null ? cfg.questSampleBobSpeed : 2.2f;
            float bobHeight = cfg != null ? cfg.questSampleBobHeight : 0.16f;
            // The bob is timed from landing, so the sine starts at zero and the sample does not
            // jump when it first settles.
            transform.position = basePosition + Vector3.up * (Mathf.Sin((Time.time - landTime) * bobSpeed) * bobHeight);
        }

        // The spin runs in every phase, including the fall and the magnet pull.
        if (visual != null)
        {
            float spin = cfg != null ? cfg.questSampleSpinSpeed : 220f;
            visual.Rotate(Vector3.up, spin * dt, Space.World);
        }
    }

    /// <summary>Pulls the landed sample toward a player in range and collects it on contact; false when the player is out of range.</summary>
    private bool UpdateMagnet(GameBalanceConfig cfg)
    {
        Transform player = GroundDrop.FindPlayer();
        if (player == null) return false;

        float range = cfg != null ? cfg.questSampleMagnetRange : 2f;
        float speed = cfg != null ? cfg.questSampleMagnetSpeed : 10f;
        float collectRange = cfg != null ? cfg.questSampleCollectRange : 0.65f;

        Vector3 target = player.position;
        if (Vector3.Distance(transform.position, target) > range)
        {
            // Out of range, the rest position follows the sample's current ground spot, so after a
            // partial pull it bobs where it stopped instead of snapping back; the height is kept.
            basePosition.x = transform.position.x;
            basePosition.z = transform.position.z;
            return false;
        }

        float dist = MagnetMover.Step(transform, target, range, speed);
        // The distance returned by the step decides pickup, so a fast pull can collect the sample
        // within the same frame.
        if (dist <= collectRange) Collect();
        return true;
    }

    private void Collect()
    {
        // Flagged first, so the next Update returns early even though Destroy is deferred.
        isCollected = true;
        // Without an inventory the sample is still consumed and destroyed, but nothing is
        // credited.
        if (InventoryManager.Instance != null)
            InventoryManager.Instance.AddQuestSample(sampleType);
        DamageNumbers.SpawnSampleCollect(transform.position, "+1 " + InventoryKeys.ToQuestSampleDisplayName(sampleType), color);
        Destroy(gameObject);
    }
}
