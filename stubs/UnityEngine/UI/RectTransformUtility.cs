// Stand-in for UnityEngine.RectTransformUtility (Unity engine): screen points against UI rectangles.
namespace UnityEngine
{
    // Geometry follows Unity's RectTransform rules (anchors, pivot, anchoredPosition, sizeDelta,
    // localScale; rotation ignored) up to the root canvas, which covers the screen. A null camera
    // means a screen-space overlay canvas, as in Unity; a camera is treated the same way here.
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p)) return false;
            Rect r = rect.rect;
            return p.x >= r.xMin && p.x < r.xMax && p.y >= r.yMin && p.y < r.yMax;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            Canvas.PrepareLayout(rect);
            Frame(rect, out Vector2 origin, out Vector2 scale);
            if (scale.x == 0f || scale.y == 0f) return false;
            localPoint = new Vector2((screenPoint.x - origin.x) / scale.x, (screenPoint.y - origin.y) / scale.y);
            return true;
        }

        // Screen position of rt's pivot and the scale from rt's local units to screen pixels.
        private static void Frame(RectTransform rt, out Vector2 origin, out Vector2 scale)
        {
            if (!(rt.parent is RectTransform parent))
            {
                Vector3 p = rt.position;
                Vector3 s = rt.lossyScale;
                origin = new Vector2(p.x, p.y);
                scale = new Vector2(s.x, s.y);
                return;
            }
            Frame(parent, out Vector2 parentOrigin, out Vector2 parentScale);
            Rect pr = parent.rect;
            Vector2 aMin = new Vector2(pr.xMin + rt.anchorMin.x * pr.width, pr.yMin + rt.anchorMin.y * pr.height);
            Vector2 aMax = new Vector2(pr.xMin + rt.anchorMax.x * pr.width, pr.yMin + rt.anchorMax.y * pr.height);
            Vector2 ap = rt.anchoredPosition;
            float px = aMin.x + (aMax.x - aMin.x) * rt.pivot.x + ap.x;
            float py = aMin.y + (aMax.y - aMin.y) * rt.pivot.y + ap.y;
            origin = new Vector2(parentOrigin.x + parentScale.x * px, parentOrigin.y + parentScale.y * py);
            Vector3 ls = rt.localScale;
            scale = new Vector2(parentScale.x * ls.x, parentScale.y * ls.y);
        }
    }
}
