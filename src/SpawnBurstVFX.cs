using UnityEngine;

/// <summary>
/// A short-lived primitive that grows and fades out, then destroys itself. Spawn is the
/// portal-spawn ring; Burst is shared with HitEffectManager.
/// </summary>
public class SpawnBurstVFX : MonoBehaviour
{
    private Renderer rend;
    private Color color;
    private Vector3 startScale;
    private Vector3 endScale;
    private float duration;
    private float elapsed;

    /// <summary>Ground ring in the enemy's edge colour where a portal spawn appears.</summary>
    public static void Spawn(Vector3 position, Color edgeColor)
    {
        Burst("SpawnBurstVFX", PrimitiveType.Cylinder, position + Vector3.up * 0.05f, edgeColor,
            new Vector3(0.5f, 0.02f, 0.5f), new Vector3(3f, 0.02f, 3f), 0.5f);
    }

    internal static SpawnBurstVFX Burst(string name, PrimitiveType shape, Vector3 position, Color color,
        Vector3 fromScale, Vector3 toScale, float duration)
    {
        GameObject go = UIHelper.CreatePrimitive(shape);
        go.name = name;
        // Removed at once, so this frame's overlap queries never see the visual.
        Collider col = go.GetComponent<Collider>();
        if (col != null) DestroyImmediate(col);
        go.transform.position = position;
        go.transform.localScale = fromScale;

        SpawnBurstVFX fx = go.AddComponent<SpawnBurstVFX>();
        fx.rend = go.GetComponent<Renderer>();
        fx.color = color;
        fx.startScale = fromScale;
        fx.endScale = toScale;
        fx.duration = Mathf.Max(0.01f, duration);
        if (fx.rend != null) MaterialHelper.SetBaseAndEmission(fx.rend, color, color);
        return fx;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        float k = Mathf.Clamp01(elapsed / duration);
        transform.localScale = Vector3.Lerp(startScale, endScale, 1f - (1f - k) * (1f - k));
        if (rend != null) MaterialHelper.SetBaseColor(rend, new Color(color.r, color.g, color.b, color.a * (1f - k)));
        if (k >= 1f) Destroy(gameObject);
    }
}
