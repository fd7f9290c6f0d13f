// Stand-in for UnityEngine.EventSystems (Unity UI package): EventSystem, input modules, event data, handler interfaces; no pointer processing.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public RaycastResult pointerCurrentRaycast { get; set; }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    // EventSystem.current is the first enabled event system, as in Unity.
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        static EventSystem()
        {
            EngineLoop.WorldReset += () => s_Systems.Clear();
        }

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                int i = s_Systems.IndexOf(value);
                if (i <= 0) return;
                s_Systems.RemoveAt(i);
                s_Systems.Insert(0, value);
            }
        }

        // A negative id asks about any pointer (the mouse or any touch); otherwise it is a touch id.
        public bool IsPointerOverGameObject(int pointerId)
        {
            // This hit-tests on demand and looks only at screen-space canvases that have a
            // GraphicRaycaster. Unity instead answers from the input module's last raycast for
            // that pointer, which can also come from world-space canvases or physics raycasters.
            foreach (Vector2 p in InputSystem.InputSystem.PointerPositions(pointerId))
            {
                if (UIRaycast.FirstHit(p) != null) return true;
            }
            return false;
        }
    }

    // Which UI graphic lies under a screen point on a screen-space canvas that has a GraphicRaycaster,
    // honouring raycastTarget, CanvasGroup.blocksRaycasts and Mask/RectMask2D clipping.
    internal static class UIRaycast
    {
        /// <summary>
        /// This returns the first match in FindObjectsByType order, not the front-most graphic.
        /// Unity's GraphicRaycaster sorts hits by depth, so the returned object can differ when
        /// graphics overlap, though a yes-or-no answer does not.
        /// </summary>
        internal static GameObject FirstHit(Vector2 screenPoint)
        {
            foreach (Graphic g in Object.FindObjectsByType<Graphic>(FindObjectsSortMode.None))
            {
                if (g == null || !g.isActiveAndEnabled || !g.raycastTarget) continue;
                Canvas canvas = g.canvas;
                if (canvas == null || !canvas.isActiveAndEnabled || !canvas.rootCanvas.IsScreenSpace) continue;
                GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
                if (raycaster == null || !raycaster.isActiveAndEnabled) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPoint, null)) continue;
                if (!CanvasGroup.Allows(g.transform, true) || !InsideMasks(g.transform, screenPoint)) continue;
                return g.gameObject;
            }
            return null;
        }

        private static bool InsideMasks(Transform t, Vector2 screenPoint)
        {
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                Mask mask = p.GetComponent<Mask>();
                RectMask2D rectMask = p.GetComponent<RectMask2D>();
                bool clips = (mask != null && mask.isActiveAndEnabled) || (rectMask != null && rectMask.isActiveAndEnabled);
                if (clips && !RectTransformUtility.RectangleContainsScreenPoint(p as RectTransform, screenPoint, null)) return false;
            }
            return true;
        }
    }
}
