using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Turns the hub's character preview when it is dragged.</summary>
public class CharacterPreviewDragHandler : MonoBehaviour, IDragHandler
{
    public void OnDrag(PointerEventData eventData) { }
}
