// Stand-in for UnityEngine.TrailRenderer (Unity engine): trail settings kept as state; no trail is traced.
namespace UnityEngine
{
    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] private float m_Time = 5f;
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;
        [SerializeField] private float m_MinVertexDistance = 0.1f;
        [SerializeField] private LineAlignment m_Alignment = LineAlignment.View;

        /// <summary>
        /// The time is stored only: no points are recorded or expire here, whereas in Unity trail
        /// points older than time are removed.
        /// </summary>
        public float time { get { return m_Time; } set { m_Time = value; } }
        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
        public float minVertexDistance { get { return m_MinVertexDistance; } set { m_MinVertexDistance = value; } }
        public LineAlignment alignment { get { return m_Alignment; } set { m_Alignment = value; } }
    }
}
