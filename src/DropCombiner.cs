/*
 * Periodically merges nearby XP orbs, and then monster-core coins, into single drops that carry
 * the summed value. Update starts a scan cycle once per configured interval, but only when no
 * cycle is running and loot is active. The cycle runs the XP scan to completion, animations
 * included, and then the core scan. Each scan sorts combinable drops into stationary and loose
 * ones. Loose drops within the attract radius of a stationary drop are absorbed into the nearest
 * one, and at most one cluster of the remaining loose drops is then merged around its
 * highest-value member. The buffers and claim lists are reused across scans, and chainActive keeps
 * one cycle running at a time so that two scans never share them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DropCombiner : MonoBehaviour
{
    /// <summary>
    /// Rebuilt on every XP scan. The first buffer holds all combinable orbs, which are then split
    /// into stationary and loose. The loose buffer shrinks as the claim pass removes orbs it has
    /// assigned to a stationary root.
    /// </summary>
    private readonly List<XPOrb> xpAllBuf = new List<XPOrb>(256);
    private readonly List<XPOrb> xpStationaryBuf = new List<XPOrb>(32);
    private readonly List<XPOrb> xpLooseBuf = new List<XPOrb>(256);

    /// <summary>
    /// Core counterparts of the XP buffers, used the same way by the core scan.
    /// </summary>
    private readonly List<MonsterCore> coreAllBuf = new List<MonsterCore>(256);
    private readonly List<MonsterCore> coreStationaryBuf = new List<MonsterCore>(32);
    private readonly List<MonsterCore> coreLooseBuf = new List<MonsterCore>(256);

    /// <summary>
    /// Maps each stationary root to the loose drops it claimed during the current scan. An entry
    /// stays in place until the next scan recycles the map.
    /// </summary>
    private readonly Dictionary<XPOrb, List<XPOrb>> xpClaimMap = new Dictionary<XPOrb, List<XPOrb>>();
    private readonly Dictionary<MonsterCore, List<MonsterCore>> coreClaimMap = new Dictionary<MonsterCore, List<MonsterCore>>();

    /// <summary>
    /// Cleared claim lists kept for reuse, so that repeated scans do not allocate new lists.
    /// </summary>
    private readonly Stack<List<XPOrb>> xpClaimListPool = new Stack<List<XPOrb>>();
    private readonly Stack<List<MonsterCore>> coreClaimListPool = new Stack<List<MonsterCore>>();

    /// <summary>
    /// Pops a pooled list if one exists, otherwise allocates a new list with room for 8 orbs.
    /// </summary>
    private List<XPOrb> RentClaimList()
    {
        if (xpClaimListPool.Count > 0)
            return xpClaimListPool.Pop();
        return new List<XPOrb>(8);
    }

    private List<MonsterCore> RentCoreClaimList()
    {
        if (coreClaimListPool.Count > 0)
            return coreClaimListPool.Pop();
        return new List<MonsterCore>(8);
    }

    /// <summary>
    /// Empties every claim list and pushes it back to the pool before clearing the map. The lists
    /// must be emptied first, or a later renter would see the previous scan's orbs.
    /// </summary>
    private void RecycleXPClaimMap()
    {
        foreach (var kv in xpClaimMap)
        {
            kv.Value.Clear();
            xpClaimListPool.Push(kv.Value);
        }
        xpClaimMap.Clear();
    }

    /// <summary>
    /// Same recycling as the XP map, for core claim lists.
    /// </summary>
    private void RecycleCoreClaimMap()
    {
        foreach (var kv in coreClaimMap)
        {
            kv.Value.Clear();
            coreClaimListPool.Push(kv.Value);
        }
        coreClaimMap.Clear();
    }

    public static DropCombiner Instance { get; private set; }

    /// <summary>
    /// lastScanTime holds the Time.time at which the interval check last passed. chainActive is
    /// true from the start of DoScanCycle until both scans have finished.
    /// </summary>
    private float lastScanTime = 0f;
    private bool chainActive = false;

    /// <summary>
    /// The first instance becomes Instance. A later one destroys only this component, not its
    /// GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    void Update()
    {
        // The interval timer does not advance while a cycle runs. If the interval has already
        // passed when a long cycle ends, the next scan can start on the very next frame.
        if (chainActive) return;

        var cfg = GameBalanceConfig.Instance;
        // Uses 1 second when there is no config.
        float interval = cfg != null ? cfg.combineScanInterval : 1f;
        if (Time.time - lastScanTime < interval) return;

        // The timestamp is taken before the loot check, so a check that finds no loot still waits
        // a full interval before the next attempt.
        lastScanTime = Time.time;

        // Skips the scan when the pool reports no active loot. If PoolManager is absent, the scan
        // runs anyway.
        if (PoolManager.Instance != null && !PoolManager.Instance.AnyLootActive)
            return;

        StartCoroutine(DoScanCycle());
    }

    /// <summary>
    /// Reads the config once, so both scans use the same values. Radii are squared for comparison
    /// with sqrMagnitude. A radius of 5 gives 25, and the fallbacks 25 and 16 equal radii of 5 and
    /// 4.
    /// </summary>
    IEnumerator DoScanCycle()
    {
        chainActive = true;

        var cfg = GameBalanceConfig.Instance;
        float vibrateDur = cfg != null ? cfg.combineVibrateDuration : 0.4f;
        float suckDur = cfg != null ? cfg.combineSuctionDuration : 0.3f;

        float attractRadiusSq = cfg != null ? cfg.combineStationaryAttractRadius * cfg.combineStationaryAttractRadius : 25f;
        float clusterRadiusSq = cfg != null ? cfg.combineRadius * cfg.combineRadius : 16f;
        float delaySeconds = cfg != null ? cfg.combineDelaySeconds : 8f;
        int countThreshold = cfg != null ? cfg.combineCountThreshold : 30;

        // Yielding on StartCoroutine waits until the XP scan and all of its merge animations
        // finish before the core scan starts.
        yield return StartCoroutine(RunDropTypeScan_XP(attractRadiusSq, clusterRadiusSq, delaySeconds, countThreshold, vibrateDur, suckDur));

        yield return StartCoroutine(RunDropTypeScan_Core(attractRadiusSq, clusterRadiusSq, delaySeconds, countThreshold, vibrateDur, suckDur));

        chainActive = false;
    }

    /// <summary>
    /// Gathers combinable orbs and splits them. The claim pass then absorbs loose orbs into
    /// stationary ones, and finally at most one cluster of the remaining loose orbs is merged.
    /// </summary>
    private IEnumerator RunDropTypeScan_XP(float attractRadiusSq, float clusterRadiusSq, float delaySeconds, int countThreshold, float vibrateDur, float suckDur)
    {
        xpAllBuf.Clear();
        xpStationaryBuf.Clear();
        xpLooseBuf.Clear();

        var all = XPOrb.ActiveOrbs;
        for (int i = 0; i < all.Count; i++)
        {
            XPOrb orb = all[i];
            // Null or disabled orbs and non-combinable ones are excluded from both passes.
            if (orb == null || !orb.isActiveAndEnabled) continue;
            if (!orb.IsCombinable()) continue;
            xpAllBuf.Add(orb);
        }

        for (int i = 0; i < xpAllBuf.Count; i++)
        {
            XPOrb orb = xpAllBuf[i];
            if (orb.IsStationary) xpStationaryBuf.Add(orb);
            else xpLooseBuf.Add(orb);
        }

        // The claim pass needs at least one stationary root and one loose orb.
        if (xpStationaryBuf.Count > 0 && xpLooseBuf.Count > 0)
        {
            RecycleXPClaimMap();

            // The loop runs backwards because claimed orbs are removed from xpLooseBuf by index.
            // Going in reverse keeps the indices not yet visited valid.
            for (int i = xpLooseBuf.Count - 1; i >= 0; i--)
            {
                XPOrb loose = xpLooseBuf[i];
                if (loose == null || !loose.IsCombinable()) continue;

                Vector3 lp = loose.transform.position;
                XPOrb best = null;
                // Starting bestD at the squared attract radius admits only roots strictly inside
                // the radius, and the closest root wins. For a radius of 5 (25), a root 3 away (9)
                // beats one 4 away (16). On equal distances, the earlier root is kept.
                float bestD = attractRadiusSq;

                for (int s = 0; s < xpStationaryBuf.Count; s++)
                {
                    XPOrb root = xpStationaryBuf[s];
                    if (root == null || !root.IsCombinable()) continue;

                    float d = (lp - root.transform.position).sqrMagnitude;
                    if (d < bestD)
                    {
                        bestD = d;
                        best = root;
                    }
                }

                if (best != null)
                {
                    if (!xpClaimMap.TryGetValue(best, out var list))
                    {
                        list = RentClaimList();
                        xpClaimMap[best] = list;
                    }
                    list.Add(loose);

                    // Removing the claimed orb keeps it out of the cluster pass below.
                    xpLooseBuf.RemoveAt(i);
                }
            }

            // Roots are processed one by one. Each absorb must finish before the next root starts.
            foreach (var kv in xpClaimMap)
            {
                XPOrb root = kv.Key;
                List<XPOrb> absorbed = kv.Value;

                // Absorbs run one after another, each waiting for its own animation to finish. An
                // orb collected while earlier absorbs ran is no longer combinable and leaves the
                // claim.
                absorbed.RemoveAll(a => a == null || !a.IsCombinable());
                // The root is rechecked as well, since it can stop being combinable while earlier
                // absorbs play.
                if (root != null && root.IsCombinable() && absorbed.Count > 0)
                {
                    yield return StartCoroutine(ExecuteXPStationaryAbsorb(root, absorbed, vibrateDur, suckDur));
                }
            }
        }

        // A cluster needs at least two loose orbs that are left over after the claim pass.
        if (xpLooseBuf.Count >= 2)
        {
            // Counts the leftover loose orbs plus the stationary orbs. With a threshold of 30, 25
            // loose and 5 stationary orbs reach it, and then any cluster of two or more merges
            // regardless of age.
            bool thresholdReached = (xpLooseBuf.Count + xpStationaryBuf.Count) >= countThreshold;
            float now = Time.time;
            // Seeds are tried in buffer order. The loop breaks after the first merge, so a scan
            // merges at most one cluster, and other clusters wait for later scans.
            for (int i = 0; i < xpLooseBuf.Count; i++)
            {
                XPOrb loose = xpLooseBuf[i];
                if (loose == null || !loose.IsCombinable()) continue;

                List<XPOrb> cluster = BuildXPCluster(loose, xpLooseBuf, clusterRadiusSq);
                if (cluster.Count < 2) continue;

                // A cluster qualifies if any member is older than delaySeconds. With a delay of 8,
                // an orb spawned at 11 is old at time 20, because 9 exceeds 8.
                bool anyOld = false;
                for (int c = 0; c < cluster.Count; c++)
                {
                    if (cluster[c] != null && (now - cluster[c].GetSpawnTime()) > delaySeconds)
                    {
                        anyOld = true;
                        break;
                    }
                }

                if (anyOld || thresholdReached)
                {
                    yield return StartCoroutine(ExecuteXPClusterMerge(cluster, vibrateDur, suckDur));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reserves the root and the absorbed orbs, vibrates the absorbed orbs, pulls them onto the
    /// root, adds their value to the root and despawns them.
    /// </summary>
    private IEnumerator ExecuteXPStationaryAbsorb(XPOrb root, List<XPOrb> absorbed, float vibrateDur, float suckDur)
    {
        if (root == null || absorbed == null || absorbed.Count == 0) yield break;

        // Reservation holds through the vibration and suction. The root is released after its
        // value is updated, while the absorbed orbs stay reserved until they despawn.
        root.SetReservedForCombiner(true);

        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].SetReservedForCombiner(true);
        }

        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].StartVibrating(vibrateDur);
        }

        yield return new WaitForSeconds(vibrateDur);

        // Null entries get a zero placeholder so that startPos[i] keeps lining up with
        // absorbed[i].
        List<Vector3> startPos = new List<Vector3>(absorbed.Count);
        for (int i = 0; i < absorbed.Count; i++)
        {
            XPOrb a = absorbed[i];
            if (a == null) { startPos.Add(Vector3.zero); continue; }
            startPos.Add(a.transform.position);
            a.SetInCombinerSuction(true);
        }

        // The target is captured once after the vibration. If the root moves during the suction,
        // the absorbed orbs still head to this point.
        Vector3 targetPos = root.transform.position;
        float elapsed = 0f;
        // When suckDur is 0 the loop never runs, which also avoids dividing by zero.
        while (elapsed < suckDur)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / suckDur);
            // This is a quadratic ease-out: t = 0.5 gives 0.75. Because t is clamped, eased
            // reaches exactly 1 on the last frame.
            float eased = 1f - (1f - t) * (1f - t);

            for (int i = 0; i < absorbed.Count; i++)
            {
                XPOrb a = absorbed[i];
                if (a == null) continue;
                a.transform.position = Vector3.Lerp(startPos[i], targetPos, eased);
            }

            yield return null;
        }

        // Adds each absorbed value to the root's own value. A root of 10 absorbing 3 and 4 ends at
        // 17.
        int totalXP = root.GetXPValue();
        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) totalXP += absorbed[i].GetXPValue();
        }
        root.SetXPValue(totalXP);
        // Unlike the cluster merge, this does not reset the root's spawn time.
        root.IncrementMergeCount();

        root.PulseOnGrow();

        root.SetReservedForCombiner(false);

        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].DespawnFromCombiner();
        }

        SFXManager.Instance?.Play(SFXType.WindHit, 0.3f);
    }

    /// <summary>
    /// Chooses the highest-value member as the root, then vibrates, pulls, sums and despawns the
    /// rest, as the stationary absorb does.
    /// </summary>
    private IEnumerator ExecuteXPClusterMerge(List<XPOrb> cluster, float vibrateDur, float suckDur)
    {
        if (cluster == null || cluster.Count < 2) yield break;

        XPOrb root = cluster[0];
        // Only a strictly greater value replaces the current root, so ties keep the earlier
        // member. Values 5, 9, 9 pick the second orb. If the seed is null and no other value
        // exceeds 0, the root stays null and the merge exits.
        int bestXP = root != null ? root.GetXPValue() : 0;
        for (int i = 1; i < cluster.Count; i++)
        {
            XPOrb c = cluster[i];
            if (c == null) continue;
            int v = c.GetXPValue();
            if (v > bestXP) { bestXP = v; root = c; }
        }
        if (root == null) yield break;

        // The whole cluster, root included, is reserved and vibrated here.
        for (int i = 0; i < cluster.Count; i++)
        {
            if (cluster[i] != null) cluster[i].SetReservedForCombiner(true);
        }

        for (int i = 0; i < cluster.Count; i++)
        {
            if (cluster[i] != null) cluster[i].StartVibrating(vibrateDur);
        }

        yield return new WaitForSeconds(vibrateDur);

        // The root position is taken after the vibration, and the orbs are pulled to that point.
        Vector3 rootPos = root.transform.position;

        List<XPOrb> absorbed = new List<XPOrb>();
        List<Vector3> startPos = new List<Vector3>();
        for (int i = 0; i < cluster.Count; i++)
        {
            XPOrb c = cluster[i];
            if (c == null || c == root) continue;
            absorbed.Add(c);
            startPos.Add(c.transform.position);
            c.SetInCombinerSuction(true);
        }

        // The root keeps vibrating while the others move in.
        root.StartVibrating(suckDur);

        float elapsed = 0f;
        while (elapsed < suckDur)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / suckDur);
            float eased = 1f - (1f - t) * (1f - t);
            for (int i = 0; i < absorbed.Count; i++)
            {
                XPOrb a = absorbed[i];
                if (a == null) continue;
                a.transform.position = Vector3.Lerp(startPos[i], rootPos, eased);
            }
            yield return null;
        }

        // Starts from 0 and sums every member, root included. Values 5, 9, 9 give the root 23.
        int totalXP = 0;
        for (int i = 0; i < cluster.Count; i++)
        {
            if (cluster[i] != null) totalXP += cluster[i].GetXPValue();
        }
        root.SetXPValue(totalXP);
        root.IncrementMergeCount();
        // Resetting the spawn time stops the merged orb from counting as old straight away under
        // the age rule.
        root.SetSpawnTime(Time.time);

        root.PulseOnGrow();

        root.SetReservedForCombiner(false);

        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].DespawnFromCombiner();
        }

        SFXManager.Instance?.Play(SFXType.WindHit, 0.3f);
    }

    /// <summary>
    /// Returns the seed first, then every other combinable pool entry strictly within the squared
    /// radius of the seed. The result is a new list on each call.
    /// </summary>
    private List<XPOrb> BuildXPCluster(XPOrb root, List<XPOrb> pool, float radiusSq)
    {
        List<XPOrb> cluster = new List<XPOrb>();
        cluster.Add(root);
        Vector3 p = root.transform.position;

        for (int i = 0; i < pool.Count; i++)
        {
            XPOrb orb = pool[i];
            if (orb == null || orb == root || !orb.IsCombinable()) continue;
            // Distance is measured only from the seed, so two orbs that are close to each other
            // but not to the seed are not chained together. With a radius of 4 (16), an orb 3.9
            // away (15.21) joins and one exactly 4 away does not.
            if ((p - orb.transform.position).sqrMagnitude < radiusSq)
                cluster.Add(orb);
        }

        return cluster;
    }

    /// <summary>
    /// Same passes as the XP scan, applied to MonsterCore.ActiveCoins and their core values.
    /// </summary>
    private IEnumerator RunDropTypeScan_Core(float attractRadiusSq, float clusterRadiusSq, float delaySeconds, int countThreshold, float vibrateDur, float suckDur)
    {
        coreAllBuf.Clear();
        coreStationaryBuf.Clear();
        coreLooseBuf.Clear();

        var all = MonsterCore.ActiveCoins;
        for (int i = 0; i < all.Count; i++)
        {
            MonsterCore c = all[i];
            if (c == null || !c.isActiveAndEnabled) continue;
            if (!c.IsCombinable()) continue;
            coreAllBuf.Add(c);
        }

        for (int i = 0; i < coreAllBuf.Count; i++)
        {
            MonsterCore c = coreAllBuf[i];
            if (c.IsStationary) coreStationaryBuf.Add(c);
            else coreLooseBuf.Add(c);
        }

        if (coreStationaryBuf.Count > 0 && coreLooseBuf.Count > 0)
        {
            RecycleCoreClaimMap();

            // The loop runs backwards for the same reason as the XP claim loop: claimed coins are
            // removed by index.
            for (int i = coreLooseBuf.Count - 1; i >= 0; i--)
            {
                MonsterCore loose = coreLooseBuf[i];
                if (loose == null || !loose.IsCombinable()) continue;

                Vector3 lp = loose.transform.position;
                MonsterCore best = null;
                float bestD = attractRadiusSq;

                for (int s = 0; s < coreStationaryBuf.Count; s++)
                {
                    MonsterCore root = coreStationaryBuf[s];
                    if (root == null || !root.IsCombinable()) continue;

                    float d = (lp - root.transform.position).sqrMagnitude;
                    if (d < bestD)
                    {
                        bestD = d;
                        best = root;
                    }
                }

                if (best != null)
                {
                    if (!coreClaimMap.TryGetValue(best, out var list))
                    {
                        list = RentCoreClaimList();
                        coreClaimMap[best] = list;
                    }
                    list.Add(loose);
                    // Removing the claimed coin keeps it out of the cluster pass.
                    coreLooseBuf.RemoveAt(i);
                }
            }

            foreach (var kv in coreClaimMap)
            {
                MonsterCore root = kv.Key;
                List<MonsterCore> absorbed = kv.Value;

                // A coin collected while earlier absorbs ran is no longer combinable and leaves the
                // claim.
                absorbed.RemoveAll(a => a == null || !a.IsCombinable());
                if (root != null && root.IsCombinable() && absorbed.Count > 0)
                {
                    yield return StartCoroutine(ExecuteCoreStationaryAbsorb(root, absorbed, vibrateDur, suckDur));
                }
            }
        }

        if (coreLooseBuf.Count >= 2)
        {
            // Same threshold rule as for XP: leftover loose coins plus stationary coins.
            bool thresholdReached = (coreLooseBuf.Count + coreStationaryBuf.Count) >= countThreshold;
            float now = Time.time;
            for (int i = 0; i < coreLooseBuf.Count; i++)
            {
                MonsterCore loose = coreLooseBuf[i];
                if (loose == null || !loose.IsCombinable()) continue;

                List<MonsterCore> cluster = BuildCoreCluster(loose, coreLooseBuf, clusterRadiusSq);
                if (cluster.Count < 2) continue;

                bool anyOld = false;
                for (int c = 0; c < cluster.Count; c++)
                {
                    if (cluster[c] != null && (now - cluster[c].GetSpawnTime()) > delaySeconds)
                    {
                        anyOld = true;
                        break;
                    }
                }

                if (anyOld || thresholdReached)
                {
                    // Merges one cluster per scan, then stops.
                    yield return StartCoroutine(ExecuteCoreClusterMerge(cluster, vibrateDur, suckDur));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the XP stationary absorb, using core values.
    /// </summary>
    private IEnumerator ExecuteCoreStationaryAbsorb(MonsterCore root, List<MonsterCore> absorbed, float vibrateDur, float suckDur)
    {
        if (root == null || absorbed == null || absorbed.Count == 0) yield break;

        root.SetReservedForCombiner(true);
        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].SetReservedForCombiner(true);
        }

        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].StartVibrating(vibrateDur);
        }

        yield return new WaitForSeconds(vibrateDur);

        List<Vector3> startPos = new List<Vector3>(absorbed.Count);
        for (int i = 0; i < absorbed.Count; i++)
        {
            MonsterCore a = absorbed[i];
            if (a == null) { startPos.Add(Vector3.zero); continue; }
            startPos.Add(a.transform.position);
            a.SetInCombinerSuction(true);
        }

        Vector3 targetPos = root.transform.position;
        float elapsed = 0f;
        while (elapsed < suckDur)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / suckDur);
            float eased = 1f - (1f - t) * (1f - t);

            for (int i = 0; i < absorbed.Count; i++)
            {
                MonsterCore a = absorbed[i];
                if (a == null) continue;
                a.transform.position = Vector3.Lerp(startPos[i], targetPos, eased);
            }

            yield return null;
        }

        // Adds the absorbed core values to the root's own value. The spawn time is left unchanged.
        int totalCore = root.GetCoreValue();
        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) totalCore += absorbed[i].GetCoreValue();
        }
        root.SetCoreValue(totalCore);
        root.IncrementMergeCount();

        root.PulseOnGrow();

        root.SetReservedForCombiner(false);

        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].DespawnFromCombiner();
        }

        SFXManager.Instance?.Play(SFXType.WindHit, 0.3f);
    }

    /// <summary>
    /// Mirrors the XP cluster merge, using core values.
    /// </summary>
    private IEnumerator ExecuteCoreClusterMerge(List<MonsterCore> cluster, float vibrateDur, float suckDur)
    {
        if (cluster == null || cluster.Count < 2) yield break;

        MonsterCore root = cluster[0];
        // Ties keep the earlier member, as in the XP merge.
        int bestCore = root != null ? root.GetCoreValue() : 0;
        for (int i = 1; i < cluster.Count; i++)
        {
            MonsterCore c = cluster[i];
            if (c == null) continue;
            int v = c.GetCoreValue();
            if (v > bestCore) { bestCore = v; root = c; }
        }
        if (root == null) yield break;

        for (int i = 0; i < cluster.Count; i++)
        {
            if (cluster[i] != null) cluster[i].SetReservedForCombiner(true);
        }

        for (int i = 0; i < cluster.Count; i++)
        {
            // Unlike the XP merge, the root does not vibrate in this first phase. It vibrates only
            // during the suction.
            if (cluster[i] != null && cluster[i] != root) cluster[i].StartVibrating(vibrateDur);
        }

        yield return new WaitForSeconds(vibrateDur);

        Vector3 rootPos = root.transform.position;

        List<MonsterCore> absorbed = new List<MonsterCore>();
        List<Vector3> startPos = new List<Vector3>();
        for (int i = 0; i < cluster.Count; i++)
        {
            MonsterCore c = cluster[i];
            if (c == null || c == root) continue;
            absorbed.Add(c);
            startPos.Add(c.transform.position);
            c.SetInCombinerSuction(true);
        }

        root.StartVibrating(suckDur);

        float elapsed = 0f;
        while (elapsed < suckDur)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / suckDur);
            float eased = 1f - (1f - t) * (1f - t);
            for (int i = 0; i < absorbed.Count; i++)
            {
                MonsterCore a = absorbed[i];
                if (a == null) continue;
                a.transform.position = Vector3.Lerp(startPos[i], rootPos, eased);
            }
            yield return null;
        }

        // Sums every member including the root.
        int totalCore = 0;
        for (int i = 0; i < cluster.Count; i++)
        {
            if (cluster[i] != null) totalCore += cluster[i].GetCoreValue();
        }
        root.SetCoreValue(totalCore);
        root.IncrementMergeCount();
        // Resets the age, so the merged coin waits the full delay again before the age rule
        // applies.
        root.SetSpawnTime(Time.time);

        root.PulseOnGrow();

        root.SetReservedForCombiner(false);

        for (int i = 0; i < absorbed.Count; i++)
        {
            if (absorbed[i] != null) absorbed[i].DespawnFromCombiner();
        }

        SFXManager.Instance?.Play(SFXType.WindHit, 0.3f);
    }

    /// <summary>
    /// Returns the seed first, then every other combinable coin strictly within the squared radius
    /// of the seed.
    /// </summary>
    private List<MonsterCore> BuildCoreCluster(MonsterCore root, List<MonsterCore> pool, float radiusSq)
    {
        List<MonsterCore> cluster = new List<MonsterCore>();
        cluster.Add(root);
        Vector3 p = root.transform.position;

        for (int i = 0; i < pool.Count; i++)
        {
            MonsterCore c = pool[i];
            if (c == null || c == root || !c.IsCombinable()) continue;
            // Uses the same strict, seed-centred radius test as the XP cluster.
            if ((p - c.transform.position).sqrMagnitude < radiusSq)
                cluster.Add(c);
        }

        return cluster;
    }
}
