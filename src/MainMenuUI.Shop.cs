/*
 * Builds and runs the main menu's shop screen. BuildShopPanel lays out a full-screen panel from
 * anchor-based RectTransforms and calls BuildShopCard nine times, once per shopInventory slot.
 * Each card's texts, outline and buttons go into per-index arrays so later refreshes can rewrite
 * them in place. Price labels come from FormatPriceMc and FormatPriceCc, which check the stat gem
 * cooldown and Orby ownership as well as the stored prices. Buy buttons hand the card index to
 * TryBuyItem, ConfirmCcPurchaseAsync offers a yes/no modal as a Task<bool>, and
 * FinalizeShopPurchase plays feedback and redraws. Stock and restock timing come from
 * QuestSystem's server-synced state, which UpdateRestockDisplay turns into a countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Partial class containing shop panel logic: a 3x3 card grid with
/// a shopkeeper image on the left, a currency display at the top left and a
/// restock timer above the grid. Each card shows icon, name, description,
/// prices, and MC and CC buy buttons.
/// </summary>
public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Needs shopInventory to hold at least nine entries before it runs. The per-index arrays
    /// (itemIconBackgrounds, itemCardOutlines, itemNameTexts and the rest) also need nine slots,
    /// because BuildShopCard indexes all of them with 0 to 8. Children are created in drawing
    /// order, so everything added after the background renders on top of it.
    /// </summary>
    private void BuildShopPanel(Transform parent)
    {
        shopPanel = MakePanel("ShopPanel", parent);

        // Background image (full screen, rounded edges)
        var bgGo = new GameObject("ShopBG");
        bgGo.transform.SetParent(shopPanel.transform, false);
        var bgRect = bgGo.AddComponent<RectTransform>();
        bgRect.anchorMin = Vector2.zero;
        bgRect.anchorMax = Vector2.one;
        bgRect.offsetMin = Vector2.zero;
        bgRect.offsetMax = Vector2.zero;
        shopBackground = bgGo.AddComponent<RawImage>();
        shopBackground.texture = Resources.Load<Texture2D>("Shop/ShopBackground");
        // If the texture fails to load, a 30% white overlay still marks out the panel area.
        shopBackground.color = shopBackground.texture != null ? Color.white : new Color(1f, 1f, 1f, 0.3f);

        // Keep the background's aspect ratio and cover the whole panel regardless of screen size
        var bgAr = bgGo.AddComponent<AspectRatioFitter>();
        // EnvelopeParent with ratio 1.5 (width over height) makes the fitter take over the rect's
        // size. The rect grows until it covers the panel on both axes, and the overflow is cropped
        // instead of letterboxed.
        bgAr.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
        bgAr.aspectRatio = 1.5f;

        // === Left column: shopkeeper ===
        var shopkeeperColumn = new GameObject("ShopkeeperColumn");
        shopkeeperColumn.transform.SetParent(shopPanel.transform, false);
        var skColRect = shopkeeperColumn.AddComponent<RectTransform>();
        // Extended below the panel bottom so the shopkeeper spills past the bottom border.
        skColRect.anchorMin = new Vector2(0f, -0.07f);
        // The column covers the left 27% of the panel, from 7% below its bottom edge up to 68% of
        // its height.
        skColRect.anchorMax = new Vector2(0.27f, 0.68f);
        skColRect.offsetMin = Vector2.zero;
        skColRect.offsetMax = Vector2.zero;

        var skGo = new GameObject("Shopkeeper");
        skGo.transform.SetParent(shopkeeperColumn.transform, false);
        var skRect = skGo.AddComponent<RectTransform>();
        skRect.anchorMin = Vector2.zero;
        skRect.anchorMax = Vector2.one;
        skRect.offsetMin = Vector2.zero;
        skRect.offsetMax = Vector2.zero;
        var skImg = skGo.AddComponent<RawImage>();
        var skTex = Resources.Load<Texture2D>("Shop/Shopkeeper");
        skImg.texture = skTex;
        // Uses a grey, half-transparent placeholder when the shopkeeper texture is missing.
        skImg.color = skTex != null ? Color.white : new Color(0.6f, 0.6f, 0.6f, 0.5f);
        skImg.raycastTarget = false;
        // Sample only the middle third of the sheet.
        skImg.uvRect = new Rect(0.333f, 0f, 0.334f, 1f);
        shopkeeperImage = skGo;
        // Keep the portrait inside its column
        var skAr = skGo.AddComponent<AspectRatioFitter>();
        skAr.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        // A ratio of 0.5 makes the width half the height. FitInParent keeps the whole portrait
        // inside the column and leaves empty space along the longer axis.
        skAr.aspectRatio = 0.5f;

        // === Title and currency display (top left) ===
        MakeText("ShopTitle", shopPanel.transform, 0.36f, 0.88f, 0.72f, 0.97f,
            "SHOP", 36, TextAnchor.MiddleCenter, Color.white).fontStyle = FontStyle.Bold;

        var currencyPanel = new GameObject("ShopCurrencyPanel");
        currencyPanel.transform.SetParent(shopPanel.transform, false);
        var currencyRect = currencyPanel.AddComponent<RectTransform>();
        currencyRect.anchorMin = new Vector2(0.01f, 0.80f);
        currencyRect.anchorMax = new Vector2(0.28f, 0.97f);
        currencyRect.offsetMin = Vector2.zero;
        currencyRect.offsetMax = Vector2.zero;
        var currencyBg = currencyPanel.AddComponent<Image>();
        currencyBg.color = new Color(0.02f, 0.02f, 0.05f, 0.92f);
        var currencyOutline = currencyPanel.AddComponent<Outline>();
        currencyOutline.effectColor = new Color(0.55f, 0.4f, 0.85f, 0.55f);
        currencyOutline.effectDistance = new Vector2(MOBILE_FONT_SCALE, MOBILE_FONT_SCALE);

        // MC takes the upper half of the currency box and CC the lower half. Both start at zero
        // and are kept in fields so later refreshes can overwrite them.
        shopCoresText = MakeText("ShopMc", currencyPanel.transform, 0.05f, 0.50f, 0.95f, 0.98f,
            "MC: 0", 22, TextAnchor.MiddleLeft, new Color(0.3f, 1f, 0.4f));
        shopCoresText.fontStyle = FontStyle.Bold;
        shopCcText = MakeText("ShopCc", currencyPanel.transform, 0.05f, 0.02f, 0.95f, 0.50f,
            "CC: 0", 22, TextAnchor.MiddleLeft, new Color(0.85f, 0.7f, 1f));
        shopCcText.fontStyle = FontStyle.Bold;

        // === Restock timer (above the grid) ===
        var restockPanel = new GameObject("RestockPanel");
        restockPanel.transform.SetParent(shopPanel.transform, false);
        var restockRect = restockPanel.AddComponent<RectTransform>();
        restockRect.anchorMin = new Vector2(0.42f, 0.82f);
        restockRect.anchorMax = new Vector2(0.88f, 0.89f);
        restockRect.offsetMin = Vector2.zero;
        restockRect.offsetMax = Vector2.zero;
        var restockBg = restockPanel.AddComponent<Image>();
        restockBg.color = new Color(0.05f, 0.05f, 0.08f, 0.85f);
        var restockOutline = restockPanel.AddComponent<Outline>();
        restockOutline.effectColor = new Color(0.4f, 0.4f, 0.4f, 0.6f);
        restockOutline.effectDistance = new Vector2(1f, 1f);

        // The placeholder text is replaced by UpdateRestockDisplay.
        shopRestockText = MakeText("RestockTimer", restockPanel.transform, 0f, 0f, 1f, 1f,
            "Restock: 00:00", 24, TextAnchor.MiddleCenter, new Color(0.7f, 0.7f, 0.7f));
        shopRestockText.fontStyle = FontStyle.Bold;

        // === Item grid (3 columns x 3 rows) ===
        var gridGo = new GameObject("ItemGrid");
        gridGo.transform.SetParent(shopPanel.transform, false);
        var gridRect = gridGo.AddComponent<RectTransform>();
        gridRect.anchorMin = new Vector2(0.30f, 0.08f);
        gridRect.anchorMax = new Vector2(0.98f, 0.82f);
        gridRect.offsetMin = Vector2.zero;
        gridRect.offsetMax = Vector2.zero;
        var gridBg = gridGo.AddComponent<Image>();
        gridBg.color = new Color(0f, 0f, 0f, 0.72f);
        var gridOutline = gridGo.AddComponent<Outline>();
        gridOutline.effectColor = new Color(0.6f, 0.6f, 0.6f, 0.8f);
        gridOutline.effectDistance = new Vector2(2f, 2f);

        // 3x3 grid coordinates
        float cellW = 0.30f;
        float cellH = 0.30f;
        float gapX = 0.025f;
        float gapY = 0.025f;
        float startX = 0.025f;
        float topY = 0.675f;

        // The index runs left to right, then top to bottom. For example, idx 4 gives col 1 and row
        // 1, the centre card at x 0.35, y 0.35.
        for (int idx = 0; idx < 9; idx++)
        {
            int col = idx % 3;
            int row = idx / 3;
            float x = startX + col * (cellW + gapX);
            float y = topY - row * (cellH + gapY);
            BuildShopCard(idx, gridGo.transform, x, y, cellW, cellH);
        }

        // Back button
        shopNavButtons.Add(MakeButton("ShopBackBtn", shopPanel.transform, 0.55f, 0.01f, 0.75f, 0.07f, "BACK",
            new Color(0.3f, 0.3f, 0.3f), OnBackClicked, 20).GetComponent<Button>());
    }

    /// <summary>
    /// Picks a card's border colour by item type. It is used when the card is built and again by
    /// PurchaseFlash to restore the border after the white flash. Unlisted types, including Empty,
    /// get dark grey.
    /// </summary>
    private Color GetItemBorderColor(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.HealthPotion:
            case ShopItemType.HiPotion:
            case ShopItemType.SuperPotion:
                return new Color(0.2f, 0.9f, 0.3f); // green
            case ShopItemType.StatGem:
                return new Color(0.3f, 0.5f, 1f); // blue
            case ShopItemType.ManasMagnet:
                return new Color(1f, 0.9f, 0.2f); // gold
            case ShopItemType.PureWater:
                return new Color(0.2f, 0.9f, 0.9f); // cyan
            case ShopItemType.Pickaxe:
                return new Color(0.6f, 0.4f, 0.2f); // brown
            case ShopItemType.Orby:
                return new Color(1f, 0.5f, 1f); // magenta
            default:
                return new Color(0.3f, 0.3f, 0.3f);
        }
    }

    /// <summary>
    /// x, y, w and h are normalized anchors inside parent, with y as the bottom edge. The card
    /// background and outline are stored before the Empty check, so every slot has them. The name,
    /// description, price and button arrays are filled only for non-empty items.
    /// </summary>
    private void BuildShopCard(int index, Transform parent, float x, float y, float w, float h)
    {
        var item = shopInventory[index];
        var borderColor = GetItemBorderColor(item.type);

        // Card container with outline border
        var cardGo = new GameObject($"ShopCard_{index}");
        cardGo.transform.SetParent(parent, false);
        var cardRect = cardGo.AddComponent<RectTransform>();
        cardRect.anchorMin = new Vector2(x, y);
        cardRect.anchorMax = new Vector2(x + w, y + h);
        cardRect.offsetMin = Vector2.zero;
        cardRect.offsetMax = Vector2.zero;

        var cardImg = cardGo.AddComponent<Image>();
        cardImg.color = new Color(0.1f, 0.08f, 0.06f, 0.9f);
        itemIconBackgrounds[index] = cardImg;

        var cardOutline = cardGo.AddComponent<Outline>();
        cardOutline.effectColor = borderColor;
        cardOutline.effectDistance = new Vector2(2f, 2f);
        itemCardOutlines[index] = cardOutline;

        // Empty slots get only a centred label and no buy buttons, so they add nothing to
        // shopNavButtons.
        if (item.type == ShopItemType.Empty)
        {
            MakeText($"ShopEmpty_{index}", cardGo.transform, Vector2.zero, Vector2.one,
                "- COMING SOON -", 14, TextAnchor.MiddleCenter, new Color(0.4f, 0.4f, 0.4f));
            return;
        }

        // Icon area (left portion)
        var iconGo = new GameObject($"ShopIcon_{index}");
        iconGo.transform.SetParent(cardGo.transform, false);
        var iconRect = iconGo.AddComponent<RectTransform>();
        iconRect.anchorMin = new Vector2(0.05f, 0.78f);
        iconRect.anchorMax = new Vector2(0.22f, 0.95f);
        iconRect.offsetMin = Vector2.zero;
        iconRect.offsetMax = Vector2.zero;
        var iconBg = iconGo.AddComponent<Image>();
        // GetItemIcon returns a label and a colour as a tuple. The colour keeps its RGB, but its
        // alpha is replaced with 0.9.
        var iconInfo = RunHUD.GetItemIcon(item.type);
        iconBg.color = new Color(iconInfo.Item2.r, iconInfo.Item2.g, iconInfo.Item2.b, 0.9f);
        MakeText($"ShopIconLabel_{index}", iconGo.transform, Vector2.zero, Vector2.one,
            iconInfo.Item1, 14, TextAnchor.MiddleCenter, Color.white).fontStyle = FontStyle.Bold;

        // Name
        itemNameTexts[index] = MakeText($"ShopName_{index}", cardGo.transform,
            new Vector2(0.24f, 0.78f), new Vector2(0.95f, 0.95f),
            item.name, 16, TextAnchor.MiddleLeft, Color.white);
        itemNameTexts[index].fontStyle = FontStyle.Bold;

        // Description
        itemDescTexts[index] = MakeText($"ShopDesc_{index}", cardGo.transform,
            new Vector2(0.05f, 0.35f), new Vector2(0.95f, 0.75f),
            item.description, 11, TextAnchor.MiddleCenter, new Color(0.7f, 0.7f, 0.7f));
        // Descriptions wrap horizontally and overflow vertically, so long text spills below its
        // box instead of being cut off.
        itemDescTexts[index].horizontalOverflow = HorizontalWrapMode.Wrap;
        itemDescTexts[index].verticalOverflow = VerticalWrapMode.Overflow;

        // Price (currency row)
        itemPriceTexts[index] = MakeText($"ShopPrice_{index}", cardGo.transform,
            new Vector2(0.05f, 0.18f), new Vector2(0.5f, 0.35f),
            FormatPriceMc(index), 13, TextAnchor.MiddleCenter, new Color(0.3f, 1f, 0.3f));
        itemPriceTexts[index].fontStyle = FontStyle.Bold;
        itemPriceCcTexts[index] = MakeText($"ShopPriceCc_{index}", cardGo.transform,
            new Vector2(0.5f, 0.18f), new Vector2(0.95f, 0.35f),
            FormatPriceCc(index), 13, TextAnchor.MiddleCenter, new Color(0.85f, 0.7f, 1f));
        itemPriceCcTexts[index].fontStyle = FontStyle.Bold;

        // MC buy button (left half of the card bottom)
        int capturedIndex = index;
        itemBuyButtons[index] = BuildShopBuyButton(cardGo.transform,
            $"ShopBuyMc_{index}", "MC",
            new Vector2(0.05f, 0.02f), new Vector2(0.48f, 0.18f),
            borderColor, () => TryBuyItem(capturedIndex, false));
        shopNavButtons.Add(itemBuyButtons[index]);

        // CC buy button (right half of the card bottom)
        itemBuyCcButtons[index] = BuildShopBuyButton(cardGo.transform,
            $"ShopBuyCc_{index}", "CC",
            new Vector2(0.52f, 0.02f), new Vector2(0.95f, 0.18f),
            new Color(0.55f, 0.4f, 0.85f), () => TryBuyItem(capturedIndex, true));
        shopNavButtons.Add(itemBuyCcButtons[index]);
    }

    /// <summary>
    /// Builds one styled clickable button (used for the shop cards and the CC confirm modal).
    /// </summary>
    private Button BuildShopBuyButton(Transform parent, string name, string label,
        Vector2 anchorMin, Vector2 anchorMax, Color borderColor, UnityAction onClick)
    {
        var btnGo = new GameObject(name);
        btnGo.transform.SetParent(parent, false);
        var btnRect = btnGo.AddComponent<RectTransform>();
        btnRect.anchorMin = anchorMin;
        btnRect.anchorMax = anchorMax;
        btnRect.offsetMin = Vector2.zero;
        btnRect.offsetMax = Vector2.zero;

        var btnImg = btnGo.AddComponent<Image>();
        btnImg.color = new Color(0.08f, 0.08f, 0.08f, 0.9f);
        var btnOutline = btnGo.AddComponent<Outline>();
        btnOutline.effectColor = borderColor;
        btnOutline.effectDistance = new Vector2(1f, 1f);

        var btn = btnGo.AddComponent<Button>();
        btn.targetGraphic = btnImg;
        btn.onClick.AddListener(onClick);
        var colors = btn.colors;
        colors.normalColor = Color.white;
        // A highlight value above 1 brightens the fill when multiplied with the image colour, and
        // the pressed value darkens it.
        colors.highlightedColor = new Color(1.3f, 1.3f, 1.3f);
        colors.pressedColor = new Color(0.7f, 0.7f, 0.7f);
        btn.colors = colors;

        MakeText(name + "_Label", btnGo.transform, Vector2.zero, Vector2.one,
            label, 12, TextAnchor.MiddleCenter, Color.white).fontStyle = FontStyle.Bold;

        btnGo.AddComponent<UIButtonSound>();
        return btn;
    }

    /// <summary>
    /// Shows a confirmation modal before a CC purchase.
    /// Returns true if the user confirms, false if they cancel.
    /// </summary>
    private Task<bool> ConfirmCcPurchaseAsync(ShopItem item)
    {
        var tcs = new TaskCompletionSource<bool>();

        // Find the canvas the modal should parent into. Prefer menuCanvas and
        // fall back to UIHelper's canvas lookup if that's missing.
        Canvas canvasCmp = menuCanvas != null ? menuCanvas.GetComponent<Canvas>() : null;
        if (canvasCmp == null) canvasCmp = UIHelper.FindUICanvas("CC confirm");
        if (canvasCmp == null)
        {
            tcs.SetResult(false);
            return tcs.Task;
        }

        var modalRoot = new GameObject("CcPurchaseConfirmModal");
        modalRoot.transform.SetParent(canvasCmp.transform, false);
        var modalFillRect = modalRoot.AddComponent<RectTransform>();
        modalFillRect.anchorMin = Vector2.zero;
        modalFillRect.anchorMax = Vector2.one;
        modalFillRect.offsetMin = Vector2.zero;
        modalFillRect.offsetMax = Vector2.zero;
        // The full-screen dark fill is a raycast target, so clicks cannot reach the menu
        // underneath until the modal is destroyed.
        var modalFill = modalRoot.AddComponent<Image>();
        modalFill.color = new Color(0f, 0f, 0f, 0.85f);
        modalFill.raycastTarget = true;

        var panelGo = new GameObject("Panel");
        panelGo.transform.SetParent(modalRoot.transform, false);
        var panelRect = panelGo.AddComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(0.18f, 0.30f);
        panelRect.anchorMax = new Vector2(0.82f, 0.72f);
        panelRect.offsetMin = Vector2.zero;
        panelRect.offsetMax = Vector2.zero;
        var panelFill = panelGo.AddComponent<Image>();
        panelFill.color = new Color(0.08f, 0.06f, 0.14f, 0.98f);
        var panelOutline = panelGo.AddComponent<Outline>();
        panelOutline.effectColor = new Color(0.55f, 0.4f, 0.85f, 0.7f);
        panelOutline.effectDistance = new Vector2(2f, 2f);

        var titleText = MakeText("Title", panelGo.transform,
            new Vector2(0.05f, 0.8f), new Vector2(0.95f, 0.96f),
            "CONFIRM CC PURCHASE", 24, TextAnchor.MiddleCenter,
            new Color(0.9f, 0.75f, 1f));
        titleText.fontStyle = FontStyle.Bold;

        // Integer-valued prices of 1 or more use N0 in the current culture: 3.0 shows as "3" and
        // 1500 as "1,500". Everything else uses 0.###, so 0.25 stays "0.25" and 2.5 stays "2.5".
        // This is the same rule FormatPriceCc uses.
        string ccStr = item.ccPrice >= 1f
            && Mathf.Approximately(item.ccPrice, Mathf.Round(item.ccPrice))
            ? Mathf.Round(item.ccPrice).ToString("N0")
            : item.ccPrice.ToString("0.###");

        var messageText = MakeText("Body", panelGo.transform,
            new Vector2(0.06f, 0.34f), new Vector2(0.94f, 0.78f),
            "You are about to buy <b>" + item.name + "</b> for <b>" + ccStr + " CC</b>.\n\n"
            + "CC is on-chain and <b>non-refundable</b>. This transaction cannot be undone.",
            18, TextAnchor.UpperCenter, new Color(0.92f, 0.92f, 0.95f));
        messageText.horizontalOverflow = HorizontalWrapMode.Wrap;

        // Cancel
        BuildShopBuyButton(panelGo.transform, "CcCancelBtn", "CANCEL",
            new Vector2(0.08f, 0.08f), new Vector2(0.46f, 0.26f),
            new Color(0.35f, 0.25f, 0.30f), () =>
            {
                // TrySetResult is used so a second press before the destroy takes effect does not
                // throw on a task that is already complete. Destroy itself is applied at the end
                // of the frame.
                tcs.TrySetResult(false);
                UnityEngine.Object.Destroy(modalRoot);
            });

        // Confirm
        BuildShopBuyButton(panelGo.transform, "CcConfirmBtn", "CONFIRM",
            new Vector2(0.54f, 0.08f), new Vector2(0.92f, 0.26f),
            new Color(0.55f, 0.4f, 0.85f), () =>
            {
                tcs.TrySetResult(true);
                UnityEngine.Object.Destroy(modalRoot);
            });

        return tcs.Task;
    }

    /// <summary>
    /// Returns the seconds left, never negative; 0 means the stat gem can be used.
    /// </summary>
    private float GetStatGemCooldownRemaining()
    {
        // Prefer the server-synced cooldown when we have one. Local ticks
        // are the fallback.
        if (QuestSystem.Instance != null && QuestSystem.Instance.EverRefreshed)
        {
            // EverRefreshed means at least one server sync has happened; until then the local
            // PlayerPrefs timestamp is used instead.
            return QuestSystem.Instance.GetStatGemCooldownRemainingSec();
        }

        long lastUseTicks;
        // A missing key, the default "0" or an unparsable string all leave lastUseTicks at 0,
        // because TryParse writes 0 on failure. Any of these counts as no cooldown.
        long.TryParse(PlayerPrefs.GetString("statGemLastUseUtcTicks", "0"), out lastUseTicks);
        if (lastUseTicks <= 0) return 0f;

        var lastUse = new DateTime(lastUseTicks, DateTimeKind.Utc);
        var elapsed = (DateTime.UtcNow - lastUse).TotalSeconds;
        // A 300-second cooldown is used when no GameBalanceConfig exists. For example, a use 120
        // seconds ago leaves 180 seconds.
        var cooldown = GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.statGemCooldown : 300f;
        var remaining = cooldown - (float)elapsed;
        return remaining > 0 ? remaining : 0f;
    }

    /// <summary>
    /// Stat gems never show an MC price, only a countdown or FREE. This matches GetEffectivePrice
    /// returning 0 for them.
    /// </summary>
    private string FormatPriceMc(int index)
    {
        var item = shopInventory[index];
        if (item.type == ShopItemType.StatGem)
        {
            var remaining = GetStatGemCooldownRemaining();
            if (remaining > 0)
            {
                // Example: 125.4 seconds left gives m = 2 and s = 5, shown as "WAIT 2:05".
                int m = Mathf.FloorToInt(remaining / 60f);
                int s = Mathf.FloorToInt(remaining % 60f);
                return $"WAIT {m}:{s:D2}";
            }
            return "FREE";
        }

        // An owned or equipped Orby shows as owned instead of a price. FormatPriceCc blanks the CC
        // label in the same case.
        if (item.type == ShopItemType.Orby && IsOrbyOwnedOrEquipped())
            return "✓ OWNED";

        // A price of 0 reads FREE. Otherwise N0 adds group separators, so 2500 becomes "2,500 MC".
        if (item.price == 0) return "FREE";
        return $"{item.price:N0} MC";
    }

    private string FormatPriceCc(int index)
    {
        var item = shopInventory[index];
        if (item.type == ShopItemType.StatGem) return "-"; // no CC price for stat gems
        if (item.type == ShopItemType.Orby && IsOrbyOwnedOrEquipped()) return "";
        // A zero or negative CC price shows a dash instead of an amount.
        if (item.ccPrice <= 0f) return "-";

        // Integer-valued prices display without a decimal; fractional prices keep it.
        string ccStr = item.ccPrice >= 1f && Mathf.Approximately(item.ccPrice, Mathf.Round(item.ccPrice))
            ? Mathf.Round(item.ccPrice).ToString("N0")
            : item.ccPrice.ToString("0.###");
        return $"{ccStr} CC";
    }

    /// <summary>
    /// Returns the price charged for a slot. Stat gems cost 0 whatever item.price holds; every
    /// other type uses the stored price.
    /// </summary>
    private int GetEffectivePrice(int index)
    {
        var item = shopInventory[index];
        if (item.type == ShopItemType.StatGem) return 0;
        return item.price;
    }

    /// <summary>
    /// Refreshes progression after a CC spend so the CC display reflects the new balance.
    /// </summary>
    private async Task RefreshCcBalanceAfterSpendAsync()
    {
        var prog = await SupabaseClient.GetProgressionAsync();
        if (prog != null && MetaProgression.Instance != null)
        {
            MetaProgression.Instance.OverrideFromServer(prog);
            if (InventoryManager.Instance != null)
                InventoryManager.Instance.SyncFromServerTender(prog.inventory);
        }
    }

    /// <summary>
    /// Returns true if the player already owns or has equipped an Orby.
    /// Drives the shop card's "One-time purchase" lockout.
    /// </summary>
    private bool IsOrbyOwnedOrEquipped()
    {
        if (InventoryManager.Instance == null) return false;
        if (InventoryManager.Instance.GetInventoryCount(ShopItemType.Orby) > 0) return true;
        if (InventoryManager.Instance.GetPetSlot() == ShopItemType.Orby) return true;
        return false;
    }

    /// <summary>
    /// Translates the in-game ShopItemType into the item key the backend
    /// uses. Returns null for items without a server key.
    /// </summary>
    private string MapShopItemToServerKey(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.HealthPotion: return "health_potion";
            case ShopItemType.HiPotion: return "hi_potion";
            case ShopItemType.SuperPotion: return "super_potion";
            case ShopItemType.StatGem: return "stat_gem";
            case ShopItemType.ManasMagnet: return "mana_magnet";
            case ShopItemType.PureWater: return "pure_water";
            case ShopItemType.Pickaxe: return "pickaxe";
            case ShopItemType.Orby: return "orby";
            default: return null;
        }
    }

    /// <summary>
    /// Post-purchase UI work. Stock refetch happens here so the displayed
    /// remaining count reflects the server's state.
    /// </summary>
    private void FinalizeShopPurchase(int index, int price)
    {
        // Refetch stock counts from the server for stock-limited items.
        if (shopInventory[index].maxStock > 0)
            RefreshShopStateFromServer();

        // Audio + visual feedback
        SFXManager.Instance?.Play(SFXType.UIConfirm, 0.6f);
        if (itemCardOutlines[index] != null)
            StartCoroutine(PurchaseFlash(index));

        RefreshShopDisplay();
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, so the flash still ends while the game is
    /// paused.
    /// </summary>
    private IEnumerator PurchaseFlash(int index)
    {
        if (itemCardOutlines[index] == null) yield break;
        itemCardOutlines[index].effectColor = Color.white;
        yield return new WaitForSecondsRealtime(0.15f);
        // Restores the card's rarity border, also when this flash began during another one.
        itemCardOutlines[index].effectColor = GetItemBorderColor(shopInventory[index].type);
    }

    /// <summary>
    /// Returns immediately when there is no QuestSystem. Otherwise it waits for the server refresh,
    /// then redraws so stock counts and the restock deadline come from the new data.
    /// </summary>
    private async Task RefreshShopStateFromServer()
    {
        if (QuestSystem.Instance == null) return;
        await QuestSystem.Instance.RefreshFromServerAsync();
        RefreshShopDisplay();
    }

    /// <summary>
    /// Drives the server-side shop restock countdown. Rather than a local-clock
    /// timer we read the server's restock deadline and tick down from it.
    /// </summary>
    private void UpdateRestockDisplay()
    {
        if (shopRestockText == null) return;

        // DateTime.MinValue means no restock is pending. It is also the value used when
        // QuestSystem is absent, so that case shows as fully stocked.
        DateTime restockAt = QuestSystem.Instance != null
            ? QuestSystem.Instance.GetServerShopRestockAt()
            : DateTime.MinValue;

        // No restock pending
        if (restockAt == DateTime.MinValue)
        {
            shopRestockText.text = "Shop fully stocked";
            shopRestockText.color = new Color(0.3f, 1f, 0.3f);
            return;
        }

        // The deadline is compared against UtcNow, so GetServerShopRestockAt must return a UTC
        // time for the countdown to be correct.
        TimeSpan remaining = restockAt - DateTime.UtcNow;
        // Once the deadline has passed, each call asks the server for fresh state. The label stays
        // at Restocking until the refreshed deadline moves forward or becomes MinValue.
        if (remaining.TotalSeconds <= 0)
        {
            shopRestockText.text = "Restocking...";
            shopRestockText.color = new Color(0.6f, 0.9f, 0.6f);
            RefreshShopStateFromServer();
            return;
        }

        // TotalHours is truncated and folds whole days into the hour count, so 1 day 2 h 5 m shows
        // as "26h 05m". Under an hour, minutes and seconds are shown instead, so 4 m 7 s becomes
        // "4m 07s".
        int totalHours = (int)remaining.TotalHours;
        int m = remaining.Minutes;
        int s = remaining.Seconds;
        if (totalHours > 0)
            shopRestockText.text = $"Potions restock in: {totalHours}h {m:D2}m";
        else
            shopRestockText.text = $"Potions restock in: {m}m {s:D2}s";
        shopRestockText.color = new Color(0.7f, 0.7f, 0.7f);
    }
}
