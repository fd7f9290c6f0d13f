// Stand-in for UnityEngine.UI.Selectable, Button, ColorBlock and Navigation (Unity UI package).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        /// <summary>
        /// Unity exposes this field through a colorMultiplier property; this stub has none, so it
        /// is set only by defaultColorBlock.
        /// </summary>
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }

        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }

        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }

        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }

        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }

        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            m_NormalColor = new Color(1f, 1f, 1f, 1f),
            m_HighlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            m_PressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            m_SelectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            m_DisabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5f),
            m_ColorMultiplier = 1f,
            m_FadeDuration = 0.1f
        };
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        /// <summary>
        /// Unity's Navigation also has selectOnLeft, selectOnRight and wrapAround; this stub keeps
        /// only up and down.
        /// </summary>
        [SerializeField] private Selectable m_SelectOnDown;

        public Mode mode { get => m_Mode; set => m_Mode = value; }

        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }

        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        public Transition transition { get => m_Transition; set => m_Transition = value; }

        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }

        // Interactable only if no CanvasGroup above it turns interaction off, as in Unity.
        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.Allows(transform, false);
        }
    }

    /// <summary>
    /// Unity's Button invokes onClick on pointer clicks and submit events; this stub handles
    /// neither, so onClick runs only when invoked.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); set => m_OnClick = value; }
    }
}
