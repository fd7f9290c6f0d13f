using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Boss pattern of the Spore King, added next to its enemy AI by WaveManager. A spore puddle opens
/// around the tree when it arrives; then, over and over, it drops spore patches where the player
/// stands while it walks to the tree, shakes, leaps and slams the marked spot, and stays vulnerable
/// for a while. Puddle and patches drain the player standing in them.
/// </summary>
public class SporeKingBehavior : MonoBehaviour
{
    private enum Phase { Patch, Shake, Telegraph, Slam, Vulnerable }

    private struct Hazard
    {
        public GameObject visual;
        public Vector3 center;
        public float radius;
        public float expiresAt;
        public bool isPuddle;
    }

    private BaseEnemyAI bossAI;
    private Phase phase;
    private float phaseTime;

    private float puddleDuration = -1f;
    private float puddleRadius = 8f;
    private float drainPctPerSec = 0.03f;
    private float telegraphDuration = 0.75f;
    private float shakeDuration = 1f;
    private float patchRadius = 8f;
    private float patchInterBeat = 2f;
    private int maxPatches = 3;
    private float slamRadius = 8f;
    private float slamDamageMult = 2.5f;
    private float slamHoverDuration = 0.9f;
    private float slamJumpHeight = 7f;
    private float vulnerableDuration = 4.5f;
    private float vulnerableDamageMult = 2f;
    private Color puddleColor = new Color(0.16f, 0.04f, 0.24f, 0.86f);
    private Color patchColor = new Color(0.16f, 0.04f, 0.24f, 0.86f);
    private float drainTick = 0.5f;

    private readonly List<Hazard> hazards = new List<Hazard>();
    private int patchesPlaced;
    private float nextDrainTime;
    private Vector3 shakeOrigin;
    private Vector3 slamTarget;
    private float groundY;
    private GameObject telegraph;

    private void Awake()
    {
        bossAI = GetComponent<BaseEnemyAI>();
        LoadConfig();
    }

