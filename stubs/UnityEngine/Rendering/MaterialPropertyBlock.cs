// Stand-in for UnityEngine.MaterialPropertyBlock (Unity engine): per-renderer property overrides, kept as state.
namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties Values = new ShaderProperties();

        public void Clear()
        {
            Values.Clear();
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { Values.Vectors[nameID] = ShaderProperties.ToVector(value); }
        public void SetFloat(int nameID, float value) { Values.Floats[nameID] = value; }
    }
}
