// Stand-in for the Unity UI layout components, CanvasScaler, GraphicRaycaster and UnityEngine.RectOffset: plain state, no layout computed.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Right;
        [SerializeField] private int m_Top;
        [SerializeField] private int m_Bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            m_Left = left;
            m_Right = right;
            m_Top = top;
            m_Bottom = bottom;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private bool m_ChildForceExpandWidth = true;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }

        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }

        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }

        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }

        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode { get => m_AspectMode; set => m_AspectMode = value; }

        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }

    // Sets the scale factor of the canvas it sits on; the canvas reads it when it lays itself out.
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode
        {
            get => m_UiScaleMode;
            set
            {
                m_UiScaleMode = value;
                Refresh();
            }
        }

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                m_ReferenceResolution = value;
                Refresh();
            }
        }

        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set
            {
                m_MatchWidthOrHeight = value;
                Refresh();
            }
        }

        internal float ComputeScaleFactor(float screenWidth, float screenHeight)
        {
            // In ConstantPhysicalSize mode this also returns the fixed scale factor. Unity derives
            // that mode's factor from Screen.dpi and the chosen physical unit.
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return m_ScaleFactor;
            if (m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f) return 1f;
            float logWidth = MathF.Log2(screenWidth / m_ReferenceResolution.x);
            float logHeight = MathF.Log2(screenHeight / m_ReferenceResolution.y);
            float log;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    log = Mathf.Min(logWidth, logHeight);
                    break;
                case ScreenMatchMode.Shrink:
                    log = Mathf.Max(logWidth, logHeight);
                    break;
                default:
                    log = Mathf.Lerp(logWidth, logHeight, Mathf.Clamp01(m_MatchWidthOrHeight));
                    break;
            }
            return MathF.Pow(2f, log);
        }

        /// <summary>
        /// The canvas is laid out again as soon as a setting changes. Unity's CanvasScaler applies
        /// its settings in its per-frame Update.
        /// </summary>
        private void Refresh()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null) canvas.ApplyScreenLayout();
        }
    }

    /// <summary>
    /// The body is empty: its presence and enabled state only mark the canvas as hit-testable for
    /// UIRaycast. Unity's GraphicRaycaster performs and sorts the raycast itself.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
