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

        public int left { get => m_Left; set => m_Left = value; }

        public int right { get => m_Right; set => m_Right = value; }

        public int top { get => m_Top; set => m_Top = value; }

        public int bottom { get => m_Bottom; set => m_Bottom = value; }

        public int horizontal => m_Left + m_Right;

        public int vertical => m_Top + m_Bottom;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }

        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildForceExpandWidth = true;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;
        [SerializeField] private bool m_ChildScaleWidth;
        [SerializeField] private bool m_ChildScaleHeight;
        [SerializeField] private bool m_ReverseArrangement;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }

        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }

        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }

        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }

        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }

        public bool childScaleWidth { get => m_ChildScaleWidth; set => m_ChildScaleWidth = value; }

        public bool childScaleHeight { get => m_ChildScaleHeight; set => m_ChildScaleHeight = value; }

        public bool reverseArrangement { get => m_ReverseArrangement; set => m_ReverseArrangement = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }

        public enum Axis { Horizontal, Vertical }

        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        [SerializeField] private Corner m_StartCorner = Corner.UpperLeft;
        [SerializeField] private Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing = Vector2.zero;
        [SerializeField] private Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] private int m_ConstraintCount = 2;

        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }

        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }

        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }

        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }

        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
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

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        public bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }

        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }

        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }

        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }

        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }

        public float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }

        public float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }

        public int layoutPriority { get => m_LayoutPriority; set => m_LayoutPriority = value; }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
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
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private float m_DynamicPixelsPerUnit = 1f;

        public ScaleMode uiScaleMode
        {
            get => m_UiScaleMode;
            set
            {
                m_UiScaleMode = value;
                Refresh();
            }
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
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

        public ScreenMatchMode screenMatchMode
        {
            get => m_ScreenMatchMode;
            set
            {
                m_ScreenMatchMode = value;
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

        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }

        public float dynamicPixelsPerUnit { get => m_DynamicPixelsPerUnit; set => m_DynamicPixelsPerUnit = value; }

        internal float ComputeScaleFactor(float screenWidth, float screenHeight)
        {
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

        private void Refresh()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null) canvas.ApplyScreenLayout();
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        [SerializeField] private bool m_IgnoreReversedGraphics = true;

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
    }
}
