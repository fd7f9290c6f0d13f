using UnityEngine;
using UnityEngine.UI;

/// <summary>Helpers for code-built objects: primitives, layers, materials and the shared HUD canvas.</summary>
public static class UIHelper
{
    private const string UICanvasName = "UICanvas";

    /// <summary>
    /// A primitive with its mesh, collider and its own URP Lit material (so colour changes never touch
    /// the shared default). Visual-only callers remove the collider themselves.
    /// </summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        GameObject go = GameObject.CreatePrimitive(type);
        Renderer rend = go.GetComponent<Renderer>();
        if (rend != null)
        {
            Shader lit = Shader.Find("Universal Render Pipeline/Lit");
            if (lit != null) rend.sharedMaterial = new Material(lit);
        }
        return go;
    }

    public static void SetLayerRecursive(GameObject go, int layer)
    {
        if (go == null) return;
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }

    /// <summary>Switches the renderer's material to URP opaque surface settings.</summary>
    public static void MakeMaterialOpaque(Renderer rend)
    {
        if (rend == null) return;
        Material mat = rend.material;
        mat.SetFloat("_Surface", 0f);
        mat.SetFloat("_Blend", 0f);
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        mat.SetInt("_ZWrite", 1);
        mat.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
        mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        mat.SetOverrideTag("RenderType", "Opaque");
        mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
    }

    /// <summary>
    /// The scene's screen-space HUD canvas named "UICanvas" (found even while the hub hides it);
    /// created when the scene has none. <paramref name="context"/> names the caller.
    /// </summary>
    public static Canvas FindUICanvas(string context)
    {
        foreach (Canvas c in Object.FindObjectsByType<Canvas>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (c.gameObject.name == UICanvasName) return c;
        }

        return UITheme.MakeOverlayCanvas(UICanvasName, null, 0);
    }
}
