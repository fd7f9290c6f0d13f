/*
 * Turns an inventory list row into a drag source for either a shop item or a quest sample,
 * depending on which Initialize method ran last. OnBeginDrag builds a labelled ghost on the
 * nearest parent Canvas, tinted purple for quest samples, and OnDrag keeps it under the pointer.
 * OnEndDrag destroys the ghost and checks the release target in a fixed order: destroy bin, then
 * stored bag row, then action slot. Each outcome calls a single menu handler. Quest samples can
 * only reach the destroy bin, and any other release does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drag source for inventory list rows: items or quest samples → destroy bin; items → stored bag row or action slot.
/// </summary>
public class InventoryListRowDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private MainMenuUI menu;

    public enum SourceKind { Shop, Quest }
    /// <summary>
    /// Decides whether shopType or questType is used. The other field keeps whatever value it last
    /// had and is ignored.
    /// </summary>
    private SourceKind kind;
    private ShopItemType shopType;
    private QuestSampleType questType;
    /// <summary>
    /// A null label shows "ITEM" on the ghost.
    /// </summary>
    private string ghostLabel;
    private GameObject ghost;
    private Canvas canvas;
    private RectTransform ghostRt;

    public void InitializeShop(MainMenuUI owner, ShopItemType type, string label)
    {
        menu = owner;
        kind = SourceKind.Shop;
        shopType = type;
        ghostLabel = label;
    }

    public void InitializeQuest(MainMenuUI owner, QuestSampleType type, string label)
    {
        menu = owner;
        kind = SourceKind.Quest;
        questType = type;
        ghostLabel = label;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Unlike InventoryDragDropSlot, there is no occupancy check here, so any row with a canvas
        // above it starts a ghost.
        canvas = GetComponentInParent<Canvas>();
        if (canvas == null) return;

        ghost = new GameObject("DragGhost");
        ghost.transform.SetParent(canvas.transform, false);
        ghost.transform.SetAsLastSibling();
        ghostRt = ghost.AddComponent<RectTransform>();
        ghostRt.sizeDelta = new Vector2(80, 56);
        var img = ghost.AddComponent<Image>();
        img.color = kind == SourceKind.Quest
            ? new Color(0.45f, 0.30f, 0.55f, 0.92f)
            : new Color(0.3f, 0.3f, 0.3f, 0.92f);
        // The ghost must not block raycasts, or OnEndDrag would hit the ghost instead of the bin,
        // bag row or slot under the pointer.
        img.raycastTarget = false;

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
        txt.fontStyle = FontStyle.Bold;
        txt.alignment = TextAnchor.MiddleCenter;
        txt.color = Color.white;
        txt.text = ghostLabel ?? "ITEM";
        txt.raycastTarget = false;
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
            // The ghost is destroyed before any early return, so it never lingers after the drag.
            Destroy(ghost);
            ghost = null;
        }

        // A null menu means neither Initialize method ran; the ghost was still shown, but nothing
        // is reported.
        if (menu == null) return;
        var go = eventData.pointerCurrentRaycast.gameObject;
        if (go == null) return;

        // 1) Drop on destroy target
        if (go.GetComponentInParent<DestroyBinTarget>() != null)
        {
            if (kind == SourceKind.Shop)
                menu.OnInventoryItemDraggedToDestroy(shopType);
            else
                menu.OnQuestSampleDraggedToDestroy(questType);
            return;
        }

        // 2) Stored bag row
        var bagRow = go.GetComponentInParent<BagRowTarget>();
        // A quest sample over a bag row fails this test and is then stopped by the kind check
        // below.
        if (bagRow != null && kind == SourceKind.Shop)
        {
            menu.OnInventoryItemDroppedIntoStoredBag(shopType, bagRow.bagType);
            return;
        }

        // From here on only shop items continue, so quest samples can only ever reach the destroy
        // bin.
        if (kind != SourceKind.Shop) return;

        // 3) Action slot
        var slot = go.GetComponentInParent<InventoryDragDropSlot>();
        if (slot == null) return;
        // The target slot's index and pet flag are read through its public properties. Occupied
        // and blank slots are both accepted.
        menu.OnInventoryItemDropped(shopType, slot.SlotIndex, slot.IsPet);
    }

    private void MoveGhostToPointer(PointerEventData eventData)
    {
        if (ghostRt == null || canvas == null) return;
        // Overlay canvases use screen pixels directly. Other modes convert the pointer into the
        // canvas rect's local space through its camera.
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
