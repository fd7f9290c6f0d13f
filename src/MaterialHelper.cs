using UnityEngine;

/// <summary>Colour helpers that work on URP (_BaseColor) and built-in (_Color) shaders alike.</summary>
public static class MaterialHelper
{
    /// <summary>
    /// Sets the renderer's own material colour. An alpha below 1 switches the material to a
    /// transparent surface, so alpha fades show.
    /// </summary>
    public static void SetBaseColor(Renderer rend, Color color)
    {
        if (rend == null) return;
        Material mat = rend.material;
        if (color.a < 1f) MakeTransparent(mat);
        mat.SetColor("_BaseColor", color);
        mat.SetColor("_Color", color);
    }

    public static void SetBaseAndEmission(Renderer rend, Color baseColor, Color emission)
    {
        if (rend == null) return;
        SetBaseColor(rend, baseColor);
        Material mat = rend.material;
        mat.EnableKeyword("_EMISSION");
        mat.SetColor("_EmissionColor", emission);
    }

    private static void MakeTransparent(Material mat)
    {
        if (mat.GetFloat("_Surface") == 1f) return;
        mat.SetFloat("_Surface", 1f);
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        mat.SetInt("_ZWrite", 0);
        mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        mat.SetOverrideTag("RenderType", "Transparent");
        mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
    }
}