    private void LoadConfig()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg == null) return;
        puddleDuration = cfg.sporeKingPuddleDuration;
        puddleRadius = cfg.sporeKingPuddleRadius;
        drainPctPerSec = cfg.sporeKingPuddleDrainPctPerSec;
        telegraphDuration = cfg.sporeKingTelegraphDuration;
        shakeDuration = cfg.sporeKingShakeDuration;
        patchRadius = cfg.sporeKingPatchRadius;
        patchInterBeat = cfg.sporeKingPatchInterBeat;
        maxPatches = cfg.sporeKingMaxPatches;
        slamRadius = cfg.sporeKingSlamRadius;
        slamDamageMult = cfg.sporeKingSlamDamageMult;
        slamHoverDuration = cfg.sporeKingSlamHoverDuration;
        slamJumpHeight = cfg.sporeKingSlamJumpHeight;
        vulnerableDuration = cfg.sporeKingVulnerableDuration;
        vulnerableDamageMult = cfg.sporeKingVulnerableDamageMult;
        puddleColor = cfg.sporeKingPuddleColor;
        patchColor = cfg.sporeKingPatchColor;
        // The player's hit immunity sets the drain tick, so no tick is swallowed by it.
        drainTick = Mathf.Max(0.1f, cfg.playerIFrameDuration);
    }

    private void Start()
    {
        if (bossAI == null) return;
        groundY = transform.position.y;
        Vector3 tree = TreeHealth.Instance != null ? TreeHealth.Instance.transform.position : Vector3.zero;
        AddHazard(tree, puddleRadius, puddleColor, puddleDuration, true);
        EnterPhase(Phase.Patch);
    }

    private void Update()
    {
        if (bossAI == null || !bossAI.IsAlive())
        {
            ClearAll();
            enabled = false;
            return;
        }
        phaseTime += Time.deltaTime;
        DrainPlayer();

        switch (phase)
        {
            case Phase.Patch: UpdatePatch(); break;
            case Phase.Shake: UpdateShake(); break;
            case Phase.Telegraph:
                if (phaseTime >= telegraphDuration) EnterPhase(Phase.Slam);
                break;
            case Phase.Slam: UpdateSlam(); break;
            case Phase.Vulnerable:
                if (phaseTime >= vulnerableDuration) EnterPhase(Phase.Patch);
                break;
        }
    }

    private void OnDestroy()
    {
        ClearAll();
    }

    private void EnterPhase(Phase next)
    {
        phase = next;
        phaseTime = 0f;
        // The sporekin AI walks the boss to the tree only while patches drop; every other phase holds it.
        bossAI.aiSuppressedByExternal = next != Phase.Patch;
        bossAI.incomingDamageMult = next == Phase.Vulnerable ? vulnerableDamageMult : 1f;

        if (next == Phase.Patch)
        {
            // A new round replaces the last round's patches; the puddle stays.
            for (int i = hazards.Count - 1; i >= 0; i--)
            {
                if (!hazards[i].isPuddle) RemoveHazard(i);
            }
            patchesPlaced = 0;
        }
        else if (next == Phase.Shake)
        {
            shakeOrigin = transform.position;
        }
        else if (next == Phase.Telegraph)
        {
            PlayerHealth player = PlayerHealth.Local;
            slamTarget = player != null ? player.transform.position : transform.position;
            BaseEnemyAI.ClampOutsideTree(ref slamTarget, bossAI.GetXZColliderRadius());
            slamTarget.y = groundY;
            telegraph = MakeDisc("SporeKingTelegraph", slamTarget, slamRadius, BossBehavior.TelegraphColor);
        }
    }

    private void UpdatePatch()
    {
        if (phaseTime < patchInterBeat * (patchesPlaced + 1)) return;
        PlayerHealth player = PlayerHealth.Local;
        if (patchesPlaced < maxPatches && player != null)
        {
            AddHazard(player.transform.position, patchRadius, patchColor, puddleDuration, false);
            patchesPlaced++;
            return;
        }
        EnterPhase(Phase.Shake);
    }

    private void UpdateShake()
    {
        Vector2 jitter = Random.insideUnitCircle * 0.3f;
        transform.position = shakeOrigin + new Vector3(jitter.x, 0f, jitter.y);
        if (phaseTime < shakeDuration) return;
        transform.position = shakeOrigin;
        EnterPhase(Phase.Telegraph);
    }

    /// <summary>Leaps over the marked spot, hovers, and crashes down; the player inside the ring takes the slam.</summary>
    private void UpdateSlam()
    {
        const float riseDuration = 0.4f;
        const float fallDuration = 0.2f;
        Vector3 above = new Vector3(slamTarget.x, groundY + slamJumpHeight, slamTarget.z);
        if (phaseTime < riseDuration + slamHoverDuration)
        {
            transform.position = Vector3.Lerp(transform.position, above, Mathf.Clamp01(Time.deltaTime * 8f));
            return;
        }
        if (phaseTime < riseDuration + slamHoverDuration + fallDuration)
        {
            float k = (phaseTime - riseDuration - slamHoverDuration) / fallDuration;
            transform.position = Vector3.Lerp(above, slamTarget, k);
            return;
        }

        BossBehavior.LandSlam(transform, slamTarget, slamRadius, bossAI.GetAttackDamage() * slamDamageMult, 0.5f, 0.35f);
        if (telegraph != null) Destroy(telegraph);
        telegraph = null;
        EnterPhase(Phase.Vulnerable);
    }

    /// <summary>Every tick, each puddle or patch the player stands in drains a share of the player's max health.</summary>
    private void DrainPlayer()
    {
        for (int i = hazards.Count - 1; i >= 0; i--)
        {
            if (hazards[i].expiresAt >= 0f && Time.time >= hazards[i].expiresAt) RemoveHazard(i);
        }
        if (Time.time < nextDrainTime) return;
        nextDrainTime = Time.time + drainTick;

        PlayerHealth player = PlayerHealth.Local;
        if (player == null || !player.IsAlive()) return;
        int overlapping = 0;
        foreach (Hazard h in hazards)
        {
            if (BossBehavior.Flat(player.transform.position - h.center).magnitude <= h.radius) overlapping++;
        }
        if (overlapping > 0)
            player.TakeDamage(player.GetMaxHealth() * drainPctPerSec * drainTick * overlapping);
    }

    private void AddHazard(Vector3 center, float radius, Color color, float duration, bool isPuddle)
    {
        center.y = 0f;
        hazards.Add(new Hazard
        {
            visual = MakeDisc("SporeHazard", center, radius, color),
            center = center,
            radius = radius,
            // A negative duration keeps the hazard for the whole fight.
            expiresAt = duration < 0f ? -1f : Time.time + duration,
            isPuddle = isPuddle,
        });
    }

    private void RemoveHazard(int index)
    {
        if (hazards[index].visual != null) Destroy(hazards[index].visual);
        hazards.RemoveAt(index);
    }

    private void ClearAll()
    {
        for (int i = hazards.Count - 1; i >= 0; i--) RemoveHazard(i);
        if (telegraph != null) Destroy(telegraph);
        telegraph = null;
    }

    /// <summary>A flat ground disc without a collider, cleared with the run's combat debris.</summary>
    private static GameObject MakeDisc(string name, Vector3 center, float radius, Color color)
    {
        return BossBehavior.MakeGroundMarker(name, PrimitiveType.Cylinder, new Vector3(center.x, 0.04f, center.z),
            new Vector3(radius * 2f, 0.02f, radius * 2f), Quaternion.identity, color);
    }
}
