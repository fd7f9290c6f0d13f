// Stand-in for UnityEngine.Shader (Unity engine): named shader assets and stable property ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Every stand-in shader declares the common surface properties of URP and built-in shaders.
        private static readonly string[] s_CommonProperties =
        {
            "_Color", "_MainTex", "_BaseColor", "_BaseMap", "_EmissionColor", "_EmissionMap", "_Cutoff", "_Surface",
            "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite", "_ZTest", "_Cull", "_AlphaClip", "_Metallic", "_Smoothness", "_QueueOffset"
        };

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>Unity finds shaders by name among the built ones; here every name resolves, to one shader object per name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Lock)
            {
                if (s_Shaders.TryGetValue(name, out Shader shader) && shader != null) return shader;
                shader = new Shader(name);
                s_Shaders[name] = shader;
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            if (name == null) name = string.Empty;
            lock (s_Lock)
            {
                if (!s_Ids.TryGetValue(name, out int id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        public int renderQueue
        {
            get { return (int)Rendering.RenderQueue.Geometry; }
        }

        internal bool IsUniversal
        {
            get { return name != null && name.StartsWith("Universal Render Pipeline/", System.StringComparison.Ordinal) && !name.Contains("/2D/"); }
        }

        // The property the shader marks as its main colour / main texture (URP: _BaseColor/_BaseMap).
        internal string MainColorProperty
        {
            get { return IsUniversal ? "_BaseColor" : "_Color"; }
        }

        internal string MainTextureProperty
        {
            get { return IsUniversal ? "_BaseMap" : "_MainTex"; }
        }

        internal static bool DeclaresCommon(int id)
        {
            foreach (string p in s_CommonProperties)
            {
                if (PropertyToID(p) == id) return true;
            }
            return false;
        }
    }
}
