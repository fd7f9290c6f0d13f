using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class MainMenuUI : MonoBehaviour
{
    #region Hub Menu - Store

    private void BuildFeaturedCard(RectTransform parent, Vector2 position, Vector2 sizePct, string eyebrow, string title, string description, string priceText, string[] perks, string buyText, Action onBuy)
    {
        // Outer anchor for the card (gives the card something to grow with).
        GameObject anchorGO = new GameObject(
            "Featured_" + title + "_Anchor",
            typeof(RectTransform));
        anchorGO.transform.SetParent(parent, false);
        RectTransform cardAnchor = anchorGO.GetComponent<RectTransform>();
        // position and sizePct are fractions of the parent. For example, (0,0.5) with (1,0.5)
        // covers the top half, inset 12px on every side.
        cardAnchor.anchorMin = position;
        cardAnchor.anchorMax = new Vector2(position.x + sizePct.x, position.y + sizePct.y);
        cardAnchor.offsetMin = new Vector2(12, 12);
        cardAnchor.offsetMax = new Vector2(-12, -12);

        // Card body — dark navy BgFeatured tone with purple accent border.
        GameObject cardGO = UITheme.MakeCard(cardAnchor, "Featured_" + title, UITheme.BgFeatured,
            cornerRadius: 28, borderColor: UITheme.AccentPurple, includeShadow: true);
        RectTransform cardRT = cardGO.GetComponent<RectTransform>();

        // Eyebrow label (rose, letter-spaced, caps).
        RectTransform eyebrowRT = UITheme.MakeText(cardRT, "Eyebrow",
            UITheme.SpaceLetters(eyebrow, 4), 13, TextAnchor.MiddleLeft,
            UITheme.AccentRose, bold: true).GetComponent<RectTransform>();
        eyebrowRT.anchorMin = new Vector2(0.04f, 0.78f);
        eyebrowRT.anchorMax = new Vector2(0.55f, 0.90f);
        eyebrowRT.offsetMin = Vector2.zero;
        eyebrowRT.offsetMax = Vector2.zero;

        // Title — large bold heavy with black drop shadow.
        Text titleText = UITheme.MakeText(cardRT, "Title",
            UITheme.SpaceLetters(title, 5), 56, TextAnchor.MiddleLeft,
            UITheme.TextPrimary, bold: true);
        Outline titleOut = titleText.GetComponent<Outline>();
        // This styling is applied only when MakeText added an Outline.
        if (titleOut != null)
        {
            titleOut.effectColor = new Color(0f, 0f, 0f, 0.9f);
            titleOut.effectDistance = new Vector2(3f, -3f);
        }
        RectTransform titleRT = titleText.GetComponent<RectTransform>();
        titleRT.anchorMin = new Vector2(0.04f, 0.52f);
        titleRT.anchorMax = new Vector2(0.55f, 0.80f);
        titleRT.offsetMin = Vector2.zero;
        titleRT.offsetMax = Vector2.zero;

        // Description — muted text under the title.
        RectTransform descRT = UITheme.MakeText(cardRT, "Desc",
            description, 18, TextAnchor.UpperLeft,
            UITheme.TextSecondary).GetComponent<RectTransform>();
        descRT.anchorMin = new Vector2(0.04f, 0.36f);
        descRT.anchorMax = new Vector2(0.55f, 0.50f);
        descRT.offsetMin = Vector2.zero;
        descRT.offsetMax = Vector2.zero;

        // Price — large gold.
        Text priceTxt = UITheme.MakeCardPrice(cardRT, priceText, UITheme.AccentGold);
        // Override the default size so the price reads big on the featured card.
        priceTxt.fontSize = 60;
        RectTransform priceRT = priceTxt.GetComponent<RectTransform>();
        priceRT.anchorMin = new Vector2(0.04f, 0.08f);
        priceRT.anchorMax = new Vector2(0.30f, 0.32f);
        priceRT.offsetMin = Vector2.zero;
        priceRT.offsetMax = Vector2.zero;

        // Buy button — gold pill, dark text.
        MakeIconButton(cardRT, "BuyBtn", buyText,
            new Vector2(0.30f, 0.10f), new Vector2(0.55f, 0.28f),
            UITheme.AccentGold, UITheme.TextOnGold, onBuy);

        // "WHAT'S INSIDE" perks list — right side, green-tinted bullets.
        if (perks != null && perks.Length > 0)
        {
            // Subtle vertical divider between left block and perks block.
            GameObject dividerGO = new GameObject("Divider", typeof(RectTransform), typeof(Image));
            dividerGO.transform.SetParent(cardRT, false);
            RectTransform dividerRT = dividerGO.GetComponent<RectTransform>();
            // Equal x anchors give zero width, so the 2px sizeDelta sets the width. A sizeDelta y
            // of 0 lets the height follow the anchors.
            dividerRT.anchorMin = new Vector2(0.58f, 0.18f);
            dividerRT.anchorMax = new Vector2(0.58f, 0.82f);
            dividerRT.sizeDelta = new Vector2(2, 0);
            Image dividerImg = dividerGO.GetComponent<Image>();
            dividerImg.sprite = UITheme.GetWhitePixel();
            dividerImg.color = new Color(1f, 1f, 1f, 0.10f);
            dividerImg.raycastTarget = false;

            // "WHAT'S INSIDE" header (purple, bold, letter-spaced).
            RectTransform perksHdr = UITheme.MakeText(cardRT, "PerksHdr",
                UITheme.SpaceLetters("WHAT'S INSIDE", 3), 13, TextAnchor.MiddleLeft,
                UITheme.AccentPurple, bold: true).GetComponent<RectTransform>();
            perksHdr.anchorMin = new Vector2(0.62f, 0.78f);
            perksHdr.anchorMax = new Vector2(0.96f, 0.90f);
            perksHdr.offsetMin = Vector2.zero;
            perksHdr.offsetMax = Vector2.zero;

            // Bullets — stacked rows in the right block. Green-tinted icon + white text.
            float topY = 0.72f;
            float step = 0.13f;
            for (int i = 0; i < perks.Length; i++)
            {
                // Each row is 0.13 tall with an 85% text band, so row 0 spans 0.6095–0.72 and row
                // 4 spans 0.0895–0.20. Rows from index 5 reach below the card's bottom edge.
                float rowMax = topY - step * i;
                float rowMin = rowMax - step * 0.85f;

                GameObject bullet = new GameObject("Bullet_" + i,
                    typeof(RectTransform), typeof(Image));
                bullet.transform.SetParent(cardRT, false);
                RectTransform bulletRT = bullet.GetComponent<RectTransform>();
                // Equal min and max make a zero-size anchor point. With the left pivot, the 14px
                // icon starts at x=0.62 and extends right toward the text column at 0.66. The 0.02
                // drop moves it down from the row's midpoint.
                bulletRT.anchorMin = new Vector2(0.62f, (rowMax + rowMin) * 0.5f - 0.02f);
                bulletRT.anchorMax = new Vector2(0.62f, (rowMax + rowMin) * 0.5f - 0.02f);
                bulletRT.sizeDelta = new Vector2(14, 14);
                bulletRT.pivot = new Vector2(0f, 0.5f);
                Image bulletImg = bullet.GetComponent<Image>();
                bulletImg.sprite = UITheme.GetUsdIcon();
                bulletImg.color = UITheme.AccentEmerald;
                bulletImg.raycastTarget = false;

                RectTransform textRT = UITheme.MakeText(cardRT, "Perk_" + i, perks[i],
                    18, TextAnchor.MiddleLeft, UITheme.TextPrimary).GetComponent<RectTransform>();
                textRT.anchorMin = new Vector2(0.66f, rowMin);
                textRT.anchorMax = new Vector2(0.96f, rowMax);
                textRT.offsetMin = Vector2.zero;
                textRT.offsetMax = Vector2.zero;
            }
        }

        // Hover: slightly lighter background and a small lift on pointer enter.
        Color hoverCardBg = new Color(
            UITheme.BgFeatured.r + 0.03f,
            UITheme.BgFeatured.g + 0.03f,
            UITheme.BgFeatured.b + 0.05f,
            1f);
        // 1.015 is the lift passed to AttachHoverLift. The hover colour adds 0.03/0.03/0.05 to the
        // base tone.
        UITheme.AttachHoverLift(cardGO, hoverCardBg, 1.015f);
    }

    /// <summary>
    /// Shared button maker for featured + secondary store cards. Background is
    /// solid (driven by caller from UITheme tokens), label centered, darker tint on press.
    /// </summary>
    private GameObject MakeIconButton(Transform parent, string name, string label,
        Vector2 anchorMin, Vector2 anchorMax, Color bg, Color textColor, Action onClick)
    {
        GameObject btnGO = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
        btnGO.transform.SetParent(parent, false);

        RectTransform rect = btnGO.GetComponent<RectTransform>();
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        Image img = btnGO.GetComponent<Image>();
        // 12px rounded corners.
        img.sprite = UITheme.GetRoundedRect(12);
        // Sliced drawing keeps the corner radius from stretching with the button, as long as the
        // sprite has borders.
        img.type = Image.Type.Sliced;
        // White, so the colour block below tints it to bg instead of multiplying bg by itself.
        img.color = Color.white;
        img.raycastTarget = true;

        Button btn = btnGO.GetComponent<Button>();
        btn.targetGraphic = img;

        ColorBlock colors = btn.colors;
        colors.normalColor = bg;
        colors.highlightedColor = Color.Lerp(bg, Color.white, 0.15f);
        colors.pressedColor = Color.Lerp(bg, Color.black, 0.2f);
        // A button that keeps focus after a click looks the same as hover instead of showing a
        // separate colour.
        colors.selectedColor = colors.highlightedColor;
        // Halving only RGB keeps the caller's alpha when the button is disabled.
        colors.disabledColor = new Color(bg.r * 0.5f, bg.g * 0.5f, bg.b * 0.5f, bg.a);
        colors.fadeDuration = 0.08f;
        btn.colors = colors;

        // A null action leaves the button clickable with no listener, and it still plays
        // UIButtonSound.
        if (onClick != null)
            btn.onClick.AddListener(() => onClick());

        // Label — centered, letter-spaced, bold.
        RectTransform labelRT = UITheme.MakeText(btnGO.transform, "Label",
            UITheme.SpaceLetters(label, 2), 24, TextAnchor.MiddleCenter,
            textColor, bold: true).GetComponent<RectTransform>();
        // The label stretches over the whole button, so centring follows the button's size.
        labelRT.anchorMin = Vector2.zero;
        labelRT.anchorMax = Vector2.one;
        labelRT.offsetMin = Vector2.zero;
        labelRT.offsetMax = Vector2.zero;

        btnGO.AddComponent<UIButtonSound>();

        return btnGO;
    }

    /// <summary>
    /// The Text is returned so the caller can update the amount later without searching the pill.
    /// </summary>
    private Text BuildCurrencyPill(Transform parent, string name,
        Vector2 anchorMin, Vector2 anchorMax, Sprite icon, Color tint, string initialAmount)
    {
        // Pill container — neutral-dark surface with rounded corners.
        GameObject container = new GameObject(name, typeof(RectTransform), typeof(Image));
        container.transform.SetParent(parent, false);
        RectTransform cRT = container.GetComponent<RectTransform>();
        cRT.anchorMin = anchorMin;
        cRT.anchorMax = anchorMax;
        // Insets of 4px at the sides and 8px at the top and bottom keep neighbouring pills apart.
        cRT.offsetMin = new Vector2(4, 8);
        cRT.offsetMax = new Vector2(-4, -8);
        Image cImg = container.GetComponent<Image>();
        cImg.sprite = UITheme.GetRoundedRect(18);
        cImg.type = Image.Type.Sliced;
        cImg.color = UITheme.BgCard;
        cImg.raycastTarget = false;

        // Icon (left portion of pill).
        GameObject iconGO = new GameObject("Icon", typeof(RectTransform), typeof(Image));
        iconGO.transform.SetParent(cRT, false);
        RectTransform iconRT = iconGO.GetComponent<RectTransform>();
        iconRT.anchorMin = new Vector2(0.06f, 0.18f);
        iconRT.anchorMax = new Vector2(0.32f, 0.82f);
        iconRT.offsetMin = Vector2.zero;
        iconRT.offsetMax = Vector2.zero;
        Image iconImg = iconGO.GetComponent<Image>();
        iconImg.sprite = icon;
        iconImg.color = tint;
        iconImg.raycastTarget = false;
        // FitInParent keeps the sprite's proportions inside the anchor box instead of stretching
        // it.
        iconGO.AddComponent<AspectRatioFitter>().aspectMode = AspectRatioFitter.AspectMode.FitInParent;

        // Amount text — large, bold, primary text.
        Text amountTxt = UITheme.MakeText(cRT, "Amount", initialAmount ?? "—", 24,
            TextAnchor.MiddleRight, UITheme.TextPrimary, bold: true);
        RectTransform amountRT = amountTxt.GetComponent<RectTransform>();
        amountRT.anchorMin = new Vector2(0.34f, 0f);
        amountRT.anchorMax = new Vector2(0.94f, 1f);
        amountRT.offsetMin = Vector2.zero;
        amountRT.offsetMax = Vector2.zero;

        return amountTxt;
    }

    private void SwitchStoreSection(int idx)
    {
        // Clamp to the four store sections.
        currentStoreSection = Mathf.Clamp(idx, 0, 3);
        for (int i = 0; i < 4; i++)
        {
            bool active = (i == currentStoreSection);
            // Null slots are skipped, so a section that was never built does not throw.
            if (storeSectionContents[i] != null)
                storeSectionContents[i].SetActive(active);
            if (storeSectionUnderlines[i] != null)
                storeSectionUnderlines[i].SetActive(active);
            if (storeSectionTabs[i] != null)
            {
                // Only the first Text under the tab is recolored.
                Text tabLabel = storeSectionTabs[i].GetComponentInChildren<Text>();
                if (tabLabel != null)
                    tabLabel.color = active ? UITheme.TextPrimary : UITheme.TextSecondary;
            }
        }
    }

    private string GetMcDisplay()
    {
        MetaProgression mp = MetaProgression.Instance;
        // With no MetaProgression the display falls back to "0". N0 groups thousands, so 12345
        // shows as "12,345" under an English culture.
        if (mp == null) return "0";
        return mp.permanentCores.ToString("N0");
    }

    private string GetCcDisplay()
    {
        QuestSystem qs = QuestSystem.Instance;
        // Balance is stored in millionths; for example, 2,500,000 becomes "2.5", 3,000,000 becomes
        // "3", and 1,234 becomes "0.001". With no QuestSystem the balance reads "0".
        float cc = (qs != null ? qs.LocalCCBalanceDust : 0L) / 1_000_000f;
        // Whole amounts of 1 or more get thousands grouping. Approximately lets a float result
        // like 2.9999998 print as "3" rather than "3" with a fraction.
        if (cc >= 1f && Mathf.Approximately(cc, Mathf.Round(cc)))
            return Mathf.Round(cc).ToString("N0");
        return cc.ToString("0.###");
    }

    private void OnStoreClicked()
    {
        // Hide everything else first so only the Store panel ends up active.
        HideAll();
        if (storePanel != null) storePanel.SetActive(true);
        // The preview camera is created disabled and is turned on only here or in
        // AttachStoreSkinPreview.
        if (storeSkinCam != null) storeSkinCam.enabled = true;

        // Refresh balances on open
        if (storeMcAmountText != null)
            storeMcAmountText.text = GetMcDisplay();
        RefreshAllCcDisplays();

        // Pull fresh balance/config from the server.
        KickServerRefreshIfAuthed();

        // Restore the last selected section when opening Store.
        SwitchStoreSection(currentStoreSection);

        // No selection is active at open — clear the selection ring.
        MoveArrowTo((RectTransform)null);
    }

    private void OnStoreBackClicked()
    {
        // Hide the Store panel, which also hides the preview image, before showing the hub.
        HideAll();
        if (hubPanel != null) hubPanel.SetActive(true);
        RefreshHub();
    }

    /// <summary>
    /// Destroys the existing PETS &amp; SKINS section and builds a fresh one
    /// under the same parent, restoring the original active state.
    /// </summary>
    private void RebuildPetsSkinsSection()
    {
        if (storeSectionContents[1] == null) return;
        RectTransform parent = storeSectionContents[1].transform.parent as RectTransform;
        if (parent == null) return;
        // Read the state before Destroy so a hidden section stays hidden after the rebuild.
        bool wasActive = storeSectionContents[1].activeSelf;
        // Destroy is deferred to the end of the frame, so the old and new sections share the
        // parent for the rest of this frame.
        Destroy(storeSectionContents[1]);
        storeSectionContents[1] = BuildPetsSkinsSection(parent);
        if (storeSectionContents[1] != null)
            storeSectionContents[1].SetActive(wasActive);
    }

    /// <summary>
    /// Lazily build a self-contained 3D preview of the ybot skin that
    /// renders to a RenderTexture shown by the Store's character skin card.
    /// Instantiates the modelPrefab, sets up its Animator with controller +
    /// avatarOverride, and points a dedicated camera (depth = -9) at the
    /// output RenderTexture. The camera stays disabled until Store opens.
    /// </summary>
    private void EnsureStoreSkinPreview()
    {
        if (storeSkinPreviewSetupTried) return;
        // The flag is set before the try, so setup runs at most once and a failed attempt is never
        // repeated.
        storeSkinPreviewSetupTried = true;

        try
        {
            // Store shell: always preview ybot.
            CharacterSkinDef skin = CharacterSkinManager.Instance != null
                ? CharacterSkinManager.Instance.LoadSkin(StorePreviewSkinId)
                : Resources.Load<CharacterSkinDef>("CharacterSkins/" + StorePreviewSkinId);
            if (skin == null || skin.modelPrefab == null) return;

            // Square RenderTexture for the preview.
            storeSkinRT = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
            storeSkinRT.Create();

            // Preview lives far off-stage; chosen offset keeps it clear of menu UI.
            storeSkinPreviewRoot = new GameObject("StoreSkinPreviewRoot");
            // The culling mask takes every layer, so distance from the menu scene is what keeps
            // other objects out of the preview frustum. The 20-unit far plane limits how far it
            // can see.
            storeSkinPreviewRoot.transform.position = new Vector3(300f, -600f, 0f);

            GameObject model = UnityEngine.Object.Instantiate(skin.modelPrefab, storeSkinPreviewRoot.transform);
            model.transform.localPosition = Vector3.zero;
            model.transform.localEulerAngles = new Vector3(0f, 180f, 0f); // face forward (toward camera)
            model.transform.localScale = skin.localScale;

            Animator anim = model.GetComponent<Animator>();
            if (anim == null) anim = model.AddComponent<Animator>();
            if (skin.controller != null) anim.runtimeAnimatorController = skin.controller;
            if (skin.avatarOverride != null) anim.avatar = skin.avatarOverride;
            anim.applyRootMotion = false;

            // Dedicated off-screen camera rendering into the texture.
            GameObject camGo = new GameObject("StoreSkinCam");
            camGo.transform.SetParent(storeSkinPreviewRoot.transform, false);

            storeSkinCam = camGo.AddComponent<Camera>();
            storeSkinCam.targetTexture = storeSkinRT;
            storeSkinCam.clearFlags = CameraClearFlags.SolidColor;
            storeSkinCam.backgroundColor = new Color(0.03f, 0.05f, 0.10f, 1.0f);
            storeSkinCam.cullingMask = ~0; // render all layers
            storeSkinCam.nearClipPlane = 0.1f;
            storeSkinCam.farClipPlane = 20f;
            // The lower depth makes this camera render before any camera with a higher depth.
            storeSkinCam.depth = -9f;
            storeSkinCam.aspect = 1f;
            storeSkinCam.fieldOfView = 30f;
            storeSkinCam.enabled = false; // activated on Store open

            // URP: base camera without post-processing or shadows.
            var uacd = camGo.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>()
                       ?? camGo.AddComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
            uacd.renderType = UnityEngine.Rendering.Universal.CameraRenderType.Base;
            uacd.renderPostProcessing = false;
            uacd.renderShadows = false;

            // Frame the model: bounds-based position so it fills the card.
            var renderers = model.GetComponentsInChildren<Renderer>();
            if (renderers.Length > 0)
            {
                Bounds combined = renderers[0].bounds;
                for (int i = 1; i < renderers.Length; i++)
                    combined.Encapsulate(renderers[i].bounds);

                // Fit the larger extent with ~25% padding.
                float framedHalfHeight = Mathf.Max(combined.extents.y, combined.extents.x) * 1.25f;
                // Aspect is 1, so horizontal and vertical FOV match and the larger of the x and y
                // extents decides the fit. For example, extents y=0.9 and x=0.4 give a half-height
                // of 1.125, and tan(15°)≈0.268 puts the camera about 4.2 units away. The distance
                // never drops below 1.5.
                float dist = Mathf.Max(1.5f, framedHalfHeight / Mathf.Tan(storeSkinCam.fieldOfView * 0.5f * Mathf.Deg2Rad));
                // Renderer bounds are world-space, taken after instantiation and scaling. The
                // camera sits on the -z side looking +z, which is why the model is turned 180° on
                // y.
                camGo.transform.position = new Vector3(combined.center.x, combined.center.y, combined.center.z - dist);
                camGo.transform.rotation = Quaternion.LookRotation(combined.center - camGo.transform.position, Vector3.up);
            }
            else
            {
                // Local to the preview root, this looks +z at the model from 4 units back and 1
                // unit up.
                camGo.transform.localPosition = new Vector3(0f, 1f, -4f);
                camGo.transform.localRotation = Quaternion.identity;
            }

            // Key + fill lights under the preview root.
            GameObject keyLight = new GameObject("StoreSkinKey");
            keyLight.transform.SetParent(storeSkinPreviewRoot.transform, false);
            keyLight.transform.localPosition = new Vector3(2f, 4f, -3f);
            keyLight.transform.localRotation = Quaternion.Euler(40f, -30f, 0f);
            // This is a directional light, so only its rotation affects lighting and its position
            // does not.
            Light k = keyLight.AddComponent<Light>(); k.type = LightType.Directional; k.intensity = 1.2f; k.color = new Color(1f, 0.96f, 0.90f);

            GameObject fillLight = new GameObject("StoreSkinFill");
            fillLight.transform.SetParent(storeSkinPreviewRoot.transform, false);
            fillLight.transform.localPosition = new Vector3(-2f, 2f, -2f);
            fillLight.transform.localRotation = Quaternion.Euler(20f, 150f, 0f);
            Light f = fillLight.AddComponent<Light>(); f.type = LightType.Directional; f.intensity = 0.5f; f.color = new Color(0.6f, 0.7f, 1f);
        }
        catch (Exception)
        {
            // Silent fail — preview simply won't render; Store panel still works.
            storeSkinRT = null;
            storeSkinCam = null;
        }
    }

    /// <summary>
    /// Attach the live 3D preview RawImage to the given card and activate its
    /// render camera while Store is open.
    /// </summary>
    private void AttachStoreSkinPreview(GameObject card)
    {
        EnsureStoreSkinPreview();
        // The RawImage is added only when the preview texture exists. A missing skin or a failed
        // setup leaves the card without a preview.
        if (storeSkinRT == null || card == null) return;

        // Preview sits in the upper part of the card.
        GameObject rawGO = new GameObject("YBotPreview", typeof(RectTransform), typeof(RawImage));
        rawGO.transform.SetParent(card.transform, false);
        RectTransform rawRT = rawGO.GetComponent<RectTransform>();
        rawRT.anchorMin = new Vector2(0.30f, 0.30f);
        rawRT.anchorMax = new Vector2(0.92f, 0.66f);
        rawRT.offsetMin = Vector2.zero;
        rawRT.offsetMax = Vector2.zero;
        RawImage rawImg = rawGO.GetComponent<RawImage>();
        rawImg.texture = storeSkinRT;
        rawImg.raycastTarget = false;

        // Keep the render camera enabled while Store is open, in case the card
        // is rebuilt mid-Store session.
        if (storeSkinCam != null && storePanel != null && storePanel.activeInHierarchy)
            storeSkinCam.enabled = true;
    }

    // Store-local toast: small auto-dismissing card on the store panel.
    private void ShowStoreToast(string text)
    {
        if (storePanel == null) return;
        GameObject card = new GameObject("StorePurchaseToast", typeof(RectTransform), typeof(Image));
        card.transform.SetParent(storePanel.transform, false);
        RectTransform rt = card.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0.34f, 0.08f);
        rt.anchorMax = new Vector2(0.66f, 0.17f);
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        Image bg = card.GetComponent<Image>();
        bg.color = new Color(0.08f, 0.10f, 0.14f, 0.92f);
        bg.raycastTarget = false;
        GameObject border = new GameObject("Border", typeof(RectTransform), typeof(Image));
        border.transform.SetParent(card.transform, false);
        // Index 0 puts the border before the label in draw order, so the text draws on top.
        border.transform.SetSiblingIndex(0);
        RectTransform bRT = border.GetComponent<RectTransform>();
        bRT.anchorMin = Vector2.zero;
        bRT.anchorMax = Vector2.one;
        bRT.offsetMin = new Vector2(-2f, -2f);
        bRT.offsetMax = new Vector2(2f, 2f);
        Image bImg = border.GetComponent<Image>();
        bImg.color = new Color(0.45f, 0.85f, 1.0f, 0.95f);
        bImg.raycastTarget = false;
        // The text sits inside 4%–96% by 10%–90% of the card.
        Text lbl = MakeText("Label", card.transform, 0.04f, 0.10f, 0.96f, 0.9f, text,
            30, TextAnchor.MiddleCenter, new Color(0.85f, 0.95f, 1.0f));
        if (lbl != null) lbl.fontStyle = FontStyle.Bold;
        // Each call adds its own toast at the same anchors, so rapid taps stack toasts on top of
        // one another.
        StartCoroutine(DismissStoreToast(card, 2.5f));
    }

    private IEnumerator DismissStoreToast(GameObject go, float seconds)
    {
        // Realtime waiting ignores Time.timeScale, so the toast still clears while the game is
        // paused.
        yield return new WaitForSecondsRealtime(seconds);
        // The toast may already be gone, for example destroyed along with the panel, and Unity's
        // null check covers that.
        if (go != null) UnityEngine.Object.Destroy(go);
    }

    private void OnLifetimePassClicked()
    {
        ShowStoreToast("LIFETIME PASS COMING SOON");
    }

    private void OnSeasonalPassClicked()
    {
        ShowStoreToast("SEASONAL PASS COMING SOON");
    }
    #endregion
}
