// Stand-in for UnityEngine.UI.ScrollRect, Mask, RectMask2D, Shadow and Outline (Unity UI package): state only.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }

        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }

        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }

        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }

        /// <summary>
        /// The value is only stored, starting at 1, with no clamping. Unity computes it from the
        /// content and viewport bounds, and setting it moves the content.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get => m_NormalizedPosition.y;
            set => m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;

        public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor { get => m_EffectColor; set => m_EffectColor = value; }

        public Vector2 effectDistance { get => m_EffectDistance; set => m_EffectDistance = value; }
    }

    public class Outline : Shadow
    {
    }
}
