// Stand-in for the shader property values that Unity's Material and MaterialPropertyBlock hold (Unity engine).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Property values by Shader.PropertyToID id. Colours and vectors share one table, as in Unity.</summary>
    internal sealed class ShaderProperties
    {
        internal readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, int> Integers = new Dictionary<int, int>();
        internal readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        internal bool Has(int id)
        {
            return Floats.ContainsKey(id) || Integers.ContainsKey(id) || Vectors.ContainsKey(id) || Textures.ContainsKey(id);
        }

        internal void Clear()
        {
            Floats.Clear();
            Integers.Clear();
            Vectors.Clear();
            Textures.Clear();
        }

        internal void CopyFrom(ShaderProperties other)
        {
            Clear();
            foreach (var kv in other.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in other.Integers) Integers[kv.Key] = kv.Value;
            foreach (var kv in other.Vectors) Vectors[kv.Key] = kv.Value;
            foreach (var kv in other.Textures) Textures[kv.Key] = kv.Value;
        }

        internal static Vector4 ToVector(Color c)
        {
            return new Vector4(c.r, c.g, c.b, c.a);
        }

        internal static Color ToColor(Vector4 v)
        {
            return new Color(v.x, v.y, v.z, v.w);
        }
    }
}
