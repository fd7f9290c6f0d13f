// Stand-in for UnityEngine.MaterialPropertyBlock (Unity engine): per-renderer property overrides, kept as state.
namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties Values = new ShaderProperties();

        public bool isEmpty
        {
            get { return Values.IsEmpty; }
        }

        public void Clear()
        {
            Values.Clear();
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return Values.Has(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Values.Vectors[nameID] = ShaderProperties.ToVector(value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Values.Vectors.TryGetValue(nameID, out Vector4 v) ? ShaderProperties.ToColor(v) : new Color(0f, 0f, 0f, 0f); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { Values.Vectors[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Values.Vectors.TryGetValue(nameID, out Vector4 v) ? v : new Vector4(0f, 0f, 0f, 0f); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Values.Floats[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Values.Floats.TryGetValue(nameID, out float v) ? v : 0f; }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { Values.Textures[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Values.Textures.TryGetValue(nameID, out Texture t) ? t : null; }
    }
}
