using System;
using UnityEngine;

/// <summary>The Punch weapon's kits: which one is active, loading its sprites, and the sprite for a punch angle.</summary>
public static class PunchKitRegistry
{
    public struct SpritePick
    {
        public Sprite sprite;
        public float postFlipDefaultAngle;
        public bool flipX;
    }

    private static readonly PunchKitDef defaultKit = new PunchKitDef { spriteScale = 1f };

    public static event Action<string> OnActiveKitChanged;

    /// <summary>Never null.</summary>
    public static PunchKitDef GetActiveKit() => defaultKit;

    public static PunchKitDef GetKit(string id) => null;

    public static void EnsureKitLoaded(PunchKitDef kit) { }

    public static SpritePick PickForAngle(PunchKitDef kit, float screenDeg) => default;
}
