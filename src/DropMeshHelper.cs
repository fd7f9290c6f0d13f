/*
 * Builds and caches the low-poly meshes and the one shared material used to draw mana drops. It
 * also turns a drop's stage number (1, 2 or 3) into emission, motion, jitter and flash values read
 * from GameBalanceConfig. Each mesh getter builds its mesh on the first call and returns that same
 * instance afterwards, so callers share one Mesh. The FX methods keep no state of their own; they
 * read only Time.time and the config singleton, and return neutral values when the config is
 * missing.
 */
using UnityEngine;

/// <summary>
/// Shared mesh generator and stage FX helper for Mana Drop visuals.
/// Builds polyhedrons at runtime and provides stage-based VFX parameters.
/// </summary>
public static class DropMeshHelper
{
    private static Mesh cachedOctahedron;
    private static Mesh cachedIcosahedron;
    private static Mesh cachedStellatedIco;
    private static Mesh cachedBuiltinSphere;
    private static Material cachedDropShineMaterial;

    /// <summary>
    /// Shared EDGE/DropShine material for all drops — enables GPU instancing so
    /// concentrated drops with identical colors batch into a single draw call.
    /// </summary>
    public static Material GetSharedDropShineMaterial()
    {
        // The material is created once and handed to every caller, so a property set on the
        // returned instance changes every drop that uses it.
        if (cachedDropShineMaterial != null)
            return cachedDropShineMaterial;

        Shader shader = Shader.Find("EDGE/DropShine");
        // If the custom shader cannot be found, the URP Lit shader is used so that a material is
        // still created.
        if (shader == null)
            shader = Shader.Find("Universal Render Pipeline/Lit");

        cachedDropShineMaterial = new Material(shader);
        cachedDropShineMaterial.name = "EDGE_DropShine_Shared";
        cachedDropShineMaterial.enableInstancing = true;
        // _Surface 0, One/Zero blending, depth writes and queue 2000 (the Geometry queue) together
        // make the material render as opaque geometry instead of being blended.
        cachedDropShineMaterial.SetFloat("_Surface", 0);
        // Fully opaque — disables _BaseColor.a rendering
        cachedDropShineMaterial.SetOverrideTag("RenderType", "Opaque");
        cachedDropShineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        cachedDropShineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
        cachedDropShineMaterial.SetInt("_ZWrite", 1);
        cachedDropShineMaterial.renderQueue = 2000;
        return cachedDropShineMaterial;
    }

    public static Mesh GetOctahedron()
    {
        // A destroyed Unity Mesh compares equal to null, so this check also rebuilds the mesh if
        // the cached one was destroyed.
        if (cachedOctahedron == null)
            cachedOctahedron = BuildOctahedron();
        return cachedOctahedron;
    }

    public static Mesh GetIcosahedron()
    {
        if (cachedIcosahedron == null)
            cachedIcosahedron = BuildIcosahedron();
        return cachedIcosahedron;
    }

    public static Mesh GetStellatedIcosahedron()
    {
        if (cachedStellatedIco == null)
            cachedStellatedIco = BuildStellatedIcosahedron();
        return cachedStellatedIco;
    }

    /// <summary>
    /// Returns the built-in Unity sphere mesh (cached from a temp primitive).
    /// Used for concentrated drop rendering when no composite mesh is available.
    /// </summary>
    public static Mesh GetBuiltinSphere()
    {
        if (cachedBuiltinSphere != null)
            return cachedBuiltinSphere;

        // The temporary sphere exists only to borrow its built-in sharedMesh. The GameObject is
        // destroyed at once, but the mesh asset it pointed to stays usable.
        GameObject temp = UIHelper.CreatePrimitive(PrimitiveType.Sphere);
        cachedBuiltinSphere = temp.GetComponent<MeshFilter>().sharedMesh;
        Object.Destroy(temp);
        return cachedBuiltinSphere;
    }

    #region Per-Stage FX Parameters (from GameBalanceConfig)

    /// <summary>
    /// Stages 1, 2 and 3 map to the configured values. Any other stage, or a missing config, gives
    /// the neutral 1.
    /// </summary>
    public static float GetStageEmission(int stage)
    {
        GameBalanceConfig c = GameBalanceConfig.Instance;
        if (c == null) return 1f;
        switch (stage)
        {
            case 1: return c.dropStageDimEmission;
            case 2: return c.dropStageMediumEmission;
            case 3: return c.dropStageBrightEmission;
            default: return 1f;
        }
    }

    public static float GetStageMotion(int stage)
    {
        GameBalanceConfig c = GameBalanceConfig.Instance;
        if (c == null) return 1f;
        switch (stage)
        {
            case 1: return c.dropStageDimMotion;
            case 2: return c.dropStageMediumMotion;
            case 3: return c.dropStageBrightMotion;
            default: return 1f;
        }
    }

