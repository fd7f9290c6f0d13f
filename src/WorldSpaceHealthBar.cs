using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Health bar floating above a world object (portals, bosses): a world-space canvas facing the
/// camera, whose fill eases toward the health fraction with a lighter ghost trailing behind, and
/// which punches and whitens briefly when flashed.
/// </summary>
public class WorldSpaceHealthBar : MonoBehaviour
{
    private RectTransform fillRect;
    private RectTransform ghostRect;
    private Image fillImage;
    private Color solidColor = new Color(0.85f, 0.18f, 0.18f, 1f);
    private float targetFraction = 1f;
    private float shownFraction = 1f;
    private float ghostFraction = 1f;
    private float flashTimer;
    private Vector3 baseScale;

    private float fillSmoothing = 3f;
    private float ghostSpeedFraction = 0.5f;
    private float flashDuration = 0.28f;
    private float flashScaleAmount = 0.22f;
    private float flashColorBlend = 0.75f;

    /// <summary>Builds a bar of the given world size, yOffset above target, as its child.</summary>
    public static WorldSpaceHealthBar Attach(Transform target, float yOffset, float width, float height)
    {
        if (target == null) return null;
        GameObject go = new GameObject("WorldSpaceHealthBar", typeof(RectTransform));
        go.transform.position = target.position + Vector3.up * yOffset;
        // World position and scale stay, so the bar keeps its world size under a scaled target.
        go.transform.SetParent(target, true);

        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.sortingOrder = 5;
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        go.AddComponent<BillboardUI>();

        WorldSpaceHealthBar bar = go.AddComponent<WorldSpaceHealthBar>();
        bar.Build();
        return bar;
    }

    private void Build()
    {
        GameBalanceConfig cfg = GameBalanceConfig.Instance;
        if (cfg != null)
        {
            fillSmoothing = cfg.worldBarFillSmoothing;
            ghostSpeedFraction = cfg.worldBarGhostTrailSpeedFraction;
            flashDuration = cfg.worldBarDamageFlashDuration;
            flashScaleAmount = cfg.worldBarDamageFlashScaleAmount;
            flashColorBlend = cfg.worldBarDamageFlashColorBlend;
        }
        baseScale = transform.localScale;

        MakeLayer("Background", new Color(0.08f, 0.08f, 0.08f, 0.85f));
        ghostRect = MakeLayer("Ghost", new Color(1f, 0.95f, 0.8f, 0.8f)).rectTransform;
        fillImage = MakeLayer("Fill", solidColor);
        fillRect = fillImage.rectTransform;
        ApplyFractions();
    }

    private Image MakeLayer(string name, Color color)
    {
        GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(transform, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        Image img = go.GetComponent<Image>();
        img.sprite = UITheme.GetWhitePixel();
        img.color = color;
        img.raycastTarget = false;
        return img;
    }

    public void SetSolidColor(Color color)
    {
        solidColor = color;
        if (fillImage != null) fillImage.color = color;
    }

    public void SetHealth(float current, float max)
    {
        targetFraction = max > 0f ? Mathf.Clamp01(current / max) : 0f;
        // A heal shows at once; only losses ease and trail.
        if (targetFraction > shownFraction)
        {
            shownFraction = targetFraction;
            ghostFraction = targetFraction;
            ApplyFractions();
        }
    }

    /// <summary>Brief flash when the owner takes a hit.</summary>
    public void Flash()
    {
        flashTimer = flashDuration;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        shownFraction = Mathf.Lerp(shownFraction, targetFraction, fillSmoothing * dt);
        ghostFraction = Mathf.Lerp(ghostFraction, shownFraction, fillSmoothing * ghostSpeedFraction * dt);
        ApplyFractions();

        if (flashTimer > 0f)
        {
            flashTimer -= dt;
            // Half a sine over the flash: strongest at its midpoint, back to normal at the end.
            float pulse = Mathf.Sin(Mathf.Clamp01(1f - flashTimer / Mathf.Max(0.01f, flashDuration)) * Mathf.PI);
            transform.localScale = baseScale * (1f + flashScaleAmount * pulse);
            if (fillImage != null) fillImage.color = Color.Lerp(solidColor, Color.white, flashColorBlend * pulse);
            if (flashTimer <= 0f)
            {
                transform.localScale = baseScale;
                if (fillImage != null) fillImage.color = solidColor;
            }
        }
    }

    private void ApplyFractions()
    {
        if (fillRect != null) fillRect.anchorMax = new Vector2(shownFraction, 1f);
        if (ghostRect != null) ghostRect.anchorMax = new Vector2(Mathf.Max(ghostFraction, shownFraction), 1f);
    }
}
