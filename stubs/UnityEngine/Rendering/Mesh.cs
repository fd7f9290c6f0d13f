// Stand-in for UnityEngine.Mesh (Unity engine): vertex data kept as state, with real bounds and normals recalculation.

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];
        private Bounds m_Bounds;

        public Mesh()
        {
            name = string.Empty;
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            // Unity rejects a vertex array with fewer vertices than the triangles reference and
            // reports it as too small. This setter stores such an array anyway and keeps the old
            // triangles.
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                if (m_Normals.Length != m_Vertices.Length) m_Normals = new Vector3[0];
                if (m_UV.Length != m_Vertices.Length) m_UV = new Vector2[0];
                if (m_Colors.Length != m_Vertices.Length) m_Colors = new Color[0];
                // Unity recalculates bounds when vertices are assigned.
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { SetTriangles(value, 0); }
        }

        /// <summary>As in Unity, indices out of range of the vertices are rejected with an error and the triangles are left unchanged.</summary>
        public void SetTriangles(int[] inTriangles, int submesh)
        {
            // The submesh argument is ignored and only one triangle list is kept. Unity keeps a
            // list per submesh and rejects an index beyond subMeshCount.
            int[] tris = inTriangles ?? new int[0];
            if (tris.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return;
            }
            foreach (int i in tris)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }
            m_Triangles = (int[])tris.Clone();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex gets the normalised sum of the (area-weighted) normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
            {
                int a = m_Triangles[t], b = m_Triangles[t + 1], c = m_Triangles[t + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
    }
}
