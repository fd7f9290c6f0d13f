// Stand-in for Unity's built-in default materials and primitive meshes (Unity engine), for SpriteRenderer and GameObject.CreatePrimitive.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class DefaultAssets
    {
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<string, Mesh> s_Meshes = new Dictionary<string, Mesh>();
        private static Material s_LitMaterial;
        private static Material s_SpriteMaterial;

        static DefaultAssets()
        {
            // Code may edit the shared defaults (as Unity allows), so each fresh world gets new ones.
            EngineLoop.WorldReset += () =>
            {
                lock (s_Lock)
                {
                    s_LitMaterial = null;
                    s_SpriteMaterial = null;
                    s_Meshes.Clear();
                }
            };
        }

        /// <summary>The material primitives start with (URP Lit).</summary>
        internal static Material LitMaterial
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_LitMaterial == null)
                    {
                        s_LitMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
                        s_LitMaterial.name = "Lit";
                    }
                    return s_LitMaterial;
                }
            }
        }

        internal static Material SpriteMaterial
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_SpriteMaterial == null)
                    {
                        s_SpriteMaterial = new Material(Shader.Find("Universal Render Pipeline/2D/Sprite-Lit-Default"));
                        s_SpriteMaterial.name = "Sprite-Lit-Default";
                    }
                    return s_SpriteMaterial;
                }
            }
        }

        /// <summary>The shared built-in mesh of a primitive ("Cube", "Sphere", "Capsule", "Cylinder", "Plane", "Quad"): name and bounds only.</summary>
        internal static Mesh PrimitiveMesh(string primitive)
        {
            lock (s_Lock)
            {
                if (s_Meshes.TryGetValue(primitive, out Mesh mesh) && mesh != null) return mesh;
                Vector3 size;
                switch (primitive)
                {
                    case "Capsule":
                    case "Cylinder": size = new Vector3(1f, 2f, 1f); break;
                    case "Plane": size = new Vector3(10f, 0f, 10f); break;
                    case "Quad": size = new Vector3(1f, 1f, 0f); break;
                    default: size = new Vector3(1f, 1f, 1f); break;
                }
                mesh = new Mesh();
                mesh.name = primitive;
                mesh.bounds = new Bounds(Vector3.zero, size);
                s_Meshes[primitive] = mesh;
                return mesh;
            }
        }

        /// <summary>For GameObject.CreatePrimitive: adds the MeshFilter with the shared mesh and the MeshRenderer with the default material.</summary>
        internal static void AttachPrimitiveVisuals(GameObject go, string primitive)
        {
            MeshFilter filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = PrimitiveMesh(primitive);
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = LitMaterial;
        }
    }
}
