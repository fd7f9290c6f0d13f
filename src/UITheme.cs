/*
 * Serves as the shared toolkit that code-built menus draw on: fixed palette colours, procedural
 * sprites and factories that create uGUI objects under a given parent. Every sprite comes from
 * MakeSprite, which fills a white texture with an alpha computed per pixel centre, so one sprite
 * can take any colour through Image.color. Rounded rectangles are cached per radius and the other
 * sprites in their own static fields, each built on first request and rebuilt if its Unity object
 * has since been destroyed. The factories share Stretch and MakeText, and AttachHoverLift adds the
 * nested HoverLift component, which changes a card's tint and its parent's scale while the pointer
 * is over it.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Shared dark-UI palette, generated sprites and factories for code-built menus.</summary>
public static class UITheme
{
    public static readonly Color BgPanel = new Color(0.06f, 0.07f, 0.10f, 0.96f);
    public static readonly Color BgCard = new Color(0.11f, 0.12f, 0.17f, 1f);
    public static readonly Color BgCardHover = new Color(0.15f, 0.16f, 0.23f, 1f);
    public static readonly Color BgCardLocked = new Color(0.08f, 0.08f, 0.11f, 1f);
    public static readonly Color BgFeatured = new Color(0.09f, 0.08f, 0.18f, 1f);

    public static readonly Color AccentPrimary = new Color(0.35f, 0.70f, 1f, 1f);
    public static readonly Color AccentEmerald = new Color(0.20f, 0.80f, 0.55f, 1f);
    public static readonly Color AccentGold = new Color(1f, 0.78f, 0.25f, 1f);
    public static readonly Color AccentPurple = new Color(0.62f, 0.45f, 1f, 1f);
    public static readonly Color AccentRed = new Color(0.95f, 0.30f, 0.30f, 1f);
    public static readonly Color AccentRose = new Color(1f, 0.45f, 0.62f, 1f);

    public static readonly Color TextPrimary = new Color(0.95f, 0.96f, 0.98f, 1f);
    public static readonly Color TextSecondary = new Color(0.70f, 0.74f, 0.82f, 1f);
    public static readonly Color TextMuted = new Color(0.48f, 0.52f, 0.60f, 1f);
    public static readonly Color TextOnGold = new Color(0.10f, 0.08f, 0.04f, 1f);

    private const char HairSpace = '\u200A';

    /// <summary>
    /// Keyed by the radius after clamping, so GetRoundedRect(0) and GetRoundedRect(1) share one
    /// entry.
    /// </summary>
    private static readonly Dictionary<int, Sprite> roundedRects = new Dictionary<int, Sprite>();
    private static Sprite whitePixel;
    private static Sprite mcIcon;
    private static Sprite ccIcon;
    private static Sprite usdIcon;
    private static Font font;

    private static Font DefaultFont
    {
        get
        {
            // Loaded on first use from Unity's built-in LegacyRuntime.ttf and then reused; a
            // destroyed font compares equal to null and is loaded again.
            if (font == null) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            return font;
        }
    }

    // ---------- Sprites ----------

    /// <summary>A white rounded rectangle (meant for Image.Type.Sliced), one per radius.</summary>
    public static Sprite GetRoundedRect(int radius)
    {
        // A radius below 1 is raised to 1, so the smallest texture is 4 by 4 pixels.
        radius = Mathf.Max(1, radius);
        // The null check catches a cached sprite whose Unity object was destroyed; that radius is
        // then rebuilt and its entry replaced below.
        if (roundedRects.TryGetValue(radius, out Sprite cached) && cached != null) return cached;

        // Two corner circles plus a two-pixel middle strip: radius 20 gives a 42 by 42 texture.
        int size = radius * 2 + 2;
        Sprite sprite = MakeSprite("RoundedRect_" + radius, size, (x, y) =>
        {
            // Distance outside the rounded corner, measured from the corner circle's centre.
            float cx = Mathf.Clamp(x, radius, size - radius);
            // Clamping the pixel into the inner square [radius, size - radius] finds the nearest
            // point of that square, so the distance below is zero anywhere inside it and grows
            // only in the corners and edge bands.
            float cy = Mathf.Clamp(y, radius, size - radius);
            float dx = x - cx, dy = y - cy;
            // The alpha is 1 up to radius - 0.5 from the inner square and 0 beyond radius + 0.5, a
            // one-pixel soft edge. With radius 20, the pixel centre (0.5, 0.5) lies about 27.6
            // away and gets 0, while (21.5, 0.5) lies 19.5 away and gets 1.
            return Mathf.Clamp01(radius + 0.5f - Mathf.Sqrt(dx * dx + dy * dy));
        });
        roundedRects[radius] = sprite;
        return sprite;
    }

    public static Sprite GetWhitePixel()
    {
        // Fully opaque 4 by 4 white, used wherever a flat tinted rectangle is needed.
        if (whitePixel == null) whitePixel = MakeSprite("WhitePixel", 4, (x, y) => 1f);
        return whitePixel;
    }

    /// <summary>Coin disc for MC prices.</summary>
    public static Sprite GetMcIcon()
    {
        // A disc of radius 15 centred in a 32-pixel texture, with the one-pixel soft edge from
        // Disc.
        if (mcIcon == null) mcIcon = MakeSprite("McIcon", 32, (x, y) => Disc(x, y, 16f, 15f));
        return mcIcon;
    }

    /// <summary>Crystal diamond for CC prices.</summary>
    public static Sprite GetCcIcon()
    {
        if (ccIcon == null)
            ccIcon = MakeSprite("CcIcon", 32, (x, y) => Mathf.Clamp01(15.5f - (Mathf.Abs(x - 16f) + Mathf.Abs(y - 16f))));
        return ccIcon;
    }

    /// <summary>Ring, used for USD prices and list bullets.</summary>
    public static Sprite GetUsdIcon()
    {
        if (usdIcon == null)
            usdIcon = MakeSprite("UsdIcon", 32, (x, y) => Mathf.Min(Disc(x, y, 16f, 15f), 1f - Disc(x, y, 16f, 9f)));
        return usdIcon;
    }

    private static float Disc(float x, float y, float centre, float radius)
    {
        float dx = x - centre, dy = y - centre;
        // Linear coverage: at distance 15 from the centre with radius 15 the alpha is 0.5, and it
        // reaches 1 at 14.5 and 0 at 15.5.
        return Mathf.Clamp01(radius + 0.5f - Mathf.Sqrt(dx * dx + dy * dy));
    }

    private static Sprite MakeSprite(string name, int size, System.Func<float, float, float> alphaAt)
    {
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.name = name;
        // Clamp stops bilinear filtering from blending one edge with the opposite edge.
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
                pixels[y * size + x] = new Color(1f, 1f, 1f, alphaAt(x + 0.5f, y + 0.5f));
        }
        tex.SetPixels(pixels);
        // Apply uploads the pixels to the GPU; without it the sprite would render blank.
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
    }

    // ---------- Text ----------

    /// <summary>A Text child stretched over its parent; callers set their own anchors afterwards.</summary>
    public static Text MakeText(Transform parent, string name, string text, int size, TextAnchor anchor, Color color,
        bool bold = false, FontStyle style = FontStyle.Normal)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays false keeps the local values that Stretch sets next, relative to the
        // new parent.
        go.transform.SetParent(parent, false);
        Stretch(go.GetComponent<RectTransform>());

        Text t = go.AddComponent<Text>();
        t.font = DefaultFont;
        t.text = text;
        t.fontSize = size;
        t.alignment = anchor;
        t.color = color;
        if (bold)
            style = style == FontStyle.Italic || style == FontStyle.BoldAndItalic ? FontStyle.BoldAndItalic : FontStyle.Bold;
        t.fontStyle = style;
        // Labels ignore raycasts, so clicks pass through them to the button or card beneath.
        t.raycastTarget = false;
        return t;
    }

    /// <summary>Inserts <paramref name="spacing"/> hair spaces between letters, since legacy Text has no tracking.</summary>
    public static string SpaceLetters(string text, int spacing)
    {
        // Null, empty or spacing of zero or less returns the input unchanged.
        if (string.IsNullOrEmpty(text) || spacing <= 0) return text;
        // An upper bound on the output length: n characters plus (n - 1) × spacing hair spaces
        // never exceed n × (spacing + 1).
        var sb = new StringBuilder(text.Length * (spacing + 1));
        for (int i = 0; i < text.Length; i++)
        {
            // Spaces go only between characters, never after the last: "AB" with spacing 2 gives
            // A, two hair spaces, B.
            if (i > 0) sb.Append(HairSpace, spacing);
            sb.Append(text[i]);
        }
        return sb.ToString();
    }

    public static Text MakeCardTitle(Transform parent, string text)
    {
        return MakeText(parent, "CardTitle", text, 28, TextAnchor.MiddleLeft, TextPrimary, true);
    }

    public static Text MakeBody(Transform parent, string text)
    {
        return MakeText(parent, "Body", text, 16, TextAnchor.UpperLeft, TextSecondary);
    }

    public static Text MakeCardPrice(Transform parent, string text, Color color)
    {
        return MakeText(parent, "Price", text, 32, TextAnchor.MiddleLeft, color, true);
    }

    // ---------- Panels, cards, buttons ----------

    /// <summary>A screen-space overlay canvas scaled from 1920x1080, sorted at <paramref name="sortingOrder"/>.</summary>
    public static Canvas MakeOverlayCanvas(string name, Transform parent, int sortingOrder)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // With no parent the canvas is a root object in the scene.
        if (parent != null) go.transform.SetParent(parent, false);
        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        CanvasScaler scaler = go.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // A value of 0.5 weights width and height equally when the screen's aspect differs from
        // 16:9.
        scaler.matchWidthOrHeight = 0.5f;
        // The raycaster lets buttons on this canvas receive pointer events.
        go.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    /// <summary>A full-screen panel with the themed background; it blocks clicks to what lies beneath.</summary>
    public static GameObject MakePanel(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        Stretch(go.GetComponent<RectTransform>());
        Image img = go.GetComponent<Image>();
        img.sprite = GetWhitePixel();
        img.color = BgPanel;
        // This raycast target is what stops clicks from reaching anything beneath the panel.
        img.raycastTarget = true;
        return go;
    }

    /// <summary>A rounded card filling its parent, with an optional border and drop shadow.</summary>
    public static GameObject MakeCard(Transform parent, string name, Color bg, int cornerRadius = 20,
        Color? borderColor = null, bool includeShadow = false)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        Stretch(go.GetComponent<RectTransform>());
        Image img = go.GetComponent<Image>();
        img.sprite = GetRoundedRect(cornerRadius);
        img.type = Image.Type.Sliced;
        img.color = bg;
        img.raycastTarget = true;

        if (includeShadow)
        {
            Shadow shadow = go.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.55f);
            // Draws a copy of the card 8 units lower in translucent black.
            shadow.effectDistance = new Vector2(0f, -8f);
        }
        if (borderColor.HasValue)
        {
            Outline border = go.AddComponent<Outline>();
            border.effectColor = borderColor.Value;
            // Outline draws offset copies in the border colour around the card, which shows as a
            // 2-unit rim.
            border.effectDistance = new Vector2(2f, -2f);
        }
        return go;
    }

    /// <summary>A small pill label pinned to a corner of <paramref name="parent"/>.</summary>
    public static GameObject AddBadge(Transform parent, string text, Color bg, Color textColor,
        TextAnchor corner, float inset, float padding)
    {
        const int fontSize = 14;
        var go = new GameObject("Badge", typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        Vector2 cornerPoint = CornerOf(corner);
        rt.anchorMin = cornerPoint;
        rt.anchorMax = cornerPoint;
        // Anchors and pivot sit on the same corner, so anchoredPosition is measured straight from
        // that corner.
        rt.pivot = cornerPoint;
        // Pushed inward from the corner by the inset.
        rt.anchoredPosition = new Vector2((0.5f - cornerPoint.x) * 2f * inset, (0.5f - cornerPoint.y) * 2f * inset);
        // Width is an estimate from the character count, about 8.7 units per character at size 14
        // plus four paddings: "NEW" with padding 4 gives about 42 by 22.
        rt.sizeDelta = new Vector2(text.Length * fontSize * 0.62f + padding * 4f, fontSize + padding * 2f);

        Image img = go.GetComponent<Image>();
        img.sprite = GetRoundedRect(8);
        img.type = Image.Type.Sliced;
        img.color = bg;
        img.raycastTarget = false;

        MakeText(go.transform, "Label", text, fontSize, TextAnchor.MiddleCenter, textColor, true);
        return go;
    }

    private static Vector2 CornerOf(TextAnchor corner)
    {
        int i = (int)corner;
        // TextAnchor runs UpperLeft to LowerRight in rows of three, so i % 3 picks the column (x
        // 0, 0.5 or 1) and i / 3 picks the row (y 1, 0.5 or 0). LowerRight, value 8, maps to (1,
        // 0).
        return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
    }

    /// <summary>
    /// Tints the card on hover and scales its parent (the layout anchor), so the card lifts without
    /// leaving its slot.
    /// </summary>
    public static void AttachHoverLift(GameObject card, Color hoverColor, float lift = 1.03f)
    {
        HoverLift hover = card.GetComponent<HoverLift>();
        // An existing component is reused, so a second call updates its settings instead of
        // stacking a second lift.
        if (hover == null) hover = card.AddComponent<HoverLift>();
        hover.hoverColor = hoverColor;
        hover.lift = lift;
    }

    /// <summary>A themed button; its label is a child Text whose text is exactly <paramref name="label"/>.</summary>
    public static GameObject MakeButton(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
        string label, Color bgColor, UnityAction onClick, Font labelFont, int fontSize)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = Vector2.zero;
        // Zero offsets make the anchors alone fix the button's rectangle within its parent.
        rt.offsetMax = Vector2.zero;

        Image img = go.GetComponent<Image>();
        img.sprite = GetRoundedRect(10);
        img.type = Image.Type.Sliced;
        img.color = bgColor;

        Button btn = go.GetComponent<Button>();
        // The button's colour transitions act on this rounded image.
        btn.targetGraphic = img;
        if (onClick != null) btn.onClick.AddListener(onClick);

        Text text = MakeText(go.transform, "Label", label, fontSize, TextAnchor.MiddleCenter, TextPrimary, true);
        // A null font keeps the default font from MakeText.
        if (labelFont != null) text.font = labelFont;

        go.AddComponent<UIButtonSound>();
        return go;
    }

    private static void Stretch(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        // Zero offsets with anchors from 0 to 1 make the rectangle fill its parent exactly.
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Pointer callbacks reach this component only through a raycast hit on the card, which is why
    /// MakeCard leaves the card's image as a raycast target.
    /// </summary>
    private sealed class HoverLift : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Color hoverColor;
        public float lift = 1.03f;

        private Image image;
        private Color baseColor;
        private Vector3 baseScale = Vector3.one;
        private bool hovered;

        void Awake()
        {
            image = GetComponent<Image>();
            if (image != null) baseColor = image.color;
            // Starting values only; OnPointerEnter reads the colour and scale again on every
            // hover.
            if (transform.parent != null) baseScale = transform.parent.localScale;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Without this guard a repeated enter would store the already lifted scale as the base
            // and lift it again, compounding the scale.
            if (hovered) return;
            hovered = true;
            if (image != null)
            {
                // Re-read here so that a colour set by other code between hovers is the one
                // restored.
                baseColor = image.color;
                image.color = hoverColor;
            }
            if (transform.parent != null)
            {
                baseScale = transform.parent.localScale;
                // With lift 1.03 and a parent at scale 1, the parent grows to 1.03 on every axis.
                transform.parent.localScale = baseScale * lift;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Restore();
        }

        void OnDisable()
        {
            // Disabling sends no exit event, so a card hidden while hovered would otherwise stay
            // tinted and scaled when shown again.
            Restore();
        }

        private void Restore()
        {
            // Does nothing when not hovered, so an exit without an enter, or a disable while idle,
            // never writes back stale base values.
            if (!hovered) return;
            hovered = false;
            if (image != null) image.color = baseColor;
            if (transform.parent != null) transform.parent.localScale = baseScale;
        }
    }
}
