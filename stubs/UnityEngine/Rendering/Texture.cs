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

        public int anisoLevel { get; set; } = 1;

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

        public bool isReadable
        {
            get { return m_Readable; }
        }

        public bool Reinitialize(int width, int height)
        {
            SetSize(width, height);
            m_Pixels = new Color[width * height];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (width == 0 || height == 0) return;
            m_Pixels[Wrap(y, height) * width + Wrap(x, width)] = color;
        }

        /// <summary>Out-of-range coordinates clamp or repeat by wrapMode, as in Unity (SetPixel too).</summary>
        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            if (width == 0 || height == 0) return new Color(0f, 0f, 0f, 0f);
            return m_Pixels[Wrap(y, height) * width + Wrap(x, width)];
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height.");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least blockWidth*blockHeight.");
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            return (Color[])m_Pixels.Clone();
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

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) m_Readable = false;
        }

        private void CheckReadable()
        {
            if (!m_Readable) throw new ArgumentException("Texture '" + name + "' is not readable.");
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return v < 0 ? 0 : (v >= size ? size - 1 : v);
            int m = v % size;
            return m < 0 ? m + size : m;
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

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
        }

        public bool IsCreated()
        {
            return m_Created;
        }
    }
}
