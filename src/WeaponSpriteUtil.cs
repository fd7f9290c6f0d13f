/*
 * Turns Resources textures into sprites whose near-white background connected to the image border
 * is made transparent, caching one result per path. Also builds SpriteRenderer objects from such
 * sprites and turns them toward Camera.main, optionally rotated to show a direction of travel.
 */
using System.Collections.Generic;
using UnityEngine;

public static class WeaponSpriteUtil
{
    /// <summary>
    /// Misses are stored as null too, so a path that failed to load returns null on later calls
    /// without loading again.
    /// </summary>
    private static readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

    public static Sprite LoadEdgeKeyedSprite(string resourcePath)
    {
        if (string.IsNullOrEmpty(resourcePath)) return null;
        if (spriteCache.TryGetValue(resourcePath, out Sprite cached)) return cached;

        Texture2D tex = Resources.Load<Texture2D>(resourcePath);
        if (tex == null)
        {
            spriteCache[resourcePath] = null;
            return null;
        }

        Sprite sprite;
        try
        {
            sprite = RuntimeAlphaKey(tex);
        }
        catch (UnityException)
        {
            // Texture without Read/Write enabled — fall back to a plain sprite.
            sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
        }

        spriteCache[resourcePath] = sprite;
        return sprite;
    }

    // Flood-fills from the image border and clears any near-white pixel
    // reachable from the edge. White areas enclosed by colored outlines are
    // unreachable from the border, so they stay opaque.
    private static Sprite RuntimeAlphaKey(Texture2D src)
    {
        int w = src.width;
        int h = src.height;
        // Each pixel is marked visited when it is queued, so it enters the queue at most once and
        // the fill ends after at most w * h steps.
        var pixels = src.GetPixels32();
        var visited = new bool[pixels.Length];
        var queue = new Queue<int>();

        void EnqueueIfBackground(int x, int y)
        {
            if (x < 0 || x >= w || y < 0 || y >= h) return;
            int idx = y * w + x;
            if (visited[idx]) return;
            if (!LooksLikeEdgeBackground(pixels[idx])) return;
            visited[idx] = true;
            queue.Enqueue(idx);
        }

        // Seeds the fill with every border pixel; the column loop skips the corners the row loop
        // already covered.
        for (int x = 0; x < w; x++)
        {
            EnqueueIfBackground(x, 0);
            EnqueueIfBackground(x, h - 1);
        }
        for (int y = 1; y < h - 1; y++)
        {
            EnqueueIfBackground(0, y);
            EnqueueIfBackground(w - 1, y);
        }

        while (queue.Count > 0)
        {
            int idx = queue.Dequeue();
            // Only alpha is cleared; the RGB values stay as they were.
            pixels[idx].a = 0;
            int x = idx % w;
            int y = idx / w;
            EnqueueIfBackground(x + 1, y);
            EnqueueIfBackground(x - 1, y);
            EnqueueIfBackground(x, y + 1);
            EnqueueIfBackground(x, y - 1);
        }

        var texOut = new Texture2D(w, h, TextureFormat.RGBA32, false);
        texOut.filterMode = FilterMode.Bilinear;
        texOut.wrapMode = TextureWrapMode.Clamp;
        texOut.SetPixels32(pixels);
        // Uploads the keyed copy and drops its CPU-side pixel data; the sprite uses a centered
        // pivot at 100 pixels per unit.
        texOut.Apply(updateMipmaps: false, makeNoLongerReadable: true);

        return Sprite.Create(texOut, new Rect(0f, 0f, w, h), new Vector2(0.5f, 0.5f), 100f);
    }

    public static GameObject CreateSpriteVisual(string name, string resourcePath, Transform parent, float scale, int sortingOrder)
    {
        GameObject go = new GameObject(name);
        // worldPositionStays false keeps the new object at the parent's local origin.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localScale = Vector3.one * scale;

        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = LoadEdgeKeyedSprite(resourcePath);
        sr.sortingOrder = sortingOrder;
        sr.color = Color.white;

        return go;
    }

    public static void FaceCamera(Transform visual)
    {
        if (visual == null) return;
        var cam = Camera.main;
        if (cam == null) return;
        // Forward points from the camera through the visual, with the camera's up as up, so the
        // sprite keeps the camera's screen orientation.
        visual.rotation = Quaternion.LookRotation(visual.position - cam.transform.position, cam.transform.up);
    }

    // Billboards like FaceCamera, then rotates the sprite so its top edge
    // points along `direction` (projected onto the camera's screen-space
    // right/up).
    public static void ApplyDirectionalBillboard(Transform visual, Vector3 direction, float spriteForwardAngleOffset = 0f)
    {
        if (visual == null) return;
        var cam = Camera.main;
        if (cam == null)
        {
            // Editor / pre-camera fallback: still honor the travel direction.
            if (direction.sqrMagnitude > 0.001f)
                visual.rotation = Quaternion.LookRotation(direction.normalized);
            return;
        }

        Quaternion billboardRot = Quaternion.LookRotation(visual.position - cam.transform.position, cam.transform.up);

        // Flattens the direction to the ground plane before projecting it: a direction along the
        // camera's right gives 0 degrees, and one along its up gives 90.
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.001f)
        {
            visual.rotation = billboardRot;
            return;
        }

        direction.Normalize();
        float dotRight = Vector3.Dot(direction, cam.transform.right);
        float dotUp = Vector3.Dot(direction, cam.transform.up);
        float zAngle = Mathf.Atan2(dotUp, dotRight) * Mathf.Rad2Deg;

        visual.rotation = billboardRot * Quaternion.AngleAxis(zAngle + spriteForwardAngleOffset, Vector3.forward);
    }

    // Edge background is close to white — keep the band loose so slightly
    // off-white pixels around the silhouette are also cleared.
    private static bool LooksLikeEdgeBackground(Color32 p)
    {
        byte mn = p.r; if (p.g < mn) mn = p.g; if (p.b < mn) mn = p.b;
        byte mx = p.r; if (p.g > mx) mx = p.g; if (p.b > mx) mx = p.b;
        // Counts as background when the pixel is near white with little tint. (240, 235, 250) has
        // min 235 and spread 15, so it is background; (255, 255, 200) has min 200, so it is not.
        return mn >= 232 && (mx - mn) <= 18;
    }
}
