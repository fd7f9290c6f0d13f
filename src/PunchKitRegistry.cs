using System;
using UnityEngine;

/// <summary>The Punch weapon's kits: which one is active, loading its sprites, and the sprite for a punch angle.</summary>
public static class PunchKitRegistry
{
    public struct SpritePick
    {
        public Sprite sprite;
        /// <summary>Screen angle the sprite points at once flipX is applied (0 = right, 90 = up).</summary>
        public float postFlipDefaultAngle;
        public bool flipX;
    }

    private static readonly PunchKitDef[] kits =
    {
        new PunchKitDef
        {
            id = "fist",
            displayName = "Fist",
            mode = PunchKitMode.SinglePose,
            singleResourcePath = "WeaponArt/Fist",
            singleNeedsAlphaKey = true,
            spriteScale = 1f,
        },
    };

    /// <summary>Stands in for missing art: blank white, 2 x 1 world units (PunchAttack's own no-sprite hitbox).</summary>
    private static Sprite placeholder;

    public static event Action<string> OnActiveKitChanged;

    /// <summary>Never null.</summary>
    public static PunchKitDef GetActiveKit() => kits[0];

    public static PunchKitDef GetKit(string id)
    {
        foreach (PunchKitDef kit in kits)
            if (kit.id == id) return kit;
        return null;
    }

    /// <summary>Fills the kit's sprite cache for its mode; art that is missing gets the blank placeholder.</summary>
    public static void EnsureKitLoaded(PunchKitDef kit)
    {
        if (kit.mode == PunchKitMode.Directional)
        {
            if (kit.leftSprite == null) kit.leftSprite = LoadSprite(kit.leftResourcePath, kit.directionalNeedsAlphaKey);
            if (kit.upSprite == null) kit.upSprite = LoadSprite(kit.upResourcePath, kit.directionalNeedsAlphaKey);
            if (kit.downSprite == null) kit.downSprite = LoadSprite(kit.downResourcePath, kit.directionalNeedsAlphaKey);
        }
        else if (kit.singleSprite == null)
        {
            kit.singleSprite = LoadSprite(kit.singleResourcePath, kit.singleNeedsAlphaKey);
        }
    }

    /// <summary>
    /// The sprite for a punch at the given screen angle (0 = right, 90 = up, ±180 = left, -90 = down).
    /// A single pose is drawn facing right and mirrored for leftward punches, so the fist never turns
    /// upside down; a directional kit draws left, up and down, and mirrors the left pose for the right.
    /// </summary>
    public static SpritePick PickForAngle(PunchKitDef kit, float screenDeg)
    {
        float angle = Mathf.DeltaAngle(0f, screenDeg);
        if (kit.mode == PunchKitMode.Directional)
        {
            if (angle > 45f && angle < 135f) return new SpritePick { sprite = kit.upSprite, postFlipDefaultAngle = 90f };
            if (angle < -45f && angle > -135f) return new SpritePick { sprite = kit.downSprite, postFlipDefaultAngle = -90f };
            bool right = Mathf.Abs(angle) <= 45f;
            return new SpritePick { sprite = kit.leftSprite, postFlipDefaultAngle = right ? 0f : 180f, flipX = right };
        }

        bool left = Mathf.Abs(angle) > 90f;
        return new SpritePick { sprite = kit.singleSprite, postFlipDefaultAngle = left ? 180f : 0f, flipX = left };
    }

    private static Sprite LoadSprite(string path, bool needsAlphaKey)
    {
        Sprite sprite = needsAlphaKey ? WeaponSpriteUtil.LoadEdgeKeyedSprite(path) : Resources.Load<Sprite>(path);
        return sprite != null ? sprite : GetPlaceholder();
    }

    private static Sprite GetPlaceholder()
    {
        if (placeholder == null)
        {
            const int width = 200, height = 100;
            var tex = new Texture2D(width, height);
            var pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            tex.SetPixels(pixels);
            tex.Apply();
            tex.name = "PunchPlaceholder";
            placeholder = Sprite.Create(tex, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f);
        }
        return placeholder;
    }
}
