/*
 * Turns an inventory slot into a drag source, but only when Initialize marked it occupied.
 * OnBeginDrag builds a grey ghost tile on the nearest parent Canvas, labelled with the slot's item
 * type, and OnDrag keeps it under the pointer. OnEndDrag destroys the ghost. If the pointer was
 * released over another slot carrying this component, it passes both slots' indices and pet flags,
 * plus the item type, to the menu's OnInventoryDragEnd. The canvas, ghost and ghostRt fields are
 * set by OnBeginDrag and then read by the later callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Attach to each inventory slot (item or blank). Uses Unity Event System — no touch API.
/// </summary>
public class InventoryDragDropSlot : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    private MainMenuUI menu;
    private int slotIndex;
    private bool isPet;
    private ShopItemType slotType;
    /// <summary>
    /// When false, no ghost is built and nothing is reported, so a blank slot can still be a drop
    /// target but never a source.
    /// </summary>
    private bool occupied;
    private GameObject ghost;
    private Canvas canvas;
    private RectTransform ghostRt;

    /// <summary>
    /// Must run before any drag, because until then occupied is false and menu is null, so drags
    /// are ignored.
    /// </summary>
    public void Initialize(MainMenuUI owner, int slotIdx, bool pet, ShopItemType type, bool isOccupied)
    {
        menu = owner;
        slotIndex = slotIdx;
        isPet = pet;
        slotType = type;
        occupied = isOccupied;
    }

    public int SlotIndex => slotIndex;
    public bool IsPet => isPet;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!occupied) return;
        // With no parent canvas no ghost is made, and OnDrag then returns early because ghost
        // stays null.
        canvas = GetComponentInParent<Canvas>();
        if (canvas == null) return;

        ghost = new GameObject("DragGhost");
        ghost.transform.SetParent(canvas.transform, false);
        // Being the last sibling makes the ghost draw above every other child of the canvas.
        ghost.transform.SetAsLastSibling();

        ghostRt = ghost.AddComponent<RectTransform>();
        ghostRt.sizeDelta = new Vector2(64, 64);

        var img = ghost.AddComponent<Image>();
        img.color = new Color(0.3f, 0.3f, 0.3f, 0.85f);
        // The ghost must not block raycasts, or the release raycast in OnEndDrag would hit the
        // ghost instead of the slot beneath it.
        img.raycastTarget = false;

        // Mirror item label from source
        var labelGo = new GameObject("DragLabel");
        labelGo.transform.SetParent(ghost.transform, false);
        var labelRt = labelGo.AddComponent<RectTransform>();
        labelRt.anchorMin = Vector2.zero;
        labelRt.anchorMax = Vector2.one;
        labelRt.offsetMin = Vector2.zero;
        labelRt.offsetMax = Vector2.zero;
        var txt = labelGo.AddComponent<Text>();
        txt.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        txt.fontSize = 16;
        txt.alignment = TextAnchor.MiddleCenter;
        txt.color = Color.white;
        // Shows the enum member name, for example "HealthPotion".
        txt.text = slotType.ToString();
        txt.raycastTarget = false;
        // Positions the ghost at once, so it does not sit at the canvas centre until the first
        // OnDrag.
        MoveGhostToPointer(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (ghost == null) return;
        MoveGhostToPointer(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (ghost != null)
        {
            // The ghost is destroyed before any early return, so it never outlives the drag.
            Destroy(ghost);
            ghost = null;
        }

        if (!occupied || menu == null) return;
        // A release over nothing the UI raycast can hit produces no drop.
        if (eventData.pointerCurrentRaycast.gameObject == null) return;

        var dropTarget = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<InventoryDragDropSlot>();
        // A drop onto itself, or onto an object with no slot in its parents, is ignored.
        if (dropTarget == null || dropTarget == this) return;

        menu.OnInventoryDragEnd(slotIndex, isPet, dropTarget.slotIndex, dropTarget.isPet, slotType);
    }

    public void OnDrop(PointerEventData eventData) { }

    private void MoveGhostToPointer(PointerEventData eventData)
    {
        if (ghostRt == null || canvas == null) return;
        // In overlay mode, canvas world units are screen pixels, so the screen position is used
        // directly. Otherwise it is converted into the canvas rect's local space through the
        // canvas camera.
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            ghostRt.position = eventData.position;
        else
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvas.transform as RectTransform, eventData.position, canvas.worldCamera, out Vector2 localPoint);
            ghostRt.anchoredPosition = localPoint;
        }
    }
}
