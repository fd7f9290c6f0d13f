using UnityEngine;

/// <summary>
/// One Punch weapon kit:
///   • display name and the per-mode resource paths.
///   • whether the sprites need alpha keying.
///   • the per-frame settings for the chosen render mode.
/// </summary>
public class PunchKitDef
{
    /// <summary>
    /// Stays fixed so saved selections still find the kit after the display name changes.
    /// </summary>
    public string id;                    // stable saved id
    public string displayName;
    public PunchKitMode mode;

    // --- Single-pose mode ---
    public string singleResourcePath;
    public bool singleNeedsAlphaKey;
    public byte alphaHardCut;
    public byte alphaSoftCut;
    /// <summary>
    /// Multiplied into the punch visual's scale so kits drawn at different sizes look alike on
    /// screen.
    /// </summary>
    public float spriteScale;

    // --- Directional mode ---
    public string leftResourcePath;
    public string upResourcePath;
    public string downResourcePath;
    public bool directionalNeedsAlphaKey;

    // --- Runtime cache (filled by PunchKitRegistry on load) ---
    [System.NonSerialized] public Sprite singleSprite;
    [System.NonSerialized] public Sprite leftSprite;
    [System.NonSerialized] public Sprite upSprite;
    [System.NonSerialized] public Sprite downSprite;
}
