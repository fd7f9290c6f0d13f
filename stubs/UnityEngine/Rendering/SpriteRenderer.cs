// Stand-in for UnityEngine.SpriteRenderer (Unity engine): sprite, tint and flips kept as state, no drawing.
namespace UnityEngine
{
    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;

        public SpriteRenderer()
        {
            // A new sprite renderer starts with the default sprite material, as in Unity.
            sharedMaterial = DefaultAssets.SpriteMaterial;
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = m_Sprite != null ? m_Sprite.bounds : default(Bounds);
            return m_Sprite != null;
        }
    }
}
