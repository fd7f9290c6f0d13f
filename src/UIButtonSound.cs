using UnityEngine;
using UnityEngine.UI;

/// <summary>Plays the UI click sound whenever the Button on the same object is clicked.</summary>
public class UIButtonSound : MonoBehaviour
{
    [SerializeField, Range(0f, 1f)] private float volume = 0.5f;

    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        if (button != null) button.onClick.AddListener(PlayClick);
    }

    private void OnDestroy()
    {
        if (button != null) button.onClick.RemoveListener(PlayClick);
    }

    private void PlayClick()
    {
        SFXManager.Instance?.Play(SFXType.UIClick, volume);
    }
}
