// Stand-in for the rendering, texture, camera, light, animation and particle enums of Unity (UnityEngine, UnityEngine.Rendering).
namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5,
        OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10
    }

    public enum RenderQueue
    {
        Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000
    }

    public enum CompareFunction
    {
        Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Only some of Unity's formats are declared, each under Unity's number. An integer that Unity
    /// stores for any other format casts to an unnamed value here.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16
    }

    public enum FilterMode
    {
        Point = 0, Bilinear = 1, Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3
    }

    public enum CameraClearFlags
    {
        Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4
    }

    public enum LightType
    {
        Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4
    }

    public enum LineAlignment
    {
        View = 0, TransformZ = 1
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags
    {
        None = 0, RealtimeEmissive = 1, BakedEmissive = 2, AnyEmissive = 3, EmissiveIsBlack = 4
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0, Fixed = 1, AnimatePhysics = 1, UnscaledTime = 2
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12,
        MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4
    }
}
