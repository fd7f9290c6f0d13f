// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture with a pivot and a size in world units.
using System;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit;

        private Sprite()
        {
        }

        /// <summary>pivot is normalised (0..1) over rect; Sprite.pivot reports it in pixels, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (pixelsPerUnit <= 0f) pixelsPerUnit = 100f;
            var sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_PixelsPerUnit = pixelsPerUnit;
            sprite.name = texture.name;
            return sprite;
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        /// <summary>Local bounds in world units around the pivot; Unity gives sprites a depth of 0.2.</summary>
        public Bounds bounds
        {
            get
            {
                float w = m_Rect.width / m_PixelsPerUnit;
                float h = m_Rect.height / m_PixelsPerUnit;
                var center = new Vector3(w * 0.5f - m_Pivot.x / m_PixelsPerUnit, h * 0.5f - m_Pivot.y / m_PixelsPerUnit, 0f);
                return new Bounds(center, new Vector3(w, h, 0.2f));
            }
        }
    }
}
