// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity engine): sizes, settings and pixels kept as state.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        private int m_Width;
        private int m_Height;

        protected Texture()
        {
        }

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void SetSize(int w, int h)
        {
            m_Width = w;
            m_Height = h;
        }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            SetSize(width, height);
            format = textureFormat;
            m_Pixels = new Color[width * height];
            name = string.Empty;
        }

        public TextureFormat format { get; private set; }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height.");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height.");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = colors[i];
                m_Pixels[i] = new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
            }
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color c = m_Pixels[i];
                result[i] = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
            }
            return result;
        }

        /// <summary>
        /// Apply only makes the texture unreadable when asked and ignores updateMipmaps. Unity, by
        /// contrast, uploads the pixel changes to the GPU and can rebuild mipmaps; nothing like
        /// that happens here.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) m_Readable = false;
        }

        private void CheckReadable()
        {
            if (!m_Readable) throw new UnityException("Texture '" + name + "' is not readable.");
        }

        private static byte ToByte(float f)
        {
            f = f < 0f ? 0f : (f > 1f ? 1f : f);
            return (byte)Math.Round(f * 255f);
        }
    }

    public class RenderTexture : Texture
    {
        private bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            SetSize(width, height);
            this.depth = depth;
            this.format = format;
            name = string.Empty;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// Create only sets a flag and always returns true, and Release only clears it. Unity
        /// allocates and frees the render target's GPU memory in these calls.
        /// </summary>
        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
        }
    }
}
