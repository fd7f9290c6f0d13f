// Stand-in for UnityEngine.Rendering.Universal.UniversalAdditionalCameraData (Unity URP): per-camera URP settings as state.

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType
    {
        Base = 0, Overlay = 1
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private CameraRenderType m_CameraType = CameraRenderType.Base;
        [SerializeField] private bool m_RenderPostProcessing;
        [SerializeField] private bool m_RenderShadows = true;

        public CameraRenderType renderType { get { return m_CameraType; } set { m_CameraType = value; } }
        public bool renderPostProcessing { get { return m_RenderPostProcessing; } set { m_RenderPostProcessing = value; } }
        public bool renderShadows { get { return m_RenderShadows; } set { m_RenderShadows = value; } }
    }
}
