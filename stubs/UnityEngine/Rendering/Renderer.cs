// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter (Unity engine): state only, no drawing.

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private int m_SortingOrder;

        // The materials this renderer copied for itself through `material`/`materials` (not serialized).
        private Material[] m_Instances;
        private MaterialPropertyBlock m_PropertyBlock;

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                // A fresh array each time, so a clone that shares the array with its original never writes into it.
                Material[] next = m_Materials == null || m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
                next[0] = value;
                m_Materials = next;
            }
        }

        public Material[] sharedMaterials
        {
            get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        /// <summary>The first read gives this renderer its own copy of the shared material, which it uses from then on.</summary>
        public Material material
        {
            get { return InstanceAt(0); }
            set { sharedMaterial = value; }
        }

        /// <summary>World-space bounds: the local bounds of what is drawn, carried through the transform; a point at the position otherwise.</summary>
        public Bounds bounds
        {
            get
            {
                if (!TryGetLocalBounds(out Bounds local)) return new Bounds(transform.position, Vector3.zero);
                Vector3 c = local.center, e = local.extents;
                var world = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    var corner = new Vector3(
                        c.x + ((i & 1) != 0 ? e.x : -e.x),
                        c.y + ((i & 2) != 0 ? e.y : -e.y),
                        c.z + ((i & 4) != 0 ? e.z : -e.z));
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        /// <summary>The renderer keeps a copy of the block's values; null clears them.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_PropertyBlock = null;
                return;
            }
            if (m_PropertyBlock == null) m_PropertyBlock = new MaterialPropertyBlock();
            m_PropertyBlock.Values.CopyFrom(properties.Values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) return;
            if (m_PropertyBlock == null) dest.Clear();
            else dest.Values.CopyFrom(m_PropertyBlock.Values);
        }

        internal virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            return false;
        }

        private Material InstanceAt(int index)
        {
            if (m_Materials == null || index >= m_Materials.Length) return null;
            Material shared = m_Materials[index];
            if (shared == null) return null;
            if (m_Instances == null || m_Instances.Length != m_Materials.Length)
            {
                var resized = new Material[m_Materials.Length];
                if (m_Instances != null) System.Array.Copy(m_Instances, resized, System.Math.Min(m_Instances.Length, resized.Length));
                m_Instances = resized;
            }
            if (!ReferenceEquals(m_Instances[index], shared))
            {
                var copy = new Material(shared);
                copy.name = shared.name + " (Instance)";
                Material[] next = (Material[])m_Materials.Clone();
                next[index] = copy;
                m_Materials = next;
                m_Instances[index] = copy;
            }
            return m_Instances[index];
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            local = mesh != null ? mesh.bounds : default(Bounds);
            return mesh != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_UpdateWhenOffscreen;

        public bool updateWhenOffscreen
        {
            get { return m_UpdateWhenOffscreen; }
            set { m_UpdateWhenOffscreen = value; }
        }

        /// <summary>
        /// Unity works out a skinned renderer's bounds from its own localBounds and root bone, and
        /// updates them each frame when updateWhenOffscreen is set. This stub takes the mesh's
        /// bounds through the renderer's transform and keeps updateWhenOffscreen only as state.
        /// </summary>
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            local = m_Mesh != null ? m_Mesh.bounds : default(Bounds);
            return m_Mesh != null;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }
}
