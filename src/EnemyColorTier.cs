using UnityEngine;

/// <summary>Slime colours for a wave band: body bright/dark and the emission glow.</summary>
public struct EnemyColorTier
{
    public Color bright;
    public Color dark;
    public Color emission;
}
