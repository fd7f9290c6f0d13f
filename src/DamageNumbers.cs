/*
 * Shows floating world-space text for combat and pickups: damage and heal numbers, dodge and
 * player-hit labels, and stat and resource callouts. Each static entry point forwards to the
 * single Instance. The instance takes a Text object from a pool parented to one world-space
 * canvas, styles it, and starts a coroutine that floats it, turns it to face the camera, fades it
 * and then deactivates it so the pool can reuse it. Calls that pass a targetId go through
 * per-target dictionaries of stack entries, so repeated hits or heals on one target within a time
 * window add to the live number instead of spawning new ones. The stacking coroutines poll those
 * dictionaries every frame, and LateUpdate drops expired entries, so the dictionary entry decides
 * when a stacked number stops growing and fades.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World-space combat numbers.
/// Combat feedback: hit numbers, heal labels, dodge. Pooled, no GC spam.
/// WoW-style damage number stacking: rapid hits accumulate into one number.
/// </summary>
public class DamageNumbers : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. Every static spawn method returns without effect while it is null.
    /// </summary>
    public static DamageNumbers Instance { get; private set; }
    /// <summary>
    /// Re-queries Camera.main whenever the cached reference compares equal to null; with Unity's
    /// overloaded equality this also covers a destroyed camera. Every caller copes with a null
    /// result by skipping the camera offset and using identity rotation.
    /// </summary>
    public static Camera Cam { get { if (cachedCam == null) cachedCam = Camera.main; return cachedCam; } }
    private static Camera cachedCam;
    private Canvas worldCanvas;

    /// <summary>
    /// Holds every text object ever created, whether prewarmed or made on demand. An object counts
    /// as free when it is inactive in the hierarchy, and the list only grows.
    /// </summary>
    private List<GameObject> pool = new List<GameObject>();
    private const float DAMAGE_NUMBER_HEIGHT = 1.8f;
    private int poolSize = 30;

    // --- WoW-style damage stacking ---
    private static float StackWindow {
        get {
            // Read on every access, so a change in the balance config also applies to stacks
            // already running. Without a config the window is 0.6 seconds.
            var balance = GameBalanceConfig.Instance;
            return balance != null ? balance.damageNumberStackWindow : 0.6f;
        }
    }
    /// <summary>
    /// Maps a target id to its accumulating damage number, so each target has at most one entry. A
    /// new stack for the same id overwrites the old entry.
    /// </summary>
    private Dictionary<int, StackEntry> activeStacks = new Dictionary<int, StackEntry>();
    /// <summary>
    /// Reused buffer of keys to remove, because a dictionary cannot be changed while LateUpdate
    /// enumerates it.
    /// </summary>
    private List<int> staleKeys = new List<int>(8);

    /// <summary>
    /// Because this is a value type, a change made to a copy obtained from TryGetValue is lost
    /// unless it is written back into the dictionary.
    /// </summary>
    struct StackEntry {
        public float totalDamage;
        public bool isCritical;
        public bool isTree;
        /// <summary>
        /// Time.time of the latest hit added. The stack stays open only while Time.time minus this
        /// value is below StackWindow.
        /// </summary>
        public float lastTickTime;
        public GameObject numberObj;
        public Text text;
    }

    // --- WoW-style heal stacking ---
    private const float HealStackWindow = 2f; // 2s — heals tick slower than DoTs
    /// <summary>
    /// Keyed the same way as activeStacks but kept separate, so one target can show a damage stack
    /// and a heal stack at the same time.
    /// </summary>
    private Dictionary<int, HealStackEntry> activeHealStacks = new Dictionary<int, HealStackEntry>();
    private List<int> staleHealKeys = new List<int>(8);

    struct HealStackEntry {
        public float totalHeal;
        public bool isTree;
        public float lastTickTime;
        public GameObject numberObj;
        public Text text;
    }

    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
        {
            // Removes the duplicate's whole GameObject. The return skips building a second canvas
            // and pool.
            Destroy(gameObject);
            return;
        }
        // Forces the Camera.main lookup now instead of on the first spawn.
        cachedCam = Cam;
        CreateWorldCanvas();
        PrewarmPool();
    }

    void CreateWorldCanvas()
    {
        GameObject canvasObj = new GameObject("DamageNumberCanvas");
        canvasObj.transform.SetParent(transform);
        worldCanvas = canvasObj.AddComponent<Canvas>();
        worldCanvas.renderMode = RenderMode.WorldSpace;
        worldCanvas.sortingOrder = 90; // Below 3D items (100), above ground

        RectTransform rt = canvasObj.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(100, 100);
        // A scale of 0.02 turns canvas units into world units, so a 200 by 50 text rect spans 4 by
        // 1 world units.
        rt.localScale = Vector3.one * 0.02f;
    }

    void PrewarmPool()
    {
        for (int i = 0; i < poolSize; i++)
        {
            GameObject obj = CreateDamageText();
            obj.SetActive(false);
            pool.Add(obj);
        }
    }

    GameObject CreateDamageText()
    {
        GameObject obj = new GameObject("DmgNum");
        // Passing false keeps the default local transform, so the text inherits the canvas's 0.02
        // scale rather than being rescaled to keep its world size.
        obj.transform.SetParent(worldCanvas.transform, false);

        Text txt = obj.AddComponent<Text>();
        txt.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        txt.fontSize = 37; // 1.1x scale
        txt.alignment = TextAnchor.MiddleCenter;
        // Overflow in both directions lets long labels draw past the 200 by 50 rect instead of
        // wrapping or being clipped.
        txt.horizontalOverflow = HorizontalWrapMode.Overflow;
        txt.verticalOverflow = VerticalWrapMode.Overflow;
        txt.color = Color.white;
        txt.fontStyle = FontStyle.Bold;

        RectTransform rt = obj.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(200, 50);

        Outline outline = obj.AddComponent<Outline>();
        outline.effectColor = Color.black;
        outline.effectDistance = new Vector2(1.5f, -1.5f);

        return obj;
    }

    void LateUpdate()
    {
        // --- WoW-style stale stack cleanup ---
        if (activeStacks.Count > 0)
        {
            staleKeys.Clear();
            float time = Time.time;
            foreach (var kvp in activeStacks)
            {
                // An entry is stale when its window has passed, its object is destroyed, or its
                // object was deactivated back into the pool. Removing the entry also ends its
                // coroutine's stacking loop on the next frame, which starts the fade.
                if (time - kvp.Value.lastTickTime >= StackWindow || kvp.Value.numberObj == null || !kvp.Value.numberObj.activeInHierarchy)
                {
                    staleKeys.Add(kvp.Key);
                }
            }
            // Removal happens here, after enumeration, because removing inside the foreach would
            // invalidate the enumerator.
            for (int i = 0; i < staleKeys.Count; i++)
                activeStacks.Remove(staleKeys[i]);
        }

        // --- WoW-style stale heal stack cleanup ---
        if (activeHealStacks.Count > 0)
        {
            staleHealKeys.Clear();
            float time = Time.time;
            foreach (var kvp in activeHealStacks)
            {
                // Same rule as the damage stacks, but with the fixed 2 second heal window.
                if (time - kvp.Value.lastTickTime >= HealStackWindow || kvp.Value.numberObj == null || !kvp.Value.numberObj.activeInHierarchy)
                {
                    staleHealKeys.Add(kvp.Key);
                }
            }
            for (int i = 0; i < staleHealKeys.Count; i++)
                activeHealStacks.Remove(staleHealKeys[i]);
        }
    }

    // Spawn damage (player damage dealt — white, heals — green, tree — orange)
    public static void Spawn(Vector3 worldPos, float damage, bool isCritical = false)
    {
        if (Instance == null) return;
        // Without a target id nothing stacks: each call gets its own number with a fixed 1.25
        // second lifetime.
        Instance.SpawnNumber(worldPos, damage, isCritical);
    }

    // Spawn damage with stacking (same entity hits stack into one number)
    public static void Spawn(Vector3 worldPos, float damage, bool isCritical, int targetId)
    {
        if (Instance == null) return;
        Instance.SpawnOrStack(worldPos, damage, isCritical, targetId, false);
    }

    // Spawn tree damage with stacking — tree hits within the stack window stack into one larger number
    public static void SpawnTreeDamage(Vector3 worldPos, float damage, int targetId)
    {
        if (Instance == null) return;
        // Tree hits are never critical on this path. isTree enables the 1.6× font size and the
        // orange tint for hits under 15.
        Instance.SpawnOrStack(worldPos, damage, false, targetId, true);
    }

    // Spawn heal (healing — green)
    public static void SpawnHeal(Vector3 worldPos, float amount)
    {
        if (Instance == null) return;
        // Non-stacking heal at normal size, shown for 1.6 seconds with the smaller heal pop.
        Instance.SpawnHealNumber(worldPos, amount, false);
    }

    // Spawn tree heal with WoW-style stacking — starstrider hits stack into one number
    public static void SpawnTreeHeal(Vector3 worldPos, float amount, int targetId)
    {
        if (Instance == null) return;
        // Stacks per targetId. SpawnHealOrStack ignores amounts of zero or less.
        Instance.SpawnHealOrStack(worldPos, amount, targetId, true);
    }

    // Spawn dodge
    public static void SpawnDodge(Vector3 worldPos)
    {
        // Passes isHeal as false, so the label gets the larger 1.5× pop over its 0.6 second life.
        Instance?.SpawnLabel(worldPos + Vector3.up * 2.5f, 0.3f, "DODGE", new Color(0.5f, 0.85f, 1f, 0.9f), 29, 0.6f, false);
    }

    // Player damage taken — red number when enemy hits player
    public static void SpawnPlayerDamage(Vector3 worldPos, float damage)
    {
        if (Instance == null) return;
        int displayDamage = Mathf.RoundToInt(damage);
        // Falls back to 20 when no balance config exists.
        float critThreshold = GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.damageNumberCriticalThreshold : 20f;
        // The threshold compares the raw damage, not the rounded text. For example, 19.6 shows
        // "20" but stays at font size 39 because 19.6 is below 20.
        Instance.SpawnLabel(worldPos + Vector3.up * 2.5f, 0.3f, displayDamage.ToString(), new Color(1f, 0.4f, 0.4f), damage >= critThreshold ? 46 : 39, 0.8f, false);
    }

    // Stat multiplier on level up
    public static void SpawnStatUp(Vector3 worldPos, string label)
    {
        // No vertical offset is added, and isHeal true gives the gentler 1.2× pop over 1.2
        // seconds.
        Instance?.SpawnLabel(worldPos, 0.2f, label, new Color(1f, 0.95f, 0.4f), 48, 1.2f, true);
    }

    // Sample on collect — colored number for each gathered resource type
    public static void SpawnSampleCollect(Vector3 worldPos, string label, Color color)
    {
        Instance?.SpawnLabel(worldPos + Vector3.up * 0.4f, 0.3f, label, color, 52, 1.3f, true);
    }

    // Core (Gleaner's Echo) banked from linking a sample — gold burst so the celebration beat reads
    public static void SpawnCorePickup(Vector3 worldPos, int amount)
    {
        // Gold label raised 2.5 units, using the heal-style pop.
        Instance?.SpawnLabel(worldPos + Vector3.up * 2.5f, 0.3f, $"◆ +{amount}", new Color(1f, 0.85f, 0.15f), 44, 1f, true);
    }

    // Shared label spawner for all non-damage float text
    void SpawnLabel(Vector3 worldPos, float jitter, string text, Color color, int fontSize, float duration, bool isHeal)
    {
        // Shared path for fixed-text labels. The caller chooses offset, jitter radius, color, size
        // and lifetime.
        GameObject obj = GetFromPool();
        if (obj == null) return;

        // insideUnitSphere times jitter moves the label up to that many units in any direction, so
        // labels spawned at the same spot don't overlap exactly.
        obj.transform.position = worldPos + UnityEngine.Random.insideUnitSphere * jitter;
        if (Cam != null)
        {
            // Moving against the camera's forward vector shifts the text 2 units toward the
            // viewer. Copying the camera's rotation makes the text face parallel to the view
            // plane.
            obj.transform.position += Cam.transform.forward * -2f;
            obj.transform.rotation = Cam.transform.rotation;
        }
        else
        {
            obj.transform.rotation = Quaternion.identity;
        }

        Text txt = obj.GetComponent<Text>();
        txt.text = text;
        txt.color = color;
        // Text, color and size are all overwritten here because AnimateNumber leaves the previous
        // use's alpha at or near zero.
        txt.fontSize = fontSize;

        obj.SetActive(true);
        // The coroutine owns returning the object to the pool. isHeal only chooses the pop size.
        StartCoroutine(AnimateNumber(obj, duration, isHeal));
    }

    void SpawnNumber(Vector3 worldPos, float damage, bool isCritical)
    {
        GameObject obj = GetFromPool();
        if (obj == null) return;

        // Places the number 1.8 units above the hit point, plus up to 0.3 units of random jitter.
        obj.transform.position = worldPos + Vector3.up * DAMAGE_NUMBER_HEIGHT + UnityEngine.Random.insideUnitSphere * 0.3f;
        if (Cam != null) obj.transform.position += Cam.transform.forward * -2f;
        obj.transform.rotation = Cam != null ? Cam.transform.rotation : Quaternion.identity;

        Text txt = obj.GetComponent<Text>();
        UpdateNumberAppearance(txt, damage, isCritical, false);

        obj.SetActive(true);
        StartCoroutine(AnimateNumber(obj, 1.25f, false)); // Short lifetime to lessen screen clutter at high rates
    }

    // --- WoW-style damage stacking ---
    void SpawnOrStack(Vector3 worldPos, float damage, bool isCritical, int targetId, bool isTree)
    {
        // Stacks only when an entry exists, its object is still showing, and less than StackWindow
        // has passed since its last hit. Otherwise a fresh number is started.
        if (activeStacks.TryGetValue(targetId, out StackEntry entry) &&
            entry.numberObj != null && entry.numberObj.activeInHierarchy &&
            (Time.time - entry.lastTickTime) < StackWindow)
        {
            // Stack onto existing damage number
            entry.totalDamage += damage;
            // Critical status is sticky: once any hit in the stack is critical, the total keeps
            // its "!" marker.
            entry.isCritical |= isCritical;
            entry.lastTickTime = Time.time;
            // Appearance is recomputed from the running total. For example, a hit of 20 followed
            // by one of 15 becomes "35!" at size 62, because 35 reaches the 30 big-hit tier.
            UpdateNumberAppearance(entry.text, entry.totalDamage, entry.isCritical, entry.isTree);
            // Each stacked hit multiplies the scale by 1.28, with a cap of 2. For example, 1.5
            // becomes 1.92, then 2.46, which is capped to 2. Only x is checked because the scale
            // is uniform.
            Vector3 bumped = entry.numberObj.transform.localScale * 1.28f;
            if (bumped.x > 2f)
                bumped = Vector3.one * 2f;
            entry.numberObj.transform.localScale = bumped;
            // Writes the modified struct copy back; the running coroutine reads this entry each
            // frame.
            activeStacks[targetId] = entry;
            return; // Existing animation coroutine reads updated values
        }

        // Create new stacked damage entry
        GameObject obj = GetFromPool();
        if (obj == null) return;

        obj.transform.position = worldPos + Vector3.up * DAMAGE_NUMBER_HEIGHT + UnityEngine.Random.insideUnitSphere * 0.3f;
        if (Cam != null) obj.transform.position += Cam.transform.forward * -2f;
        obj.transform.rotation = Cam != null ? Cam.transform.rotation : Quaternion.identity;

        Text txt = obj.GetComponent<Text>();
        UpdateNumberAppearance(txt, damage, isCritical, isTree);

        obj.SetActive(true);

        // Overwrites any earlier entry, including a stale one whose coroutine is still fading.
        // That coroutine then sees a different numberObj and leaves this entry alone.
        activeStacks[targetId] = new StackEntry
        {
            totalDamage = damage,
            isCritical = isCritical,
            isTree = isTree,
            lastTickTime = Time.time,
            numberObj = obj,
            text = txt
        };

        // One coroutine per stack entry. Later hits only edit the dictionary entry.
        StartCoroutine(AnimateDamageStackNumber(obj, targetId));
    }

    IEnumerator AnimateDamageStackNumber(GameObject obj, int targetId)
    {
        Text txt = obj.GetComponent<Text>();
        Vector3 startPos = obj.transform.position;
        Color startColor = txt.color;
        // This is the pooled object's resting scale, captured before the pop and restored at the
        // end so reuse starts from it.
        Vector3 baseScale = obj.transform.localScale;

        // Quick pop-in so the first hit lands hard
        float popElapsed = 0f;
        const float PopDuration = 0.12f;
        // The pop sets the scale from baseScale on every frame, so a stacking bump in the first
        // 0.12 seconds is overwritten. Mathf.Lerp clamps t, so the pop ends at exactly 1.5×.
        while (popElapsed < PopDuration)
        {
            popElapsed += Time.deltaTime;
            float t = popElapsed / PopDuration;
            obj.transform.localScale = baseScale * Mathf.Lerp(1f, 1.5f, t);
            if (Cam != null) obj.transform.rotation = Cam.transform.rotation;
            yield return null;
        }

        // Active stacking phase — number stays alive while hits land within window
        float driftStart = Time.time;
        // Keeps stacking while the entry still exists, still belongs to this object, and is within
        // the window. Removal by LateUpdate or a replacing entry ends the loop.
        while (activeStacks.TryGetValue(targetId, out StackEntry entry) &&
               entry.numberObj == obj &&
               (Time.time - entry.lastTickTime) < StackWindow)
        {
            // Upward drift while stacking — capped at 1.5 units
            float drift = Mathf.Min((Time.time - driftStart) * 0.6f, 1.5f);
            // Drift rises 0.6 units per second from the end of the pop. For example, after 1
            // second it is 0.6 units, and it stops at 1.5 units after 2.5 seconds.
            obj.transform.position = startPos + Vector3.up * drift;
            if (Cam != null) obj.transform.rotation = Cam.transform.rotation;

            // Decay scale back toward base after each hit bump
            Vector3 currentScale = obj.transform.localScale;
            // A factor of 5×deltaTime closes about 8% of the gap per frame at 60 fps, so a bump
            // has mostly relaxed within half a second.
            obj.transform.localScale = Vector3.Lerp(currentScale, baseScale, 5f * Time.deltaTime);

            yield return null;
        }

        // Stacking window expired — fade out
        float fadeElapsed = 0f;
        const float FadeDuration = 0.35f;
        // Starts from the current color, so the fade keeps the tint of the final total and only
        // alpha goes to zero.
        Color c = txt.color;
        while (fadeElapsed < FadeDuration)
        {
            fadeElapsed += Time.deltaTime;
            float t = fadeElapsed / FadeDuration;
            c.a = Mathf.Lerp(1f, 0f, t);
            txt.color = c;
            if (Cam != null) obj.transform.rotation = Cam.transform.rotation;
            yield return null;
        }

        // Deactivating the object returns it to the pool. Scale and color are reset so the next
        // spawn starts clean.
        obj.SetActive(false);
        obj.transform.localScale = baseScale;
        txt.color = startColor;
        // Removes the entry only if it still refers to this object, so a newer stack for the same
        // target survives.
        if (activeStacks.TryGetValue(targetId, out StackEntry current) && current.numberObj == obj)
            activeStacks.Remove(targetId);
    }

    // --- WoW-style heal number with random offset ---
    void SpawnHealNumber(Vector3 worldPos, float amount, bool isTree)
    {
        GameObject obj = GetFromPool();
        if (obj == null) return;

        // Unlike damage, heals get no height offset and only 0.2 units of jitter.
        obj.transform.position = worldPos + UnityEngine.Random.insideUnitSphere * 0.2f;
        if (Cam != null) obj.transform.position += Cam.transform.forward * -2f;
        obj.transform.rotation = Cam != null ? Cam.transform.rotation : Quaternion.identity;

        Text txt = obj.GetComponent<Text>();
        ApplyHealAppearance(txt, amount, isTree);

        obj.SetActive(true);
        StartCoroutine(AnimateNumber(obj, 1.6f, true));
    }

    void ApplyHealAppearance(Text txt, float amount, bool isTree)
    {
        int displayHeal = Mathf.RoundToInt(amount);
        // The rounded amount is shown, but the tiers below compare the raw value. For example,
        // 14.6 reads "+15" yet gets the middle tier.
        txt.text = "+" + displayHeal.ToString();
        // Tree heals get 1.6× font boost so they read as big healing events vs normal regen
        float healScale = isTree ? 1.6f : 1f;
        if (amount >= 15f)
        {
            txt.color = new Color(0.1f, 1f, 0.2f);
            // Example: a tree heal of 20 gets size 66 × 1.6 = 105.6, which rounds to 106.
            txt.fontSize = Mathf.RoundToInt(66 * healScale);
        }
        else if (amount >= 5f)
        {
            txt.color = new Color(0.2f, 0.9f, 0.3f);
            txt.fontSize = Mathf.RoundToInt(56 * healScale);
        }
        else
        {
            txt.color = new Color(0.3f, 0.75f, 0.4f);
            txt.fontSize = Mathf.RoundToInt(48 * healScale);
        }
    }

    // --- WoW-style heal stacking ---
    void SpawnHealOrStack(Vector3 worldPos, float amount, int targetId, bool isTree)
    {
        // Zero and negative amounts are dropped before they can start or extend a stack.
        if (amount <= 0f) return;
        if (activeHealStacks.TryGetValue(targetId, out HealStackEntry entry))
        {
            if (entry.numberObj != null && entry.numberObj.activeInHierarchy &&
                (Time.time - entry.lastTickTime) < HealStackWindow)
            {
                // Stack onto existing heal number
                entry.totalHeal += amount;
                entry.lastTickTime = Time.time;
                ApplyHealAppearance(entry.text, entry.totalHeal, entry.isTree);
                // Each stacked heal grows the scale by 1.18× with no cap. Only the decay in
                // AnimateHealStackNumber pulls it back.
                entry.numberObj.transform.localScale *= 1.18f;
                // Writes the struct copy back so the coroutine sees the new total time.
                activeHealStacks[targetId] = entry;
                return; // Don't start a new animation coroutine — existing one reads updated values
            }
        }

        // Create new stacked heal entry
        GameObject obj = GetFromPool();
        if (obj == null) return;

        obj.transform.position = worldPos + UnityEngine.Random.insideUnitSphere * 0.2f;
        if (Cam != null) obj.transform.position += Cam.transform.forward * -2f;
        obj.transform.rotation = Cam != null ? Cam.transform.rotation : Quaternion.identity;

        Text txt = obj.GetComponent<Text>();
        ApplyHealAppearance(txt, amount, isTree);

        obj.SetActive(true);

        activeHealStacks[targetId] = new HealStackEntry
        {
            totalHeal = amount,
            isTree = isTree,
            lastTickTime = Time.time,
            numberObj = obj,
            text = txt
        };

        // Runs until the heal window lapses, then fades and frees both the object and the entry.
        StartCoroutine(AnimateHealStackNumber(obj, targetId));
    }

    IEnumerator AnimateHealStackNumber(GameObject obj, int targetId)
    {
        Text txt = obj.GetComponent<Text>();
        Vector3 startPos = obj.transform.position;
        Color startColor = txt.color;
        Vector3 baseScale = obj.transform.localScale;

        // Brief pop-in scale-up so the first heal hit feels punchy
        float popElapsed = 0f;
        const float PopDuration = 0.15f;
        while (popElapsed < PopDuration)
        {
            popElapsed += Time.deltaTime;
            float t = popElapsed / PopDuration;
            // Uses a smaller pop than damage stacks: up to 1.2× over 0.15 seconds.
            obj.transform.localScale = baseScale * Mathf.Lerp(1f, 1.2f, t);
            if (Cam != null) obj.transform.rotation = Cam.transform.rotation;
            yield return null;
        }

        // Active stacking phase — number stays alive while healing lands within window.
        float driftStart = Time.time;
        while (activeHealStacks.TryGetValue(targetId, out HealStackEntry entry) &&
               entry.numberObj == obj &&
               (Time.time - entry.lastTickTime) < HealStackWindow)
        {
            // Gentle upward drift while stacking — capped at 1.5 units
            float drift = Mathf.Min((Time.time - driftStart) * 0.5f, 1.5f);
            // Drift rises 0.5 units per second, so it reaches the 1.5 unit cap after 3 seconds.
            obj.transform.position = startPos + Vector3.up * drift;
            if (Cam != null) obj.transform.rotation = Cam.transform.rotation;

            // Slowly decay scale back toward base so number doesn't grow forever
            Vector3 currentScale = obj.transform.localScale;
            // A factor of 4×deltaTime closes about 6.7% of the remaining gap per frame at 60 fps.
            obj.transform.localScale = Vector3.Lerp(currentScale, baseScale, 4f * Time.deltaTime);

            yield return null;
        }

        // Stacking window expired — fade out
        float fadeElapsed = 0f;
        const float FadeDuration = 0.4f;
        Color c = txt.color;
        while (fadeElapsed < FadeDuration)
        {
            fadeElapsed += Time.deltaTime;
            float t = fadeElapsed / FadeDuration;
            c.a = Mathf.Lerp(1f, 0f, t);
            txt.color = c;
            if (Cam != null) obj.transform.rotation = Cam.transform.rotation;
            yield return null;
        }

        obj.SetActive(false);
        obj.transform.localScale = baseScale;
        txt.color = startColor;
        // Same ownership guard as the damage stack: a newer heal entry for this target is kept.
        if (activeHealStacks.TryGetValue(targetId, out HealStackEntry current) && current.numberObj == obj)
            activeHealStacks.Remove(targetId);
    }

    void UpdateNumberAppearance(Text txt, float damage, bool isCritical, bool isTree = false)
    {
        int displayDamage = Mathf.RoundToInt(damage);
        // Tree damage numbers are 1.6× larger so players can distinguish tree hits at a glance
        float damageScale = isTree ? 1.6f : 1f;

        // Zero or negative damage shows "MISS". A positive value under 0.5 still rounds and shows
        // "0".
        if (damage <= 0)
        {
            txt.text = "MISS";
            txt.color = new Color(0.7f, 0.7f, 0.7f, 0.8f);
            txt.fontSize = Mathf.RoundToInt(32 * damageScale);
            return;
        }

        Color col = GetDamageColor(damage);
        // A hit counts as big when it is critical or at least 30 raw damage.
        bool bigHit = isCritical || damage >= 30f;
        txt.text = bigHit ? displayDamage.ToString() + "!" : displayDamage.ToString();
        // Small tree hits get the orange tree tint for readability
        if (isTree && damage < 15f)
            col = new Color(1f, 0.75f, 0.4f);
        // The orange override applies only to tree hits under 15. Larger tree hits use the normal
        // damage gradient.
        txt.color = col;
        // Example: a non-tree hit of 20 gets size 54. A tree hit of 10 gets 46 × 1.6 = 73.6, which
        // rounds to 74.
        int baseSize = damage >= 30f ? 62 : (damage >= 15f ? 54 : 46);
        txt.fontSize = Mathf.RoundToInt(baseSize * damageScale);
    }

    // WoW-style tiered damage colors — gradient from white up to cyan at high damage
    static Color GetDamageColor(float d)
    {
        Color white = Color.white;                          // 0-100
        Color yellow = new Color(1f, 0.95f, 0.3f);         // 100-300 "Good Damage"
        Color orange = new Color(1f, 0.65f, 0.15f);        // 300-700
        Color orangeRed = new Color(1f, 0.35f, 0.1f);      // 700-1500
        Color red = new Color(1f, 0.1f, 0.1f);             // 1500-3000
        Color magenta = new Color(1f, 0.2f, 0.75f);        // 3000-7000
        Color purple = new Color(0.7f, 0.25f, 1f);         // 7000-15000
        Color cyan = new Color(0.25f, 0.95f, 1f);          // 15000+

        // Each tier blends linearly between its two colors. For example, d = 200 gives yellow
        // blended halfway toward orange, and d = 50 is halfway from white to yellow.
        if (d <= 100) return Color.Lerp(white, yellow, d / 100f);
        if (d <= 300) return Color.Lerp(yellow, orange, (d - 100f) / 200f);
        if (d <= 700) return Color.Lerp(orange, orangeRed, (d - 300f) / 400f);
        if (d <= 1500) return Color.Lerp(orangeRed, red, (d - 700f) / 800f);
        if (d <= 3000) return Color.Lerp(red, magenta, (d - 1500f) / 1500f);
        if (d <= 7000) return Color.Lerp(magenta, purple, (d - 3000f) / 4000f);
        if (d <= 15000) return Color.Lerp(purple, cyan, (d - 7000f) / 8000f);
        // Anything above 15000 stays pure cyan.
        return cyan;
    }

    /// <summary>
    /// Fixed-lifetime animation used by every non-stacking spawn: rise, pop, shrink and fade, all
    /// driven by normalized time t.
    /// </summary>
    IEnumerator AnimateNumber(GameObject obj, float duration, bool isHeal)
    {
        Text txt = obj.GetComponent<Text>();
        Vector3 startPos = obj.transform.position;
        Color startColor = txt.color;
        Vector3 baseScale = obj.transform.localScale;

        // Heals pop less than damage
        float popScale = isHeal ? 1.2f : 1.5f;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // On the last frame t can exceed 1. Mathf.Lerp clamps, so position, scale and alpha
            // don't overshoot.
            float t = elapsed / duration;

            // Upward float animation — 1.5 world units over the lifetime
            float yOffset = t * 1.5f;
            // Rises linearly, reaching 1.5 world units at the end of the lifetime.
            obj.transform.position = startPos + Vector3.up * yOffset;

            // Billboard: always face camera
            if (Cam != null)
                obj.transform.rotation = Cam.transform.rotation;

            // Scale pop-in then fade
            float scale;
            if (t < 0.15f)
            {
                scale = Mathf.Lerp(1f, popScale, t / 0.15f);
            }
            else
            {
                // Example: with a 1.5 pop, at t = 0.575 the scale is halfway from 1.5 to 0.6,
                // which is 1.05.
                scale = Mathf.Lerp(popScale, 0.6f, (t - 0.15f) / (1f - 0.15f));
            }
            obj.transform.localScale = baseScale * scale;

            if (t > 0.75f)
            {
                // Hold for the first 75% of the lifetime, then fade
                Color c = startColor;
                // Example: with a 1.25 second lifetime, at 1.0 seconds t is 0.8, giving alpha 1 −
                // 0.05/0.25 = 0.8.
                c.a = Mathf.Lerp(1f, 0f, (t - 0.75f) / 0.25f);
                txt.color = c;
            }

            yield return null;
        }

        // Alpha is left faded here. Each spawn path assigns a fresh color before reactivating the
        // object.
        obj.SetActive(false);
        obj.transform.localScale = baseScale;
    }

    GameObject GetFromPool()
    {
        // Linear scan that returns the first inactive object, so a coroutine's SetActive(false) is
        // what frees a slot.
        foreach (var obj in pool)
        {
            if (!obj.activeInHierarchy)
                return obj;
        }
        // When all objects are busy, a new one is created and kept permanently, so the pool grows
        // to the peak number shown at once.
        GameObject newObj = CreateDamageText();
        pool.Add(newObj);
        return newObj;
    }
}
