// Stand-in for UnityEngine.Canvas, CanvasGroup and RenderMode (Unity engine): state only, no rendering.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // A root screen-space canvas drives its RectTransform to cover the screen, scaled by its
    // CanvasScaler, so screen points can be tested against UI rectangles.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private Camera m_Camera;
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set
            {
                m_RenderMode = value;
                ApplyScreenLayout();
            }
        }

        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        internal bool IsScreenSpace => m_RenderMode == RenderMode.ScreenSpaceOverlay
            || (m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera == null);

        internal void ApplyScreenLayout()
        {
            if (!IsScreenSpace || !isRootCanvas) return;
            RectTransform rt = transform as RectTransform;
            float w = Screen.width, h = Screen.height;
            if (rt == null || w <= 0f || h <= 0f) return;
            CanvasScaler scaler = GetComponent<CanvasScaler>();
            // With no enabled CanvasScaler, the last computed factor is kept, starting at 1. In
            // Unity, disabling a CanvasScaler resets the canvas scale factor to 1.
            if (scaler != null && scaler.enabled) m_ScaleFactor = scaler.ComputeScaleFactor(w, h);
            float s = m_ScaleFactor > 0f ? m_ScaleFactor : 1f;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(w / s, h / s);
            rt.localScale = new Vector3(s, s, s);
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(w * 0.5f, h * 0.5f, 0f);
        }

        // Lays out the root canvas above t, if any, before its geometry is read.
        internal static void PrepareLayout(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null) root = c;
            }
            if (root != null) root.ApplyScreenLayout();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }

        // Whether the groups on t and its parents let selectables be interactable (interactable)
        // or let graphics take raycasts (blocksRaycasts), as Unity combines them.
        internal static bool Allows(Transform t, bool raycasts)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                if (!(raycasts ? g.m_BlocksRaycasts : g.m_Interactable)) return false;
                if (g.m_IgnoreParentGroups) return true;
            }
            return true;
        }
    }
}