    /// <summary>
    /// Stage 1 gets the full dim jitter and stage 2 gets 40 percent of it, so a dropStageDimJitter
    /// of 0.5 gives stage 2 up to 0.2. Stage 3 does not jitter.
    /// </summary>
    public static float GetStageJitterAmplitude(int stage)
    {
        GameBalanceConfig c = GameBalanceConfig.Instance;
        if (c == null) return 0f;
        switch (stage)
        {
            case 1: return c.dropStageDimJitter;
            case 2: return c.dropStageDimJitter * 0.4f;
            default: return 0f;
        }
    }

    /// <summary>
    /// Perlin noise is roughly in the range 0 to 1. Subtracting 0.5 and doubling gives an offset of
    /// about -amp to +amp on X and Z, while Y stays 0.
    /// </summary>
    public static Vector3 GetStageJitterOffset(int stage, int seedId)
    {
        float amp = GetStageJitterAmplitude(stage);
        if (amp <= 0f) return Vector3.zero;

        float t = Time.time * 2f;
        // Only the low 8 bits of seedId are used, giving a phase from 0 to 25.5 so that drops with
        // different ids wobble out of step. Ids that differ by 256 share a phase.
        float phase = (seedId & 0xFF) * 0.1f;
        float x = (Mathf.PerlinNoise(t + phase, 0f) - 0.5f) * 2f * amp;
        float z = (Mathf.PerlinNoise(0f, t + phase) - 0.5f) * 2f * amp;
        return new Vector3(x, 0f, z);
    }

    /// <summary>
    /// Applies to stage 3 only. A flash lasting duration seconds repeats every interval seconds,
    /// counted from referenceTime. Example with interval 2, duration 0.4 and peak 3: at 4.2 s
    /// cyclePos is 0.2, flashT is 0.5, the sine is 1 and the result is 3. At 5.1 s cyclePos is 1.1,
    /// past the flash, so the result is 1.
    /// </summary>
    public static float GetStageFlashMultiplier(int stage, float referenceTime)
    {
        if (stage != 3) return 1f;
        GameBalanceConfig c = GameBalanceConfig.Instance;
        if (c == null) return 1f;

        float interval = Mathf.Max(0.1f, c.dropStageFlashInterval);
        float duration = c.dropStageFlashDuration;
        float peak = c.dropStageFlashPeakEmission;

        float cyclePos = (Time.time - referenceTime) % interval;
        if (cyclePos >= duration) return 1f;

        float flashT = cyclePos / duration;
        // The sine over 0 to π rises from 0 to 1 and falls back, so the multiplier eases from 1 up
        // to peak and back down.
        return Mathf.Lerp(1f, peak, Mathf.Sin(flashT * Mathf.PI));
    }

    public static float GetMaxMultFlashMultiplier(int concentrationLevel, int maxLevel)
    {
        if (concentrationLevel < maxLevel) return 1f;
        GameBalanceConfig c = GameBalanceConfig.Instance;
        if (c == null) return 1f;

        // The sine is remapped from -1..1 to 0..1 and blends between the configured min and max.
        // Only drops at or above maxLevel pulse.
        float wave = (Mathf.Sin(Time.time * c.dropMaxMultFlashSpeed) + 1f) * 0.5f;
        return Mathf.Lerp(c.dropMaxMultFlashMin, c.dropMaxMultFlashMax, wave);
    }

    #endregion

    #region Mesh Builders

    /// <summary>
    /// Octahedron: 6 vertices, 8 triangular faces.
    /// Vertices at ±Y poles and 4 equatorial positions.
    /// Radius ≈ 0.75 to fit within the 1.5 Cube scale bounds.
    /// </summary>
    private static Mesh BuildOctahedron()
    {
        // The poles sit at 0.75 and the equator at 0.5, so the shape is taller than it is wide.
        float h = 0.75f;
        Vector3 top = new Vector3(0, h, 0);
        Vector3 bot = new Vector3(0, -h, 0);

        Vector3[] eq = new Vector3[]
        {
            new Vector3(0.5f, 0, 0),
            new Vector3(0, 0, 0.5f),
            new Vector3(-0.5f, 0, 0),
            new Vector3(0, 0, -0.5f)
        };

        // Each of the 8 faces gets its own 3 vertices, so RecalculateNormals gives every face a
        // flat normal and hard edges.
        Vector3[] verts = new Vector3[24];
        int[] tris = new int[24];

        for (int i = 0; i < 4; i++)
        {
            int next = (i + 1) % 4;
            int baseIdx = i * 6;

            // The vertex order is top, next, current for the upper faces and bottom, current, next
            // for the lower ones. With this order Unity's computed normals point away from the
            // center; for i = 0 the upper normal is along (0.5h, 0.25, 0.5h).
            verts[baseIdx + 0] = top;
            verts[baseIdx + 1] = eq[next];
            verts[baseIdx + 2] = eq[i];

            verts[baseIdx + 3] = bot;
            verts[baseIdx + 4] = eq[i];
            verts[baseIdx + 5] = eq[next];

            tris[baseIdx + 0] = baseIdx + 0;
            tris[baseIdx + 1] = baseIdx + 1;
            tris[baseIdx + 2] = baseIdx + 2;
            tris[baseIdx + 3] = baseIdx + 3;
            tris[baseIdx + 4] = baseIdx + 4;
            tris[baseIdx + 5] = baseIdx + 5;
        }

        return Finalize(verts, tris, "Drop_Octahedron");
    }

