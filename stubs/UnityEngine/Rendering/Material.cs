// Stand-in for UnityEngine.Material (Unity engine): shader, properties, keywords and tags kept as state, no rendering.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private Shader m_Shader;
        private int m_CustomRenderQueue = -1;
        private readonly ShaderProperties m_Values = new ShaderProperties();
        private readonly List<string> m_Keywords = new List<string>();
        private readonly Dictionary<string, string> m_Tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = string.Empty;
        }

        /// <summary>A copy of source: same shader, property values, keywords, tags and queue.</summary>
        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            m_CustomRenderQueue = source.m_CustomRenderQueue;
            m_Values.CopyFrom(source.m_Values);
            m_Keywords.AddRange(source.m_Keywords);
            foreach (var kv in source.m_Tags) m_Tags[kv.Key] = kv.Value;
            enableInstancing = source.enableInstancing;
            globalIlluminationFlags = source.globalIlluminationFlags;
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        /// <summary>The shader's main colour (URP shaders: _BaseColor, others: _Color); setting it writes both.</summary>
        public Color color
        {
            get { return GetColor(m_Shader != null ? m_Shader.MainColorProperty : "_Color"); }
            set
            {
                // Both names are written, while Unity's Material.color setter writes only the
                // shader's main colour property, so here a later GetColor of the other name
                // returns this value too.
                SetColor("_Color", value);
                SetColor("_BaseColor", value);
            }
        }

        /// <summary>The shader's main texture (URP shaders: _BaseMap, others: _MainTex); setting it writes both.</summary>
        public Texture mainTexture
        {
            get { return GetTexture(m_Shader != null ? m_Shader.MainTextureProperty : "_MainTex"); }
            set
            {
                // Both names are written, while Unity's mainTexture setter writes only the
                // shader's main texture property, so here a later GetTexture of the other name
                // returns this texture too.
                SetTexture("_MainTex", value);
                SetTexture("_BaseMap", value);
            }
        }

        /// <summary>-1 means "from the shader", as in Unity.</summary>
        public int renderQueue
        {
            get { return m_CustomRenderQueue >= 0 ? m_CustomRenderQueue : (m_Shader != null ? m_Shader.renderQueue : (int)Rendering.RenderQueue.Geometry); }
            set { m_CustomRenderQueue = value; }
        }

        public bool enableInstancing { get; set; }

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_Keywords.Contains(keyword);
        }

        public void SetOverrideTag(string tag, string val)
        {
            if (string.IsNullOrEmpty(val)) m_Tags.Remove(tag);
            else m_Tags[tag] = val;
        }

        /// <summary>True for a property the shader declares (the common surface set) or one set on this material.</summary>
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return m_Values.Has(nameID) || Shader.DeclaresCommon(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Values.Vectors[nameID] = ShaderProperties.ToVector(value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID)
        {
            if (m_Values.Vectors.TryGetValue(nameID, out Vector4 v)) return ShaderProperties.ToColor(v);
            // Shaders default their main colour to white.
            if (nameID == Shader.PropertyToID("_Color") || nameID == Shader.PropertyToID("_BaseColor")) return Color.white;
            return new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Values.Floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Values.Floats.TryGetValue(nameID, out float v) ? v : 0f; }

        // SetInt/GetInt are float-backed in Unity; SetInteger/GetInteger hold real integers.
        public void SetInt(string name, int value) { SetFloat(name, value); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Values.Textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Values.Textures.TryGetValue(nameID, out Texture t) ? t : null; }
    }
}
