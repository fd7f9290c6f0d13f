/*
 * Builds the HUD labels and bag-slot buttons once in Awake, then keeps them current in two ways:
 * handlers on the wave, health, cores and level managers rewrite single labels when those events
 * fire, while the bag is polled every quarter second of unscaled time. The managers a handler was
 * attached to are kept in fields, so Unsubscribe detaches from those same objects. OnEnable
 * subscribes and repaints everything, OnDisable detaches, and ResubscribeAll rebinds one frame
 * after a run reset. GetItemIcon is a static lookup that needs no HUD instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-run HUD on the scene's UI canvas: wave, enemies, health, run level, cores and the bag
/// slots (pressing one uses its item), plus the checkpoint hint at a boss wave's portals. Also
/// names each item's icon (abbreviation and colour) for the menus.
/// </summary>
public class RunHUD : MonoBehaviour
{
    /// <summary>
    /// Caps the slot buttons built in Awake; RefreshBag shows the smaller of this and the
    /// inventory's slot count, so inventory slots past the fourth are never drawn.
    /// </summary>
    private const int MaxBagSlots = 4;

    private Text waveText;
    private Text enemiesText;
    private Text healthText;
    private Text levelText;
    private Text coresText;
    private Text hintText;
    /// <summary>
    /// Parallel to bagSlotTexts: index i in both arrays is the same slot, and the button's click
    /// passes that index to the inventory.
    /// </summary>
    private readonly GameObject[] bagSlots = new GameObject[MaxBagSlots];
    private readonly Text[] bagSlotTexts = new Text[MaxBagSlots];
    /// <summary>
    /// Unscaled time at which the next bag poll may run; it starts at 0, so the first Update
    /// refreshes at once.
    /// </summary>
    private float nextBagRefresh;

    // What the handlers are on, so they come off the same objects even after those were replaced.
    private WaveManager subscribedWaves;
    private PlayerHealth subscribedHealth;
    private ResourceManager subscribedResources;
    private ExperienceSystem subscribedExperience;

    public static (string abbrev, Color color) GetItemIcon(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.HealthPotion: return ("P", new Color(0.90f, 0.25f, 0.25f));
            case ShopItemType.HiPotion: return ("P+", new Color(0.95f, 0.50f, 0.20f));
            case ShopItemType.SuperPotion: return ("P++", new Color(0.75f, 0.30f, 0.85f));
            case ShopItemType.StatGem: return ("GEM", new Color(0.30f, 0.85f, 0.90f));
            case ShopItemType.ManasMagnet: return ("M", new Color(0.30f, 0.45f, 0.95f));
            case ShopItemType.PureWater: return ("W", new Color(0.45f, 0.75f, 1f));
            case ShopItemType.Pickaxe: return ("PK", new Color(0.60f, 0.60f, 0.65f));
            case ShopItemType.Orby: return ("ORB", new Color(1f, 0.80f, 0.30f));
            case ShopItemType.StarterBag: return ("BAG", new Color(0.55f, 0.40f, 0.25f));
            case ShopItemType.BagTier2: return ("BAG2", new Color(0.45f, 0.60f, 0.30f));
            case ShopItemType.BagTier3: return ("BAG3", new Color(0.30f, 0.50f, 0.75f));
            case ShopItemType.BagTier4: return ("BAG4", new Color(0.65f, 0.35f, 0.75f));
            // Empty and any unlisted value land here; RefreshBag ignores this result for Empty and
            // paints the card colour instead.
            default: return ("", new Color(0.3f, 0.3f, 0.3f));
        }
    }

    private void Awake()
    {
        // Labels are placed by anchor fractions of the parent: the wave label spans 2%–30% of the
        // width and 92%–98% of the height, the top-left corner.
        Transform root = transform;
        waveText = MakeLabel(root, "HudWave", 0.02f, 0.92f, 0.30f, 0.98f, 34, TextAnchor.MiddleLeft, UITheme.TextPrimary);
        enemiesText = MakeLabel(root, "HudEnemies", 0.02f, 0.87f, 0.30f, 0.92f, 22, TextAnchor.MiddleLeft, UITheme.TextSecondary);
        healthText = MakeLabel(root, "HudHealth", 0.02f, 0.81f, 0.30f, 0.87f, 26, TextAnchor.MiddleLeft, UITheme.AccentRed);
        levelText = MakeLabel(root, "HudLevel", 0.70f, 0.92f, 0.98f, 0.98f, 28, TextAnchor.MiddleRight, UITheme.AccentPrimary);
        coresText = MakeLabel(root, "HudCores", 0.70f, 0.87f, 0.98f, 0.92f, 26, TextAnchor.MiddleRight, UITheme.AccentGold);
        hintText = MakeLabel(root, "HudCheckpointHint", 0.20f, 0.72f, 0.80f, 0.80f, 28, TextAnchor.MiddleCenter, UITheme.AccentGold);
        // Stays hidden until ShowCheckpointHint turns it on.
        hintText.gameObject.SetActive(false);

        for (int i = 0; i < MaxBagSlots; i++)
        {
            // A per-iteration copy for the lambda; the for variable is shared across iterations,
            // so capturing i would make every button report 4.
            int slot = i;
            // Each slot is 0.05 wide with a 0.01 gap: slot 0 spans 0.38–0.43 and slot 3 spans
            // 0.56–0.61.
            float x = 0.38f + i * 0.06f;
            GameObject btn = UITheme.MakeButton("HudBagSlot" + i, root, new Vector2(x, 0.02f), new Vector2(x + 0.05f, 0.10f),
                "", UITheme.BgCard, () => OnBagSlotClicked(slot), null, 18);
            bagSlots[i] = btn;
            // Cached once, so the quarter-second poll doesn't search the button's children each
            // time.
            bagSlotTexts[i] = btn.GetComponentInChildren<Text>();
        }
    }

    private static Text MakeLabel(Transform parent, string name, float xMin, float yMin, float xMax, float yMax,
        int size, TextAnchor anchor, Color color)
    {
        Text label = UITheme.MakeText(parent, name, "", size, anchor, color, true);
        label.rectTransform.anchorMin = new Vector2(xMin, yMin);
        label.rectTransform.anchorMax = new Vector2(xMax, yMax);
        return label;
    }

    /// <summary>
    /// Awake has already built the labels by now. RefreshAll follows Subscribe because handlers
    /// fire only on later changes, so current values must be pulled in once.
    /// </summary>
    private void OnEnable()
    {
        Subscribe();
        RefreshAll();
    }

    private void OnDisable()
    {
        Unsubscribe();
    }

    private void Update()
    {
        // Unscaled time keeps the bag refreshing while Time.timeScale is 0.
        if (Time.unscaledTime < nextBagRefresh) return;
        nextBagRefresh = Time.unscaledTime + 0.25f;
        RefreshBag();
    }

    /// <summary>After the run's reset chain: takes its handlers off and puts them on the current managers again.</summary>
    public IEnumerator ResubscribeAll()
    {
        // One frame, so every manager has finished its own reset first.
        yield return null;
        Unsubscribe();
        // A disabled HUD gets its handlers from OnEnable when it comes back; subscribing here as
        // well would attach every handler twice. The repaint runs either way.
        if (isActiveAndEnabled) Subscribe();
        RefreshAll();
    }

    public void ShowCheckpointHint(int wave)
    {
        // Without MetaProgression the wave counts as a non-checkpoint and the extract-or-continue
        // text shows.
        bool checkpoint = MetaProgression.Instance != null && MetaProgression.Instance.IsCheckpointWave(wave);
        hintText.text = checkpoint
            ? $"CHECKPOINT - wave {wave} is saved when you take a portal"
            : $"Wave {wave} boss down - EXTRACT to bank your cores, or CONTINUE";
        hintText.gameObject.SetActive(true);
    }

    public void HideCheckpointHint()
    {
        hintText.gameObject.SetActive(false);
    }

    private void Subscribe()
    {
        // A manager missing now is stored as null, so Unsubscribe skips it too.
        subscribedWaves = WaveManager.Instance;
        if (subscribedWaves != null)
        {
            subscribedWaves.OnWaveStart += HandleWaveStart;
            subscribedWaves.OnEnemyCountChanged += HandleEnemyCount;
        }
        subscribedHealth = PlayerHealth.Local;
        if (subscribedHealth != null) subscribedHealth.OnHealthChanged += HandleHealth;
        subscribedResources = ResourceManager.Instance;
        if (subscribedResources != null) subscribedResources.OnCoresChanged += HandleCores;
        subscribedExperience = ExperienceSystem.Instance;
        if (subscribedExperience != null) subscribedExperience.OnLevelUp += HandleLevel;
    }

    private void Unsubscribe()
    {
        if (subscribedWaves != null)
        {
            subscribedWaves.OnWaveStart -= HandleWaveStart;
            subscribedWaves.OnEnemyCountChanged -= HandleEnemyCount;
        }
        if (subscribedHealth != null) subscribedHealth.OnHealthChanged -= HandleHealth;
        if (subscribedResources != null) subscribedResources.OnCoresChanged -= HandleCores;
        if (subscribedExperience != null) subscribedExperience.OnLevelUp -= HandleLevel;
        // Clearing the fields makes a second Unsubscribe a no-op.
        subscribedWaves = null;
        subscribedHealth = null;
        subscribedResources = null;
        subscribedExperience = null;
    }

    private void RefreshAll()
    {
        WaveManager waves = WaveManager.Instance;
        // With no WaveManager, wave 0 shows GET READY and the enemy line is blanked.
        HandleWaveStart(waves != null ? waves.CurrentWave : 0);
        if (waves != null) HandleEnemyCount(waves.GetActiveEnemyCount(), waves.GetTotalEnemiesThisWave());
        else enemiesText.text = "";
        PlayerHealth health = PlayerHealth.Local;
        // With no local player the health label keeps its last text.
        if (health != null) HandleHealth(health.GetCurrentHealth(), health.GetMaxHealth());
        HandleCores(ResourceManager.Instance != null ? ResourceManager.Instance.CurrentCores : 0);
        // Missing managers show 0 cores and LV 1.
        HandleLevel(ExperienceSystem.Instance != null ? ExperienceSystem.Instance.CurrentLevel : 1);
        RefreshBag();
    }

    private void HandleWaveStart(int wave)
    {
        waveText.text = wave > 0 ? $"WAVE {wave}" : "GET READY";
    }

    private void HandleEnemyCount(int current, int total)
    {
        // A total of 0 blanks the line; (3, 10) gives "Enemies 3 / 10".
        enemiesText.text = total > 0 ? $"Enemies {current} / {total}" : "";
    }

    private void HandleHealth(float current, float max)
    {
        // Rounding up keeps a living player from showing 0: 0.2 HP reads as 1, and 49.1 / 100
        // reads as "HP 50 / 100".
        healthText.text = $"HP {Mathf.CeilToInt(current)} / {Mathf.CeilToInt(max)}";
    }

    private void HandleCores(int cores)
    {
        coresText.text = $"CORES {cores:N0}";
    }

    private void HandleLevel(int level)
    {
        levelText.text = $"LV {level}";
    }

    private void RefreshBag()
    {
        InventoryManager inv = InventoryManager.Instance;
        // With no inventory, slots is 0 and every button hides. If the inventory reports 6, four
        // are shown; if it reports 2, slots 0–1 show and 2–3 hide.
        int slots = inv != null ? Mathf.Min(MaxBagSlots, inv.GetMaxBagSlots()) : 0;
        for (int i = 0; i < MaxBagSlots; i++)
        {
            bagSlots[i].SetActive(i < slots);
            // Hidden slots are never queried, so the inventory is only asked about indices below
            // its own slot count.
            if (i >= slots) continue;
            ShopItemType type = inv.GetBagSlotType(i);
            int count = inv.GetBagSlotCount(i);
            var (abbrev, color) = GetItemIcon(type);
            // An empty slot gets no text and the card colour, matching how Awake built the button.
            bagSlotTexts[i].text = type == ShopItemType.Empty ? "" : $"{abbrev} x{count}";
            bagSlots[i].GetComponent<Image>().color = type == ShopItemType.Empty ? UITheme.BgCard : color;
        }
    }

    private void OnBagSlotClicked(int slot)
    {
        // Clicks are ignored while the game is paused, even though the polled display keeps
        // updating.
        if (InventoryManager.Instance == null || (GameManager.Instance != null && GameManager.Instance.IsPaused())) return;
        // Repaints right away only when the use succeeded; otherwise the next poll catches any
        // change.
        if (InventoryManager.Instance.UseBagItem(slot)) RefreshBag();
    }
}