    /// <summary>
    /// Canonical 12 vertices of an icosahedron with circumradius 0.5.
    /// </summary>
    private static Vector3[] IcosahedronSharedVerts()
    {
        // The corner (1, φ, 0) is scaled to unit length and then halved, so every vertex lies 0.5
        // from the center: φ ≈ 1.618, scale ≈ 0.526, t ≈ 0.425 and s ≈ 0.263.
        float golden = (1f + Mathf.Sqrt(5f)) / 2f;
        float scale = 1f / Mathf.Sqrt(1f + golden * golden);
        float t = golden * scale * 0.5f;
        float s = scale * 0.5f;
        return new Vector3[]
        {
            new Vector3(-s,  t,  0), new Vector3( s,  t,  0),
            new Vector3(-s, -t,  0), new Vector3( s, -t,  0),
            new Vector3( 0, -s,  t), new Vector3( 0,  s,  t),
            new Vector3( 0, -s, -t), new Vector3( 0,  s, -t),
            new Vector3( t,  0, -s), new Vector3( t,  0,  s),
            new Vector3(-t,  0, -s), new Vector3(-t,  0,  s),
        };
    }

    /// <summary>
    /// 20 faces of a regular icosahedron (outward-facing winding order).
    /// </summary>
    private static int[] IcosahedronFaces()
    {
        return new int[]
        {
             0, 11,  5,   0,  5,  1,   0,  1,  7,   0,  7, 10,   0, 10, 11,
             1,  5,  9,   5, 11,  4,  11, 10,  2,  10,  7,  6,   7,  1,  8,
             3,  9,  4,   3,  4,  2,   3,  2,  6,   3,  6,  8,   3,  8, 9,
             4,  9,  5,   2,  4, 11,   6,  2, 10,   8,  6,  7,   9,  8, 1
        };
    }

    /// <summary>
    /// Icosahedron: 12 vertices, 20 triangular faces.
    /// Circumradius 0.5.
    /// </summary>
    private static Mesh BuildIcosahedron()
    {
        Vector3[] shared = IcosahedronSharedVerts();
        int[] faces = IcosahedronFaces();

        Vector3[] verts = new Vector3[60];
        int[] tris = new int[60];
        // The 20 indexed faces are expanded into 60 unshared vertices to get the same flat shading
        // as the octahedron.
        for (int i = 0; i < 60; i++)
        {
            verts[i] = shared[faces[i]];
            tris[i] = i;
        }

        return Finalize(verts, tris, "Drop_Icosahedron");
    }

    /// <summary>
    /// Stellated Icosahedron: 180 vertices, 60 triangular faces.
    /// Built from icosahedron — each face spawns a pyramid (apex = normalized face centroid × 0.9).
    /// </summary>
    private static Mesh BuildStellatedIcosahedron()
    {
        Vector3[] shared = IcosahedronSharedVerts();
        int[] faces = IcosahedronFaces();

        Vector3[] verts = new Vector3[180];
        int[] tris = new int[180];
        int vi = 0;

        for (int f = 0; f < 20; f++)
        {
            Vector3 a = shared[faces[f * 3 + 0]];
            Vector3 b = shared[faces[f * 3 + 1]];
            Vector3 c = shared[faces[f * 3 + 2]];

            Vector3 centroid = (a + b + c) / 3f;
            // The apex sits 0.9 from the center, beyond the 0.5 corners, so each face becomes an
            // outward spike. Only the three sides of each pyramid are emitted, not the original
            // face.
            Vector3 apex = centroid.normalized * 0.9f;

            // Each side keeps the face's a→b→c order with the apex last, so it faces outward like
            // the face it replaces.
            verts[vi] = a; verts[vi + 1] = b; verts[vi + 2] = apex;
            tris[vi] = vi; tris[vi + 1] = vi + 1; tris[vi + 2] = vi + 2;
            vi += 3;

            verts[vi] = b; verts[vi + 1] = c; verts[vi + 2] = apex;
            tris[vi] = vi; tris[vi + 1] = vi + 1; tris[vi + 2] = vi + 2;
            vi += 3;

            verts[vi] = c; verts[vi + 1] = a; verts[vi + 2] = apex;
            tris[vi] = vi; tris[vi + 1] = vi + 1; tris[vi + 2] = vi + 2;
            vi += 3;
        }

        return Finalize(verts, tris, "Drop_StellatedIco");
    }

    /// <summary>
    /// Vertices are assigned before triangles because Unity rejects triangle indices beyond the
    /// current vertex count. Normals and bounds are then derived from the positions.
    /// </summary>
    private static Mesh Finalize(Vector3[] verts, int[] tris, string name)
    {
        Mesh mesh = new Mesh();
        mesh.name = name;
        mesh.vertices = verts;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    #endregion
}
