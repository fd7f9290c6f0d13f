/*
 * Builds the banner once in Awake on its own overlay canvas and hides it. Show fills in the level,
 * reveals the banner and sets a hide time 2.5 seconds ahead, and Update hides it once that time
 * passes. Unscaled time is used so the banner still times out while Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The banner shown for a few seconds when Orby levels up; the run goes on beneath it.</summary>
public class PetLevelUpUI : MonoBehaviour
{
    public static PetLevelUpUI Instance { get; private set; }

    private const float ShowSeconds = 2.5f;

    private GameObject banner;
    private Text levelText;
    private float hideAt;

    private void Awake()
    {
        Instance = this;
        Canvas canvas = UITheme.MakeOverlayCanvas("PetLevelUpCanvas", transform, 300);
        banner = UITheme.MakeCard(canvas.transform, "PetLevelUpBanner", UITheme.BgFeatured, 16, UITheme.AccentGold);
        RectTransform rt = banner.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.35f, 0.74f);
        rt.anchorMax = new Vector2(0.65f, 0.84f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        levelText = UITheme.MakeText(banner.transform, "PetLevelUpText", "", 32, TextAnchor.MiddleCenter, UITheme.AccentGold, true);
        banner.SetActive(false);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Show(int level)
    {
        levelText.text = $"ORBY LEVEL UP!  Lv {level}";
        banner.SetActive(true);
        // Calling Show again while the banner is visible replaces the text and restarts the 2.5
        // second window.
        hideAt = Time.unscaledTime + ShowSeconds;
    }

    private void Update()
    {
        if (banner.activeSelf && Time.unscaledTime >= hideAt) banner.SetActive(false);
    }
}
