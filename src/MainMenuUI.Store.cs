/*
 * Drives the store side of the main menu: it updates the shop's price labels and buy buttons from
 * current currency, stock and cooldown state, turns purchase-failure reason codes into banner
 * text, and builds the store panel in code. RefreshShopDisplay reads the permanent core balance
 * once and uses it for every row. For each non-empty slot it works out affordability, ownership,
 * stock and StatGem cooldown, then uses those flags for both the label colors and the button
 * states. BuildStorePanel builds the vignette, header, tab bar, section area and footer in that
 * order and then hides the panel. BuildStoreSections creates the four section roots and shows the
 * current one. The skin and pass sections lay out their cards through BuildStandardCard.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class MainMenuUI : MonoBehaviour
{
    // ----------------------------------------------------------------
    // Shop index-based display (refreshes per-row texts + button interactivity)
    // ----------------------------------------------------------------
    void RefreshShopDisplay()
    {
        // With no MetaProgression instance the balance is 0, so every row with a positive price
        // counts as unaffordable and only zero-price rows stay buyable.
        long mc = (MetaProgression.Instance != null) ? MetaProgression.Instance.permanentCores : 0;
        if (shopCoresText != null)
            shopCoresText.text = "MC: " + mc.ToString("N0");

        // Big Brain Nodes
        RefreshAllCcDisplays();

        // The loop walks exactly 9 slots, so shopInventory and the four per-row arrays (price
        // texts, CC price texts, MC and CC buttons) need at least 9 entries. Empty slots are
        // skipped and keep whatever text and button state they last had.
        for (int i = 0; i < 9; i++)
        {
            ShopItem item = shopInventory[i];
            if (item.type == ShopItemType.Empty)
                continue;

            int mcPrice = GetEffectivePrice(i);
            // A price of 0 counts as affordable even when the balance is 0. Example: a balance of
            // 500 against a price of 750 gives false, and a balance of 750 gives true.
            bool canAfford = (mcPrice == 0 || mc >= mcPrice);

            // Check if already owned/equipped (Guardian Orb)
            bool alreadyOwned = (item.type == ShopItemType.Orby && IsOrbyOwnedOrEquipped());

            // Check stock availability (server-authoritative when available, local fallback for anonymous)
            int currentStock = (QuestSystem.Instance != null)
                ? QuestSystem.Instance.GetShopStockOrFallback(MapShopItemToServerKey(item.type), item.maxStock)
                : item.maxStock;
            // An item whose maxStock is 0 or below is never out of stock. Without a QuestSystem
            // the stock falls back to maxStock, so a stocked item can't show as out of stock.
            bool outOfStock = (item.maxStock > 0 && currentStock <= 0);

            // StatGem on cooldown: locks purchase and tints the price amber.
            bool cooldownLocked = (item.type == ShopItemType.StatGem && GetStatGemCooldownRemaining() > 0f);

            // The first matching case sets the price color: owned, then cooldown, then StatGem,
            // then affordability. A StatGem off cooldown shows cyan even when the player can't
            // afford it, but its MC button below still needs canAfford.
            if (itemPriceTexts[i] != null)
            {
                // Show MC price
                itemPriceTexts[i].text = FormatPriceMc(i);

                // Color indicator based on affordability and ownership status
                if (alreadyOwned)
                    itemPriceTexts[i].color = new Color(1f, 0.85f, 0.1f);   // gold = owned
                else if (cooldownLocked)
                    itemPriceTexts[i].color = new Color(1f, 0.6f, 0.2f);    // amber = on cooldown
                else if (item.type == ShopItemType.StatGem)
                    itemPriceTexts[i].color = new Color(0.2f, 0.9f, 0.9f);  // cyan = always available
                else if (canAfford)
                    itemPriceTexts[i].color = new Color(0.3f, 1f, 0.3f);    // green = affordable
                else
                    itemPriceTexts[i].color = new Color(1f, 0.3f, 0.3f);    // red = unaffordable

                // This runs after the color chain, so out of stock replaces both the price text
                // and whichever color was picked above.
                if (outOfStock)
                {
                    itemPriceTexts[i].text = "OUT OF STOCK";
                    itemPriceTexts[i].color = new Color(0.5f, 0.5f, 0.5f);
                }
            }

            if (itemPriceCcTexts[i] != null)
            {
                // Show CC price
                itemPriceCcTexts[i].text = FormatPriceCc(i);
                // The CC price is dimmed under the same three locks that disable the CC button.
                // The CC balance is not checked here.
                itemPriceCcTexts[i].color = (outOfStock || alreadyOwned || cooldownLocked)
                    ? new Color(0.45f, 0.35f, 0.55f)
                    : new Color(0.85f, 0.7f, 1f);
            }

            // The MC buy button needs all four conditions. An unaffordable, owned, sold-out or
            // cooling-down row stays visible but can't be clicked.
            if (itemBuyButtons[i] != null)
                itemBuyButtons[i].interactable = canAfford && !alreadyOwned && !outOfStock && !cooldownLocked;

            if (itemBuyCcButtons[i] != null)
            {
                // Enable CC button if item has a CC price and is not owned, out of stock or on cooldown
                bool ccAvailable = item.ccPrice > 0 && !alreadyOwned && !outOfStock && !cooldownLocked;
                // Unlike the MC button, CC interactivity never looks at a CC balance. It needs
                // only a positive ccPrice and none of the three locks.
                itemBuyCcButtons[i].interactable = ccAvailable;
                
                // Show/hide CC button based on availability
                itemBuyCcButtons[i].gameObject.SetActive(item.ccPrice > 0);
            }
        }
    }

    /// <summary>Map result.reason codes from the shop purchase endpoint to
    /// user-facing banner strings. Unknown codes fall back to the raw code.</summary>
    private static string SpendCcReasonToText(string code)
    {
        // Each listed code maps to a fixed sentence. A null or empty code gives the generic
        // "Purchase failed.", and any other unknown code is shown raw, e.g. "Failed: xyz".
        switch (code)
        {
            case "item_invalid":                            return "Item is no longer available.";
            case "price_zero":                              return "Price not set. Try again later.";
            case "cc_transfer_failed":                      return "On-chain transfer failed. Try again.";
            case "item_cap_exceeded":                       return "You already own the maximum of this item.";
            case "in_flight":                               return "Purchase already in progress.";
            case "prior_attempt_failed":                    return "Previous purchase failed. Refresh and retry.";
            case "confirm_exhausted_retries":               return "Server timed out confirming. Refresh and check your inventory.";
            case "rollback_failed_after_transfer_refused":  return "On-chain transfer failed; rollback also failed. Queued for review.";
            case "session_superseded":                      return "Signed in elsewhere. Reconnect your wallet.";
            case "account_banned":                          return "Account is banned. Contact support.";
            default:                                        return string.IsNullOrEmpty(code) ? "Purchase failed." : "Failed: " + code;
        }
    }

    /// <summary>MC-side counterpart: the same reason codes plus out_of_stock.</summary>
    private static string SpendMcReasonToText(string code)
    {
        // This list has out_of_stock but lacks the CC-only codes such as item_invalid or
        // cc_transfer_failed. Those reach the default case and show as "Failed: " plus the code.
        switch (code)
        {
            case "item_cap_exceeded":           return "You already own the maximum of this item.";
            case "out_of_stock":                return "Out of stock. Wait for the shop to restock.";
            case "in_flight":                   return "Purchase already in progress.";
            case "prior_attempt_failed":        return "Previous purchase failed. Refresh and retry.";
            case "confirm_exhausted_retries":   return "Server timed out confirming. Refresh and check your inventory.";
            case "session_superseded":          return "Signed in elsewhere. Reconnect your wallet.";
            case "account_banned":              return "Account is banned. Contact support.";
            default:                            return string.IsNullOrEmpty(code) ? "Purchase failed." : "Failed: " + code;
        }
    }

    // ================================================================
    // STORE PANEL
    // ================================================================
    // Header (back + title + currency pills), 4-tab sub-nav (ITEMS / PETS & SKINS /
    // PASSES / COIN PACKS), section content area and footer disclaimer.
    void BuildStorePanel(Transform parent)
    {
        // The panel object is created first so every child below can be parented to it.
        storePanel = UITheme.MakePanel(parent, "StorePanel");

        // Full-screen vignette
        var vignette = new GameObject("Vignette", typeof(RectTransform), typeof(Image));
        // SetParent with false keeps the new object's local layout. The anchors then stretch the
        // vignette over the whole panel.
        vignette.transform.SetParent(storePanel.transform, false);
        var vRT = vignette.GetComponent<RectTransform>();
        vRT.anchorMin = Vector2.zero; vRT.anchorMax = Vector2.one;
        vRT.offsetMin = Vector2.zero; vRT.offsetMax = Vector2.zero;
        var vImg = vignette.GetComponent<Image>();
        vImg.sprite = UITheme.GetWhitePixel();
        vImg.color = new Color(0f, 0f, 0f, 0.30f);
        // With raycastTarget off, the dark overlay doesn't swallow clicks meant for the buttons
        // drawn over it.
        vImg.raycastTarget = false;

        // Children are created in draw order, so later siblings render on top. BuildStoreTabs runs
        // before BuildStoreSections, so storeSectionTabs and storeSectionUnderlines are already
        // filled when that method calls SwitchStoreSection.
        BuildStoreHeader(storePanel.transform);
        BuildStoreTabs(storePanel.transform);
        BuildStoreSections(storePanel.transform);
        BuildStoreFooter(storePanel.transform);

        // The panel is fully built but starts hidden, so it stays invisible until something
        // activates it.
        storePanel.SetActive(false);
    }

    /// <summary>Header bar: left back button, center title,
    /// right two currency pills (MC + CC). Hairline rule beneath.</summary>
    void BuildStoreHeader(Transform parent)
    {
        var header = new GameObject("StoreHeader", typeof(RectTransform));
        header.transform.SetParent(parent, false);
        var hRT = header.GetComponent<RectTransform>();
        // The header takes the top 10% of the panel (0.90 to 1.0). The tab bar below begins
        // exactly at 0.90.
        hRT.anchorMin = new Vector2(0f, 0.90f);
        hRT.anchorMax = new Vector2(1f, 1f);
        hRT.offsetMin = Vector2.zero;
        hRT.offsetMax = Vector2.zero;

        // Hairline rule at the bottom of the header (just above the tabs)
        var hairline = new GameObject("HairLine", typeof(RectTransform), typeof(Image));
        hairline.transform.SetParent(hRT, false);
        var hlRT = hairline.GetComponent<RectTransform>();
        hlRT.anchorMin = new Vector2(0.04f, 0f);
        hlRT.anchorMax = new Vector2(0.96f, 0f);
        // The rule spans 4% to 96% of the header width with a zero-height anchor band, so
        // sizeDelta sets it to 1px tall. A y position of 0.5 with the default centered pivot puts
        // its lower edge on the header's bottom.
        hlRT.sizeDelta = new Vector2(0f, 1f);
        hlRT.anchoredPosition = new Vector2(0f, 0.5f);
        var hlImg = hairline.GetComponent<Image>();
        hlImg.sprite = UITheme.GetWhitePixel();
        hlImg.color = new Color(UITheme.AccentPrimary.r, UITheme.AccentPrimary.g, UITheme.AccentPrimary.b, 0.25f);
        hlImg.raycastTarget = false;

        // Back button — icon + label to match the icon-button canon
        MakeIconButton(hRT, "BackBtn", "  ◀  BACK",
            new Vector2(0.04f, 0.20f), new Vector2(0.18f, 0.78f),
            UITheme.BgCard, UITheme.TextPrimary,
            OnStoreBackClicked);

        // Title — letter-spaced, with a stronger outline shadow when present.
        var titleText = UITheme.MakeText(hRT, "Title", "STORE", 56,
            TextAnchor.MiddleCenter, UITheme.TextPrimary);
        // MakeText is given plain "STORE" and the text is then swapped for the letter-spaced form
        // with a spacing of 6.
        titleText.text = UITheme.SpaceLetters("STORE", 6);
        var tRT = titleText.GetComponent<RectTransform>();
        tRT.anchorMin = new Vector2(0.30f, 0f);
        tRT.anchorMax = new Vector2(0.70f, 1f);
        tRT.offsetMin = Vector2.zero;
        tRT.offsetMax = Vector2.zero;
        // The outline is changed only if MakeText added one. Without an Outline component the
        // title keeps its default look.
        var titleOutline = titleText.GetComponent<Outline>();
        if (titleOutline != null)
        {
            titleOutline.effectColor = new Color(0f, 0f, 0f, 0.85f);
            titleOutline.effectDistance = new Vector2(3f, -3f);
        }

        // Right side — currency capsule pills (MC + CC).
        storeMcAmountText = BuildCurrencyPill(hRT, "McPill",
            new Vector2(0.70f, 0.20f), new Vector2(0.83f, 0.78f),
            UITheme.GetMcIcon(), UITheme.AccentGold,
            GetMcDisplay());
        // Both pill builders return their amount texts, and the results are kept in
        // storeMcAmountText and storeCcAmountText. The MC pill spans 0.70–0.83 of the width and
        // the CC pill 0.84–0.97.
        storeCcAmountText = BuildCurrencyPill(hRT, "CcPill",
            new Vector2(0.84f, 0.20f), new Vector2(0.97f, 0.78f),
            UITheme.GetCcIcon(), UITheme.AccentPrimary,
            GetCcDisplay());
    }

    /// <summary>4-tab sub-nav below the header. An underline indicator
    /// sits under each tab. Tabs are inset 8px on each side.</summary>
    void BuildStoreTabs(Transform parent)
    {
        var tabBar = new GameObject("StoreTabs", typeof(RectTransform));
        tabBar.transform.SetParent(parent, false);
        var tbRT = tabBar.GetComponent<RectTransform>();
        tbRT.anchorMin = new Vector2(0f, 0.83f);
        tbRT.anchorMax = new Vector2(1f, 0.90f);
        tbRT.offsetMin = Vector2.zero;
        tbRT.offsetMax = Vector2.zero;

        // 4 tabs, evenly spaced between 8% and 92% of the width.
        float tabPad = 0.08f;
        // The tab width is the usable span divided by the label count. With 4 labels that is (0.92
        // − 0.08) / 4 = 0.21, so tab 2 spans 0.50 to 0.71 before the 8px inset on each side.
        float tabCount = StoreSectionLabels.Length;
        float tabW = (0.92f - tabPad) / tabCount;
        for (int i = 0; i < StoreSectionLabels.Length; i++)
        {
            // The loop variable is shared across iterations, so a lambda that captured i would see
            // its final value when clicked. The per-iteration copy makes each tab call
            // SwitchStoreSection with its own index.
            int idx = i;
            float xMin = tabPad + tabW * i;
            float xMax = xMin + tabW;

            var tabObj = new GameObject($"Tab_{i}", typeof(RectTransform), typeof(Image), typeof(Button));
            tabObj.transform.SetParent(tabBar.transform, false);
            var tabRT = tabObj.GetComponent<RectTransform>();
            tabRT.anchorMin = new Vector2(xMin, 0.10f);
            tabRT.anchorMax = new Vector2(xMax, 0.95f);
            tabRT.offsetMin = new Vector2(8f, 0f);
            tabRT.offsetMax = new Vector2(-8f, 0f);

            var tabImg = tabObj.GetComponent<Image>();
            // Nearly transparent but raycast-target so the button receives clicks
            tabImg.color = new Color(0f, 0f, 0f, 0.001f);
            // A fully transparent image could be skipped for hits, so the near-zero alpha plus
            // raycastTarget gives each tab a clickable area without visible fill.
            tabImg.raycastTarget = true;

            var btn = tabObj.GetComponent<Button>();
            btn.targetGraphic = tabImg;
            btn.onClick.AddListener(() => SwitchStoreSection(idx));
            // storeSectionTabs and storeSectionUnderlines are indexed by tab position and must
            // hold at least StoreSectionLabels.Length entries.
            storeSectionTabs[i] = btn;

            var label = UITheme.MakeText(tabObj.transform, "Label", StoreSectionLabels[i], 24,
                TextAnchor.MiddleCenter, UITheme.TextSecondary);
            var lRT = label.GetComponent<RectTransform>();
            lRT.anchorMin = Vector2.zero; lRT.anchorMax = Vector2.one;
            lRT.offsetMin = Vector2.zero; lRT.offsetMax = Vector2.zero;

            // Underline indicator — sits at the bottom of the tab
            var under = new GameObject("Underline", typeof(RectTransform), typeof(Image));
            under.transform.SetParent(tabObj.transform, false);
            var unRT = under.GetComponent<RectTransform>();
            unRT.anchorMin = new Vector2(0.15f, 0f);
            unRT.anchorMax = new Vector2(0.85f, 0f);
            // The underline covers the middle 70% of the tab and is 3px tall. The 1.5px offset
            // keeps its lower edge on the tab's bottom.
            unRT.sizeDelta = new Vector2(0f, 3f);
            unRT.anchoredPosition = new Vector2(0f, 1.5f);
            var unImg = under.GetComponent<Image>();
            unImg.sprite = UITheme.GetRoundedRect(2);
            unImg.type = Image.Type.Sliced;
            unImg.color = UITheme.AccentPrimary;
            unImg.raycastTarget = false;
            // Only the underline GameObject is stored, so it can be shown or hidden per tab
            // without touching the button.
            storeSectionUnderlines[i] = under;
        }
    }

    void BuildStoreSections(Transform parent)
    {
        var sectionsRoot = new GameObject("StoreSections", typeof(RectTransform));
        sectionsRoot.transform.SetParent(parent, false);
        var sRT = sectionsRoot.GetComponent<RectTransform>();
        // The section area fills 8% to 83% of the height, between the footer (0–7%) and the tab
        // bar (83–90%).
        sRT.anchorMin = new Vector2(0f, 0.08f);
        sRT.anchorMax = new Vector2(1f, 0.83f);
        sRT.offsetMin = Vector2.zero;
        sRT.offsetMax = Vector2.zero;

        // Build all 4 sections; only the active one is visible.
        storeSectionContents[0] = BuildItemsSection(sRT);
        storeSectionContents[1] = BuildPetsSkinsSection(sRT);
        storeSectionContents[2] = BuildPassesSection(sRT);
        storeSectionContents[3] = BuildCoinPacksSection(sRT);

        // Showing currentStoreSection right after creation means only one section is visible when
        // the panel first opens.
        SwitchStoreSection(currentStoreSection);
    }

    GameObject BuildItemsSection(RectTransform parent)
    {
        // Items section currently shows a placeholder hint.
        var sec = new GameObject("Section_Items", typeof(RectTransform));
        sec.transform.SetParent(parent, false);
        var sRT = sec.GetComponent<RectTransform>();
        sRT.anchorMin = Vector2.zero; sRT.anchorMax = Vector2.one;
        sRT.offsetMin = Vector2.zero; sRT.offsetMax = Vector2.zero;

        var hint = UITheme.MakeText(sRT, "Hint",
            "Items section will rebuild from existing shopPanel content next session.",
            18, TextAnchor.MiddleCenter, UITheme.TextMuted, false);
        var hRT = hint.GetComponent<RectTransform>();
        hRT.anchorMin = new Vector2(0.1f, 0.4f); hRT.anchorMax = new Vector2(0.9f, 0.6f);
        hRT.offsetMin = Vector2.zero; hRT.offsetMax = Vector2.zero;
        return sec;
    }

    GameObject BuildPetsSkinsSection(RectTransform parent)
    {
        // One skin card purchasable for 100 CC; once owned the buy button is omitted.
        var sec = new GameObject("Section_PetsSkins", typeof(RectTransform));
        sec.transform.SetParent(parent, false);
        var sRT = sec.GetComponent<RectTransform>();
        sRT.anchorMin = Vector2.zero; sRT.anchorMax = Vector2.one;
        sRT.offsetMin = Vector2.zero; sRT.offsetMax = Vector2.zero;

        // Ownership is read once, when the section is built. The price, badge and buy action
        // reflect that moment and change only if the section is built again.
        bool owned = IsSkinOwned(StorePreviewSkinId);
        // Passing a null onPurchase for an owned skin makes BuildStandardCard omit both the BUY
        // button and the whole-card click. The owned card also drops the currency icon and
        // switches to the emerald tint.
        var card = BuildStandardCard(sRT,
            new Vector2(0.05f, 0.30f), new Vector2(0.22f, 0.55f),
            "YBOT", "Unlockable character",
            "A sleek blue Guardian. More skins land here over time.",
            owned ? "✓ OWNED" : "100",
            currencyIcon: owned ? null : UITheme.GetCcIcon(),
            currencyTint: owned ? UITheme.AccentEmerald : UITheme.AccentPrimary,
            badgeText: owned ? "✓ OWNED" : "NEW",
            badgeColor: UITheme.AccentEmerald,
            onPurchase: owned ? (System.Action)null : OnPipiPurchaseClicked);
        // The preview is attached to the returned card itself, not to its layout anchor.
        AttachStoreSkinPreview(card);
        return sec;
    }

    GameObject BuildPassesSection(RectTransform parent)
    {
        var sec = new GameObject("Section_Passes", typeof(RectTransform));
        sec.transform.SetParent(parent, false);
        var sRT = sec.GetComponent<RectTransform>();
        sRT.anchorMin = Vector2.zero; sRT.anchorMax = Vector2.one;
        sRT.offsetMin = Vector2.zero; sRT.offsetMax = Vector2.zero;

        // Featured Lifetime card (centered top)
        BuildFeaturedCard(sRT,
            new Vector2(0.05f, 0.60f), new Vector2(0.90f, 0.38f),
            "LIMITED EARLY-BIRD PRICE",
            "LIFETIME PASS",
            "Lock in forever. Future buyers will pay more.",
            "$25",
            new[] { "No ads. Forever.", "1 free reroll every level-up",
                    "Hold-vs-Instant upgrade toggle", "More perks land over time at no extra cost" },
            "LOCK IN $25",
            OnLifetimePassClicked);

        // Left standard card (Seasonal $10)
        BuildStandardCard(sRT,
            new Vector2(0.05f, 0.10f), new Vector2(0.40f, 0.45f),
            "SEASONAL AD-FREE", "Quiet until the season ends",
            "No ads for the rest of the First Release Season. Resets when the next season starts.",
            "$10", currencyIcon: UITheme.GetUsdIcon(), currencyTint: UITheme.AccentEmerald,
            badgeText: "VALUE",
            badgeColor: UITheme.AccentPrimary,
            onPurchase: OnSeasonalPassClicked);
        return sec;
    }

    GameObject BuildCoinPacksSection(RectTransform parent)
    {
        var sec = new GameObject("Section_CoinPacks", typeof(RectTransform));
        sec.transform.SetParent(parent, false);
        var sRT = sec.GetComponent<RectTransform>();
        sRT.anchorMin = Vector2.zero; sRT.anchorMax = Vector2.one;
        sRT.offsetMin = Vector2.zero; sRT.offsetMax = Vector2.zero;

        // Coin packs show only a letter-spaced placeholder message stretched over the whole
        // section, with no purchase actions.
        var msg = UITheme.MakeText(sRT, "ComingSoon",
            UITheme.SpaceLetters("COIN PACKS — COMING SOON", 3),
            34, TextAnchor.MiddleCenter, UITheme.TextMuted, true);
        var mRT = msg.GetComponent<RectTransform>();
        mRT.anchorMin = Vector2.zero; mRT.anchorMax = Vector2.one;
        mRT.offsetMin = Vector2.zero; mRT.offsetMax = Vector2.zero;
        return sec;
    }

    void BuildStoreFooter(Transform parent)
    {
        var footer = new GameObject("StoreFooter", typeof(RectTransform));
        footer.transform.SetParent(parent, false);
        var fRT = footer.GetComponent<RectTransform>();
        fRT.anchorMin = new Vector2(0f, 0f);
        // The footer takes the bottom 7% of the panel, leaving a 1% gap below the section area.
        fRT.anchorMax = new Vector2(1f, 0.07f);
        fRT.offsetMin = Vector2.zero;
        fRT.offsetMax = Vector2.zero;

        var disclaimer = UITheme.MakeText(fRT, "Disclaimer",
            "Prices in USD-equivalent. Wallet pays SOL, SKR or USDC at live rates. iOS storefront restrictions may apply to some passes.",
            13, TextAnchor.MiddleCenter, UITheme.TextMuted, false);
        var dRT = disclaimer.GetComponent<RectTransform>();
        dRT.anchorMin = new Vector2(0.05f, 0f); dRT.anchorMax = new Vector2(0.95f, 1f);
        dRT.offsetMin = Vector2.zero; dRT.offsetMax = Vector2.zero;
    }

    // ================================================================
    // CARD BUILDERS — programmatic card with name, tagline, desc,
    // price block, buy button, badge
    // ================================================================
    /// <summary>Standard layout card. Name caps spaced,
    /// tagline upper-cased smaller, description, price block,
    /// BUY button right of price, optional badge top-right.</summary>
    GameObject BuildStandardCard(RectTransform parent, Vector2 position, Vector2 sizePct,
        string title, string tagline, string description, string priceText,
        Sprite currencyIcon, Color currencyTint,
        string badgeText, Color badgeColor,
        System.Action onPurchase)
    {
        // Anchor RectTransform inside parent — carries position + lift transform
        var anchor = new GameObject("Card_" + title + "_Anchor", typeof(RectTransform));
        anchor.transform.SetParent(parent, false);
        var aRT = anchor.GetComponent<RectTransform>();
        // The position sets the lower-left anchor, and sizePct is added to it to get the
        // upper-right anchor. For example (0.05, 0.30) plus (0.17, 0.25) gives (0.22, 0.55). The
        // 12px offsets then inset the card on all sides.
        aRT.anchorMin = position;
        aRT.anchorMax = new Vector2(position.x + sizePct.x, position.y + sizePct.y);
        aRT.offsetMin = new Vector2(12f, 12f);
        aRT.offsetMax = new Vector2(-12f, -12f);

        // Card itself with full card treatment
        var card = UITheme.MakeCard(aRT, "Card_" + title, UITheme.BgCard, 20);
        var cRT = card.GetComponent<RectTransform>();

        // Card name — section-kicker styling caps + letter-spacing.
        // Color uses AccentPrimary for visible hierarchy vs body text.
        var nameText = UITheme.MakeCardTitle(cRT, UITheme.SpaceLetters(title, 3));
        var nRT = nameText.GetComponent<RectTransform>();
        nRT.anchorMin = new Vector2(0.08f, 0.74f); nRT.anchorMax = new Vector2(0.92f, 0.90f);
        nRT.offsetMin = Vector2.zero; nRT.offsetMax = Vector2.zero;
        // The title color is set after MakeCardTitle so the card name uses AccentPrimary whatever
        // default that helper applies.
        nameText.color = UITheme.AccentPrimary;

        // Tagline (smaller, muted, upper-cased)
        var tagText = UITheme.MakeText(cRT, "Tagline", tagline.ToUpperInvariant(), 13,
            TextAnchor.MiddleLeft, UITheme.TextMuted);
        var tRT = tagText.GetComponent<RectTransform>();
        tRT.anchorMin = new Vector2(0.08f, 0.65f); tRT.anchorMax = new Vector2(0.92f, 0.74f);
        tRT.offsetMin = Vector2.zero; tRT.offsetMax = Vector2.zero;

        // Description — using MakeBody for body copy.
        var descText = UITheme.MakeBody(cRT, description);
        var dRT = descText.GetComponent<RectTransform>();
        dRT.anchorMin = new Vector2(0.08f, 0.32f); dRT.anchorMax = new Vector2(0.92f, 0.62f);
        dRT.offsetMin = Vector2.zero; dRT.offsetMax = Vector2.zero;

        // Price icon (optional) — currency-tinted icon left of the price
        if (currencyIcon != null)
        {
            var iconObj = new GameObject("PriceIcon", typeof(RectTransform), typeof(Image));
            iconObj.transform.SetParent(cRT, false);
            var icrt = iconObj.GetComponent<RectTransform>();
            // Both anchors sit on the point (0.08, 0.18), and a left-center pivot makes the 28×28
            // icon start there and extend to the right.
            icrt.anchorMin = new Vector2(0.08f, 0.18f); icrt.anchorMax = new Vector2(0.08f, 0.18f);
            icrt.sizeDelta = new Vector2(28f, 28f);
            icrt.pivot = new Vector2(0f, 0.5f);
            icrt.anchoredPosition = Vector2.zero;
            var iimg = iconObj.GetComponent<Image>();
            iimg.sprite = currencyIcon;
            iimg.color = currencyTint;
            iimg.raycastTarget = false;
        }

        // Price block
        var priceRT = UITheme.MakeCardPrice(cRT, priceText, currencyTint).GetComponent<RectTransform>();
        priceRT.anchorMin = new Vector2(0.21f, 0.12f); priceRT.anchorMax = new Vector2(0.55f, 0.24f);
        priceRT.offsetMin = Vector2.zero; priceRT.offsetMax = Vector2.zero;

        // BUY button (only when onPurchase is non-null — owned cards omit it)
        if (onPurchase != null)
        {
            MakeIconButton(cRT, "BuyBtn", "BUY",
                new Vector2(0.55f, 0.10f), new Vector2(0.92f, 0.24f),
                currencyTint, UITheme.TextOnGold,
                onPurchase);
        }
        else
        {
            // No buy button — let the price text expand to fill the right half.
            priceRT.anchorMax = new Vector2(0.92f, 0.24f);
        }

        // Optional badge (VALUE / NEW / ✓ OWNED) in top-right corner
        if (!string.IsNullOrEmpty(badgeText))
        {
            UITheme.AddBadge(cRT, badgeText, badgeColor, UITheme.TextOnGold,
                TextAnchor.UpperRight, 12f, 6f);
        }

        // Card hover lift — keeps card in its layout slot (lift is anchor transform, not card transform)
        UITheme.AttachHoverLift(card, UITheme.BgCardHover);

        // Whole-card click target for the action (mirrors the buy button).
        if (onPurchase != null)
        {
            // The whole card becomes a second click target for the same action as BUY.
            // Transition.None keeps the button from tinting the card, leaving hover feedback to
            // AttachHoverLift.
            var btn = card.AddComponent<Button>();
            btn.transition = Selectable.Transition.None;
            btn.onClick.AddListener(() => onPurchase());
        }

        // The card is returned, not its anchor. AttachStoreSkinPreview therefore receives the
        // visible card.
        return card;
    }
}
