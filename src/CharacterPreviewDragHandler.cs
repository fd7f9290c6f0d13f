using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>Turns the hub's character preview when it is dragged.</summary>
public class CharacterPreviewDragHandler : MonoBehaviour, IDragHandler
{
    private const float DegreesPerPixel = 0.5f;

    public void OnDrag(PointerEventData eventData)
    {
        if (MainMenuUI.Instance == null) return;
        // Negative turns the model's front the way the pointer moves, as the right stick does.
        MainMenuUI.Instance.AddPreviewDragRotation(-eventData.delta.x * DegreesPerPixel);
    }
}
