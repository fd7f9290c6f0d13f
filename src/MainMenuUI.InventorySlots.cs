/*
 * Builds the main menu's inventory and character-panel widgets at runtime and connects their
 * clicks and drags to InventoryManager.Instance and PetSystem.Instance. It covers bag, bag-equip
 * and pet slot tiles, a quantity picker for stacking items into a bag slot, a sell confirmation
 * modal returned as a Task<bool>, a timed inventory message, stat rows and the attack, perk and
 * item slot grids. Most inventory actions change state through InventoryManager first and then
 * redraw with RefreshInventoryView, some also with RefreshBagSlots. The quantity picker keeps its
 * state in pendingEquipType, pendingEquipSlot, minQuantity, maxQuantity and selectedQuantity.
 * ShowQuantitySelector must set these before the minus, plus and confirm handlers read them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public partial class MainMenuUI : MonoBehaviour
{
    /// <summary>
    /// Creates one tile under invBagSlotsContainer that spans horizontal anchors x to x + slotWidth
    /// and the top 78% of the container's height. A slotIndex of -2 marks the bag-equip slot, isPet
    /// marks the pet slot, and any other slot is an ordinary bag position. Colour, outline, label
    /// and remove button depend on the slot kind and on whether it is occupied. Every tile gets an
    /// InventoryDragDropSlot that is given the same index, pet flag, type and occupancy.
    /// </summary>
    private void BuildInventorySlot(float x, float slotWidth, int slotIndex, ShopItemType type, int count, bool occupied, bool isPet)
    {
        bool isEquipSlot = slotIndex == -2;
        // The pet check comes first, so a pet tile is always named "PetSlot". For a bag slot,
        // slotIndex 3 gives "BagSlot_3", and its children become "BagSlot_3_Label",
        // "BagSlot_3_Remove" and so on.
        string slotPrefix = isPet ? "PetSlot" : (isEquipSlot ? "BagEquipSlot" : "BagSlot_" + slotIndex);
        var slotObj = new GameObject(slotPrefix);
        slotObj.transform.SetParent(invBagSlotsContainer.transform, false);
        var slotRT = slotObj.AddComponent<RectTransform>();
        slotRT.anchorMin = new Vector2(x, 0.22f);
        slotRT.anchorMax = new Vector2(x + slotWidth, 1f);
        // Zero offsets make the rect exactly the anchor box, so the tile's size is set only by the
        // fractions above.
        slotRT.offsetMin = Vector2.zero;
        slotRT.offsetMax = Vector2.zero;

        var slotBg = slotObj.AddComponent<Image>();
        if (occupied)
        {
            if (isEquipSlot)
            {
                slotBg.color = new Color(0.55f, 0.4f, 0.2f, 0.85f);
            }
            else
            {
                // Occupied bag and pet tiles take the tint returned by RunHUD.GetItemIcon with
                // alpha forced to 0.85. The icon part of the tuple is discarded.
                var (_, iconColor) = RunHUD.GetItemIcon(type);
                slotBg.color = new Color(iconColor.r, iconColor.g, iconColor.b, 0.85f);
            }
        }
        else
        {
            slotBg.color = isEquipSlot ? new Color(0.2f, 0.12f, 0.06f, 0.6f) : (isPet ? new Color(0.12f, 0.08f, 0.18f, 0.6f) : new Color(0.1f, 0.1f, 0.1f, 0.6f));
        }

        var slotOutline = slotObj.AddComponent<Outline>();
        if (isEquipSlot)
        {
            slotOutline.effectColor = occupied ? new Color(0.85f, 0.65f, 0.3f, 0.85f) : new Color(0.55f, 0.4f, 0.2f, 0.4f);
        }
        else if (isPet)
        {
            slotOutline.effectColor = occupied ? new Color(0.8f, 0.55f, 0.95f, 0.8f) : new Color(0.45f, 0.3f, 0.55f, 0.35f);
        }
        else
        {
            slotOutline.effectColor = occupied ? new Color(0.4f, 0.6f, 0.3f, 0.6f) : new Color(0.3f, 0.3f, 0.3f, 0.3f);
        }
        slotOutline.effectDistance = new Vector2(1f, 1f);

        var dragHandler = slotObj.AddComponent<InventoryDragDropSlot>();
        dragHandler.Initialize(this, slotIndex, isPet, type, occupied);

        if (occupied)
        {
            string displayText;
            if (isEquipSlot)
            {
                displayText = "BAG";
            }
            else if (isPet)
            {
                // The pet label is the display name cut to at most four characters and uppercased,
                // so Orby shows "ORBY". Math.Min keeps Substring in range when a name is shorter
                // than four characters.
                displayText = GetItemDisplayName(type).Substring(0, System.Math.Min(4, GetItemDisplayName(type).Length)).ToUpper();
            }
            else
            {
                displayText = GetItemAbbreviationForInv(type);
            }

            var labelText = MakeText(slotPrefix + "_Label", slotObj.transform, Vector2.zero, Vector2.one, displayText, 22, TextAnchor.MiddleCenter, Color.white);
            labelText.fontStyle = FontStyle.Bold;

            // Only ordinary bag tiles get a stack count, placed in the lower-right area. A count
            // of 5 shows "x5".
            if (!isPet && !isEquipSlot)
            {
                MakeText(slotPrefix + "_Count", slotObj.transform, new Vector2(0.5f, 0f), new Vector2(1f, 0.35f), "x" + count, 14, TextAnchor.LowerRight, Color.white);
            }

            if (!isEquipSlot)
            {
                // The click listener captures these locals, so each remove button acts on the slot
                // it was built for.
                int capturedIndex = slotIndex;
                bool capturedPet = isPet;
                var removeBtnObj = new GameObject(slotPrefix + "_Remove");
                removeBtnObj.transform.SetParent(slotObj.transform, false);
                var removeBtnRT = removeBtnObj.AddComponent<RectTransform>();
                // The remove button sits in the tile's top-right corner and covers 20% of its
                // width and 26% of its height.
                removeBtnRT.anchorMin = new Vector2(0.78f, 0.72f);
                removeBtnRT.anchorMax = new Vector2(0.98f, 0.98f);
                removeBtnRT.offsetMin = Vector2.zero;
                removeBtnRT.offsetMax = Vector2.zero;
                var removeImg = removeBtnObj.AddComponent<Image>();
                removeImg.color = new Color(0.85f, 0.25f, 0.25f, 0.95f);
                var removeBtn = removeBtnObj.AddComponent<Button>();
                removeBtn.targetGraphic = removeImg;
                removeBtnObj.AddComponent<UIButtonSound>();
                removeBtn.onClick.AddListener(() =>
                {
                    // A pet tile's button unequips the pet. A bag tile's button clears its own
                    // slot index.
                    if (capturedPet)
                    {
                        OnRemovePetClicked();
                    }
                    else
                    {
                        OnRemoveFromBagClicked(capturedIndex);
                    }
                });
                var removeLabel = MakeText(slotPrefix + "_X", removeBtnObj.transform, Vector2.zero, Vector2.one, "×", 18, TextAnchor.MiddleCenter, Color.white);
                removeLabel.fontStyle = FontStyle.Bold;
            }
        }
        else
        {
            // An empty tile shows its kind as a placeholder word, in gold for the bag-equip slot,
            // violet for the pet slot and grey otherwise.
            string emptyText = isEquipSlot ? "BAG" : (isPet ? "PET" : "EMPTY");
            Color emptyColor = isEquipSlot ? new Color(0.85f, 0.65f, 0.3f) : (isPet ? new Color(0.7f, 0.55f, 0.85f) : new Color(0.5f, 0.5f, 0.5f));
            MakeText(slotPrefix + "_Empty", slotObj.transform, Vector2.zero, Vector2.one, emptyText, 14, TextAnchor.MiddleCenter, emptyColor);
        }
    }

    /// <summary>
    /// The views are redrawn and DespawnOrby is called only when UnequipPet returns true. On false,
    /// the UI and the spawned pet are left unchanged.
    /// </summary>
    private void OnRemovePetClicked()
    {
        if (InventoryManager.Instance == null) return;
        if (InventoryManager.Instance.UnequipPet())
        {
            RefreshBagSlots();
            RefreshInventoryView();
            if (PetSystem.Instance != null)
            {
                PetSystem.Instance.DespawnOrby();
            }
        }
    }

    /// <summary>
    /// Two drag results change state. Dragging from the pet slot to a non-pet slot unequips and
    /// despawns the pet. Dragging from a bag slot to the pet slot moves the item out of bag slot
    /// fromSlotIndex and equips it as the pet, but only if IsPetEquippable accepts the type. Any
    /// other combination only redraws both views.
    /// </summary>
    public void OnInventoryDragEnd(int fromSlotIndex, bool fromPet, int toSlotIndex, bool toPet, ShopItemType draggedType)
    {
        if (InventoryManager.Instance == null) return;

        if (fromPet && !toPet)
        {
            InventoryManager.Instance.UnequipPet();
            if (PetSystem.Instance != null) PetSystem.Instance.DespawnOrby();
        }
        else if (!fromPet && toPet && IsPetEquippable(draggedType))
        {
            // The item is taken out of its bag slot before EquipPet is called with the same type.
            InventoryManager.Instance.UnequipFromBag(fromSlotIndex);
            InventoryManager.Instance.EquipPet(draggedType);
        }

        RefreshBagSlots();
        RefreshInventoryView();
    }

    /// <summary>
    /// Handles an inventory item dropped onto a tile. Target -2 accepts only types that
    /// InventoryManager reports as bags. The pet target accepts only pet-equippable types. Any
    /// other slot receives one unit through EquipToBag. Rejected drops still redraw both views.
    /// </summary>
    public void OnInventoryItemDropped(ShopItemType type, int targetSlot, bool targetPet)
    {
        if (InventoryManager.Instance == null) return;

        if (targetSlot == -2)
        {
            if (InventoryManager.Instance.IsBag(type))
            {
                InventoryManager.Instance.EquipBag(type);
            }
        }
        else if (targetPet)
        {
            if (IsPetEquippable(type))
            {
                InventoryManager.Instance.EquipPet(type);
            }
        }
        else
        {
            InventoryManager.Instance.EquipToBag(targetSlot, type, 1);
        }

        RefreshBagSlots();
        RefreshInventoryView();
    }

    /// <summary>
    /// Only ShopItemType.Orby can occupy the pet slot.
    /// </summary>
    private bool IsPetEquippable(ShopItemType type)
    {
        return type == ShopItemType.Orby;
    }

    /// <summary>
    /// Gives the readable names used for pet tile labels. Unlisted types fall back to the enum
    /// member's name.
    /// </summary>
    private string GetItemDisplayName(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.HealthPotion: return "Health Potion";
            case ShopItemType.HiPotion: return "Hi-Potion";
            case ShopItemType.SuperPotion: return "Super Potion";
            case ShopItemType.ManasMagnet: return "Mana's Magnet";
            case ShopItemType.PureWater: return "Pure Water";
            case ShopItemType.Pickaxe: return "Pickaxe";
            case ShopItemType.Orby: return "Orby";
            case ShopItemType.StarterBag: return "Starter Bag (1 slot)";
            case ShopItemType.BagTier2: return "Bag Tier II (2 slots)";
            case ShopItemType.BagTier3: return "Bag Tier III (3 slots)";
            case ShopItemType.BagTier4: return "Bag Tier IV (4 slots)";
            default: return type.ToString();
        }
    }

    /// <summary>
    /// Gives the short labels for bag tiles. Any unlisted type, Orby included, shows "?".
    /// </summary>
    private string GetItemAbbreviationForInv(ShopItemType type)
    {
        switch (type)
        {
            case ShopItemType.HealthPotion: return "P";
            case ShopItemType.HiPotion: return "P+";
            case ShopItemType.SuperPotion: return "P++";
            case ShopItemType.ManasMagnet: return "M";
            case ShopItemType.PureWater: return "W";
            case ShopItemType.Pickaxe: return "PK";
            case ShopItemType.StarterBag: return "BAG";
            case ShopItemType.BagTier2: return "BAG2";
            case ShopItemType.BagTier3: return "BAG3";
            case ShopItemType.BagTier4: return "BAG4";
            default: return "?";
        }
    }

    /// <summary>
    /// Picks a target slot in two passes. The first pass looks for the first slot holding the same
    /// type below the stack limit, so partial stacks are topped up before a new slot is used. The
    /// second pass takes the first Empty slot. For example, with a limit of 5 and slots
    /// [HealthPotion x5, Empty, HealthPotion x2], adding HealthPotion chooses slot 2, not slot 1.
    /// </summary>
    private void OnEquipClicked(ShopItemType type)
    {
        if (InventoryManager.Instance == null) return;

        int maxSlots = InventoryManager.Instance.GetMaxBagSlots();
        int maxStack = InventoryManager.Instance.GetMaxStackPerSlot();

        int targetSlot = -1;
        for (int i = 0; i < maxSlots; i++)
        {
            if (InventoryManager.Instance.GetBagSlotType(i) == type &&
                InventoryManager.Instance.GetBagSlotCount(i) < maxStack)
            {
                targetSlot = i;
                break;
            }
        }
        if (targetSlot < 0)
        {
            for (int i = 0; i < maxSlots; i++)
            {
                if (InventoryManager.Instance.GetBagSlotType(i) == ShopItemType.Empty)
                {
                    targetSlot = i;
                    break;
                }
            }
        }

        // If neither pass found a slot, a red "Bag Full!" message is shown and nothing is
        // equipped.
        if (targetSlot < 0)
        {
            ShowInventoryMessage("Bag Full!", new Color(1f, 0.3f, 0.3f));
            return;
        }

        // When a slot holds at most one item there is nothing to choose, so one unit is equipped
        // directly. Otherwise the quantity picker opens for the chosen slot.
        if (maxStack <= 1)
        {
            // The inventory view is redrawn only when EquipToBag reports success.
            if (InventoryManager.Instance.EquipToBag(targetSlot, type, 1))
            {
                RefreshInventoryView();
            }
        }
        else
        {
            ShowQuantitySelector(type, targetSlot);
        }
    }

    /// <summary>
    /// Stores the pending type and slot for OnQuantityConfirm and limits the choice to both the
    /// free room in the slot and the number owned. The selection starts at the maximum. For
    /// example, with a stack limit of 5, a slot holding 2 of the same type and 7 owned, the room is
    /// 3, so the picker allows 1 to 3 and starts at 3.
    /// </summary>
    private void ShowQuantitySelector(ShopItemType type, int slotIndex)
    {
        pendingEquipType = type;
        pendingEquipSlot = slotIndex;

        // If the slot holds a different type, such as Empty, none of its count counts against the
        // room.
        int existing = InventoryManager.Instance.GetBagSlotType(slotIndex) == type ? InventoryManager.Instance.GetBagSlotCount(slotIndex) : 0;
        int roomInSlot = InventoryManager.Instance.GetMaxStackPerSlot() - existing;
        int owned = InventoryManager.Instance.GetInventoryCount(type);
        minQuantity = 1;
        // If owned is 0, maxQuantity and the preset are 0, which is below minQuantity, so both
        // buttons end up disabled.
        maxQuantity = Mathf.Min(roomInSlot, owned);
        selectedQuantity = maxQuantity;

        if (quantityNumberText != null)
        {
            quantityNumberText.text = selectedQuantity.ToString();
        }
        UpdateQuantityButtons();

        if (quantitySelectorOverlay != null)
        {
            quantitySelectorOverlay.SetActive(true);
        }
    }

    /// <summary>
    /// Steps down by one but never below minQuantity, and updates the number and the button states
    /// together.
    /// </summary>
    private void OnQuantityMinus()
    {
        if (selectedQuantity > minQuantity)
        {
            selectedQuantity--;
            if (quantityNumberText != null)
            {
                quantityNumberText.text = selectedQuantity.ToString();
            }
            UpdateQuantityButtons();
        }
    }

    /// <summary>
    /// Steps up by one but never above maxQuantity.
    /// </summary>
    private void OnQuantityPlus()
    {
        if (selectedQuantity < maxQuantity)
        {
            selectedQuantity++;
            if (quantityNumberText != null)
            {
                quantityNumberText.text = selectedQuantity.ToString();
            }
            UpdateQuantityButtons();
        }
    }

    /// <summary>
    /// Minus is enabled only above the minimum and plus only below the maximum. When both are
    /// equal, both buttons are disabled.
    /// </summary>
    private void UpdateQuantityButtons()
    {
        if (quantityMinusBtn != null)
        {
            quantityMinusBtn.interactable = selectedQuantity > minQuantity;
        }
        if (quantityPlusBtn != null)
        {
            quantityPlusBtn.interactable = selectedQuantity < maxQuantity;
        }
    }

    /// <summary>
    /// Equips selectedQuantity of the stored type into the stored slot. The overlay is then hidden
    /// and the view redrawn whatever EquipToBag returns.
    /// </summary>
    private void OnQuantityConfirm()
    {
        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.EquipToBag(pendingEquipSlot, pendingEquipType, selectedQuantity);
        }
        if (quantitySelectorOverlay != null)
        {
            quantitySelectorOverlay.SetActive(false);
        }
        RefreshInventoryView();
    }

    /// <summary>
    /// Cancelling only hides the overlay. The pending values stay until the next
    /// ShowQuantitySelector overwrites them.
    /// </summary>
    private void OnQuantityCancel()
    {
        if (quantitySelectorOverlay != null)
        {
            quantitySelectorOverlay.SetActive(false);
        }
    }

    /// <summary>
    /// Shows a modal that asks the player to confirm selling one unit of item. It returns a task
    /// that completes true on CONFIRM and false on CANCEL. The modal is placed on menuCanvas's
    /// Canvas, or on the canvas returned by UIHelper.FindUICanvas. If neither is found, the task is
    /// already false and no modal is built.
    /// </summary>
    private System.Threading.Tasks.Task<bool> ConfirmSellBackAsync(ShopItem item, float sellAmount, bool isCc)
    {
        var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
        var canvas = menuCanvas != null ? menuCanvas.GetComponent<Canvas>() : null;
        if (canvas == null)
        {
            canvas = UIHelper.FindUICanvas("Sell confirm");
        }
        if (canvas == null) { tcs.SetResult(false); return tcs.Task; }

        // isCc selects between a violet and a green palette for the outline, background, title
        // text and confirm button.
        var shopColor = isCc ? new Color(0.55f, 0.4f, 0.85f, 0.7f) : new Color(0.4f, 0.85f, 0.55f, 0.7f);
        var shopBg = isCc ? new Color(0.08f, 0.06f, 0.14f, 0.98f) : new Color(0.08f, 0.12f, 0.06f, 0.98f);
        var shopText = isCc ? new Color(0.9f, 0.75f, 1.0f) : new Color(0.75f, 1.0f, 0.85f);
        var shopAccent = isCc ? new Color(0.55f, 0.4f, 0.85f) : new Color(0.25f, 0.65f, 0.35f);
        // With isCc the amount keeps up to three decimals, so 1.25 shows as "1.25 CC". Otherwise
        // it is floored and grouped, so 1234.9 shows as "1,234 MC" in an English culture.
        var amountText = isCc ? string.Format("{0:0.###} CC", sellAmount) : string.Format("{0:N0} MC", Mathf.FloorToInt(sellAmount));
        // The body uses UI Text rich-text <b> tags around the item name and the amount.
        var bodyMessage = isCc
            ? "Sell <b>1× " + item.name + "</b> for <b>" + amountText + "</b>?\n\n" +
              "CC is on-chain and <b>non-refundable</b>. The server will transfer CCORE from the treasury to your wallet - this transaction cannot be undone."
            : "Sell <b>1× " + item.name + "</b> for <b>" + amountText + "</b>?\n\n" +
              "The server credits your MC balance immediately.";

        var modalRoot = new GameObject("SellConfirmModal");
        modalRoot.transform.SetParent(canvas.transform, false);
        var modalRT = modalRoot.AddComponent<RectTransform>();
        modalRT.anchorMin = Vector2.zero; modalRT.anchorMax = Vector2.one;
        modalRT.offsetMin = Vector2.zero; modalRT.offsetMax = Vector2.zero;
        // The full-screen scrim is a raycast target, so it takes clicks aimed at UI behind the
        // modal while the modal is open.
        var scrim = modalRoot.AddComponent<Image>();
        scrim.color = new Color(0f, 0f, 0f, 0.85f);
        scrim.raycastTarget = true;

        var panel = new GameObject("Panel");
        panel.transform.SetParent(modalRoot.transform, false);
        var panelRT = panel.AddComponent<RectTransform>();
        // The panel fills the central 64% of the canvas width and 42% of its height.
        panelRT.anchorMin = new Vector2(0.18f, 0.30f);
        panelRT.anchorMax = new Vector2(0.82f, 0.72f);
        panelRT.offsetMin = Vector2.zero; panelRT.offsetMax = Vector2.zero;
        panel.AddComponent<Image>().color = shopBg;
        var shopOutline = panel.AddComponent<Outline>();
        shopOutline.effectColor = shopColor;
        shopOutline.effectDistance = new Vector2(2, 2);

        var titleLabel = MakeText("Title", panel.transform, new Vector2(0.05f, 0.80f), new Vector2(0.95f, 0.96f), isCc ? "CONFIRM CC SELL" : "CONFIRM SELL", 24, TextAnchor.MiddleCenter, shopText);
        titleLabel.fontStyle = FontStyle.Bold;

        var bodyLabel = MakeText("Body", panel.transform, new Vector2(0.06f, 0.34f), new Vector2(0.94f, 0.78f), bodyMessage, 18, TextAnchor.UpperCenter, new Color(0.92f, 0.95f, 0.92f));
        // Wrapping keeps the long body message inside the panel's width.
        bodyLabel.horizontalOverflow = HorizontalWrapMode.Wrap;

        BuildShopBuyButton(panel.transform, "SellCancelBtn", "CANCEL",
            new Vector2(0.08f, 0.08f), new Vector2(0.46f, 0.26f),
            new Color(0.3f, 0.25f, 0.3f),
            () => { tcs.TrySetResult(false); Destroy(modalRoot); });

        BuildShopBuyButton(panel.transform, "SellConfirmBtn", "CONFIRM",
            new Vector2(0.54f, 0.08f), new Vector2(0.92f, 0.26f),
            shopAccent,
            () => { tcs.TrySetResult(true); Destroy(modalRoot); });

        return tcs.Task;
    }


    /// <summary>
    /// Clears the given bag slot through InventoryManager and then redraws the inventory view.
    /// </summary>
    private void OnRemoveFromBagClicked(int slotIndex)
    {
        if (InventoryManager.Instance == null) return;

        InventoryManager.Instance.UnequipFromBag(slotIndex);
        RefreshInventoryView();
    }

    /// <summary>
    /// Reuses invEmptyText as a message line and does nothing if that text is null. A message
    /// coroutine already running is stopped first, so a new message restarts the timer and an older
    /// one cannot restore the style while the new one is shown.
    /// </summary>
    private void ShowInventoryMessage(string msg, Color color)
    {
        if (invEmptyText == null) return;

        if (invMessageCoroutine != null)
        {
            StopCoroutine(invMessageCoroutine);
        }
        invMessageCoroutine = StartCoroutine(ShowInventoryMessageCoroutine(msg, color));
    }

    /// <summary>
    /// Shows the message in bold at size 24 and the given colour, then restores size 20, normal
    /// style and grey. It then calls RefreshInventoryView so the view sets the text again.
    /// </summary>
    private IEnumerator ShowInventoryMessageCoroutine(string msg, Color color)
    {
        invEmptyText.gameObject.SetActive(true);
        invEmptyText.text = msg;
        invEmptyText.color = color;
        invEmptyText.fontSize = 24;
        invEmptyText.fontStyle = FontStyle.Bold;

        // Realtime waiting ignores Time.timeScale, so the message still expires while the game is
        // paused.
        yield return new WaitForSecondsRealtime(1.5f);

        invEmptyText.fontSize = 20;
        invEmptyText.fontStyle = FontStyle.Normal;
        invEmptyText.color = new Color(0.5f, 0.5f, 0.5f);
        RefreshInventoryView();
    }

    /// <summary>
    /// Builds one stat row between y and y + h and stores each part at position index in the
    /// charStat* arrays, using colour statBarColors[index]. With labelW 0.28 the row is laid out
    /// as: name 0.01–0.07, bar 0.075–0.14, level 0.15–0.20, plus 0.205–0.24, minus 0.245–0.28.
    /// </summary>
    private void BuildCharStatRow(int index, Transform parent, string name, float y, float h)
    {
        Color col = statBarColors[index];
        float labelW = 0.28f;
        float barStart = 0.01f;

        charStatNameTexts[index] = MakeText("CStat_" + name, parent,
            barStart, y, barStart + 0.06f, y + h,
            name, 18, TextAnchor.MiddleLeft, col);
        charStatNameTexts[index].fontStyle = FontStyle.Bold;

        var barBgObj = new GameObject("CBarBg_" + name);
        barBgObj.transform.SetParent(parent, false);
        var barBgRT = barBgObj.AddComponent<RectTransform>();
        // The bar is inset 0.018 from the row's top and bottom so it sits thinner than the text.
        barBgRT.anchorMin = new Vector2(barStart + 0.065f, y + 0.018f);
        barBgRT.anchorMax = new Vector2(labelW - 0.14f, y + h - 0.018f);
        barBgRT.offsetMin = Vector2.zero; barBgRT.offsetMax = Vector2.zero;
        charStatBarBgs[index] = barBgObj.AddComponent<Image>();
        charStatBarBgs[index].color = new Color(0.12f, 0.12f, 0.15f, 0.9f);

        var barFillObj = new GameObject("CBarFill_" + name);
        barFillObj.transform.SetParent(barBgObj.transform, false);
        var barFillRT = barFillObj.AddComponent<RectTransform>();
        barFillRT.anchorMin = Vector2.zero;
        // A right anchor equal to the left anchor makes the fill start with zero width.
        barFillRT.anchorMax = new Vector2(0f, 1f);
        barFillRT.offsetMin = Vector2.zero; barFillRT.offsetMax = Vector2.zero;
        charStatBarFills[index] = barFillObj.AddComponent<Image>();
        charStatBarFills[index].color = new Color(col.r, col.g, col.b, 0.7f);

        // Pending fill — shows what the bar WOULD be after a level-up
        var pendObj = new GameObject("CPendFill_" + name);
        pendObj.transform.SetParent(barBgObj.transform, false);
        var pendRT = pendObj.AddComponent<RectTransform>();
        pendRT.anchorMin = Vector2.zero;
        pendRT.anchorMax = new Vector2(0f, 1f);
        pendRT.offsetMin = Vector2.zero; pendRT.offsetMax = Vector2.zero;
        charStatPendingFills[index] = pendObj.AddComponent<Image>();
        // The pending fill is added after the main fill, so UGUI draws it on top. Its alpha of
        // 0.35 against 0.7 makes it read as the fainter layer.
        charStatPendingFills[index].color = new Color(col.r, col.g, col.b, 0.35f);

        float lvlStart = labelW - 0.13f;
        charStatLevelTexts[index] = MakeText("CLvl_" + name, parent,
            lvlStart, y, lvlStart + 0.05f, y + h,
            "0", 18, TextAnchor.MiddleCenter, Color.white);

        float bs = 0.035f;
        float bx = labelW - 0.075f;
        float by = y + 0.005f;
        float bh = h - 0.01f;
        // The plus and minus callbacks capture idx, so each button passes its own row's index.
        int idx = index;

        var plusBtnObj = MakeButton("CPlus_" + name, parent, bx, by, bx + bs, by + bh,
            "+", new Color(0.15f, 0.45f, 0.15f), () => OnStatPlusClicked(idx), 16);
        charStatPlusButtons[index] = plusBtnObj.GetComponent<Button>();

        var minusBtnObj = MakeButton("CMinus_" + name, parent, labelW - 0.035f, by, labelW, by + bh,
            "-", new Color(0.55f, 0.15f, 0.15f), () => OnStatMinusClicked(idx), 16);
        charStatMinusButtons[index] = minusBtnObj.GetComponent<Button>();
    }

    /// <summary>
    /// Build a labelled row of slot tiles within a sub-section of the
    /// character panel. Unlocked slots are drawn full size with a tinted
    /// background and outline; locked slots are drawn smaller, greyed
    /// out and overlapping after the unlocked ones.
    /// `isUnlocked` is a predicate, not a precomputed list, because
    /// unlock state can change while the panel is open.
    /// </summary>
    private void BuildSlotGrid(Transform parent, string prefix, float startX, float startY,
        int count, System.Func<int, bool> isUnlocked, System.Func<int, string> getLabel,
        System.Func<int, Color> getColor)
    {
        // Destroy any previous slot instances with this prefix so a
        // repeated rebuild doesn't stack a second row on top of the first.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            // Destroy takes effect at the end of the frame, so the old slots still exist while the
            // new ones are created below. Only names starting with prefix + "Slot_" are removed,
            // which leaves other grids under the same parent alone.
            var child = parent.GetChild(i);
            if (child == null) continue;
            var n = child.name;
            if (n == null) continue;
            if (n.StartsWith(prefix + "Slot_"))
            {
                Destroy(child.gameObject);
            }
        }
        float slotW = 0.06f;
        float slotH = 0.07f;
        float lockedSlotW = 0.038f;
        float lockedSlotH = 0.062f;
        float gap = 0.008f;
        // The negative gap advances each locked slot by 0.038 − 0.0228 = 0.0152, so neighbouring
        // locked slots overlap by 60% of their width.
        float lockedGap = -lockedSlotW * 0.6f;

        // The unlocked slots are counted first because locked slots are placed after all of them.
        int unlockedCount = 0;
        for (int idx = 0; idx < count; idx++)
        {
            if (isUnlocked(idx)) unlockedCount++;
        }

        int lockedIdx = 0;
        for (int idx = 0; idx < count; idx++)
        {
            bool unlocked = isUnlocked(idx);
            float w = unlocked ? slotW : lockedSlotW;
            float h = unlocked ? slotH : lockedSlotH;
            float sx;
            float sy;
            if (unlocked)
            {
                // uIdx counts the unlocked slots before idx, so unlocked slots pack to the left
                // even if they are mixed with locked ones.
                int uIdx = 0;
                for (int u = 0; u < idx; u++)
                {
                    if (isUnlocked(u)) uIdx++;
                }
                sx = startX + uIdx * (slotW + gap);
                sy = startY + (slotH - h);
            }
            else
            {
                // For example, with startX 0.69 and three unlocked slots, the unlocked slots sit
                // at 0.69, 0.758 and 0.826. The first locked slot then starts at 0.69 + 3 × 0.068
                // + 0.010 = 0.904, the next at 0.9192, and so on.
                sx = startX + unlockedCount * (slotW + gap) + 0.010f + lockedIdx * (lockedSlotW + lockedGap);
                // The shorter locked slot is raised by slotH − h, which is 0.008, so its top lines
                // up with the unlocked slots' top at startY + 0.07.
                sy = startY + (slotH - h);
                lockedIdx++;
            }
            // A slot that would cross the right edge is pinned at 1 − w − 0.01. In the example
            // above, the fifth locked slot at 0.9648 would end at 1.0028, so it and any later ones
            // stack at 0.952.
            if (sx + w > 1f) sx = 1f - w - 0.01f;

            var slotObj = new GameObject(prefix + "Slot_" + idx);
            slotObj.transform.SetParent(parent, false);
            var slotRT = slotObj.AddComponent<RectTransform>();
            slotRT.anchorMin = new Vector2(sx, sy);
            slotRT.anchorMax = new Vector2(sx + w, sy + h);
            slotRT.offsetMin = Vector2.zero;
            slotRT.offsetMax = Vector2.zero;

            var slotImg = slotObj.AddComponent<Image>();
            var color = getColor(idx);
            if (unlocked)
            {
                // An unlocked slot gets a background at 20% of its colour and an outline at 60%
                // alpha. A locked slot gets a flat dark fill with no outline.
                slotImg.color = new Color(color.r * 0.2f, color.g * 0.2f, color.b * 0.2f, 0.8f);
                var outline = slotObj.AddComponent<Outline>();
                outline.effectColor = new Color(color.r, color.g, color.b, 0.6f);
                outline.effectDistance = new Vector2(1, 1);
            }
            else
            {
                slotImg.color = new Color(0.08f, 0.08f, 0.1f, 0.7f);
            }

            MakeText(prefix + "Label_" + idx, slotObj.transform,
                Vector2.zero, Vector2.one,
                getLabel(idx), unlocked ? 13 : 10, TextAnchor.MiddleCenter,
                unlocked ? Color.white : new Color(0.35f, 0.35f, 0.35f));
        }
    }

    // ================================
    // SHARED UI HELPERS
    // ================================

    // Multiply every MainMenuUI font by this factor so mobile users can
    // actually read the text — the base sizes in Unity's UI Text are
    // tuned for 1080p desktop screens and end up unreadable on a
    // phone-sized canvas. Keeping this as a single constant makes it
    // trivial to dial back down if a specific label starts clipping.
    // Clamped to >= 1 so tiny source sizes (e.g. 10 for locked-slot
    // labels) can't collapse to font=0 after scaling, which would
    // silently render nothing on screen.
    private static int ScaledFont(int baseSize)
    {
        return Mathf.Max(1, Mathf.RoundToInt(baseSize * MOBILE_FONT_SCALE));
    }

    /// <summary>
    /// Creates a Text child stretched over the given anchor box with zero offsets, using uiFont and
    /// the size after ScaledFont. It returns the component so callers can set fontStyle or
    /// wrapping.
    /// </summary>
    private UnityEngine.UI.Text MakeText(string name, Transform parent,
        Vector2 anchorMin, Vector2 anchorMax, string text, int fontSize,
        TextAnchor align, Color color)
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent, false);
        var rt = obj.AddComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        var t = obj.AddComponent<UnityEngine.UI.Text>();
        t.font = uiFont;
        t.fontSize = ScaledFont(fontSize);
        t.text = text;
        t.color = color;
        t.alignment = align;
        return t;
    }

    /// <summary>
    /// Rebuild the attack, perk and item slot grids in the character view
    /// to reflect the current unlock state.
    /// </summary>
    private void RebuildSlotGrids()
    {
        // Nothing is built without characterPanel. The grids go under statsViewContainer when it
        // exists and under the panel otherwise. All three rows start at x 0.69, at y 0.72, 0.42
        // and 0.12, and the item row's predicate returns true for every slot.
        if (characterPanel == null) return;

        Transform slotParent = statsViewContainer != null
            ? statsViewContainer.transform
            : characterPanel.transform;

        // Attack slots — 10 total on row 1
        BuildSlotGrid(slotParent, "Atk", 0.69f, 0.72f, 10,
            (int idx) => { return GetAttackSlotUnlocked(idx); },
            (int idx) => { return GetAttackSlotLabel(idx); },
            (int idx) => { return GetAttackSlotColor(idx); });

        // Perk slots — 10 total on row 2
        BuildSlotGrid(slotParent, "Perk", 0.69f, 0.42f, 10,
            (int idx) => { return GetPerkSlotUnlocked(idx); },
            (int idx) => { return GetPerkSlotLabel(idx); },
            (int idx) => { return GetPerkSlotColor(idx); });

        // Item slots — 4 total on row 3
        BuildSlotGrid(slotParent, "Item", 0.69f, 0.12f, 4,
            (int idx) => { return true; },
            (int idx) => { return GetItemSlotLabel(idx); },
            (int idx) => { return GetItemSlotColor(idx); });
    }

    // ================================
    // STAT NOTIFICATIONS
    // ================================

    /// <summary>
    /// Called when the player's unlocked attack count grows. Rebuild the
    /// grids if the character panel is currently visible so the newly
    /// unlocked slot shows immediately.
    /// </summary>
    private void OnAttackSlotUnlocked(int newSlotCount)
    {
        // The grids are rebuilt only while the character panel is active. When the panel is
        // hidden, this call does nothing.
        if (characterPanel != null
            && characterPanel.activeSelf)
        {
            RebuildSlotGrids();
        }
    }

    // ================================
    // ATTACK SLOTS
    // ================================
    // Unlock state is read live from PlayerStats.Instance every time,
    // so RebuildSlotGrids always renders the current state.
    private bool GetAttackSlotUnlocked(int index)
    {
        // Without PlayerStats.Instance, slots 0 to 2 count as unlocked.
        int maxUnlocked = PlayerStats.Instance != null
            ? PlayerStats.Instance.GetMaxAttackSlots()
            : 3;
        return index < maxUnlocked;
    }

    private string GetAttackSlotLabel(int index)
    {
        if (GetAttackSlotUnlocked(index))
        {
            // The first slot is labelled "MAIN" and the others are numbered from one, so index 1
            // shows "SLOT 2".
            return index == 0 ? "MAIN" : $"SLOT {index + 1}";
        }
        // A locked label shows a cross above a level of (index − 2) × 10, so index 3 shows "Lv10"
        // and index 9 shows "Lv70".
        int unlockLevel = (index - 2) * 10;
        return $"×\nLv{unlockLevel}";
    }

    private Color GetAttackSlotColor(int index)
    {
        if (GetAttackSlotUnlocked(index))
        {
            // The main slot gets a brighter cyan than the other unlocked slots.
            return index == 0 ? new Color(0.45f, 0.95f, 1f) : new Color(0.3f, 0.8f, 1f);
        }
        return new Color(0.30f, 0.1f, 0.1f); // dark red — locked
    }
}
