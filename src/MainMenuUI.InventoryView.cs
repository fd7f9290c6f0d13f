/*
 * Builds and redraws the main menu's inventory screen at runtime: a destroy-confirm dialog, a
 * popup showing a stored bag's contents, an equip-quantity picker, the item list rows and the
 * strip of bag and equipment slots, all placed purely by anchors. The overlays are created hidden
 * and toggled with SetActive. The destroy dialog holds one pending callback in
 * destroyConfirmAction, and the bag popup remembers which bag it shows in storedBagPopupTier. Each
 * change goes through InventoryManager.Instance, then RefreshInventoryView deletes and recreates
 * the list and slot children, and the popup is rebuilt when its contents may have moved.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class MainMenuUI : MonoBehaviour
{
    // ------------------------------------------------------------------
    // Destroy confirm dialog
    // ------------------------------------------------------------------
    void BuildDestroyConfirm(Transform parent)
    {
        // Full-screen overlay with zero offsets and anchors 0..1, so it covers the parent; its 70%
        // black Image also catches clicks aimed at the UI behind it while shown.
        destroyConfirmOverlay = new GameObject("DestroyConfirm");
        destroyConfirmOverlay.transform.SetParent(parent, false);
        var dRt = destroyConfirmOverlay.AddComponent<RectTransform>();
        dRt.anchorMin = Vector2.zero; dRt.anchorMax = Vector2.one;
        dRt.offsetMin = dRt.offsetMax = Vector2.zero;
        destroyConfirmOverlay.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.7f);

        var box = new GameObject("DestroyBox");
        box.transform.SetParent(destroyConfirmOverlay.transform, false);
        var boxRt = box.AddComponent<RectTransform>();
        boxRt.anchorMin = new Vector2(0.2f, 0.35f);
        boxRt.anchorMax = new Vector2(0.8f, 0.65f);
        boxRt.offsetMin = boxRt.offsetMax = Vector2.zero;
        box.AddComponent<Image>().color = new Color(0.18f, 0.10f, 0.10f, 0.96f);
        var dOl = box.AddComponent<Outline>();
        dOl.effectColor    = new Color(0.85f, 0.30f, 0.20f, 0.85f);
        dOl.effectDistance = new Vector2(2, -2);

        // Child text and button rects are given as fractions of the box (minX, minY, maxX, maxY),
        // so the dialog scales with the box's anchored size.
        var title = MakeText("DestroyTitle", box.transform,
            0.05f, 0.75f, 0.95f, 0.95f,
            "DESTROY ITEM", 26, TextAnchor.MiddleCenter, new Color(1f, 0.85f, 0.85f));
        title.fontStyle = FontStyle.Bold;

        destroyConfirmText = MakeText("DestroyBody", box.transform,
            0.05f, 0.40f, 0.95f, 0.74f,
            "", 20, TextAnchor.MiddleCenter, new Color(0.95f, 0.95f, 0.95f));

        MakeButton("DestroyConfirmBtn", box.transform,
            0.10f, 0.10f, 0.46f, 0.34f,
            "DESTROY",
            new Color(0.65f, 0.20f, 0.18f), () =>
            {
                // Runs the pending callback at most once, then clears it so a later confirm cannot
                // repeat a destroy that was already done.
                destroyConfirmAction?.Invoke();
                destroyConfirmAction = null;
                if (destroyConfirmOverlay != null) destroyConfirmOverlay.SetActive(false);
            }, 20);

        MakeButton("DestroyCancelBtn", box.transform,
            0.54f, 0.10f, 0.90f, 0.34f,
            "CANCEL",
            new Color(0.30f, 0.30f, 0.34f), () =>
            {
                // Cancel drops the pending callback without running it, so the next
                // ShowDestroyConfirm starts from a clean state.
                destroyConfirmAction = null;
                if (destroyConfirmOverlay != null) destroyConfirmOverlay.SetActive(false);
            }, 20);

        // Starts hidden; ShowDestroyConfirm is the only place in this class that shows it.
        destroyConfirmOverlay.SetActive(false);
    }

    /// <summary>
    /// Opens the shared destroy dialog with a body text and the action to run on DESTROY; a second
    /// call before the dialog closes replaces the earlier action instead of queueing it.
    /// </summary>
    void ShowDestroyConfirm(string body, System.Action onConfirm)
    {
        if (destroyConfirmText != null) destroyConfirmText.text = body;
        destroyConfirmAction = onConfirm;
        if (destroyConfirmOverlay != null) destroyConfirmOverlay.SetActive(true);
    }

    public void OnInventoryItemDraggedToDestroy(ShopItemType type)
    {
        var inv = InventoryManager.Instance;
        if (inv == null) return;
        // Takes the count once when the drag ends, so the body text shows the amount held at that
        // moment, for example "You currently hold 3." A drag is ignored when nothing is held.
        int owned = inv.GetInventoryCount(type);
        if (owned <= 0) return;

        string displayName = GetItemDisplayName(type);
        ShowDestroyConfirm(
            $"Destroy 1 {displayName}?\nYou currently hold {owned}.",
            () =>
            {
                // Confirm always removes exactly one unit, then redraws the list so the row's
                // count drops or the row disappears.
                InventoryManager.Instance.RemoveFromInventory(type, 1);
                RefreshInventoryView();
            });
    }

    // ------------------------------------------------------------------
    // Stored bag contents popup (click a bag in BAG SLOTS to open)
    // ------------------------------------------------------------------
    void EnsureStoredBagPopupBuilt(Transform parent)
    {
        // Built lazily and only once; later calls return here and reuse the same overlay, title
        // and slot container.
        if (storedBagPopupOverlay != null) return;

        storedBagPopupOverlay = new GameObject("StoredBagPopup");
        storedBagPopupOverlay.transform.SetParent(parent, false);
        var oRt = storedBagPopupOverlay.AddComponent<RectTransform>();
        oRt.anchorMin = Vector2.zero; oRt.anchorMax = Vector2.one;
        oRt.offsetMin = oRt.offsetMax = Vector2.zero;
        storedBagPopupOverlay.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.7f);

        var box = new GameObject("BagPopupBox");
        box.transform.SetParent(storedBagPopupOverlay.transform, false);
        var boxRt = box.AddComponent<RectTransform>();
        boxRt.anchorMin = new Vector2(0.18f, 0.32f);
        boxRt.anchorMax = new Vector2(0.82f, 0.68f);
        boxRt.offsetMin = boxRt.offsetMax = Vector2.zero;
        box.AddComponent<Image>().color = new Color(0.12f, 0.10f, 0.14f, 0.96f);
        var oOl = box.AddComponent<Outline>();
        oOl.effectColor    = new Color(0.85f, 0.65f, 0.30f, 0.85f);
        oOl.effectDistance = new Vector2(2, -2);

        storedBagPopupTitle = MakeText("BagPopupTitle", box.transform,
            0.05f, 0.78f, 0.95f, 0.96f,
            "BAG CONTENTS", 24, TextAnchor.MiddleCenter, new Color(0.95f, 0.85f, 0.55f));
        storedBagPopupTitle.fontStyle = FontStyle.Bold;

        MakeText("BagPopupHint", box.transform,
            0.05f, 0.62f, 0.95f, 0.78f,
            "click a slot to take contents into your inventory", 14,
            TextAnchor.MiddleCenter, new Color(0.65f, 0.65f, 0.70f));

        // Slot buttons are created under this container by RebuildStoredBagPopupSlots, which
        // clears it first, so it must hold nothing but slots.
        storedBagPopupSlotsContainer = new GameObject("BagPopupSlots");
        storedBagPopupSlotsContainer.transform.SetParent(box.transform, false);
        var slotsRt = storedBagPopupSlotsContainer.AddComponent<RectTransform>();
        slotsRt.anchorMin = new Vector2(0.05f, 0.22f);
        slotsRt.anchorMax = new Vector2(0.95f, 0.60f);
        slotsRt.offsetMin = slotsRt.offsetMax = Vector2.zero;

        MakeButton("BagPopupClose", box.transform,
            0.35f, 0.05f, 0.65f, 0.18f,
            "CLOSE",
            new Color(0.30f, 0.30f, 0.35f), () =>
            {
                if (storedBagPopupOverlay != null) storedBagPopupOverlay.SetActive(false);
            }, 20);

        // Starts hidden; OpenStoredBagPopup fills it and then shows it.
        storedBagPopupOverlay.SetActive(false);
    }

    void OpenStoredBagPopup(ShopItemType bagType)
    {
        if (InventoryManager.Instance == null) return;
        if (!InventoryManager.Instance.IsBag(bagType)) return;
        // The bag currently in the equip slot is not opened here; only bags that are held but not
        // equipped get the contents view.
        if (InventoryManager.Instance.GetBagSlot() == bagType) return;  // equipped tier — nothing to show here

        // The first open builds the popup under inventoryViewContainer, so that field must be set
        // by then.
        EnsureStoredBagPopupBuilt(inventoryViewContainer.transform);
        // The tier must be set before the rebuild, because RebuildStoredBagPopupSlots and the
        // click handler both read storedBagPopupTier to know which bag to query.
        storedBagPopupTier = bagType;
        storedBagPopupTitle.text = GetItemDisplayName(bagType) + " — Contents";
        RebuildStoredBagPopupSlots();
        storedBagPopupOverlay.SetActive(true);
    }

    void RebuildStoredBagPopupSlots()
    {
        if (storedBagPopupSlotsContainer == null) return;
        // Removes every existing slot first so that slots do not pile up across rebuilds; going
        // from the last child down keeps each index valid.
        for (int i = storedBagPopupSlotsContainer.transform.childCount - 1; i >= 0; i--)
            Destroy(storedBagPopupSlotsContainer.transform.GetChild(i).gameObject);

        if (InventoryManager.Instance == null) return;
        int totalSlots = InventoryManager.Instance.GetBagInternalSlots(storedBagPopupTier);
        // A bag that reports zero or fewer internal slots leaves the container empty, which also
        // avoids dividing by zero below.
        if (totalSlots <= 0) return;

        float gap       = 0.02f;
        // Splits the width into equal slots with a 0.02 gap before, between and after them. For 4
        // slots: (1 - 0.02*5)/4 = 0.225, so slot 3 runs from 0.755 to 0.98.
        float slotWidth = (1f - gap * (totalSlots + 1)) / totalSlots;

        for (int i = 0; i < totalSlots; i++)
        {
            ShopItemType itemType = InventoryManager.Instance.GetBagTierSlotType(storedBagPopupTier, i);
            int count = InventoryManager.Instance.GetBagTierSlotCount(storedBagPopupTier, i);
            // A slot counts as filled only when it has both a real item type and a positive count;
            // either check failing draws it as EMPTY.
            bool hasItem = itemType != ShopItemType.Empty && count > 0;

            float x = gap + i * (slotWidth + gap);

            var go = new GameObject($"BagPopupSlot_{i}");
            go.transform.SetParent(storedBagPopupSlotsContainer.transform, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = new Vector2(x,            0f);
            rt.anchorMax = new Vector2(x + slotWidth, 1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            var img = go.AddComponent<Image>();
            if (hasItem)
            {
                // Filled slots take the item's icon colour from RunHUD at 90% alpha; the icon's
                // abbreviation is not used here.
                var (_, color) = RunHUD.GetItemIcon(itemType);
                img.color = new Color(color.r, color.g, color.b, 0.9f);
            }
            else img.color = new Color(0.10f, 0.10f, 0.12f, 0.7f);

            var ol = go.AddComponent<Outline>();
            ol.effectColor    = hasItem ? new Color(0.9f, 0.75f, 0.35f, 0.85f) : new Color(0.4f, 0.4f, 0.45f, 0.4f);
            ol.effectDistance = new Vector2(1, -1);

            var btn = go.AddComponent<Button>();
            btn.targetGraphic = img;
            // Copies the loop index, because a lambda capturing i directly would share one
            // variable and every slot would report the final value.
            int capturedSlot = i;
            btn.onClick.AddListener(() => OnStoredBagSlotClicked(capturedSlot));
            go.AddComponent<UIButtonSound>();

            if (hasItem)
            {
                var abbrev = GetItemAbbreviationForInv(itemType);
                var aTxt = MakeText($"BagPopupSlotLabel_{i}", go.transform,
                    Vector2.zero, Vector2.one,
                    abbrev, 22, TextAnchor.MiddleCenter, Color.white);
                aTxt.fontStyle = FontStyle.Bold;
                // Count badge sits in the lower-right part of the slot (x 0.5..1, y 0..0.3) over
                // the centred abbreviation.
                MakeText($"BagPopupSlotCount_{i}", go.transform,
                    new Vector2(0.5f, 0f), new Vector2(1f, 0.3f),
                    $"x{count}", 14, TextAnchor.LowerRight, Color.white);
            }
            else
            {
                MakeText($"BagPopupSlotEmpty_{i}", go.transform,
                    Vector2.zero, Vector2.one,
                    "EMPTY", 12, TextAnchor.MiddleCenter, new Color(0.5f, 0.5f, 0.55f));
            }
        }
    }

    void OnStoredBagSlotClicked(int slot)
    {
        if (InventoryManager.Instance == null) return;
        // Guards against a click before any bag was opened, when the tier is still Empty and there
        // is no bag to take from.
        if (storedBagPopupTier == ShopItemType.Empty) return;

        // Moves the slot's contents into the main inventory; the return value is the number moved,
        // and both views are redrawn only when it is positive.
        int moved = InventoryManager.Instance.TakeFromStoredBagSlot(storedBagPopupTier, slot);
        if (moved > 0)
        {
            RebuildStoredBagPopupSlots();
            RefreshInventoryView();
        }
    }

    // Public hook for drag-onto-bag drops from the inventory list.
    public void OnInventoryItemDroppedIntoStoredBag(ShopItemType sourceType, ShopItemType bagType)
    {
        if (InventoryManager.Instance == null) return;
        // Bags are refused as the dragged item, so a bag is never stored inside another bag from
        // this path.
        if (InventoryManager.Instance.IsBag(sourceType)) return;  // can't stash a bag inside a bag
        if (InventoryManager.Instance.AddToStoredBag(bagType, sourceType))
        {
            RefreshInventoryView();
            // The open popup is redrawn only when it shows the same bag that just received the
            // item; a popup for another bag, or a closed one, is left alone.
            if (storedBagPopupOverlay != null && storedBagPopupOverlay.activeSelf &&
                storedBagPopupTier == bagType)
            {
                RebuildStoredBagPopupSlots();
            }
        }
    }

    // Quest samples share the destroy flow; confirming does nothing yet.
    public void OnQuestSampleDraggedToDestroy(QuestSampleType type)
    {
        // With no QuestSystem the count is taken as zero, so the dialog does not open.
        int owned = QuestSystem.Instance != null ? QuestSystem.Instance.GetTotalSampleCount(type) : 0;
        if (owned <= 0) return;

        string displayName = InventoryKeys.ToQuestSampleDisplayName(type);
        ShowDestroyConfirm(
            $"Destroy 1 {displayName}?\nYou currently hold {owned}.\n\n(Server destroy not yet implemented.)",
            () => { /* preview-only: no server round-trip yet */ });
    }

    // Build a compact popup that lets the player pick how many items to equip.
    void BuildQuantitySelector(Transform parent)
    {
        // Built like the destroy dialog: a full-screen dimming overlay with a box anchored between
        // 25–75% of the width and 35–75% of the height.
        quantitySelectorOverlay = new GameObject("QuantitySelector");
        quantitySelectorOverlay.transform.SetParent(parent, false);
        var oRt = quantitySelectorOverlay.AddComponent<RectTransform>();
        oRt.anchorMin = Vector2.zero; oRt.anchorMax = Vector2.one;
        oRt.offsetMin = oRt.offsetMax = Vector2.zero;
        quantitySelectorOverlay.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.7f);

        var box = new GameObject("QtyBox");
        box.transform.SetParent(quantitySelectorOverlay.transform, false);
        var boxRt = box.AddComponent<RectTransform>();
        boxRt.anchorMin = new Vector2(0.25f, 0.35f);
        boxRt.anchorMax = new Vector2(0.75f, 0.75f);
        boxRt.offsetMin = boxRt.offsetMax = Vector2.zero;
        box.AddComponent<Image>().color = new Color(0.12f, 0.12f, 0.18f, 0.95f);
        var qOl = box.AddComponent<Outline>();
        qOl.effectColor    = new Color(0.40f, 0.60f, 0.30f, 0.5f);
        qOl.effectDistance = new Vector2(2, 2);

        MakeText("QtyTitle", box.transform,
            0.05f, 0.75f, 0.95f, 0.95f,
            "Equip Item", 22, TextAnchor.MiddleCenter, Color.white).fontStyle = FontStyle.Bold;

        // The number field starts at "1"; the minus, plus, confirm and cancel handlers are wired
        // to methods of this class that read and change it.
        quantityNumberText = MakeText("QtyNumber", box.transform,
            0.30f, 0.45f, 0.70f, 0.75f,
            "1", 36, TextAnchor.MiddleCenter, Color.white);
        quantityNumberText.fontStyle = FontStyle.Bold;

        var minusBtnGO = MakeButton("QtyMinus", box.transform,
            0.10f, 0.45f, 0.28f, 0.70f,
            "-", new Color(0.30f, 0.30f, 0.30f), OnQuantityMinus, 20);
        // Keeps the Button components of minus and plus in fields, apart from the GameObjects
        // MakeButton returns.
        quantityMinusBtn = minusBtnGO.GetComponent<Button>();

        var plusBtnGO = MakeButton("QtyPlus", box.transform,
            0.72f, 0.45f, 0.90f, 0.70f,
            "+", new Color(0.30f, 0.30f, 0.30f), OnQuantityPlus, 20);
        quantityPlusBtn = plusBtnGO.GetComponent<Button>();

        MakeButton("QtyConfirm", box.transform,
            0.15f, 0.15f, 0.55f, 0.38f,
            "CONFIRM", new Color(0.15f, 0.50f, 0.20f), OnQuantityConfirm, 20);

        MakeButton("QtyCancel", box.transform,
            0.58f, 0.15f, 0.85f, 0.38f,
            "CANCEL", new Color(0.40f, 0.20f, 0.20f), OnQuantityCancel, 20);

        // Starts hidden, like the other overlays in this file.
        quantitySelectorOverlay.SetActive(false);
    }

    // ------------------------------------------------------------------
    // Core refresh — draws the scrollable item list + bag slot grid
    // ------------------------------------------------------------------
    void RefreshInventoryView()
    {
        if (InventoryManager.Instance == null) return;

        // ----- Item list (scrollable region of the list panel) -----
        if (invItemListContainer != null)
        {
            // Clears the old rows before rebuilding; without this each refresh would stack new
            // rows on the old ones.
            for (int i = invItemListContainer.transform.childCount - 1; i >= 0; i--)
                Destroy(invItemListContainer.transform.GetChild(i).gameObject);
        }
        // The button list is emptied even when the container is missing, so it never keeps buttons
        // from rows that were deleted.
        inventoryButtons.Clear();

        // Fixed display order for shop items; a type absent from this array never gets a row,
        // whatever its count.
        ShopItemType[] allTypes = {
            ShopItemType.HealthPotion,
            ShopItemType.HiPotion,
            ShopItemType.SuperPotion,
            ShopItemType.ManasMagnet,
            ShopItemType.PureWater,
            ShopItemType.Pickaxe,
            ShopItemType.Orby,
            ShopItemType.StarterBag,
            ShopItemType.BagTier2,
            ShopItemType.BagTier3,
            ShopItemType.BagTier4
        };

        // One counter is shared by shop and quest rows, so quest rows continue below the last shop
        // row. Two potions and one sample give rows 0, 1 and 2.
        int rowIndex = 0;
        foreach (var type in allTypes)
        {
            int count = InventoryManager.Instance.GetInventoryCount(type);
            if (count <= 0) continue;
            BuildInventoryItemRow(type, count, rowIndex);
            rowIndex++;
        }

        // Quest turn-in samples owned by this player, read from the QuestSystem cache.
        foreach (QuestSampleType st in System.Enum.GetValues(typeof(QuestSampleType)))
        {
            // Empty is skipped, as for shop items, so it never gets a row.
            if (st == QuestSampleType.Empty) continue;
            // Without a QuestSystem every sample counts as zero, so only shop rows are drawn.
            int qCount = QuestSystem.Instance != null ? QuestSystem.Instance.GetTotalSampleCount(st) : 0;
            if (qCount <= 0) continue;
            BuildInventoryQuestRow(st, qCount, rowIndex);
            rowIndex++;
        }

        // The empty-inventory text shows only when neither loop built a row.
        if (invEmptyText != null)
            invEmptyText.gameObject.SetActive(rowIndex == 0);

        // ----- Bag slots grid (inside bag panel) -----
        RefreshBagSlots();
    }

    // A row in the INVENTORY list that represents a quest turn-in sample.
    // The EQUIP button is intentionally omitted — quest samples are never equippable.
    void BuildInventoryQuestRow(QuestSampleType type, int count, int rowIndex)
    {
        // Rows are stacked from the top by anchors: row n spans 1 - 0.14n - 0.12 to 1 - 0.14n. Row
        // 0 spans 0.88..1, and from row 7 (top at 0.02) rows extend below the container's lower
        // edge.
        float rowH   = 0.12f;
        float rowGap = 0.02f;
        float yTop   = 1f - rowIndex * (rowH + rowGap);

        var row = new GameObject($"InvQuestRow_{type}");
        row.transform.SetParent(invItemListContainer.transform, false);
        var rRt = row.AddComponent<RectTransform>();
        rRt.anchorMin = new Vector2(0f, yTop - rowH);
        rRt.anchorMax = new Vector2(1f, yTop);
        rRt.offsetMin = Vector2.zero;
        rRt.offsetMax = Vector2.zero;

        // Drag payload for this quest sample
        var drag = row.AddComponent<InventoryListRowDrag>();
        // The row itself is the drag source; the short label is passed along with the sample type.
        drag.InitializeQuest(this, type, InventoryKeys.ToQuestSampleShortLabel(type));

        // Row background + accent
        row.AddComponent<Image>().color = new Color(0.12f, 0.10f, 0.18f, 0.7f);

        // Badge colour is picked per sample type and used at 90% alpha, the same way as item
        // icons.
        var sampleColor = GetQuestSampleHudColor(type);
        var badge = new GameObject($"InvQuestIcon_{type}");
        badge.transform.SetParent(row.transform, false);
        var bRt = badge.AddComponent<RectTransform>();
        bRt.anchorMin = new Vector2(0.01f, 0.1f);
        bRt.anchorMax = new Vector2(0.08f, 0.9f);
        bRt.offsetMin = Vector2.zero;
        bRt.offsetMax = Vector2.zero;
        badge.AddComponent<Image>().color = new Color(sampleColor.r, sampleColor.g, sampleColor.b, 0.9f);

        MakeText($"InvQuestIconLabel_{type}", badge.transform,
            Vector2.zero, Vector2.one,
            InventoryKeys.ToQuestSampleShortLabel(type), 14, TextAnchor.MiddleCenter, Color.white)
            .fontStyle = FontStyle.Bold;

        MakeText($"InvQuestName_{type}", row.transform,
            new Vector2(0.09f, 0f), new Vector2(0.55f, 1f),
            "  " + InventoryKeys.ToQuestSampleDisplayName(type), 20,
            TextAnchor.MiddleLeft, Color.white);

        MakeText($"InvQuestTag_{type}", row.transform,
            new Vector2(0.55f, 0.25f), new Vector2(0.72f, 0.75f),
            "QUEST", 14, TextAnchor.MiddleCenter, new Color(0.65f, 0.55f, 0.85f));

        MakeText($"InvQuestCount_{type}", row.transform,
            new Vector2(0.74f, 0f), new Vector2(0.99f, 1f),
            $"x {count}", 22, TextAnchor.MiddleRight, new Color(0.85f, 0.95f, 1f));

        // No EQUIP button — see method header.
    }

    /// <summary>
    /// Maps each listed sample type to a fixed HUD colour; any other value, Empty included, falls
    /// to the grey default.
    /// </summary>
    static Color GetQuestSampleHudColor(QuestSampleType type)
    {
        switch (type)
        {
            case QuestSampleType.SlimeSample:     return new Color(0.30f, 0.85f, 0.40f);
            case QuestSampleType.SplitterSample:  return new Color(0.65f, 0.40f, 0.85f);
            case QuestSampleType.SporekinSample:  return new Color(0.85f, 0.55f, 0.30f);
            case QuestSampleType.BossSlimeSample: return new Color(0.95f, 0.85f, 0.30f);
            case QuestSampleType.DragonScale:     return new Color(0.95f, 0.40f, 0.30f);
            default:                              return new Color(0.70f, 0.70f, 0.70f);
        }
    }

    // A row inside the scrollable INVENTORY list: icon + name + count + EQUIP button.
    void BuildInventoryItemRow(ShopItemType type, int count, int rowIndex)
    {
        // Uses the same 0.12 height and 0.02 gap as quest rows, so both kinds of row line up in
        // one column.
        float rowH   = 0.12f;
        float rowGap = 0.02f;
        float yTop   = 1f - rowIndex * (rowH + rowGap);

        var row = new GameObject($"InvRow_{type}");
        row.transform.SetParent(invItemListContainer.transform, false);
        var rRt = row.AddComponent<RectTransform>();
        rRt.anchorMin = new Vector2(0f, yTop - rowH);
        rRt.anchorMax = new Vector2(1f, yTop);
        rRt.offsetMin = Vector2.zero;
        rRt.offsetMax = Vector2.zero;

        // Drag payload for this item type.
        var drag = row.AddComponent<InventoryListRowDrag>();
        // Registers the row as a drag source carrying the item type and its inventory
        // abbreviation, which the destroy and drop-into-bag handlers receive.
        drag.InitializeShop(this, type, GetItemAbbreviationForInv(type));

        // Row background
        row.AddComponent<Image>().color = new Color(0.10f, 0.10f, 0.12f, 0.6f);

        // Icon square
        var (abbrev, iconColor) = RunHUD.GetItemIcon(type);
        var icon = new GameObject($"InvIcon_{type}");
        icon.transform.SetParent(row.transform, false);
        var iRt = icon.AddComponent<RectTransform>();
        iRt.anchorMin = new Vector2(0.01f, 0.1f);
        iRt.anchorMax = new Vector2(0.08f, 0.9f);
        iRt.offsetMin = iRt.offsetMax = Vector2.zero;
        icon.AddComponent<Image>().color = new Color(iconColor.r, iconColor.g, iconColor.b, 0.9f);

        var iconTxt = MakeText($"InvIconLabel_{type}", icon.transform,
            Vector2.zero, Vector2.one, abbrev, 16, TextAnchor.MiddleCenter, Color.white);
        iconTxt.fontStyle = FontStyle.Bold;

        // Name
        string name = GetItemDisplayName(type);
        MakeText($"InvName_{type}", row.transform,
            new Vector2(0.09f, 0f), new Vector2(0.35f, 1f),
            "  " + name, 20, TextAnchor.MiddleLeft, Color.white);

        // Count
        MakeText($"InvCount_{type}", row.transform,
            new Vector2(0.35f, 0f), new Vector2(0.48f, 1f),
            $"x{count}", 20, TextAnchor.MiddleCenter, new Color(0.7f, 0.9f, 0.4f));

        // Copied into a local so that each button's lambda keeps this row's type.
        ShopItemType capturedType = type;
        if (InventoryManager.Instance != null && InventoryManager.Instance.IsBag(type))
        {
            // Bag rows expose VIEW (contents popup) + EQUIP.
            // Bag-row is also a drop target for stashing items inside.
            var bagRow = row.AddComponent<BagRowTarget>();
            // BagRowTarget marks the row as a drop target for this bag type, for stashing items
            // into it.
            bagRow.bagType = type;

            var viewBtnGo = MakeButton($"InvView_{type}", row.transform,
                0.50f, 0.10f, 0.72f, 0.90f,
                "VIEW", new Color(0.30f, 0.30f, 0.55f), () => OpenStoredBagPopup(capturedType), 20);
            inventoryButtons.Add(viewBtnGo.GetComponent<Button>());

            var equipBagBtnGo = MakeButton($"InvEquipBag_{type}", row.transform,
                0.74f, 0.10f, 0.96f, 0.90f,
                "EQUIP", new Color(0.15f, 0.45f, 0.20f), () =>
                {
                    // Equipping changes both the slot strip and the list, since the bag stops
                    // being a held item and a different bag tier may take over the slot count.
                    if (InventoryManager.Instance == null) return;
                    InventoryManager.Instance.EquipBag(capturedType);
                    RefreshBagSlots();
                    RefreshInventoryView();
                }, 20);
            inventoryButtons.Add(equipBagBtnGo.GetComponent<Button>());
            // Bag rows stop here, so they never get EQUIP →, SELL or a price label.
            return;
        }

        // EQUIP button (middle)
        var equipGo = MakeButton($"InvEquip_{type}", row.transform,
            0.5f, 0.10f, 0.72f, 0.90f,
            "EQUIP →", new Color(0.15f, 0.45f, 0.20f),
            () => OnEquipClicked(capturedType), 20);
        // Every button created is added to inventoryButtons, which is cleared at the start of each
        // refresh.
        inventoryButtons.Add(equipGo.GetComponent<Button>());

        // SELL button (right side)
        var sellGo = MakeButton($"InvSell_{type}", row.transform,
            0.74f, 0.10f, 0.9f, 0.90f,
            "SELL", new Color(0.8f, 0.65f, 0.1f),
            () => OnSellClicked(capturedType), 20);
        inventoryButtons.Add(sellGo.GetComponent<Button>());

        // Sell price indicator
        var sellPrice = GameBalanceConfig.Instance != null ? GameBalanceConfig.Instance.potionSellPrice : 200;
        MakeText($"InvSellPrice_{type}", row.transform,
            new Vector2(0.91f, 0f), new Vector2(1f, 1f),
            $"{sellPrice}g", 14, TextAnchor.MiddleLeft, new Color(0.9f, 0.8f, 0.3f));
    }

    void RefreshBagSlots()
    {
        // Does nothing unless both the container and the inventory manager exist, so an early call
        // leaves the old slots in place.
        if (invBagSlotsContainer == null || InventoryManager.Instance == null) return;

        // Clear old
        for (int i = invBagSlotsContainer.transform.childCount - 1; i >= 0; i--)
            Destroy(invBagSlotsContainer.transform.GetChild(i).gameObject);

        // The count of regular slots comes from InventoryManager and sets the strip's width; bag
        // and pet slots are always added after them.
        int maxSlots  = InventoryManager.Instance.GetMaxBagSlots();
        int usedSlots = 0;
        float slotW   = 0.13f;
        float slotGap = 0.022f;
        float petGap  = 0.05f;
        // regular slots + bag slot + pet slot
        float totalW  = maxSlots * slotW + (maxSlots - 1) * slotGap + petGap + slotW + slotGap + slotW;
        // Centres the strip; with the width of 0.918 above, it starts at 0.041 and ends at 0.959.
        float startX  = 0.5f - totalW / 2f;

        for (int i = 0; i < maxSlots; i++)
        {
            var itemType = InventoryManager.Instance.GetBagSlotType(i);
            int  slotCnt = InventoryManager.Instance.GetBagSlotCount(i);
            bool used    = itemType != ShopItemType.Empty && slotCnt > 0;
            // Counts filled slots for the title's used/max figure, with the same type-and-count
            // check as the popup slots.
            if (used) usedSlots++;

            float x = startX + i * (slotW + slotGap);
            BuildInventorySlot(x, slotW, i, itemType, slotCnt, used, false);
        }

        // Bag equipment slot
        float bagX = startX + maxSlots * (slotW + slotGap) - slotGap + petGap;
        var bagType = InventoryManager.Instance.GetBagSlot();
        bool bagUsed = bagType != ShopItemType.Empty;
        // Index -2 marks the bag slot and -1 the pet slot, so neither is confused with the regular
        // indices 0..maxSlots-1; the last argument is true only for the pet slot.
        BuildInventorySlot(bagX, slotW, -2, bagType, bagUsed ? 1 : 0, bagUsed, false);

        // Pet equipment slot
        float petX = bagX + slotW + slotGap;
        var petType = InventoryManager.Instance.GetPetSlot();
        bool petUsed = petType != ShopItemType.Empty;
        BuildInventorySlot(petX, slotW, -1, petType, petUsed ? 1 : 0, petUsed, true);

        // Equipment labels
        if (invBagTitleText != null)
        {
            string bagLabel     = bagUsed ? GetItemDisplayName(bagType) : "none";
            // The title reports filled/maximum regular slots, the equipped bag's name or "none",
            // and the pet as 0/1 or 1/1, for example "BAG (2/4)  ·  EQUIPPED: none  ·  PET (0/1)".
            invBagTitleText.text = $"BAG ({usedSlots}/{maxSlots})  ·  EQUIPPED: {bagLabel}  ·  PET ({(petUsed ? 1 : 0)}/1)";
        }
    }
}
