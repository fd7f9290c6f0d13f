using UnityEngine;
using UnityEngine.EventSystems;

// Drop target on a bag row. Drops are accepted but currently have no effect.
public class BagRowTarget : MonoBehaviour, IDropHandler
{
    /// <summary>
    /// Defaults to Empty; OnDrop reads none of this object's fields.
    /// </summary>
    public ShopItemType bagType = ShopItemType.Empty;

    public void OnDrop(PointerEventData eventData)
    {
    }
}
